/*
 * Simulates a scan without a camera and opens web pages about an asset. FakeScan uses the marker
 * ID when ARDIID is empty and the ARDIID otherwise. OpenDashboard fills the shared popup list with
 * "label#CODE" entries and routes clicks to HandleClick. HandleClick maps each code to a URL on
 * the ARDI server's web address and opens it.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PerformFakeScan : MonoBehaviour {
	
	public int ID;
	public PopupListMenu PopupList;
	public bool MapAvailable;
	public string ARDIID = String.Empty;
	public string OriginARDIID = String.Empty;


	
	public void FakeScan()
	{
		if (ARDIID == String.Empty)
		{
			UnityEngine.Debug.Log("Marker-Based Scan");
			MultiTagger.FalseScanMarker(ID);
		} else
		{
			UnityEngine.Debug.Log ("Markerless Scan");
			MultiTagger.FalseScanID(ARDIID);
		}
	}

	public void OpenDashboard()
	{
		// The popup list is shared, so its handler and items are replaced on every open before it
		// is shown.
		PopupList.ClickHandler = HandleClick;
		PopupList.Items.Clear();
		PopupList.Items.Add("Show Dashboard#DASH");
		PopupList.Items.Add("Show Media#MEDIA");

		// Photo and route entries appear only when an origin id exists, since the route URL needs
		// it.
		if (OriginARDIID != String.Empty)
		{
			PopupList.Items.Add("Show 360 Photo#PHOTO");
			PopupList.Items.Add("Show 360 Route#ROUTE");
		}

		PopupList.Items.Add("Show Map#MAP");
		PopupList.PopupAt(0,0, PopupListMenu.AppearOnSide.left, gameObject, "Choose Action");
	}

	public void HandleClick(int I, string Code)
	{
		// A code that matches none of these branches does nothing.
		if (Code == "DASH")
		{
			ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
			Application.OpenURL("http://" + Srv.WebServerURL + "/dashboard/" + ARDIID);
		}

		if (Code == "MEDIA")
		{
			ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
			Application.OpenURL("http://" + Srv.WebServerURL + "/asset/dashboard-media?assetid=" + ARDIID);
		}

		if (Code == "PHOTO")
		{
			ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
			Application.OpenURL("http://" + Srv.WebServerURL + "/360/client/asset?id=" + ARDIID);
		}


		if (Code == "ROUTE")
		{
			ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
			Application.OpenURL("http://" + Srv.WebServerURL + "/360/client/route?id=" + ARDIID + "&from=" + OriginARDIID);
		}


		if (Code == "MAP")
		{
			ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
			Application.OpenURL("http://" + Srv.WebServerURL + "/map/?id=" + ARDIID);
		}
	}

	/// <summary>
	/// Opens the route from OriginARDIID to ARDIID directly, without the popup.
	/// </summary>
	public void Open360Route()
	{
		ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();

		Application.OpenURL("http://" + Srv.WebServerURL + "/360/client/route?from=" + OriginARDIID + "&to=" + ARDIID);

	}
}
