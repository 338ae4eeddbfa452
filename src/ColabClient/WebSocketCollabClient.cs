using System.Collections.Generic;

using UnityEngine;

namespace ColabClient
{
    /// <summary>
    /// A collaboration client over the asset server's chat socket (ARDIChatWebSocket, ws://server/ws): text
    /// and groups, no voice. The socket raises its events on its own thread, so the channel and user lists
    /// are replaced whole, never changed in place. Our own user id stands as the session.
    /// </summary>
    public abstract class WebSocketCollabClient : CollabClient
    {
        ARDIChatWebSocket Chat;

        public override bool Connect(string server, string username, string password)
        {
            Disconnect();
            Chat = new ARDIChatWebSocket();
            if (username != string.Empty)
            {
                Chat.Username = username;
            }
            ARDIChatWebSocket Socket = Chat;
            Socket.onConnected += (s, e) => Connected(Socket.UserID);
            Socket.onGroupsUpdated += (s, e) => GroupsUpdated(Socket);
            Socket.onIncomingMessage += (s, m) => NewTextMessage(m.Content, (uint)m.FromID, m.Private);
            // Shares come back whole as messages, as the binary client hears them; our own come back too, and are left out.
            Socket.onIncomingShare += (s, m) => { if (m.FromID != Socket.UserID) NewTextMessage("SHARE^" + m.Name + "^" + m.Payload, (uint)m.FromID, m.Private); };
            Socket.onDisconnected += (s, e) => { if (Socket == Chat) GroupsUpdated(null); };
            return Chat.Connect(server);
        }

        void GroupsUpdated(ARDIChatWebSocket Socket)
        {
            List<Channel> C = new List<Channel>();
            List<User> U = new List<User>();
            if (Socket != null)
            {
                foreach (ARDIChatWebSocket.ChatGroup G in Socket.Groups)
                {
                    C.Add(new Channel { ID = G.ID, Name = G.Name });
                }
                foreach (ARDIChatWebSocket.ChatUser X in Socket.Users)
                {
                    U.Add(new User { ID = X.ID, Name = X.Name, ChannelID = X.Group.ID });
                }
            }
            Channels = C;
            Users = U;
            ChannelsChanged();
        }

        public override void Disconnect()
        {
            if (Chat != null)
            {
                Chat.Close();
            }
        }

        public override void Update()
        {
        }

        public override bool IsConnected
        {
            get { return Chat != null && Chat.Connected; }
        }

        public override void MoveToChannel(int ID)
        {
            Chat.ChangeChannel(ID);
        }

        public override void AddRoom(string Name)
        {
            Chat.AddChannel(Name);
        }

        public override void SendTextMessage(string S)
        {
            Chat.SendMessageToChannel(S);
        }

        public override void SendTextMessageToUser(string S, int ID)
        {
            Chat.SendMessageToUser(S, ID);
        }

        public override void SendAudio(byte[] buf)
        {
            Debug.Log("The chat socket carries no voice");
        }
    }
}
