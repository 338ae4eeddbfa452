/*
 * Quits the application, after logging, when CloseUp is invoked.
 */
using UnityEngine;

using NUIAnimation;

public class CloseUIButton : MonoBehaviour {

	public void CloseUp()
	{
		Debug.Log("Closing Application!");
		Application.Quit();
	}

}
