// Stand-in for the collaboration server ("collab"), Mumble style. On the TCP port given, the control protocol:
// each packet a 2-byte type, a 4-byte length (both big-endian) and a protobuf message. Whoever authenticates
// is let in. It keeps the channels (the root "General", one under it for each line of the data folder's
// channels.txt, and those that users add) and the users, tells every client of each change, and relays text
// to a channel's users or to the users named. Voice comes tunnelled on the control connection and goes out
// over UDP, from port 1229, where the client's voice link always sends, to the others in the speaker's
// channel whose voice link has registered (a ping packet holding its session).
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using ProtoBuf;

public static class CollabServer
{
    const int VoicePort = 1229;

    [ProtoContract] public class Authenticate { [ProtoMember(1)] public string Username; }
    [ProtoContract] public class ServerSync { [ProtoMember(1)] public uint Session; }
    [ProtoContract] public class ChannelState { [ProtoMember(1)] public uint? ChannelId; [ProtoMember(2)] public uint? Parent; [ProtoMember(3)] public string Name; }
    [ProtoContract] public class UserState { [ProtoMember(1)] public uint? Session; [ProtoMember(3)] public string Name; [ProtoMember(5)] public uint? ChannelId; }
    [ProtoContract] public class UserRemove { [ProtoMember(1)] public uint Session; }
    [ProtoContract] public class TextMessage { [ProtoMember(1)] public uint Actor; [ProtoMember(2)] public List<uint> Session = new(); [ProtoMember(3)] public List<uint> ChannelId = new(); [ProtoMember(5)] public string Message; }
    [ProtoContract] public class UDPTunnel { [ProtoMember(1)] public byte[] Packet; }

    class User { public uint Session; public string Name; public uint Channel; public Stream Stream; public IPEndPoint Voice; }

    static readonly object Lock = new object();
    static readonly List<ChannelState> Channels = new();
    static readonly List<User> Users = new();
    static uint NextSession = 1, NextChannel = 1;
    static UdpClient Voice;

    public static int Run(int port, string data)
    {
        Channels.Add(new ChannelState { ChannelId = 0, Name = "General" });
        string file = Path.Combine(data, "channels.txt");
        if (File.Exists(file))
            foreach (string name in File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l != ""))
                Channels.Add(new ChannelState { ChannelId = NextChannel++, Parent = 0, Name = name });
        Voice = new UdpClient(new IPEndPoint(IPAddress.Loopback, VoicePort));
        Task.Run(RegisterVoice);
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("collab: listening on 127.0.0.1:" + port + " (voice on UDP " + VoicePort + "), channels from " + data);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            Task.Run(() => Serve(client));
        }
    }

    static void Serve(TcpClient client)
    {
        User user = null;
        Stream s = client.GetStream();
        try
        {
            byte[] head = new byte[6];
            while (true)
            {
                s.ReadExactly(head);
                byte[] body = new byte[BinaryPrimitives.ReadInt32BigEndian(head.AsSpan(2))];
                s.ReadExactly(body);
                lock (Lock)
                    switch (BinaryPrimitives.ReadInt16BigEndian(head))
                    {
                        case 2: // Authenticate: the new user hears the channels, the users, then its session
                            user = new User { Session = NextSession++, Name = Read<Authenticate>(body).Username, Stream = s };
                            Users.Add(user);
                            Console.WriteLine("collab: " + user.Name + " joined as session " + user.Session);
                            foreach (ChannelState c in Channels) Send(user, 7, c);
                            foreach (User u in Users) Send(user, 9, State(u));
                            Send(user, 5, new ServerSync { Session = user.Session });
                            Broadcast(9, State(user), user);
                            break;
                        case 9: // UserState: a move to another channel
                            uint? to = Read<UserState>(body).ChannelId;
                            if (Channels.Any(c => c.ChannelId == to))
                            {
                                user.Channel = to.Value;
                                Broadcast(9, new UserState { Session = user.Session, ChannelId = to }, null);
                            }
                            break;
                        case 7: // ChannelState: a new channel
                            ChannelState add = Read<ChannelState>(body);
                            add = new ChannelState { ChannelId = NextChannel++, Parent = add.Parent ?? 0, Name = add.Name };
                            Channels.Add(add);
                            Broadcast(7, add, null);
                            break;
                        case 11: // TextMessage: to the users named and the users of the channels named
                            TextMessage text = Read<TextMessage>(body);
                            text.Actor = user.Session;
                            foreach (User u in Users.Where(u => u != user && (text.Session.Contains(u.Session) || text.ChannelId.Contains(u.Channel))))
                                Send(u, 11, text);
                            break;
                        case 1: // UDPTunnel: voice in as header, sequence, frames; out with the speaker's session after the header
                            byte[] voice = Read<UDPTunnel>(body).Packet;
                            byte[] packet = [voice[0], .. Varint(user.Session), .. voice.AsSpan(1)];
                            foreach (User u in Users.Where(u => u != user && u.Channel == user.Channel && u.Voice != null))
                                Voice.Send(packet, packet.Length, u.Voice);
                            break;
                    }
            }
        }
        catch (IOException) { }
        finally
        {
            client.Close();
            if (user != null)
                lock (Lock)
                {
                    Users.Remove(user);
                    Console.WriteLine("collab: " + user.Name + " left");
                    Broadcast(8, new UserRemove { Session = user.Session }, null);
                }
        }
    }

    static T Read<T>(byte[] body) => Serializer.Deserialize<T>(new MemoryStream(body));

    static UserState State(User u) => new UserState { Session = u.Session, Name = u.Name, ChannelId = u.Channel };

    static void Broadcast(short type, object message, User except)
    {
        foreach (User u in Users.Where(u => u != except)) Send(u, type, message);
    }

    static void Send(User to, short type, object message)
    {
        var body = new MemoryStream();
        Serializer.NonGeneric.Serialize(body, message);
        byte[] head = new byte[6];
        BinaryPrimitives.WriteInt16BigEndian(head, type);
        BinaryPrimitives.WriteInt32BigEndian(head.AsSpan(2), (int)body.Length);
        try
        {
            to.Stream.Write([.. head, .. body.ToArray()]);
        }
        catch (IOException) { } // a client that is gone; its own connection removes it
    }

    // Voice links register with a ping packet: the ping header, then their session.
    static void RegisterVoice()
    {
        while (true)
        {
            IPEndPoint from = null;
            byte[] ping;
            try { ping = Voice.Receive(ref from); }
            catch (SocketException) { continue; }
            if (ping[0] != 1 << 5) continue;
            lock (Lock)
                foreach (User u in Users.Where(u => u.Session == ReadVarint(ping, 1))) u.Voice = from;
        }
    }

    // Mumble's variable-length numbers, in the 1-, 2- and 5-byte forms.
    static byte[] Varint(uint v) => v < 0x80 ? [(byte)v] : v < 0x4000 ? [(byte)(0x80 | v >> 8), (byte)v] : [0xF0, (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v];

    static uint ReadVarint(byte[] b, int i) =>
        (b[i] & 0x80) == 0 ? b[i] : (b[i] & 0x40) == 0 ? (uint)((b[i] & 0x3F) << 8 | b[i + 1]) : BinaryPrimitives.ReadUInt32BigEndian(b.AsSpan(i + 1));
}
