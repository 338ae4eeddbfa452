/*
 * Polls the ARDIServer connection status every frame and turns it into status text and panel
 * changes. Srv is looked up in Start from the DataCore object, so Update relies on Start having
 * run first. Most states only set text and mark NewConnection. Entering the selecting state opens
 * the site list once. A connected state with NewConnection set either opens the server browser and
 * closes this panel, or, on a license error, first runs a five-second countdown that ends the same
 * way.
 */
using UnityEngine;
using NUIAnimation;
using UnityEngine.UI;

public class ConnectionDetails : UITransition {

	public UITransition ServerList;
	public UITransition ServerButton;
	public UITransition SiteList;

	public GameObject DemoButton;
	public Text Status;

	/// <summary>
	/// Starting at failed means that if the very first frame reports selecting, it still counts as
	/// a change and opens the site list.
	/// </summary>
	private ARDIServer.ConnectionStatus m_LastStatus = ARDIServer.ConnectionStatus.failed;

	private ARDIServer Srv;
	/// <summary>
	/// A value of -1 means no countdown is running; otherwise it holds the Time.time at which the
	/// license countdown began.
	/// </summary>
	private float WarningTimer = -1f;
	private bool NewConnection = true;

	void Start()
	{
		Srv = DataCore.GetCore().GetComponent<ARDIServer>();

		Status.text = "Searching For ARDI Servers";
	}

	public void OpenADemo()
	{
		Srv.Connect("sample-host.example/s/bf", true);
	}

	/// <summary>
	/// Returns false once connected, after setting the connected text; every other status returns
	/// true.
	/// </summary>
	protected override bool Restore()
	{
		Debug.Log("Checking To See If I Should Restore This!");
		if (Srv.Connection == ARDIServer.ConnectionStatus.connected)
		{
			Status.text = "Connected!";
			return false;
		}

		return true;
	}

	void Update()
	{
		if (WarningTimer>-1)
		{
			// Truncates the time left to whole seconds: a countdown started at 10 and read at 12.3
			// leaves 2.7, shown as "Wait 2 Seconds".
			string S = ((int)(5 - (Time.time - WarningTimer))).ToString();
			Status.text = "License Exceeded - Wait " + S + " Seconds";

			float Dif = Time.time - WarningTimer;

			if (Dif>5f)
			{
				Status.text = "Connected";
				ServerBrowser B = ServerList.GetComponent<ServerBrowser>();

				B.RefreshList();
				ServerButton.OpenUI();
				Debug.LogError ("Closing UI!");
				CloseUI();
				NewConnection = false;

				WarningTimer = -1;
			}

			// While the countdown runs, status polling is skipped entirely, so m_LastStatus and
			// UIUpdate wait until it ends.
			return;
		}

		if (Srv.Connection == ARDIServer.ConnectionStatus.none)
		{
			Status.text = "No ARDI Connection Available";
			NewConnection = true;
		}

		if (Srv.Connection ==  ARDIServer.ConnectionStatus.searching)
		{
			Status.text = "Searching for Local ARDI Servers";
			NewConnection = true;
		}


		if (Srv.Connection == ARDIServer.ConnectionStatus.connecting)
		{
			Status.text = "Connecting To " + Srv.WebURL;
			NewConnection = true;
		}

		if (Srv.Connection == ARDIServer.ConnectionStatus.failed)
		{
			Status.text = "Failed To Connect To " + Srv.WebURL;
			NewConnection = true;
		}

		if (Srv.Connection == ARDIServer.ConnectionStatus.badversion)
		{
			Status.text = "Your ARDI server requires an upgrade";
			NewConnection = true;
		}

		if (Srv.Connection == ARDIServer.ConnectionStatus.selecting)
		{
			Status.text = "You need to choose a site";

			// This runs only on the frame the status changes into selecting, so the site list is
			// refreshed and opened once rather than every frame.
			if (m_LastStatus != Srv.Connection)
			{
				SiteBrowser B = SiteList.GetComponent<SiteBrowser>();

				B.RefreshList();
				SiteList.OpenUI();
				OverrideUI(SiteList);
			}
		}

		

		if (Srv.Connection == ARDIServer.ConnectionStatus.authrequired)
		{
			Status.text = "This Server Requires Authentication";
			NewConnection = true;
		}

		if (Srv.Connection == ARDIServer.ConnectionStatus.connected)
		{


			// NewConnection makes the success steps run once per connection; any non-connected
			// status except selecting sets it back to true.
			if (NewConnection)
			{
				bool Error = false;

				if (Srv.Settings.ContainsKey("license_error"))
				{
					Status.text = "License Exceeded - Please Wait";
					WarningTimer = Time.time;
					Error = true;
				} else
				{
					
					Status.text = "Connected";
				}
				
				if (!Error)
				{
					
					ServerBrowser B = ServerList.GetComponent<ServerBrowser>();
	
					B.RefreshList();
					ServerButton.OpenUI();
					Debug.Log ("Closing UI!");
					CloseUI();
					NewConnection = false;
				}
			
			}
		}

		m_LastStatus = Srv.Connection;

		UIUpdate();
	}

	public void OpenList()
	{
		OverrideUI(ServerList);
		ServerList.OpenUI();
	}

	public void Cancel()
	{
		CloseUI();
	}
}
