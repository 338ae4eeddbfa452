/*
 * These tests exercise camera feeds at three levels. Scene tests call Build with a --cameras
 * connection string, naming either a local folder of frames from the example data or the vms
 * server that VideoServerProcess runs as a separate process, and then click through the video
 * panel or watch in-world screens. Protocol tests point XProtectServer, XProtectCamera and their
 * sessions at a Peer, which answers each request ending in a blank line with the next scripted
 * bytes and keeps every request for asserts. Webcam tests write registry keys and delete them in
 * finally. Frames are told apart by colour at pixel (15, 6): bluer for Lobby, greener for Loading
 * Bay.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.Win32;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CameraTests : SceneTest
{
    /// <summary>
    /// The tests run from tests/bin/&lt;configuration&gt;/net48, so going up four folders reaches
    /// the folder that holds both tests and stubs.
    /// </summary>
    internal static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
    /// <summary>
    /// Each subfolder here is one camera, such as Lobby, which the local feed tests name directly.
    /// </summary>
    internal static readonly string Data = Path.Combine(Root, "stubs/server/data/vms");
    /// <summary>
    /// Both hives get this key in the webcam tests. DeleteKeys removes its parent folder
    /// afterwards.
    /// </summary>
    const string Key = @"Software\Ixvolix\ARDI-AR";

    [Fact]
    public void LocalFeedPlaysTheFoldersFilesInThePanelUntilCancel()
    {
        // The connection string has three fields: the service (local), the folder of frames, and a
        // rate of 30, which the theory further down shows reaching LocalImageFeed as FPS.
        Build("--cameras", "local;" + Data + "/Lobby;30");
        Run("click Canvas/Toolbar/VideoButton");
        Frames(1);
        Commands.Click(CameraButton("Couldn't Help It"));
        RawImage video = At<RawImage>("Canvas/VideoFeeds/Video");
        // Over 60 frames, every 16-pixel-wide frame is sampled at x = band * 4 + 1, y = 6 for
        // near-white red. For band 1 that is pixel (5, 6). Only bands 0 and 1 may turn up white,
        // and both must, so at least two different frames have played.
        var whiteBands = new HashSet<int>();
        for (int i = 0; i < 60; i++)
        {
            Frames(1);
            Texture2D shown = (Texture2D)video.texture;
            for (int band = 0; band < 4; band++)
                if (shown.width == 16 && shown.GetPixel(band * 4 + 1, 6).r > 0.9f) whiteBands.Add(band);
        }
        Assert.Equal(new[] { 0, 1 }, whiteBands.OrderBy(b => b));
        Assert.Equal("Couldn't Help It", At<Text>("Canvas/VideoFeeds/CameraName").text);
        Assert.Equal(Color.white, video.material.color);
        // Cancel must close the panel and also remove the CameraSystemTexture that fed the video
        // image.
        Commands.Click(CameraButton("Cancel"));
        Frames(1);
        Assert.False(At("Canvas/VideoFeeds").activeSelf);
        Assert.Null(video.GetComponent<CameraSystemTexture>());
    }

    [Fact]
    public void ServerFeedListsTheCamerasSortedAndPlaysTheChosenOneAfterItsStatus()
    {
        using (var server = new VideoServerProcess())
        {
            // The user viewer with this password is accepted by the server; the wrong-password
            // test below shows that a different password gets a 401.
            Build("--cameras", server.Connection("camera-pass"));
            Until(() => CameraSystem.instance.Cameras.Count > 0);
            // The server lists its camera folders in ordinal order, and the client keeps Loading
            // Bay before Lobby.
            Assert.Equal(new[] { "Loading Bay", "Lobby" }, CameraSystem.instance.Cameras);
            Run("click Canvas/Toolbar/VideoButton");
            Frames(1);
            Commands.Click(CameraButton("Lobby"));
            Frames(1);
            // The status text shows Connecting as soon as the camera is chosen. It hides only
            // after the first 16-pixel-wide frame has arrived and another frame has passed.
            Assert.True(At("Canvas/VideoFeeds/Status").activeSelf);
            Assert.Equal("Connecting", At<Text>("Canvas/VideoFeeds/Status").text);
            RawImage video = At<RawImage>("Canvas/VideoFeeds/Video");
            Until(() => video.texture.width == 16);
            Frames(1);
            Assert.False(At("Canvas/VideoFeeds/Status").activeSelf);
            Assert.True(((Texture2D)video.texture).GetPixel(15, 6).b > 0.5f);
        }
    }

    [Theory]
    [InlineData(true, "(401) Unauthorized")]
    [InlineData(false, "Connection refused")]
    public void WrongPasswordOrNoServerLeavesTheListEmptyAndLogsWhy(bool running, string why)
    {
        // When running is false there is no server, and the using block simply holds null.
        using (VideoServerProcess server = running ? new VideoServerProcess() : null)
        {
            // Without a server, a port that nothing listens on gives a refused connection. With
            // the server, the wrong password makes the camera list request fail with 401.
            Build("--cameras", "milestonexp;127.0.0.1:" + (running ? server.Port : AssetServerFixture.FreePort()) + ";viewer;wrong");
            Frames(3);
            Assert.Empty(CameraSystem.instance.Cameras);
            Assert.Contains(why, Log.ToString());
        }
    }

    [Fact]
    public void InWorldScreenPlaysItsCameraShowsItsNameAndSwitches()
    {
        using (var server = new VideoServerProcess())
        {
            Build("--cameras", server.Connection("camera-pass"));
            // The screen starts on the first camera in sorted order, Loading Bay, whose frames are
            // greener than blue at (15, 6).
            MilestoneCameraTexture screen = At<MilestoneCameraTexture>("VideoWall/Screen");
            Func<Texture2D> shown = () => (Texture2D)screen.GetComponent<Renderer>().material.mainTexture;
            Until(() => shown() != null && shown().width == 16);
            Assert.Equal("Loading Bay", At<TextMesh>("VideoWall/Name").text);
            Assert.True(shown().GetPixel(15, 6).g > shown().GetPixel(15, 6).b);
            // The first texture is kept so that the wait below ends only once a different camera's
            // frame is shown.
            Texture2D first = shown();
            // ID 1 selects the second camera, Lobby, and both the texture and the name shown on
            // the wall must follow.
            screen.ID = 1;
            Until(() => shown() != first && shown().width == 16);
            Assert.Equal("Lobby", At<TextMesh>("VideoWall/Name").text);
            Assert.True(shown().GetPixel(15, 6).b > shown().GetPixel(15, 6).g);
        }
    }

    [Fact]
    public void ToolbarOpensOnePanelAtATimeAndShowsVideoFeedsOnlyWithCameras()
    {
        // The video button's image stays disabled until a build with cameras.
        Assert.False(At<Image>("Canvas/Toolbar/VideoButton").enabled);
        Build("--cameras", "local;" + Data + "/Lobby;30");
        Assert.True(At<Image>("Canvas/Toolbar/VideoButton").enabled);
        ToggleSet set = At<ToggleSet>("Canvas/Toolbar");
        // A second panel in the toggle set lets the test check that opening one panel closes the
        // other.
        UITransition other = OtherPanel(set);
        CameraControl video = At<CameraControl>("Canvas/VideoFeeds");
        Run("click Canvas/Toolbar/VideoButton");
        Frames(1);
        Assert.True(video.IsOpen && video.gameObject.activeSelf);
        Assert.False(At("Canvas/VideoFeeds/CameraOptions").activeSelf);
        Assert.True(At("Canvas/VideoFeeds/Closer").activeSelf);
        set.ToggleTo("Other");
        Assert.True(other.IsOpen);
        Assert.False(video.IsOpen);
        // Escape returns true when it has closed an open panel. Once none is open it returns
        // false.
        Assert.True(set.Escape());
        Assert.False(other.IsOpen);
        Assert.False(set.Escape());
        Run("click Canvas/Toolbar/VideoButton");
        // Closer is the panel's own close control, and it must both close the panel and deactivate
        // its object.
        Run("click Canvas/VideoFeeds/Closer");
        Assert.False(video.IsOpen || video.gameObject.activeSelf);
    }

    [Fact]
    public void ToggleToAnUnknownNameClosesEveryPanel()
    {
        Build("--cameras", "local;" + Data + "/Lobby;30");
        ToggleSet set = At<ToggleSet>("Canvas/Toolbar");
        UITransition other = OtherPanel(set);
        set.ToggleTo("Other");
        set.ToggleTo("Video Feeds");
        // No toggle is named Maps, so this last call leaves every panel closed, including the two
        // opened just before it.
        set.ToggleTo("Maps");
        Assert.False(other.IsOpen || At<CameraControl>("Canvas/VideoFeeds").IsOpen);
    }

    [Fact]
    public void ToolbarTintMovesTowardsTheInverseOfTheFramesMeanBrightness()
    {
        Image options = At<Image>("Canvas/Toolbar/OptionsButton");
        // A blank 4 by 4 frame is shown so that GetTexture returns a frame whose pixels the test
        // can overwrite.
        At<ARController>("ARController").ShowFrame(new Texture2D(4, 4).EncodeToPNG());
        Texture2D frame = At<ARController>("ARController").GetTexture();
        foreach (byte grey in new byte[] { 51, 230 })
        {
            // Every pixel is set to one grey. The tint's red should reach 1 - grey / 255: 51 gives
            // 0.8 and 230 gives about 0.098.
            frame.SetPixels32(Enumerable.Repeat(new Color32(grey, grey, grey, 255), frame.width * frame.height).ToArray());
            // The wait runs one frame called with 10 and then ten plain frames. After that the
            // tint must match the target to three decimals, with alpha held at 0.5.
            Frames(1, 10);
            Frames(10);
            Assert.Equal(1 - grey / 255f, options.color.r, 3);
            Assert.Equal(0.5f, options.color.a);
            // The collaboration idle colour and the collaboration button follow the same tint.
            Assert.Equal(options.color, CollabConnection.Instance.IdleColor);
            Assert.Equal(options.color, At<Image>("Canvas/Toolbar/CollabButton").color);
        }
    }

    [Fact]
    public void WebcamChoiceReadsTheMachineKeyFirst()
    {
        try
        {
            // Both hives hold a choice, and the machine key's device 1 wins over the user's device
            // 2.
            SetKey(Registry.LocalMachine, "1");
            SetKey(Registry.CurrentUser, "2");
            Build();
            // The stored resolution 1280 x 720 is turned into -width and -height, and the device
            // number into -devNum.
            Assert.Equal("-device=WinMF -devNum=1 -width=1280 -height=720", At<ARController>("ARController").videoConfigurationWindows0);
            Assert.Contains("Opening video source 0: -device=WinMF -devNum=1 -width=1280 -height=720", Log.ToString());
        }
        finally { DeleteKeys(); }
    }

    [Theory]
    [InlineData("2", "-device=WinMF -devNum=2 -width=1280 -height=720")]
    [InlineData(null, "")]
    public void WebcamChoiceFallsBackToTheUserKeyOrLeavesTheConfiguration(string user, string expected)
    {
        try
        {
            // With no user key either, the video configuration stays empty.
            if (user != null) SetKey(Registry.CurrentUser, user);
            Build();
            Assert.Equal(expected, At<ARController>("ARController").videoConfigurationWindows0);
        }
        finally { DeleteKeys(); }
    }

    [Fact]
    public void SpriteShowsTheFeedsFrames()
    {
        Build("--cameras", "local;" + Data + "/Lobby;30");
        GameObject go = Scene.Panel("Sprite", Scene.Canvas);
        Image image = go.AddComponent<Image>();
        // The sprite component takes its frames from the same local feed that the video panel
        // uses.
        go.AddComponent<CameraSystemSprite>().Feed = CameraSystem.instance.GetFeed("Couldn't Help It");
        Frames(5);
        Assert.Equal(16, image.sprite.texture.width);
        Assert.True(image.sprite.texture.GetPixel(15, 6).b > 0.5f);
    }

    [Theory]
    [InlineData("local;DATA;5", "LocalImageFeed(Folder=DATA, FPS=5)")]
    [InlineData("milestonexp;127.0.0.1:1/vms;viewer;pw", "MilestoneCameras(ServerURL=127.0.0.1:1/vms, Username=viewer, Password=pw")]
    [InlineData("", null)]
    [InlineData("webcam;0", null)]
    public void ConnectionStringPicksTheServiceAndHandsItTheFields(string connection, string service)
    {
        Build("--cameras", connection.Replace("DATA", Data));
        string core = Commands.Dump(Scene.Core);
        if (service != null) Assert.Contains(service.Replace("DATA", Data), core);
        else Assert.False(core.Contains("LocalImageFeed") || core.Contains("MilestoneCameras"));
    }

    [Fact]
    public void CameraListTakesEveryCameraElementSortedWithPortEightyByDefault()
    {
        // Camera elements sit both under site and under cameras. All three count. Mid has no guid
        // or hostname and a port that is not a number.
        string xml = "<?xml version=\"1.0\"?><systeminfo><site><camera cameraid=\"Zeta\"><guid>g1</guid><hostname>h1</hostname><port>9000</port></camera></site>"
            + "<cameras><camera cameraid=\"Alpha\"><guid>g2</guid><hostname>h2</hostname></camera><camera cameraid=\"Mid\"><port>x</port></camera></cameras></systeminfo>";
        using (var peer = new Peer(Ascii("HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nContent-Length: " + xml.Length + "\r\nConnection: close\r\n\r\n" + xml)))
        {
            MilestoneCameras cameras = new GameObject("Cameras").AddComponent<MilestoneCameras>();
            cameras.ServerURL = "127.0.0.1:" + peer.Port;
            cameras.Username = "viewer";
            cameras.Password = "pw";
            Frames(1);
            // Cameras gives the names sorted: Alpha, Mid, Zeta.
            Assert.Equal(new[] { "Alpha", "Mid", "Zeta" }, cameras.Cameras);
            // Server.Cameras keeps document order. A missing guid or hostname comes out empty, and
            // a port that is missing or not a number becomes 80.
            Assert.Equal(new[] { "Zeta g1 h1:9000", "Alpha g2 h2:80", "Mid  :80" }, cameras.Server.Cameras.Select(c => c.Name + " " + c.Guid + " " + c.Host + ":" + c.Port));
            // The list request carries Username and Password as Basic authentication. The Peer
            // keeps each request with its trailing blank line, so the header line still ends in
            // CRLF here.
            Assert.Contains("Authorization: Basic dmlld2VyOnB3\r\n", peer.Requests[0]);
        }
    }

    [Theory]
    [InlineData("Content-length", 3)]
    [InlineData("Content-Length", 1)]
    public void ImageServerFramesAreReadByTheirExactLengthHeader(string lengthHeader, int expected)
    {
        // The first body contains a blank line of its own, so only its length header marks where
        // it ends. The last byte of each body numbers it 1, 2 or 3.
        byte[][] bodies = { new byte[] { 0xFF, 0xD8, 13, 10, 13, 10, 1 }, new byte[] { 0xFF, 0xD8, 2 }, new byte[] { 0xFF, 0xD8, 3 } };
        // Only the third frame always uses the lowercase header. With Content-Length the first two
        // frames are not delivered: expected 1 skips two bodies and keeps the third, while
        // expected 3 keeps all three.
        byte[] frames = Frame(lengthHeader, bodies[0]).Concat(Frame(lengthHeader, bodies[1])).Concat(Frame("Content-length", bodies[2])).ToArray();
        var got = new List<byte[]>();
        using (var peer = new Peer(Ascii("<?xml version=\"1.0\"?><methodresponse><connected>yes</connected></methodresponse>\r\n\r\n"), frames))
        {
            var server = new XProtectServer { Username = "viewer", Password = "pw" };
            XProtectCamSession session = new XProtectCamera { Name = "Door", Guid = "g1", Host = "127.0.0.1", Port = peer.Port, Parent = server }.StartSession();
            session.SetCallback(f => { lock (got) got.Add(f.ImageData); });
            session.StartLive();
            // The wait ends when the frame whose marker is 3 arrives. It is always the last frame
            // sent.
            Until(() => { lock (got) return got.Count > 0 && got.Last()[2] == 3; });
            session.Close();
            Assert.Equal(bodies.Skip(3 - expected), got);
            // The connect call sends the credentials and camera guid and asks for standard JPEG.
            // The live call asks for an initial image.
            Assert.Contains("<methodname>connect</methodname><username>viewer</username><password>pw</password><cameraid>g1</cameraid><alwaysstdjpeg>yes</alwaysstdjpeg>", peer.Requests[0]);
            Assert.Contains("<methodname>live</methodname><sendinitialimage>yes</sendinitialimage>", peer.Requests[1]);
        }
    }

    [Fact]
    public void ScreenWithAnIdPastTheCameraListStartsNothingAndKeepsItsCamera()
    {
        using (var server = new VideoServerProcess())
        {
            Build("--cameras", server.Connection("camera-pass"));
            MilestoneCameraTexture screen = At<MilestoneCameraTexture>("VideoWall/Screen");
            Until(() => screen.Session != null);
            MilestoneCameraTexture spare = GameObject.CreatePrimitive(PrimitiveType.Quad).AddComponent<MilestoneCameraTexture>();
            spare.Master = screen.Master;
            // ID 2 is past the two cameras. The screen must neither fail on the index nor drop
            // Loading Bay, and the spare screen sharing its Master starts no session.
            screen.ID = 2;
            Frames(3);
            Assert.DoesNotContain("OutOfRange", Log.ToString());
            Assert.Null(spare.Session);
            Assert.Equal("Loading Bay", At<TextMesh>("VideoWall/Name").text);
        }
    }

    [Fact]
    public void UnreachableCameraShowsTheFailureAndCancelStillCloses()
    {
        using (var server = new VideoServerProcess())
        {
            Build("--cameras", server.Connection("camera-pass"));
            Until(() => CameraSystem.instance.Cameras.Count > 0);
            // Once the list has loaded, Lobby's port is pointed where nothing listens, so choosing
            // Lobby must fail to connect.
            Scene.Core.GetComponent<MilestoneCameras>().Server.Cameras.First(c => c.Name == "Lobby").Port = AssetServerFixture.FreePort();
            Run("click Canvas/Toolbar/VideoButton");
            Frames(1);
            Commands.Click(CameraButton("Lobby"));
            Frames(2);
            // Two frames are enough for the panel status to show the failure.
            Assert.Equal("Connection Failed", At<Text>("Canvas/VideoFeeds/Status").text);
            // Cancel must still close the panel after a failed session, without a null reference
            // being logged.
            Commands.Click(CameraButton("Cancel"));
            Frames(1);
            Assert.False(At("Canvas/VideoFeeds").activeSelf);
            Assert.DoesNotContain("NullReference", Log.ToString());
        }
    }

    [Fact]
    public void SpriteDestroysTheSpriteOfTheFrameBefore()
    {
        Build("--cameras", "local;" + Data + "/Lobby;30");
        GameObject go = Scene.Panel("Sprite", Scene.Canvas);
        Image image = go.AddComponent<Image>();
        go.AddComponent<CameraSystemSprite>().Feed = CameraSystem.instance.GetFeed("Couldn't Help It");
        Frames(5);
        Sprite before = image.sprite;
        // The wait lasts until the feed has replaced the sprite. The extra frame lets Unity carry
        // out the delayed Destroy, after which the old sprite compares equal to null.
        Until(() => image.sprite != before);
        Frames(1);
        Assert.True(before == null);
    }

    [Fact]
    public void AspectRatioNarrowsAnImageTallerThanThePanel()
    {
        Build("--screen", "1920x1080", "--cameras", "local;" + Data + "/Lobby;30");
        GameObject go = Scene.Panel("Kept", Scene.Canvas);
        go.AddComponent<RawImage>();
        CameraSystemTexture kept = go.AddComponent<CameraSystemTexture>();
        kept.MaintainAspectRatio = true;
        kept.Feed = CameraSystem.instance.GetFeed("Couldn't Help It");
        Frames(5);
        // A 4:3 image at the panel's full height of 1080 is 1440 wide.
        Assert.Equal(new Vector2(240, 0), ((RectTransform)go.transform).offsetMin);
        // At 1920 by 1080 the 1440-wide image leaves 480 pixels, split as 240 on each side. The
        // offsets are therefore (240, 0) and (-240, 0), with no vertical trim.
        Assert.Equal(new Vector2(-240, 0), ((RectTransform)go.transform).offsetMax);
    }

    [Fact]
    public void DomainUserAsksTheServerAtItsAddressForItsToken()
    {
        string soap = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><LoginResponse><LoginResult><Token>TOKEN#abc#</Token></LoginResult></LoginResponse></soap:Body></soap:Envelope>";
        using (var peer = new Peer(Ascii("HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nContent-Length: " + soap.Length + "\r\nConnection: close\r\n\r\n" + soap)))
        {
            // A user name with a domain part makes GetLoginToken post a SOAP login to
            // ServerCommandService.asmx under ServerURL. The token is read out of LoginResult, #
            // characters and all.
            var server = new XProtectServer { ServerURL = "http://127.0.0.1:" + peer.Port, Username = @"SITE\viewer", Password = "pw" };
            server.GetLoginToken();
            Assert.Equal("TOKEN#abc#", server.AuthToken);
            Assert.StartsWith("POST /ServerAPI/ServerCommandService.asmx ", peer.Requests[0]);
        }
    }

    [Fact]
    public void ConnectCarriesTheUserAndPasswordAsGiven()
    {
        using (var peer = new Peer(ConnectReply))
        {
            XProtectCamera camera = Camera(peer.Port);
            camera.Parent.Username = "R&D viewer";
            camera.Parent.Password = "<p&w>";
            // The session is closed right after connect. Only the single request the peer received
            // is inspected.
            camera.StartSession().Close();
            var call = new XmlDocument();
            // The request must parse as XML, and the ampersands and angle brackets must come back
            // unchanged as element text.
            call.LoadXml(peer.Requests[0]);
            Assert.Equal("R&D viewer", call.GetElementsByTagName("username")[0].InnerText);
            Assert.Equal("<p&w>", call.GetElementsByTagName("password")[0].InnerText);
        }
    }

    [Fact]
    public void StatusPackageSetsTheSessionStatusAndTheFrameAfterItIsRead()
    {
        // The status package comes before the first frame. Items with value 1 are joined with " /
        // ". Item 3 has no description but shows as Recording, and item 2 with value 0 is left
        // out.
        byte[] status = Ascii("<?xml version=\"1.0\"?><livepackage><status><statusitem id=\"1\" value=\"1\" description=\"Live feed started\"/>"
            + "<statusitem id=\"2\" value=\"0\"/><statusitem id=\"3\" value=\"1\"/></status></livepackage>\r\n\r\n");
        var got = new List<byte[]>();
        using (var peer = new Peer(ConnectReply, status.Concat(Frame("Content-length", new byte[] { 0xFF, 0xD8, 1 })).ToArray()))
        {
            XProtectCamSession session = Camera(peer.Port).StartSession();
            session.SetCallback(f => { lock (got) got.Add(f.ImageData); });
            session.StartLive();
            Until(() => { lock (got) return got.Count > 0; });
            session.Close();
            Assert.Equal("Live feed started / Recording", session.SessionStatus);
        }
    }

    [Theory]
    [InlineData(null)]
    [InlineData("ImageRes")]
    [InlineData("ImageResponse\r\nContent-length: 9\r\n\r\nJPEG")]
    public void ServerClosingTheConnectionEndsTheSession(string afterLive)
    {
        // There are three ways the server can close: with no answer to connect, after part of a
        // frame header, and partway through a body whose length header promises 9 bytes when only
        // 4 follow.
        byte[][] answers = afterLive == null ? new[] { new byte[0] } : new[] { ConnectReply, Ascii(afterLive) };
        using (var peer = new Peer(true, answers))
        {
            // Starting the session and going live must return within five seconds rather than hang
            // on the closed connection.
            Assert.True(Task.Run(() => { XProtectCamSession s = Camera(peer.Port).StartSession(); if (afterLive != null) s.StartLive(); }).Wait(5000));
            // Each case must end the camera thread and log the EndOfStreamException message.
            Until(() => Log.ToString().Contains("Camera Thread Terminated - " + new EndOfStreamException().Message));
        }
    }

    [Fact]
    public void HistoryRequestsWithinASecondWaitForTheNewestAndItsFrameCarriesItsTimes()
    {
        // This instant is 1700000000000 ms in Unix time, so t plus 1 s appears as 1700000001000 in
        // the request.
        var t = new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc);
        byte[] frame = Ascii("ImageResponse\r\nPrev: 1700000003000\r\nCurrent: 1700000004000\r\nNext: 1700000005000\r\nContent-length: 2\r\n\r\nJP\r\n\r\n");
        var got = new List<DateTime>();
        // The peer answers connect, then writes nothing for the first history request, then sends
        // a frame for the next one.
        using (var peer = new Peer(ConnectReply, new byte[0], frame))
        {
            CameraFeed feed = new MilestoneCameraWrapper(Camera(peer.Port)).GetFeed();
            // Three requests within one second: only the first (t + 1 s) goes out at once, and the
            // two after it are held.
            for (int i = 1; i <= 3; i++) feed.FrameAt(t.AddSeconds(i), null);
            Frames(1, 1.5f);
            // After the pause, the request for t + 4 s goes out as the next and last history
            // request, replacing those held. Its frame reports Prev t + 3 s and Next t + 5 s, and
            // these become the from and to passed to the callback.
            feed.FrameAt(t.AddSeconds(4), (data, from, to) => { lock (got) got.AddRange(new[] { from, to }); });
            Until(() => { lock (got) return got.Count == 2; });
            Assert.Contains("<time>1700000001000</time>", peer.Requests[1]);
            Assert.Contains("<time>1700000004000</time>", peer.Requests[2]);
            Assert.Equal(new[] { t.AddSeconds(3), t.AddSeconds(5) }, got);
            feed.Close();
        }
    }

    /// <summary>
    /// The smallest connect answer the tests use: connected yes, followed by the blank line that
    /// ends a method response.
    /// </summary>
    static readonly byte[] ConnectReply = Ascii("<?xml version=\"1.0\"?><methodresponse><connected>yes</connected></methodresponse>\r\n\r\n");

    static XProtectCamera Camera(int port)
    {
        // The camera's parent server carries only the credentials, with no ServerURL, which is
        // enough for a session on the camera's own host and port.
        return new XProtectCamera { Name = "Door", Guid = "g1", Host = "127.0.0.1", Port = port, Parent = new XProtectServer { Username = "viewer", Password = "pw" } };
    }

    static GameObject CameraButton(string label)
    {
        // The list shows each camera as a Text inside a button, so the label's parent is the
        // button clicked. First throws when no label matches.
        return At("Canvas/VideoFeeds/Cameras/Scroller/Content").GetComponentsInChildren<Text>().First(t => t.text == label).transform.parent.gameObject;
    }

    // A second panel on the toolbar.
    static UITransition OtherPanel(ToggleSet set)
    {
        GameObject panel = Scene.Panel("Other", Scene.Canvas);
        panel.AddComponent<Animator>();
        UITransition other = panel.AddComponent<UITransition>();
        // The toggle entry gets the name Other, so ToggleTo can open it, and its own image under
        // the canvas.
        set.Toggles.Add(new ToggleSet.ToggleButton { UIElement = other, Name = "Other", Img = Scene.Panel("OtherButton", Scene.Canvas).AddComponent<Image>() });
        return other;
    }

    static byte[] Frame(string lengthHeader, byte[] body)
    {
        // This has the same shape as the frames the vms server sends: header lines, a blank line,
        // the body, and a blank line after it.
        return Ascii("ImageResponse\r\nRequestId: 2\r\n" + lengthHeader + ": " + body.Length + "\r\nContent-type: image/jpeg\r\n\r\n").Concat(body).Concat(Ascii("\r\n\r\n")).ToArray();
    }

    static byte[] Ascii(string s) { return Encoding.ASCII.GetBytes(s); }

    static void SetKey(RegistryKey root, string number)
    {
        using (RegistryKey k = root.CreateSubKey(Key))
        {
            // Camera number and resolution are both stored as strings.
            k.SetValue("camerano", number);
            k.SetValue("camerares", "1280 x 720");
        }
    }

    static void DeleteKeys()
    {
        // Passing false means no exception when the key is absent, so this cleanup also runs
        // safely after tests that wrote no key.
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Ixvolix", false);
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Ixvolix", false);
    }
}

/// <summary>The video management server stand-in, run as a process on a free port with the example data.</summary>
sealed class VideoServerProcess : IDisposable
{
    /// <summary>
    /// The port comes from a listener that has already been closed, and the server process then
    /// binds to it.
    /// </summary>
    public readonly int Port = AssetServerFixture.FreePort();
    readonly Process process;

    public VideoServerProcess()
    {
        process = AssetServerFixture.Start("vms", Port, CameraTests.Data);
    }

    /// <summary>
    /// Connection string format: service;host:port;user;password.
    /// </summary>
    public string Connection(string password) { return "milestonexp;127.0.0.1:" + Port + ";viewer;" + password; }

    public void Dispose()
    {
        // The sessions close before the server goes.
        MilestoneCameraTexture[] screens = UnityEngine.Object.FindObjectsOfType<MilestoneCameraTexture>();
        // The screens are collected before Engine.Reset, so their sessions can still be closed
        // after it.
        Engine.Reset();
        foreach (MilestoneCameraTexture screen in screens)
            if (screen.Session != null) screen.Session.Close();
        process.Kill();
        process.WaitForExit();
    }
}

/// <summary>A peer for one connection on a free port: after each request (up to its blank line) it writes the next answer.</summary>
sealed class Peer : IDisposable
{
    /// <summary>
    /// Port 0 lets the system choose the port, and Port reads the chosen one back from the
    /// listener.
    /// </summary>
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    TcpClient client;
    public readonly List<string> Requests = new List<string>();

    public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

    public Peer(params byte[][] answers) : this(false, answers) { }

    /// <summary>With close, the peer closes the connection after its last answer.</summary>
    public Peer(bool close, params byte[][] answers)
    {
        listener.Start();
        // The peer serves exactly one accepted connection. As a background thread it cannot keep
        // the test process running while it waits.
        new Thread(() =>
        {
            client = listener.AcceptTcpClient();
            Stream s = client.GetStream();
            foreach (byte[] answer in answers)
            {
                var request = new StringBuilder();
                // The request is read one byte at a time until a blank line. Unlike the vms
                // server, the peer keeps that blank line in the request it records.
                while (!request.ToString().EndsWith("\r\n\r\n"))
                {
                    int b = s.ReadByte();
                    // If the client closes first, the thread ends and the remaining answers are
                    // never sent.
                    if (b < 0) return;
                    request.Append((char)b);
                }
                lock (Requests) Requests.Add(request.ToString());
                // An empty answer writes nothing, so that request stays unanswered and the next
                // request is read.
                s.Write(answer, 0, answer.Length);
            }
            if (close) client.Close();
        }) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        // client is still null if nothing ever connected.
        if (client != null) client.Close();
        listener.Stop();
    }
}
