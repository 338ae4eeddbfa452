/*
 * Drives the collaboration panel end to end. Each test starts the client through Build with a
 * server address and a collab kind, binary or websocket. Other users join as CollabClient peers,
 * and the test waits with Pump or Until for the list rows and chat lines to settle before
 * asserting. Two binary tests accept the client's TCP connection themselves and write and read
 * packets built by Frame and parsed by ReadFrame, so the wire format is checked byte for byte.
 * CollabProtocolTests checks the number encoding and the chat socket's XML channel tree directly,
 * with no server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using ColabClient;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The collaboration panel against the stand-ins: for each test a site of its own on the shared asset server,
/// naming a collaboration server of its own, and other users as clients in the test.
/// </summary>
public class CollabTests : TeamTest
{
    /// <summary>
    /// xUnit creates a new instance for every test, so StartCollabServer runs before each one,
    /// including the tests that then connect somewhere else.
    /// </summary>
    public CollabTests(AssetServerFixture asset) : base(asset)
    {
        StartCollabServer();
    }

    /// <summary>
    /// Always signs in as operator:secret. With no server given it targets this test's site on the
    /// shared fixture, such as host/s/&lt;site&gt;. A caller can instead pass a host and path
    /// without credentials to reach a private fixture, since the credentials are always prefixed
    /// here.
    /// </summary>
    void Connect(string kind, string server = null)
    {
        Build("--server", "operator:secret@" + (server ?? asset.Host + "/s/" + site), "--collab", kind);
    }

    // The list's rows, named as the groups and users they show.
    static string[] Rows()
    {
        // Rows come in child order, and the tests depend on that order: each group is followed by
        // the users in it, such as General, engineer, operator, Maintenance.
        Transform list = At("Canvas/Collaboration/Scroll/List").transform;
        return Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).name).ToArray();
    }


    /// <summary>
    /// Besides the rows, checks that the client reports the address without the operator:secret
    /// prefix. The message and share icons are hidden on the operator's own row, while the message
    /// icon shows on another user's row.
    /// </summary>
    [Theory]
    [InlineData("binary")]
    [InlineData("websocket")]
    public void OnceTheAssetServerConnectsTheListShowsTheGroupsAndUsers(string kind)
    {
        Peer(kind, "engineer");
        Connect(kind);
        Pump(() => Rows().SequenceEqual(new[] { "General", "engineer", "operator", "Maintenance" }));
        Assert.Contains("Log: Connected to the collaboration server", Log.ToString());
        Assert.Equal(asset.Host + "/s/" + site, Collab.ARDIServer);
        Assert.False(At("Canvas/Collaboration/Scroll/List/operator/MessageIcon").activeSelf);
        Assert.False(At("Canvas/Collaboration/Scroll/List/operator/ShareIcon").activeSelf);
        Assert.True(At("Canvas/Collaboration/Scroll/List/engineer/MessageIcon").activeSelf);
        Assert.Equal("engineer", At<Text>("Canvas/Collaboration/Scroll/List/engineer/Label").text);
    }

    /// <summary>
    /// The peer's message arrives while the panel is closed and tints the toolbar button orange;
    /// opening the panel restores IdleColor after one frame. The three sends take three routes:
    /// Send goes to the group, the engineer row's message icon sends privately, and a direct method
    /// call goes to the group. The viewer hears the two group messages besides the engineer's own,
    /// and each chat line sits 30 units below the one before it.
    /// </summary>
    [Theory]
    [InlineData("binary")]
    [InlineData("websocket")]
    public void MessagesGoToTheGroupOrPrivatelyToOneUser(string kind)
    {
        CollabClient engineer = Peer(kind, "engineer"), viewer = Peer(kind, "viewer");
        Connect(kind);
        Pump(() => Rows().Length == 5);

        engineer.SendTextMessage("hi ann");
        Pump(() => ChatLines().SequenceEqual(new[] { "engineer: hi ann" }));
        Assert.Equal(new Color(1, 0.6f, 0, 1), Collab.CollabButtonImage.color);
        Run("click Canvas/Toolbar/CollabButton");
        Frames(1);
        Assert.Equal(Collab.IdleColor, Collab.CollabButtonImage.color);

        Run("type Canvas/Collaboration/Chat/Entry \"hello all\"");
        Run("click Canvas/Collaboration/Chat/Send");
        // Sending clears the entry, so the next type command starts from empty text.
        Assert.Equal("", At<InputField>("Canvas/Collaboration/Chat/Entry").text);
        Run("type Canvas/Collaboration/Chat/Entry \"just you\"");
        Run("click Canvas/Collaboration/Scroll/List/engineer/MessageIcon");
        Run("call Core CollabConnection.SendTextMessageToGroup bye");
        // Waits on both peers' counts, since each peer receives on its own connection with no
        // fixed timing.
        Pump(() => Heard(viewer).Length == 3 && Heard(engineer).Length == 3);
        Assert.Equal(new[] { "hello all", "just you (private)", "bye" }, Heard(engineer));
        Assert.Equal(new[] { "hi ann", "hello all", "bye" }, Heard(viewer));
        Assert.Equal(new[] { "engineer: hi ann", "operator: hello all", "operator (to engineer): just you", "operator: bye" }, ChatLines());
        Assert.Equal(new[] { 0f, -30f, -60f, -90f }, Collab.TextChat.ChatObjects.Select(g => ((RectTransform)g.transform).anchoredPosition.y));
    }

    /// <summary>
    /// The new group is added after the existing groups. Clicking its row joins it, after which
    /// operator's row moves below Night Shift. The group's ID is read from the engineer's channel
    /// list, because the test has no other source for it, and is then compared with the operator's
    /// ChannelID as the peer sees it.
    /// </summary>
    [Theory]
    [InlineData("binary")]
    [InlineData("websocket")]
    public void TheGroupButtonAddsAGroupAndJoiningMovesTheUser(string kind)
    {
        CollabClient engineer = Peer(kind, "engineer");
        Connect(kind);
        Pump(() => Rows().Length == 4);
        Run("click Canvas/Toolbar/CollabButton");
        Run("click Canvas/Collaboration/Icons/GroupButton");
        Assert.Equal("Enter a new Group Name:", At<Text>("Canvas/TextEntryPopup/Panel/Heading").text);
        Run("type Canvas/TextEntryPopup/Panel/EntryField \"Night Shift\"");
        Run("click Canvas/TextEntryPopup/Panel/OK");
        Pump(() => Rows().SequenceEqual(new[] { "General", "engineer", "operator", "Maintenance", "Night Shift" }));
        int night = engineer.Channels.Single(c => c.Name == "Night Shift").ID;

        Run("click \"Canvas/Collaboration/Scroll/List/Night Shift\"");
        Pump(() => Rows().SequenceEqual(new[] { "General", "engineer", "Maintenance", "Night Shift", "operator" })
            && engineer.Users.Single(u => u.Name == "operator").ChannelID == night);
        Assert.Equal(night, Collab.ChannelID);
        Assert.Equal("Night Shift", Collab.ChannelName());
    }

    /// <summary>
    /// SendAudio repeats inside the Pump, so frames keep arriving until the Main Camera has an
    /// AudioSource. The clip it plays loops, and the log records 32 bytes written for each 64-byte
    /// send.
    /// </summary>
    [Fact]
    public void VoiceFromAnotherUserPlaysOnTheMainCamera()
    {
        CollabClient engineer = Peer("binary", "engineer");
        Connect("binary");
        Pump(() => Rows().Length == 4);
        byte[] frames = new byte[64];
        AudioSource source = null;
        Pump(() =>
        {
            engineer.SendAudio(frames);
            return (source = At<AudioSource>("Main Camera")) != null;
        });
        Assert.True(source.isPlaying && source.loop);
        Assert.Equal("Incoming Audio", source.clip.name);
        Assert.Equal(441000, source.clip.samples);
        Assert.Contains("Log: Writing out a total of 32 bytes to the audio sample.", Log.ToString());
    }

    /// <summary>
    /// For websocket no peer joins, so only three rows are expected, and the audio is pushed
    /// straight into the client's NewSpeexData. Each stored sample is its 16-bit value divided by
    /// 32767, so -32767 becomes exactly -1f and 16384 becomes about 0.50002.
    /// </summary>
    [Theory]
    [InlineData("binary")]
    [InlineData("websocket")]
    public void IncomingVoiceIsWrittenToTheClipAsItsSamplesAtTheDecodersRate(string kind)
    {
        byte[] frames = { 0x00, 0x40, 0x01, 0x80, 0xCC, 0x0C }; // the samples 16384, -32767 and 3276 to the stand-in decoder
        CollabClient engineer = kind == "binary" ? Peer(kind, "engineer") : null;
        Connect(kind);
        Pump(() => Rows().Length == (kind == "binary" ? 4 : 3));
        AudioSource source = null;
        Pump(() =>
        {
            if (engineer != null) engineer.SendAudio(frames); else Collab.Client.NewSpeexData(frames, 0, 0);
            return (source = At<AudioSource>("Main Camera")) != null;
        });
        // The clip's non-public data field is read by reflection because the assertion needs the
        // sample values the client wrote, not just the clip's length.
        float[] samples = (float[])typeof(AudioClip).GetField("data", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(source.clip);
        Assert.Equal(new[] { 16384 / 32767f, -1f, 3276 / 32767f }, samples.Take(3));
        Assert.Equal(32000, source.clip.frequency);
    }

    /// <summary>
    /// A private fixture is used so that disposing it drops only this test's chat socket. After the
    /// drop, sending, joining and adding a group must all return without throwing, and Send still
    /// clears the entry.
    /// </summary>
    [Fact]
    public void AfterTheChatSocketDropsWhatIsSentGoesNowhere()
    {
        AssetServerFixture own = new AssetServerFixture();
        Connect("websocket", own.Host + "/s/plant");
        Pump(() => Rows().Contains("operator"));
        own.Dispose();
        Pump(() => Rows().Length == 0 && !Collab.Client.IsConnected);
        Run("click Canvas/Toolbar/CollabButton");
        Run("type Canvas/Collaboration/Chat/Entry \"anyone there?\"");
        Run("click Canvas/Collaboration/Chat/Send");
        Run("call Core CollabConnection.JoinGroup 0");
        Run("call - CollabConnection.AddGroup Spare");
        Assert.Equal("", At<InputField>("Canvas/Collaboration/Chat/Entry").text);
    }

    /// <summary>
    /// The binary client is cut off through collab.Kill, and the websocket client by disposing its
    /// private fixture. Either way every row goes and IsConnected turns false.
    /// </summary>
    [Theory]
    [InlineData("binary")]
    [InlineData("websocket")]
    public void ADroppedConnectionEmptiesTheList(string kind)
    {
        AssetServerFixture own = kind == "binary" ? null : new AssetServerFixture();
        Connect(kind, own == null ? null : own.Host + "/s/plant");
        Pump(() => Rows().Contains("operator"));
        if (own == null) collab.Kill(); else own.Dispose();
        Pump(() => Rows().Length == 0);
        Assert.False(Collab.Client.IsConnected);
    }

    /// <summary>
    /// Builds one packet: a big-endian 16-bit type, two zero bytes, a big-endian 16-bit body
    /// length, then the body. Strings become UTF-8, and every other item becomes one byte through
    /// Convert.ToByte, which throws above 255. For example, Frame(11, 8, 5) has a two-byte body and
    /// gives 00 0B 00 00 00 02 08 05.
    /// </summary>
    static byte[] Frame(short type, params object[] body)
    {
        byte[] b = body.SelectMany(x => x is string ? Encoding.UTF8.GetBytes((string)x) : new[] { Convert.ToByte(x) }).ToArray();
        // The two zero bytes mean only bodies under 65536 bytes can be built here. The large
        // packet in the skipping test writes its own 32-bit length across bytes 2 to 5.
        return new byte[] { (byte)(type >> 8), (byte)type, 0, 0, (byte)(b.Length >> 8), (byte)b.Length }.Concat(b).ToArray();
    }

    // A listener on a free port stands in for the collaboration server; the binary client connects to it.
    TcpListener Listen()
    {
        // Port 0 lets the system pick a free port. The site gets that port before Connect, so the
        // binary client dials this listener. Until waits for its pending connection, so the
        // caller's AcceptTcpClient returns at once.
        TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        Site(((IPEndPoint)server.LocalEndpoint).Port);
        Connect("binary");
        Until(() => server.Pending());
        return server;
    }

    static byte[] ReadFrame(Stream s)
    {
        // The reader is never disposed, because disposing a BinaryReader closes the network stream
        // the test keeps using. ReadFrame reads six header bytes, then as many body bytes as bytes
        // 4 and 5 give, so it handles bodies under 65536 only.
        var reader = new BinaryReader(s);
        byte[] head = reader.ReadBytes(6);
        return head.Concat(reader.ReadBytes(head[4] << 8 | head[5])).ToArray();
    }

    /// <summary>
    /// The first packet the client sends must carry the user and password from the address. After
    /// the server's packets, the list shows Bob under Maint and operator under General, and Bob's
    /// two messages show as a group line and a private one. The client's own sends are then
    /// compared with packets built here, and the last two server packets take Bob and Maint out of
    /// the list.
    /// </summary>
    [Fact]
    public void PacketsAreFramedBothWaysAndTheServersEventsShowInTheListAndChat()
    {
        TcpListener server = Listen();
        using (TcpClient client = server.AcceptTcpClient())
        {
            Stream s = client.GetStream();
            // The login body is 1+1+8+1+1+6 = 18 bytes, so the expected header is 00 02 00 00 00
            // 12.
            Assert.Equal(Frame(2, 0x0A, 8, "operator", 0x12, 6, "secret"), ReadFrame(s));
            foreach (byte[] f in new[] { Frame(7, 8, 0, 0x1A, 7, "General"), Frame(7, 8, 3, 0x1A, 5, "Maint"), Frame(9, 8, 5, 0x1A, 3, "Bob", 0x28, 3),
                Frame(9, 8, 7, 0x1A, 8, "operator", 0x28, 0), Frame(5, 8, 7), Frame(11, 8, 5, 0x18, 0, 0x2A, 2, "hi"), Frame(11, 8, 5, 0x10, 7, 0x2A, 4, "psst") })
                s.Write(f, 0, f.Length);
            Until(() => Rows().SequenceEqual(new[] { "General", "operator", "Maint", "Bob" }) && ChatLines().Length == 2);
            Assert.Equal(new[] { "Bob: hi", "Bob (private): psst" }, ChatLines());

            Run("call Core CollabConnection.SendTextMessageToGroup yo");
            Assert.Equal(Frame(11, 8, 7, 0x18, 0, 0x2A, 2, "yo"), ReadFrame(s));
            Run("type Canvas/Collaboration/Chat/Entry ok");
            // MessageUser on Bob's row sends the text typed into the chat entry privately to Bob,
            // whose number in these packets is 5.
            Run("call Canvas/Collaboration/Scroll/List/Bob CollabContactUI.MessageUser");
            Assert.Equal(Frame(11, 8, 7, 0x10, 5, 0x2A, 2, "ok"), ReadFrame(s));
            Run("call Core CollabConnection.JoinGroup 3");
            Assert.Equal(Frame(9, 8, 7, 0x28, 3), ReadFrame(s));

            // After these two packets only General and operator remain, so between them they
            // remove the user Bob and the group Maint.
            foreach (byte[] f in new[] { Frame(8, 8, 5), Frame(6, 8, 3) }) s.Write(f, 0, f.Length);
            Until(() => Rows().SequenceEqual(new[] { "General", "operator" }));
        }
        server.Stop();
    }

    /// <summary>
    /// The client must skip packets it does not handle without losing its place. The first of these
    /// arrives split over two writes, and the second declares a body of 1,250,000 bytes. Only the
    /// chat packet after them shows, as User 5, because no user with that number was ever
    /// announced.
    /// </summary>
    [Fact]
    public void PacketsThatAreNotReadAreSkippedWholeWhenTheyComeInPiecesOrAreLarge()
    {
        TcpListener server = Listen();
        using (TcpClient client = server.AcceptTcpClient())
        {
            Stream s = client.GetStream();
            ReadFrame(s);
            // Frame gives this packet 10 bytes in all, so writing 8 now leaves its last two body
            // bytes for the delayed write.
            byte[] codec = Frame(21, 8, 1, 0x10, 2);
            byte[] large = new byte[6 + 1250000];
            // Type 24 goes in byte 1. Bytes 2 to 5 then hold the length as a big-endian 32-bit
            // value, and the body stays all zeros.
            large[1] = 24;
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(1250000)).CopyTo(large, 2);
            // The delayed write carries the rest of the split packet, the whole large packet and a
            // chat packet. The client stays in step only if it skips each packet by its declared
            // length.
            byte[] rest = codec.Skip(8).Concat(large).Concat(Frame(11, 8, 5, 0x18, 0, 0x2A, 2, "hi")).ToArray();
            s.Write(codec, 0, 8);
            // The rest comes later, while the client reads, and then the server closes, so a client out of step ends.
            System.Threading.Tasks.Task.Run(() =>
            {
                System.Threading.Thread.Sleep(500);
                s.Write(rest, 0, rest.Length);
                client.Client.Shutdown(SocketShutdown.Send);
            });
            Until(() => ChatLines().Length == 1);
            Assert.Equal(new[] { "User 5: hi" }, ChatLines());
        }
        server.Stop();
    }
}

/// <summary>The rules of the wire formats that need no server.</summary>
public class CollabProtocolTests
{
    /// <summary>
    /// Decoding starts at offset 2, past the first two bytes, and the first byte's leading bits
    /// choose the width. 0x09 is a one-byte value. 0x81 keeps six bits and adds one byte, giving
    /// 0x0102 in 2. 0xC1 keeps five bits and adds two, giving 0x12345 in 3. 0xE1 keeps four bits
    /// and adds three. 0xF0 takes the next four bytes and 0xF4 the next eight, and the returned
    /// count is the number of bytes consumed.
    /// </summary>
    [Theory]
    [InlineData(new byte[] { 0x40, 0x05, 0x09 }, 9ul, 1)]
    [InlineData(new byte[] { 0x40, 0x05, 0x81, 0x02 }, 0x102ul, 2)]
    [InlineData(new byte[] { 0x40, 0x05, 0xF0, 0x12, 0x34, 0x56, 0x78 }, 0x12345678ul, 5)]
    [InlineData(new byte[] { 0x40, 0x05, 0xF4, 0, 0, 0, 0x12, 0x34, 0x56, 0x78, 0x9A }, 0x123456789Aul, 9)]
    [InlineData(new byte[] { 0x40, 0x05, 0xC1, 0x23, 0x45 }, 0x12345ul, 3)]
    [InlineData(new byte[] { 0x40, 0x05, 0xE1, 0x23, 0x45, 0x67 }, 0x1234567ul, 4)]
    public void AVoicePacketsSequenceIsReadAfterItsSession(byte[] packet, ulong sequence, int length)
    {
        ulong value;
        Assert.Equal(length, MumbleNum.getValue(packet, 2, out value));
        Assert.Equal(sequence, value);
    }

    /// <summary>
    /// Both expected values use the prefix form with the full big-endian value after it: 0x4000 as
    /// 0xF0 plus four bytes, and 0x123456789A as 0xF4 plus eight.
    /// </summary>
    [Theory]
    [InlineData(0x4000ul, new byte[] { 0xF0, 0, 0, 0x40, 0 })]
    [InlineData(0x123456789Aul, new byte[] { 0xF4, 0, 0, 0, 0x12, 0x34, 0x56, 0x78, 0x9A })]
    public void LargeNumbersAreWrittenWithTheirValue(ulong value, byte[] bytes)
    {
        Assert.Equal(bytes, MumbleNum.getBytes(value, false));
    }

    /// <summary>
    /// The handler is private, so it is found and invoked by reflection with a null sender, once
    /// with the login reply and once with the channel list. A root group General with ID 0 comes
    /// before the XML's channels. Nested c elements become child groups, and each u element joins
    /// its enclosing group, so Carl at the top level joins General. The group holding user 12 from
    /// the login becomes Channel.
    /// </summary>
    [Fact]
    public void TheChatSocketsChannelTreeNestsGroupsUnderGeneralAndFindsOurOwn()
    {
        var chat = new ARDIChatWebSocket();
        MethodInfo receive = typeof(ARDIChatWebSocket).GetMethod("Socket_MessageReceived", BindingFlags.NonPublic | BindingFlags.Instance);
        foreach (string xml in new[] { "<loginresponse><user>12</user><session>345</session></loginresponse>",
            "<channels><c type='channel' name='Maint' id='3'><c type='channel' name='Pumps' id='4'><u type='user' name='Alice' id='12'/></c>" +
            "<u type='user' name='Bob' id='7'/></c><u type='user' name='Carl' id='9'/></channels>" })
            receive.Invoke(chat, new object[] { null, new WebSocket4Net.MessageReceivedEventArgs(xml) });
        // General has no parent, so Parent?.Name yields null and its entry ends in a space.
        Assert.Equal(new[] { "General 0 ", "Maint 3 General", "Pumps 4 Maint" }, chat.Groups.Select(g => g.Name + " " + g.ID + " " + g.Parent?.Name));
        Assert.Equal(new[] { "Alice Pumps", "Bob Maint", "Carl General" }, chat.Users.Select(u => u.Name + " " + u.Group.Name));
        Assert.Equal("Pumps", chat.Channel.Name);
        Assert.Equal(12, chat.UserID);
    }
}
