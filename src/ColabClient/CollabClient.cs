using System;
using System.Collections.Generic;

namespace ColabClient
{
    /// <summary>
    /// The base of the collaboration clients: the channels and users on the server as the client last heard
    /// of them, the requests a client makes, and the events it raises for the app's clients to override.
    /// </summary>
    public abstract class CollabClient
    {
        public class User
        {
            /// <summary>The user's session on the server; our own is SessionID.</summary>
            public int ID;
            public int ChannelID;
            public string Name;
        }

        public class Channel
        {
            public int ID;
            public string Name;
        }

        public class IncomingVoice
        {
        }

        // Replaced or changed only by the thread that receives; readers take the list they find.
        public List<Channel> Channels = new List<Channel>();
        public List<User> Users = new List<User>();
        public int SessionID;
        public VoiceChatConnection VCC;
        public CollabConnection Con;

        public abstract bool Connect(string server, string username, string password);
        public abstract void Disconnect();
        public abstract void Update();
        public abstract bool IsConnected { get; }
        public abstract void MoveToChannel(int ID);
        public abstract void AddRoom(string Name);
        public abstract void SendTextMessage(string S);
        public abstract void SendTextMessageToUser(string S, int ID);
        public abstract IncomingVoice CreateIVoice();
        public abstract void NewSpeexData(byte[] buffer, int offset, UInt64 Sequence);
        public abstract void SendAudio(byte[] buf);

        /// <summary>The server has taken us in as this session.</summary>
        public virtual void Connected(int Sess)
        {
            SessionID = Sess;
        }

        public virtual void ChannelsChanged() { }
        public virtual void UsersChanged() { }
        public virtual void UserStateChanged(User U) { }
        public virtual void ChannelAdded(Channel C) { }
        public virtual void UserAdded(User U) { }
        public virtual void ChannelRemoved(Channel C) { }
        public virtual void UserRemoved(User U) { }
        public virtual void NewTextMessage(String Msg, UInt32 From, bool IsPrivate) { }
    }
}
