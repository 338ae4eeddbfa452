using System;

using UnityEngine;
using ColabClient;

namespace ColabClient
{
    /// <summary>
    /// Collaboration client that forwards room, channel, text and audio requests to a CollabCx
    /// connection.
    /// </summary>
    class BinaryCollabClient : CollabClient
    {
        private CollabCx m_Connection;

        public BinaryCollabClient()
        {

        }
        /// <summary>
        /// Moves the user to another specified channel
        /// </summary>
        public override void MoveToChannel(int ID)
        {
            // A move is sent only when the ID matches a known channel. If two channels share that
            // ID, the move is sent once for each match.
            foreach (Channel C in Channels)
            {
                if (C.ID == ID)
                {
                    m_Connection.MoveUser(ID);
                }
            }
        }

        /// <summary>
        /// Creates a new room
        /// </summary>
        public override void AddRoom(string Name)
        {
            m_Connection.AddRoom(Name);
        }

        /// <summary>
        /// sends a text message to the current channel
        /// </summary>
        public override void SendTextMessage(string S)
        {
            // The sender's channel is found by matching our session id in the user list. If we are
            // not listed, nothing is sent.
            int SelfID = m_Connection.SessionID;

            foreach (User U in Users)
            {
                if (U.ID == SelfID)
                {
                    m_Connection.SendTextMessageToChannel(S, U.ID, U.ChannelID);
                }
            }
        }

        public override void SendTextMessageToUser(string S, int ID)
        {

            int SelfID = m_Connection.SessionID;

            foreach (User U in Users)
            {
                if (U.ID == SelfID)
                {
                    m_Connection.SendTextMessageToUser(S, U.ID, ID);
                }
            }
        }

        /// <summary>
        /// Creates a new incoming voice for a user
        /// </summary>
        /// <returns>A new incoming voice instance for this client type</returns>
        public override IncomingVoice CreateIVoice()
        {
            return new IncomingVoice();
        }

        public override void Connected(int Sess)
        {
            SessionID = Sess;
        }

        public override void NewSpeexData(byte[] buffer, int offset, UInt64 Sequence)
        {
        }

        /// <summary>
        /// property that defines whether a client is connected
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                if (m_Connection == null)
                {
                    return false;
                }
                return m_Connection.Connected;
            }
        }

        /// <summary>
        /// Establishes a connection to a server
        /// </summary>
        /// <param name="server">Server address</param>
        /// <param name="username">Username/Nickname</param>
        /// <param name="password">A password</param>
        /// <returns>True if connection made - else false</returns>
        public override bool Connect(string server, string username, string password)
        {
            UnityEngine.Debug.Log("Establishing BINARY connection to " + server);

            // The connection object is reused, and a live one is dropped before reconnecting.
            if (m_Connection == null)
            {
                m_Connection = new CollabCx();
            }
            else
            {
                if (m_Connection.Connected)
                {
                    m_Connection.Disconnect();
                }
            }

            m_Connection.Username = username;
            m_Connection.Password = password;
            m_Connection.Server = server;



            m_Connection.SetClient(this);

            // Credentials are passed through the properties set above, not through these empty
            // arguments.
            bool Connected = m_Connection.Connect(string.Empty, string.Empty, string.Empty);


            if (Connected)
            {
                VCC = new VoiceChatConnection(this);
                VCC.Host = server;

                // Any port is stripped from the server address, e.g. "host:1000" becomes "host",
                // and voice always uses port 1229.
                string[] HostPort = VCC.Host.Split(':');
                if (HostPort.Length > 1)
                {
                    VCC.Host = HostPort[0];
                }
                VCC.Port = 1229;

            }

            return Connected;
        }

        /// <summary>
        /// Disconnects the client from the server.
        /// </summary>
        public override void Disconnect()
        {
            if (m_Connection != null)
            {
                m_Connection.Disconnect();
            }

        }

        /// <summary>
        /// Synchronous call that must be called by the developer
        /// </summary>
        public override void Update()
        {
            if (m_Connection != null)
            {
                m_Connection.Update();
            }
        }

        /// <summary>
        /// Send an array of Speex encoded audio frames to the server
        /// </summary>
        /// <param name="buf">Encoded speex frames to send</param>
        public override void SendAudio(byte[] buf)
        {
            // Throws if called before Connect has created the connection.
            m_Connection.SendAudio(buf);
        }

        private void Close()
        {
           if(VCC != null)
            {
                VCC.Disconnect();
            }
        }
    }
}
