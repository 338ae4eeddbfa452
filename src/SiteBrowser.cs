/*
 * Lists the connected server's sub-sites as cloned buttons and gives each a URL under the server's
 * "/s/" path, with the current credentials prepended when a user name is set. Clicking a button
 * goes through UISiteButton to ConnectSite. The list is rebuilt on Start, on opening and on
 * restore. Rows are spaced 46 pixels apart, and the scroll area grows once there are more than
 * four rows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SiteBrowser : UITransition
{
	public ConnectionDetails StatusUI;

	public GameObject ServerList;
	public GameObject ServerButton;

	string[] RecentAddresses;

	void Start()
	{
		ServerButton.SetActive(false);
		RefreshList ();
	}

	public void RefreshList()
	{
		Debug.Log ("Refreshing List...");

		// Sub-sites come from the live server state, not from PlayerPrefs.
		ARDIServer Core = DataCore.GetCore ().GetComponent<ARDIServer> ();

		for (int i = ServerList.transform.childCount - 1; i >= 0; i--) {
			GameObject ChildServer = ServerList.transform.GetChild (i).gameObject;
			// Keeps the template, because every rebuild clones it.
			if (ChildServer != ServerButton) {
				GameObject.Destroy (ChildServer);
			}
		}

		float SLocation = 0;

		if (Core.SubSites != null) {
			foreach (ARDIServer.Subsite Server in Core.SubSites) {
				GameObject ANewButton = GameObject.Instantiate (ServerButton);

				ANewButton.transform.SetParent (ServerList.transform, false);
				RectTransform BNTR = ANewButton.GetComponent<RectTransform> ();
				BNTR.transform.GetChild(0).gameObject.GetComponent<Text>().text = Server.Name;
				UISiteButton BB = ANewButton.GetComponent<UISiteButton>();
				// With WebServerURL "host", sub-site URL "plant" and user "ann", the button gets
				// "ann:x@host/s/plant".
				string SiteURL = Core.WebServerURL + "/s/" + Server.URL;
				if(Core.Username != string.Empty) {
					SiteURL = Core.Username + ":" + Core.Password + "@" + SiteURL;
				}
				BB.ServerURL = SiteURL;
				ANewButton.SetActive(true);

				// Row n moves down n*46 from the template's position; the first row stays in
				// place.
				if(SLocation != 0 )
				{
					ANewButton.transform.localPosition = new Vector3(0,-SLocation*46,0) + ANewButton.transform.localPosition;
				}
				SLocation++;
			}
		}
			

		// Expand the size of the serverlist
		if (SLocation > 4) {
			// Four rows fit without growth; for seven rows the list's sizeDelta height becomes
			// 3*46 = 138.
			RectTransform TR = ServerList.GetComponent<RectTransform> ();
			// Each ServerButton is 46 pix high
			TR.sizeDelta = new Vector2 (0, (SLocation - 4) * 46);
			ScrollRect SR = ServerList.transform.parent.GetComponent<ScrollRect> ();
			SR.verticalNormalizedPosition = 1.0f;
		}
	}

	protected override void UIIn()
	{
		RefreshList ();
		base.UIIn ();
	}
	protected override void UIRestore()
	{
		RefreshList ();
		base.UIRestore ();
	}

	public void CloseBrowser()
	{
		// Unlike ServerBrowser, this only closes the panel and leaves any override as it is.
		CloseUI();
	}
}
