/*
 * Shows the server addresses saved in PlayerPrefs as a scrolling list of connect and delete rows,
 * each row cloned from two hidden template buttons. RefreshList reads the count key
 * "ServerNameCount" and the indexed "AddressList" keys into RecentAddresses. It then destroys the
 * old clones and lays new rows 46 pixels apart; it runs on Start, on opening and on restore.
 * RemoveServer rewrites the same keys without one address, and a row's delete button calls it
 * before RefreshList. AddServer hands the foreground to the add-server panel through OverrideUI,
 * so this browser restores itself once that panel closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ServerBrowser : UITransition
{
	public GameObject AddServerUI;
	public ConnectionDetails StatusUI;

	public GameObject ServerList;
	public GameObject ServerButton;
	public GameObject DeleteButton;

	/// <summary>
	/// Rebuilt from PlayerPrefs on every refresh or removal; null when the stored count is zero.
	/// </summary>
	string[] RecentAddresses;

	void Start()
	{
		// The templates stay inactive so that only the clones show; each clone is activated on its
		// own.
		ServerButton.SetActive(false);
		DeleteButton.SetActive(false);
		RefreshList ();
	}

	public void RefreshList()
	{
		Debug.Log ("Refreshing List...");

		string NameCount = PlayerPrefs.GetString ("ServerNameCount", "0");
		// The count is stored as a string, so int.Parse throws if the stored value is not a
		// number.
		int Count = int.Parse (NameCount);

		if (Count == 0) {
			RecentAddresses = null;
		} else {
			RecentAddresses = new string[Count];
		}

		Debug.Log ("Reloading Server List: There are " + NameCount + " Server Names!");

		for(int i = 0; i < Count; i++)
		{
			RecentAddresses[i] = PlayerPrefs.GetString("AddressList"+i,string.Empty);
		}

		// Remove any existing servers
		for (int i = ServerList.transform.childCount - 1; i >= 0; i--) {
			GameObject ChildServer = ServerList.transform.GetChild (i).gameObject;
			// The templates share this parent and must survive, because every rebuild clones them.
			if (ChildServer != ServerButton && ChildServer != DeleteButton) {
				GameObject.Destroy (ChildServer);
			}
		}

		// Row index of the next clone, used directly in the position and size arithmetic below.
		float SLocation = 0;

		if (RecentAddresses != null) {
			foreach (string Server in RecentAddresses) {
				GameObject ANewButton = GameObject.Instantiate (ServerButton);
				GameObject ADeleteButton = GameObject.Instantiate (DeleteButton);

				ANewButton.transform.SetParent(ServerList.transform,false);
				ADeleteButton.transform.SetParent(ServerList.transform,false);
				RectTransform BNTR = ANewButton.GetComponent<RectTransform>();
				string ServerAddress = Server;
				// For "bob:x@host" the split gives ["bob:x","host"], and then ["bob","x"], so the
				// label reads "bob@host" and leaves out the password; an address without '@' is
				// shown unchanged.
				string[] SSplit = Server.Split('@');
				if (SSplit.Length > 1) {
					string[] Credentials = SSplit[0].Split(':');
					ServerAddress = Credentials[0] + "@" + SSplit[1];
				}
				BNTR.transform.GetChild(0).gameObject.GetComponent<Text>().text = ServerAddress;
				UIServerButton BB = ANewButton.GetComponent<UIServerButton>();
				// Both buttons keep the full stored string, credentials included, because
				// connecting and deleting both work with the exact stored value.
				BB.ServerURL = Server;
				ANewButton.SetActive(true);

				BB = ADeleteButton.GetComponent<UIServerButton>();
				BB.ServerURL = Server;
				ADeleteButton.SetActive(true);

				// The first row keeps the template's position, and row n moves down n*46 from it;
				// for example the third row (SLocation 2) moves down 92.
				if(SLocation != 0 )
				{
					ANewButton.transform.localPosition = new Vector3(0,-SLocation*46,0) + ANewButton.transform.localPosition;
					ADeleteButton.transform.localPosition = new Vector3(0,-SLocation*46,0) + ADeleteButton.transform.localPosition;
				}
				SLocation++;
			}
		}


		// Expand the size of the serverlist
		if (SLocation > 4) {
			// Four rows fit without growth; for six rows the list's sizeDelta height becomes
			// (6-4)*46 = 92.
			RectTransform TR = ServerList.GetComponent<RectTransform> ();
			// Each ServerButton is 46 pix high
			TR.sizeDelta = new Vector2 (0, (SLocation - 4) * 46);
			ScrollRect SR = ServerList.transform.parent.GetComponent<ScrollRect> ();
			// A value of 1 scrolls the list back to its top.
			SR.verticalNormalizedPosition = 1.0f;
		}
	}

	protected override void UIIn()
	{
		// Refreshes so that addresses saved while this panel was closed appear.
		RefreshList ();
		base.UIIn ();
	}
	protected override void UIRestore()
	{
		Debug.Log ("Restoring!");
		// The add-server panel may have saved a new address while it covered this one.
		RefreshList ();
		base.UIRestore ();
	}

	public void CloseBrowser()
	{
		// CancelUI then clears any override, so this browser does not restore itself when the
		// overriding panel later closes.
		CloseUI();
		CancelUI ();
	}

	/// <summary>
	/// Reloads the stored list instead of using the cache, then writes back every entry that
	/// differs from SName. AddressList keys past the new count are left in place but are never
	/// read, because reads stop at the count.
	/// </summary>
	public void RemoveServer(string SName)
	{
		string NameCount = PlayerPrefs.GetString ("ServerNameCount", "0");
		int Count = int.Parse (NameCount);

		if (Count == 0) {
			RecentAddresses = null;
		} else {
			RecentAddresses = new string[Count];
		}

		for(int i = 0; i < Count; i++)
		{
			RecentAddresses[i] = PlayerPrefs.GetString("AddressList"+i,string.Empty);
		}

		string[] NewAddresses = new string[RecentAddresses.Length - 1];

		int j = 0;
		for(int i = 0; i < RecentAddresses.Length; i++)
		{
			if(RecentAddresses[i] != SName)
			{
				NewAddresses[j] = RecentAddresses[i];
				j++;
			}
		}

		RecentAddresses = NewAddresses;
		PlayerPrefs.SetString ("ServerNameCount", RecentAddresses.Length.ToString ());

		for(int i = 0; i < RecentAddresses.Length; i++)
		{
			PlayerPrefs.SetString ("AddressList"+i,RecentAddresses[i]);
		}

		// Save writes the change to disk so the removal survives a restart.
		PlayerPrefs.Save ();
	}

	public void AddServer()
	{
		// OverrideUI marks this browser as covered by the creator, so UIUpdate restores it once
		// the creator reports closed. Init resets the title bar after an earlier error.
		UITransition TR = AddServerUI.GetComponent<UITransition> ();
		OverrideUI (TR);
		TR.OpenUI ();
		AddServerUI.GetComponent<ServerCreator> ().Init ();
	}
}
