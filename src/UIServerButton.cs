using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Row button in the server browser: connects to its stored address and closes the browser, or
/// deletes that address and rebuilds the list.
/// </summary>
public class UIServerButton : MonoBehaviour
{
	public ServerBrowser Brw;
	public string ServerURL = string.Empty;

	public void OpenServer()
	{
		ARDIServer Core = DataCore.GetCore ().GetComponent<ARDIServer> ();
		Core.Connect (ServerURL,false);
		Brw.CloseBrowser ();
	}

	public void DeleteServer()
	{
		Brw.RemoveServer (ServerURL);
		Brw.RefreshList ();
	}
}
