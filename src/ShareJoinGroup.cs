/*
 * Invites another user into the sender's current group. The payload is "JOINGROUP^", the channel
 * ID, a bar and the channel name, so channel 7 named Ops gives "JOINGROUP^7|Ops", and channel 0 is
 * always named General.
 */
using UnityEngine;

public class ShareJoinGroup : MonoBehaviour, IShareHandler {
    public string ShareCommand
    {
        get { return "JOINGROUP"; }
    }
    public string ActionName(string User, string Payload)
    {
        string [] ToJoin = Payload.Split('|');

        return User + " would like you to join the " + ToJoin[1] + " group";
    }

    public bool RemoveOnAccept()
    {
        return true;
    }

    public bool CloseOnAccept()
    {
        return true;
    }

    public string GetPayload()
    {
        string CurrentChannel = CollabConnection.Instance.ChannelName();
        if(CollabConnection.Instance.ChannelID == 0)
        {
            CurrentChannel = "General";
        }
        return "JOINGROUP^" + CollabConnection.Instance.ChannelID + "|" + CurrentChannel;
    }
    public IShareType GetShareType()
    {
        return IShareType.All;
    }

    public void HandleShare(string Payload)
    {
        string[] NewChannel = Payload.Split('|');

        // The number before the bar is the group joined; int.Parse throws if it is not a whole
        // number.
        if (NewChannel.Length > 1)
        {
            CollabConnection.Instance.JoinGroup(int.Parse(NewChannel[0]));
        }
    }

    public string ShareName()
    {
        return "Ask To Join Group";
    }
}
