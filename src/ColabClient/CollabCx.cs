/*
 * Talks to the collaboration server in Mumble's control protocol through a CollabSocket, and
 * mirrors the server's channels and users into the client's lists. SetClient must come first,
 * since Connect, Disconnect, Update and Receive all use the client. Connect clears the client's
 * lists, opens the socket and sends Authenticate. Each Update then drains the packets waiting on
 * the socket, and Receive updates Channels and Users and raises the matching client event for each
 * one. ServerSync sets SessionID, which MoveUser sends as our own session. The Send and Move
 * methods each write one protobuf message, and SendAudio wraps voice in a UDPTunnel message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

using ProtoBuf;
using UnityEngine;

namespace ColabClient
{
    /// <summary>
    /// The connection to the collaboration server: Mumble's control protocol over a CollabSocket, each packet
    /// a 2-byte type and a protobuf message behind a 4-byte big-endian length. It keeps the client's channel
    /// and user lists as the server reports them, and raises the client's events from Update.
    /// </summary>
    public class CollabCx
    {
        /// <summary>
        /// These values are the packet type numbers on the wire. Receive handles only ServerSync,
        /// ChannelState, ChannelRemove, UserState, UserRemove and TextMessage; any other number,
        /// listed here or not, goes to its default case and is skipped.
        /// </summary>
        public enum PacketType : short
        {
            Version = 0, UDPTunnel = 1, Authenticate = 2, Ping = 3, Reject = 4, ServerSync = 5, ChannelRemove = 6,
            ChannelState = 7, UserRemove = 8, UserState = 9, TextMessage = 11
        }

        [ProtoContract]
        public class UDPTunnel
        {
            [ProtoMember(1)] public byte[] Packet;
        }

        [ProtoContract]
        public class Authenticate
        {
            [ProtoMember(1)] public string Username;
            [ProtoMember(2)] public string Password;
        }

        [ProtoContract]
        public class ServerSync
        {
            [ProtoMember(1)] public uint Session;
        }

        [ProtoContract]
        public class ChannelState
        {
            /// <summary>
            /// These are nullable so that a field missing from a message stays null. Receive then
            /// keeps the channel's known name instead of blanking it.
            /// </summary>
            [ProtoMember(1)] public uint? ChannelId;
            [ProtoMember(2)] public uint? Parent;
            [ProtoMember(3)] public string Name;
        }

        [ProtoContract]
        public class ChannelRemove
        {
            [ProtoMember(1)] public uint ChannelId;
        }

        [ProtoContract]
        public class UserState
        {
            /// <summary>
            /// When Name or ChannelId is null the message left it out, and Receive keeps the user's
            /// earlier value for it.
            /// </summary>
            [ProtoMember(1)] public uint? Session;
            [ProtoMember(3)] public string Name;
            [ProtoMember(5)] public uint? ChannelId;
        }

        [ProtoContract]
        public class UserRemove
        {
            [ProtoMember(1)] public uint Session;
        }

        [ProtoContract]
        public class TextMessage
        {
            [ProtoMember(1)] public uint Actor;
            /// <summary>
            /// A message with at least one entry in Session is treated as private by Receive.
            /// </summary>
            [ProtoMember(2)] public List<uint> Session = new List<uint>();
            [ProtoMember(3)] public List<uint> ChannelId = new List<uint>();
            [ProtoMember(5)] public string Message;
        }

        public string Username, Password, Server;

        CollabSocket Socket;
        CollabClient Client;
        /// <summary>
        /// Numbers voice packets. It starts at 0 and goes up by one with each SendAudio call.
        /// </summary>
        ulong AudioSequence;

        public int SessionID { get; private set; }

        public bool Connected
        {
            get { return Socket != null && Socket.IsReady; }
        }

        public void SetClient(CollabClient C)
        {
            Client = C;
        }

        /// <summary>
        /// Connects to Server ("host[:port]", Mumble's port when none is given) and signs in with Username and
        /// Password; the arguments are not used. The server's sync follows, through Update.
        /// </summary>
        public bool Connect(string server, string username, string password)
        {
            // Clearing first keeps channels and users from an earlier connection out of the new
            // server's lists.
            Client.Channels.Clear();
            Client.Users.Clear();
            SessionID = 0;
            string[] HostPort = Server.Split(':');
            try
            {
                Socket = new CollabSocket();
                // For example, "host:1234" gives port 1234 and "host" gives 64738. The first
                // address that DNS returns is the one used.
                Socket.Connect(new IPEndPoint(Dns.GetHostAddresses(HostPort[0])[0], HostPort.Length > 1 ? int.Parse(HostPort[1]) : 64738), Username);
            }
            catch (SocketException e)
            {
                Debug.Log("Collaboration server " + Server + ": " + e.Message);
                return false;
            }
            // The result is that of sending Authenticate; the sign-in is confirmed only when
            // ServerSync later arrives through Update.
            return Socket.SendProto(PacketType.Authenticate, new Authenticate { Username = Username, Password = Password });
        }

        /// <summary>
        /// Closes the connection; the channels and users are gone with it.
        /// </summary>
        public void Disconnect()
        {
            if (Socket != null)
            {
                Socket.Close();
            }
            // After the lists are cleared, only ChannelsChanged is raised; UsersChanged is not.
            Client.Channels.Clear();
            Client.Users.Clear();
            Client.ChannelsChanged();
        }

        /// <summary>
        /// Reads the packets that have arrived and raises the client's events, then the voice that arrived.
        /// </summary>
        public void Update()
        {
            if (!Connected)
            {
                return;
            }
            try
            {
                // Each pass reads one packet type. Receive must then consume that packet's body,
                // by fetching or skipping it, so the next read starts on a packet boundary.
                while (Socket.IsDataAvailable)
                {
                    Receive(Socket.GetNextPacketType());
                }
            }
            catch (IOException)
            {
                // An IOException is taken as the server closing. The return skips the voice update
                // for this frame.
                Debug.Log("The collaboration server closed the connection");
                Disconnect();
                return;
            }
            if (Client.VCC != null)
            {
                Client.VCC.Update();
            }
        }

        void Receive(PacketType Type)
        {
            switch (Type)
            {
                case PacketType.ServerSync:
                    ServerSync Sync;
                    Socket.FetchProto(out Sync);
                    // The client's Connected stores this as its SessionID, and VoiceChatConnection
                    // registers that session over UDP.
                    SessionID = (int)Sync.Session;
                    Client.Connected(SessionID);
                    break;
                case PacketType.ChannelState:
                    ChannelState CS;
                    Socket.FetchProto(out CS);
                    // An unknown channel ID adds a channel and raises ChannelAdded. A known one is
                    // renamed, keeping its old name when the message has none, and raises
                    // ChannelsChanged.
                    CollabClient.Channel C = Client.Channels.Find(x => x.ID == (int)CS.ChannelId);
                    if (C == null)
                    {
                        C = new CollabClient.Channel { ID = (int)CS.ChannelId, Name = CS.Name };
                        Client.Channels.Add(C);
                        Client.ChannelAdded(C);
                    }
                    else
                    {
                        C.Name = CS.Name ?? C.Name;
                        Client.ChannelsChanged();
                    }
                    break;
                case PacketType.ChannelRemove:
                    ChannelRemove CR;
                    Socket.FetchProto(out CR);
                    C = Client.Channels.Find(x => x.ID == (int)CR.ChannelId);
                    if (C != null)
                    {
                        Client.Channels.Remove(C);
                        Client.ChannelRemoved(C);
                    }
                    break;
                case PacketType.UserState:
                    UserState US;
                    Socket.FetchProto(out US);
                    CollabClient.User U = Client.Users.Find(x => x.ID == (int)US.Session);
                    // Whether the user is new is noted before the fields are filled, so that
                    // UserAdded or UserStateChanged sees the complete user.
                    bool Added = U == null;
                    if (Added)
                    {
                        U = new CollabClient.User { ID = (int)US.Session };
                        Client.Users.Add(U);
                    }
                    U.Name = US.Name ?? U.Name;
                    // A missing ChannelId keeps the current channel; a new user's current channel
                    // is 0.
                    U.ChannelID = (int)(US.ChannelId ?? (uint)U.ChannelID);
                    if (Added)
                    {
                        Client.UserAdded(U);
                    }
                    else
                    {
                        Client.UserStateChanged(U);
                    }
                    break;
                case PacketType.UserRemove:
                    UserRemove UR;
                    Socket.FetchProto(out UR);
                    U = Client.Users.Find(x => x.ID == (int)UR.Session);
                    if (U != null)
                    {
                        Client.Users.Remove(U);
                        Client.UserRemoved(U);
                    }
                    break;
                case PacketType.TextMessage:
                    TextMessage TM;
                    Socket.FetchProto(out TM);
                    // TM.Actor is the sender's session. A non-empty Session list means the message
                    // went to users, so it counts as private.
                    Client.NewTextMessage(TM.Message, TM.Actor, TM.Session.Count > 0);
                    break;
                default:
                    // Skipping the body of an unhandled packet keeps the stream in step for the
                    // next GetNextPacketType.
                    Socket.SkipProto();
                    break;
            }
        }

        public void MoveUser(int Channel)
        {
            // SessionID is 0 until ServerSync arrives, so before then this names session 0.
            Socket.SendProto(PacketType.UserState, new UserState { Session = (uint)SessionID, ChannelId = (uint)Channel });
        }

        public void AddRoom(string Name)
        {
            // No ChannelId is set, and Parent 0 places the new channel under the channel with ID
            // 0.
            Socket.SendProto(PacketType.ChannelState, new ChannelState { Parent = 0, Name = Name });
        }

        public void SendTextMessageToChannel(string Msg, int Actor, int Channel)
        {
            TextMessage TM = new TextMessage { Actor = (uint)Actor, Message = Msg };
            TM.ChannelId.Add((uint)Channel);
            Socket.SendProto(PacketType.TextMessage, TM);
        }

        public void SendTextMessageToUser(string Msg, int Actor, int Target)
        {
            TextMessage TM = new TextMessage { Actor = (uint)Actor, Message = Msg };
            TM.Session.Add((uint)Target);
            Socket.SendProto(PacketType.TextMessage, TM);
        }

        /// <summary>
        /// Sends Speex frames as a voice packet (a Speex header and a sequence number before the frames),
        /// tunnelled through the control connection; the server hands it on to the others in our channel.
        /// </summary>
        public void SendAudio(byte[] Frames)
        {
            // The post-increment makes the first packet use sequence 0. The packet is one header
            // byte, then the sequence bytes, then the frames: 5 sequence bytes and 40 frame bytes
            // give 46.
            byte[] Seq = MumbleNum.getBytes(AudioSequence++, false);
            byte[] Packet = new byte[1 + Seq.Length + Frames.Length];
            Packet[0] = VoiceChatConnection.SpeexHeader;
            Seq.CopyTo(Packet, 1);
            Frames.CopyTo(Packet, 1 + Seq.Length);
            Socket.SendProto(PacketType.UDPTunnel, new UDPTunnel { Packet = Packet });
        }
    }
}
