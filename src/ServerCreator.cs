/*
 * Builds a connection string from the address, user name and password fields and has ARDIServer
 * validate it. On success it connects and closes itself and the server browser; on failure it
 * tints the matching fields and shows the error in the title bar.
 */
using UnityEngine;
using UnityEngine.UI;

public class ServerCreator : UITransition
{
	public Text URL;
	public Text Username;
	public InputField Password;
	public Text TitleBar;

	public ServerBrowser Selector;

	public void Init()
	{
		// Resets the title to its neutral look, clearing any error text left by an earlier
		// attempt.
		TitleBar.color = new Color (0,0,0,0.9f);
		TitleBar.text = "Add An ARDI Server";
	}
	public void CloseCreator()
	{
		CloseUI();
	}

	public void Connect()
	{
		ARDIServer Core = DataCore.GetCore ().GetComponent<ARDIServer> ();

		string ServerURL = URL.text;

		// Credentials are prepended only when a user name is given, for example "ann:x@host"; a
		// password on its own is ignored.
		if(Username.text != string.Empty) {
			ServerURL = Username.text + ":" + Password.text + "@" + ServerURL;
		}

		Debug.Log("Validating " + URL.text);

		Image UrlImg = URL.transform.parent.gameObject.GetComponent<Image>();
		// Each attempt first resets the field backgrounds to white, so that only the current error
		// is highlighted.
		UrlImg.color = new Color(1, 1, 1, 1);
		Image UsrImg = Username.transform.parent.gameObject.GetComponent<Image>();
		UsrImg.color = new Color(1, 1, 1, 1);
		Image PswImg = Password.GetComponent<Image>();
		PswImg.color = new Color(1, 1, 1, 1);

		// An empty string means valid; the error text is compared below against exact strings.
		string Error = Core.ValidateConnectInfo(ServerURL);
		if(Error == string.Empty)
		{
			Core.Connect(ServerURL,false);

			CloseUI();
			// CloseBrowser also cancels the browser's override, so the browser does not reopen.
			Selector.CloseBrowser();
		} 
		else
		{
			Debug.LogError("Error When Validating Connection: " + Error);
			if(Error == "Connection Failed" || Error == "Unexpected Response") {
				UrlImg.color = new Color(1, 0.6f, 0.6f, 1);
			}
			if(Error == "Authentication Required") {
				UsrImg.color = new Color(1, 0.6f, 0.6f, 1);
				PswImg.color = UsrImg.color;
			}
			TitleBar.color = new Color (1,0,0,0.9f);
			TitleBar.text = Error;
		}
	}
}
