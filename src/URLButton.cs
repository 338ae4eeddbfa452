/*
 * Links a UI button to the AR marker it sits under and opens its URL. Both Start and OpenURL walk
 * up the transform chain to the nearest AROverlayInstance and copy MarkerID and ARDIID from the
 * ARTagInfo on that overlay's Original object. OpenURL then either opens the URL directly, signing
 * it through ARDIServer when UseSSO is set, or downloads a signed XML script. That script is
 * handed to ScriptSystem2 together with the marker IDs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using System.Xml;

public class URLButton : MonoBehaviour
{
    public string URL;
    public bool UseSSO;
    public Text ButtonText;

    /// <summary>
    /// These defaults of -1 and empty stay in place when no ancestor carries an AROverlayInstance.
    /// </summary>
    public int MarkerID = -1;
    public string ARDIID = string.Empty;

    // Use this for initialization
    void Start()
    {
        Transform tr = gameObject.transform;
        AROverlayInstance overlay = null;
        while (tr != null)
        {
            overlay = tr.GetComponent<AROverlayInstance>();
            if (overlay != null)
            {
                // The nearest overlay wins, starting with this object itself, and the IDs are read
                // from its Original rather than from the overlay.
                MarkerID = overlay.Original.GetComponent<ARTagInfo>().MarkerID;
                ARDIID = overlay.Original.GetComponent<ARTagInfo>().ARDIID;
                break;
            }
            tr = tr.parent;
        }
    }

    public void OpenURL()
    {
        // The IDs are read again on every click, so they match the parent chain at click time
        // rather than at Start.
        Transform tr = gameObject.transform;
        AROverlayInstance overlay = null;
        while (tr != null)
        {
            overlay = tr.GetComponent<AROverlayInstance>();
            if (overlay != null)
            {
                MarkerID = overlay.Original.GetComponent<ARTagInfo>().MarkerID;
                ARDIID = overlay.Original.GetComponent<ARTagInfo>().ARDIID;
                break;
            }
            tr = tr.parent;
        }

        if (URL.EndsWith("script"))
        {
            StartCoroutine(this.RequestScript(URL));
        }
        else
        {
            string URLToOpen = URL;
            // UseSSO only affects direct opening, because RequestScript signs every script URL.
            if (UseSSO)
            {
                ARDIServer srv = DataCore.GetCore().GetComponent<ARDIServer>();
                URLToOpen = srv.Sign(URLToOpen);
            }
            Application.OpenURL(URLToOpen);
        }
    }

    private IEnumerator RequestScript(string ScriptURL)
    {
        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();

        // The request uses the signed URL, while the log line below shows the unsigned one.
        WWW www = new WWW(Srv.Sign(ScriptURL));
        Debug.Log("Accessing " + ScriptURL);
        yield return www;
        if (!String.IsNullOrEmpty(www.error))
        {
            Debug.Log("Error - " + www.error);
        }
        else
        {
            Debug.Log(www.text);

            XmlDocument Doc = new XmlDocument();
            Doc.XmlResolver = null;
            // A parse failure is caught and logged, and the code below still runs.
            try
            {
                Doc.LoadXml(www.text);
            }
            catch
            {
                Debug.Log("Response From Server: " + www.text);
            }

              ARDIServer server = DataCore.GetCore().GetComponent<ARDIServer>();
              string scriptServer = server.WebServerURL.Replace(":80/", "/");

              string ScriptRoot = "http://" + scriptServer + "/proxy/scriptitem/" + ARDIID + "/";
              ScriptSystem2 ss = ScriptSystem2.Run(ScriptAddonAttach.Instance.gameObject, Doc.InnerXml, ScriptRoot, ARDIID, MarkerID);
              if (ButtonText != null)
              {
                  // When a Text is set, the button label becomes the script's name.
                  ss.ScriptName = ButtonText.text;
              }
        }
    }
}
