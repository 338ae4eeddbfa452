/*
 * Status panel that shows the version and build number, checks the web server for newer client
 * builds on a timer, and forces the connection-details panel open whenever the server is not
 * connected. The timer is restarted when the server's web URL changes. Update calls UIUpdate so
 * that open-by-default handling and restoring still happen. The panel is shown and hidden by
 * switching its first child on and off instead of through animator flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using UnityEngine.UI;

public class ServerStatus : UITransition
{
	public string ClientName;
	public int BuildNo;
	public string Version;

	public UITransition ServerList;
	public UITransition ConDetails;

	public Text VersionText;

	ARDIServer Srv;

	/// <summary>
	/// Interval in minutes; UpdateCheckTimer counts seconds up to UpdateMinutes * 60.
	/// </summary>
	public float UpdateMinutes = 10.0f;
	float UpdateCheckTimer;

	public GameObject NewVersion;

	string PreviousServer = string.Empty;

	public void OpenServerList()
	{
		ServerList.OpenUI ();
		OverrideUI (ServerList);
	}
		
	void Start()
	{
		Srv = DataCore.GetCore().GetComponent<ARDIServer>();
		// Starting the timer full makes the first eligible Update run a check at once.
		UpdateCheckTimer = UpdateMinutes * 60;
		VersionText.text = Version + " " + BuildNo;
	}
		

	IEnumerator UpdateCheck()
	{
		// The platform is win32 when PROCESSOR_ARCHITECTURE is unset or starts with "x86";
		// otherwise it is win64, so "AMD64" gives win64.
		string Platform = "win64";
		string pa = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
		if(String.IsNullOrEmpty(pa) || pa.Substring(0, 3) == "x86") {
			Platform = "win32";
		}

		Debug.Log ("Checking For Client Updates: http://"+Srv.WebServerURL+"/clients?platform="+Platform+"&client="+ClientName);
		WWW Query = new WWW ("http://"+Srv.WebServerURL+"/clients?platform="+Platform+"&client="+ClientName);
		// The coroutine waits here for the request to finish without blocking frames.
		yield return Query;

		if (string.IsNullOrEmpty (Query.error)) {

			// Hidden before parsing, so a notice from an earlier check disappears if no newer
			// build is listed now.
			NewVersion.SetActive (false);
			XmlDocument xmlD = new XmlDocument ();
			// With a null XmlResolver, external DTDs and entities are not fetched while the
			// response loads.
			xmlD.XmlResolver = null;
			xmlD.LoadXml (Query.text);
			XmlNodeList xmlItems = xmlD.GetElementsByTagName ("client");

			// Every client element whose build number is higher than BuildNo shows the notice; if
			// there are several, the URL of the last one in the document is kept.
			foreach (XmlNode xmD in xmlItems) {
				int Build = int.Parse (xmD.Attributes ["build"].Value);
				if (Build > BuildNo) {
					NewVersion.SetActive (true);
					URLButton ub = NewVersion.GetComponent<URLButton> ();
					ub.URL = xmD.InnerText;
				}
			}
		}
	}
		

	void Update()
	{
		// A server change resets the timer to full, so a check runs this frame against the new
		// server.
		if (Srv.WebServerURL != PreviousServer) {
			UpdateCheckTimer = UpdateMinutes * 60;
			PreviousServer = Srv.WebServerURL;
		}

		UpdateCheckTimer += Time.deltaTime;
		if (UpdateCheckTimer >= UpdateMinutes * 60) {
			UpdateCheckTimer = 0;
			// The timer resets even when there is no URL, so the next attempt waits a full
			// interval.
			if (Srv.WebServerURL != string.Empty) {
				StartCoroutine (UpdateCheck ());
			}
		}
		
		if(Srv.Connection != ARDIServer.ConnectionStatus.connected) {
			// Runs only while this panel is in front and the details panel is closed, so it is not
			// reopened every frame; OverrideUI makes this panel restore when the details close.
			if(IsForeground && !ConDetails.IsOpen) {
				ConDetails.OpenUI();
				OverrideUI(ConDetails);
			}
		}
		// Handles OpenByDefault on the first frame and restores this panel once its overriding
		// panel has closed.
		UIUpdate ();
	}

	/// <summary>
	/// Override and close hide the first child; opening and restore show it again.
	/// </summary>
	protected override void UIIn()
	{
		transform.GetChild (0).gameObject.SetActive (true);
	}
	protected override void UIClose()
	{
		transform.GetChild (0).gameObject.SetActive (false);
	}
	protected override void UIOverride()
	{
		transform.GetChild (0).gameObject.SetActive (false);
	}
	protected override void UIRestore()
	{
		transform.GetChild (0).gameObject.SetActive (true);
	}
}
