/*
 * Shares a link and opens it on the receiving side. HandleShare turns a payload that starts with
 * "/" into a full address on the configured server, then opens only absolute http or https
 * addresses.
 */
using System;
using UnityEngine;

public class ShareURL : MonoBehaviour, IShareHandler {
    public string ShareCommand
    {
        get { return "URL"; }
    }

    public void HandleShare(string Payload)
    {
        string TheURL = Payload;
        if(Payload.StartsWith("/"))
        {
            ARDIServer server = DataCore.GetCore().GetComponent<ARDIServer>();

            if(Payload.Contains("/s/"))
            {
                TheURL = server.HostName;
                int sID = TheURL.IndexOf("/s/");
                // We found the /s/, so chop the end off.
                if (sID != -1)
                    TheURL = TheURL.Substring(0, sID);

                TheURL += Payload;
            }else
            {

                TheURL = server.WebURL + Payload;
            }

            TheURL = "http://" + TheURL;
        }

        // Relative and non-web addresses, such as "file" ones, are logged and ignored.
        Uri Target;
        if (!Uri.TryCreate(TheURL, UriKind.Absolute, out Target) ||
            (Target.Scheme != Uri.UriSchemeHttp && Target.Scheme != Uri.UriSchemeHttps))
        {
            Debug.LogWarning("Shared link ignored, only http and https links can be opened: " + TheURL);
            return;
        }
        Application.OpenURL(Target.AbsoluteUri);
    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to share a document/web link: ";
    }

    public string ShareName()
    {
        return "Send A URL";
    }

    public string GetPayload()
    {
        string Payload = "http://www.google.com.au";

        return "URL^" + Payload;
    }
    public IShareType GetShareType()
    {
        return IShareType.URL;
    }

    public bool CloseOnAccept()
    {
        return false;
    }

    public bool RemoveOnAccept()
    {
        return false;
    }
}
