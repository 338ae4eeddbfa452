/*
 * Shares the sender's current asset ID as plain text after "SHOWASSET^"; the receiver selects that
 * ID as given, and accepting leaves the chat window open and the entry in place.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShareShowAsset : MonoBehaviour, IShareHandler {
    public string ShareCommand
    {
        get { return "SHOWASSET"; }
    }

    public void HandleShare(string Payload)
    {
        Debug.Log("SelectAsset Recieved: " + Payload);
        MultiTagger.SetCurrentARDIID(Payload);
    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to show you a specific asset";
    }

    public string ShareName()
    {
        return "Share Selected Asset";
    }

    public string GetPayload()
    {
        return "SHOWASSET^"+ MultiTagger.GetCurrentARDIID();
    }
    public IShareType GetShareType()
    {
        return IShareType.Asset;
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
