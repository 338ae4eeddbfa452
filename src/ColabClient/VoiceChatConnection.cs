using System.Net;
using System.Net.Sockets;

namespace ColabClient
{
    /// <summary>
    /// The voice link to the collaboration server, over UDP to Host:Port. Once the client has its session it
    /// tells the server where to send (a ping packet holding the session); each voice packet that arrives
    /// (header, session, sequence, then Speex frames) goes to the client's NewSpeexData.
    /// </summary>
    public class VoiceChatConnection
    {
        public const byte SpeexHeader = 2 << 5;
        const byte PingHeader = 1 << 5;

        CollabClient Client;
        UdpClient Socket = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
        int RegisteredSession;

        public string Host { get; set; }
        public int Port { get; set; }

        public VoiceChatConnection(CollabClient C)
        {
            Client = C;
        }

        /// <summary>
        /// Called each frame by the connection: registers our session once known, then hands on what arrived.
        /// </summary>
        public void Update()
        {
            if (Socket == null)
            {
                return;
            }
            if (Client.SessionID != 0 && RegisteredSession != Client.SessionID)
            {
                RegisteredSession = Client.SessionID;
                byte[] Session = MumbleNum.getBytes((ulong)RegisteredSession, false);
                byte[] Ping = new byte[1 + Session.Length];
                Ping[0] = PingHeader;
                Session.CopyTo(Ping, 1);
                Socket.Send(Ping, Ping.Length, Host, Port);
            }
            while (Socket.Available > 0)
            {
                IPEndPoint From = null;
                byte[] Packet = Socket.Receive(ref From);
                if (Packet[0] != SpeexHeader)
                {
                    continue;
                }
                ulong Session, Sequence;
                int Offset = 1 + MumbleNum.getValue(Packet, 1, out Session);
                Offset += MumbleNum.getValue(Packet, Offset, out Sequence);
                Client.NewSpeexData(Packet, Offset, Sequence);
            }
        }

        public void Disconnect()
        {
            if (Socket != null)
            {
                Socket.Close();
                Socket = null;
            }
        }
    }
}
