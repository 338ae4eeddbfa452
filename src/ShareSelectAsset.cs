/*
 * Shares the sender's selected asset, prefixing its ID with '#' in the payload.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShareSelectAsset : MonoBehaviour, IShareHandler {
    public string ShareCommand
    {
        get { return "SelectAsset"; }
    }

    public void HandleShare(string Payload)
    {
        // Drops the first character, the '#' that GetPayload adds, so "#42" selects asset 42.
        string Val = Payload.Remove(0,1);
        Debug.Log("SelectAsset Recieved: " + Val);
        MultiTagger.SetCurrentARDIID(Val);
    }

    public string ActionName(string User, string Payload)
    {
        return User + " would like to show you a specific asset";
    }

    public string ShareName()
    {
        return "Share Selected Information";
    }

    public string GetPayload()
    {
        return "SelectAsset^#"+ MultiTagger.GetCurrentARDIID();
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
