/*
 * Builds the share-upload address from the collaboration server, hides its icons, and requests a
 * no-UI screenshot. Without a collaboration connection, the path stays null.
 */
using UnityEngine;
using UnityEngine.UI;


public class SendScreenButton : MonoBehaviour {

	public void SendScreenShot()
	{
		string ServerPath = null;

		if (CollabConnection.Instance!=null) 
		{
			ServerPath = CollabConnection.Instance.ARDIServer + "/share/attachfile";

			if (CollabConnection.Instance.ButtonIcons.activeSelf) CollabConnection.Instance.ButtonIcons.SetActive(false);
		}

		SendScreen.TakeScreenShot(ServerPath, false);
	}
}
