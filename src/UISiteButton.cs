using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Connects to the sub-site URL set by SiteBrowser, then closes that browser.
/// </summary>
public class UISiteButton : MonoBehaviour
{
	public SiteBrowser Brw;
	public string ServerURL = string.Empty;

	public void OpenServer()
	{
		Debug.Log ("Opening Site: " + ServerURL);
		ARDIServer Core = DataCore.GetCore ().GetComponent<ARDIServer> ();
		Core.ConnectSite (ServerURL);
		Brw.CloseBrowser ();
	}
}
