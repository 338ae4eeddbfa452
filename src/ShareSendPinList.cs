/*
 * Sends the sender's whole pin list to one user and rebuilds it on the receiving side. Each pin
 * becomes five comma-separated fields (asset name, prop, format, asset ID, code), and pins are
 * joined with ';' after the "SENDPINLIST^" prefix.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShareSendPinList : MonoBehaviour, IShareHandler {

    public ToggleSet ARC;
    public string ShareCommand
    {
        get { return "SENDPINLIST"; }
    }

    public string ActionName(string User, string Payload)
    {
        return User + " is asking to send you a list of pins";
    }

    public bool CloseOnAccept()
    {
        return true;
    }

    public bool RemoveOnAccept()
    {
        return true;
    }

    public string GetPayload()
    {
        List<PinList.PinData> CurrentPinList = PinList.GetPinList();
        string Payload = "SENDPINLIST" + "^";
        foreach (PinList.PinData PD in CurrentPinList)
        {
            // A separator goes in only when the payload already holds a pin; two pins give
            // "SENDPINLIST^A,p,f,1,c;B,q,g,2,d".
            if (Payload != "SENDPINLIST" + "^")
            {
                Payload = Payload + ";";
            }
            Payload = Payload + PD.AssetName + ",";                                  // NAME OF ASSET
            Payload = Payload + PD.Prop + ",";                                       // PROP NAME
            Payload = Payload + PD.Format + ",";                                     // FORMAT
            Payload = Payload + PD.AssetID + ",";                                    // ASSET ID
            Payload = Payload + PD.Code; 				                             // CODE
        }
        Debug.Log("Sending Share List: " + Payload);
        return Payload;
    }

    public IShareType GetShareType()
    {
        return IShareType.User;
    }

    public void HandleShare(string Payload)
    {
        string[] PinArray = Payload.Split(';');                             // Splits Similar Assets into Separate Strings

        // With no pin list present, ARC is switched to its "Pins" entry before any pins are added.
        if (PinList.Instance == null)
        {
            ARC.ToggleTo("Pins");
        }

        foreach (string PinA in PinArray)
        {
            Debug.Log(PinA);
            string[] Pin = PinA.Split(',');                                      // Splits Individual Asset Information 
            // Only entries with exactly five fields are added, so a name or code containing a
            // comma or a semicolon splits the entry and it is skipped.
            if (Pin.Length == 5)
            {
                Debug.Log("Name: " + Pin[0]);
                Debug.Log("Prop Name: " + Pin[1]);
                Debug.Log("Format: " + Pin[2]);
                Debug.Log("AssetID: " + Pin[3]);
                Debug.Log("Code: " + Pin[4]);

                PinList.AddPin(Pin[0], Pin[1], Pin[2], Pin[3], Pin[4], true);    // Adds Asset Button to Pin List 
            }
        }



        return;

    }

    public string ShareName()
    {
        return "Send Pin List";
    }
}
