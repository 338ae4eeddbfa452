/*
 * Opens the asset's web map in the system browser: the URL highlights ARDIID plus the first other
 * recent scan that has a map, and the server signs it before it is opened.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapSceneButton : MonoBehaviour
{
    public MapLoader ML;


    public void ShowMap()
    {
        ARDIServer Svr = DataCore.GetCore().GetComponent<ARDIServer>();

        string URL = "http://" + Svr.WebURL + "/map?id=" + ARDIID + "&highlight=" + ARDIID;
        for (int i = 0; i < RecentScans.Scans.Count; i++)
        {
            if (RecentScans.Scans[i].AssetID != ARDIID && RecentScans.Scans[i].HasMap)
            {
                URL += "_" + RecentScans.Scans[i].AssetID;
                break;
            }

        }

        Application.OpenURL(Svr.Sign(URL));
    }

    public int ARDIID = 8;
    public string Mode = "POSITION";

}
