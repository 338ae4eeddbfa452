using System.Collections.Generic;
using UnityEngine;

public class ShareShowAsset : MonoBehaviour, IShareHandler {
    public string ShareCommand
    {
        get { return "SHOWASSET"; }
    }

    public void HandleShare(string Payload)
    {
        string Val = Payload;
        Debug.Log("SelectAsset Recieved: " + Val);
        MultiTagger.SetCurrentARDIID(Val);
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
        string Payload = string.Empty;

        Payload = MultiTagger.GetCurrentARDIID();

        return "SHOWASSET^"+ Payload;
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
