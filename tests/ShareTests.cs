/*
 * Exercises sharing end to end: the app under test signs in as operator, a second client signs in
 * as engineer, and each share travels as a chat message of the form SHARE^command^payload. Tests
 * drive the scene through Run commands and object paths, then use Pump or Frames until the
 * expected state shows. They check what the engineer heard, the chat lines and the share entries.
 * The screenshot tests compare the saved file, the server's copy and the link sent to the group,
 * and one test answers the multipart upload from a raw TCP listener.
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
using ColabClient;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Shares between the start's user (operator) and another user (engineer, a client in the test) against the
/// stand-ins: a site of its own on the shared asset server for each test, whose chat carries the shares unless
/// a test names the binary client and its server. Screenshots go to a pictures folder of the test's own.
/// </summary>
public class ShareTests : TeamTest
{
    public ShareTests(AssetServerFixture asset) : base(asset)
    {
        // Each test gets its own pictures folder, so the screenshot tests can expect exactly one
        // saved file there.
        Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", Path.Combine(Dir, "pictures"));
        // The pin list is static, so clearing it here keeps pins from one test out of the next;
        // the pin-list payload checked later depends on holding only Pump 8.
        PinList.GetPinList().Clear();
    }

    /// <summary>The engineer, connected and taken in, then the start's user, in the same group.</summary>
    CollabClient Connect(string kind = "websocket")
    {
        // The binary transport needs its server running before the peer can connect.
        if (kind == "binary")
            StartCollabServer();
        CollabClient peer = Peer(kind, "engineer");
        // The --collab flag puts the app on the same transport as the peer, on the test's own
        // site.
        Build("--server", "operator:secret@" + asset.Host + "/s/" + site, "--collab", kind);
        // Waits until each side sees the other: the engineer's row in the app's user list, and the
        // operator in the peer's user list.
        Pump(() => At("Canvas/Collaboration/Scroll/List").transform.Find("engineer") != null && peer.Users.Any(u => u.Name == "operator"));
        // Opens the collaboration panel so its list, chat and icon paths can be clicked.
        Run("click Canvas/Toolbar/CollabButton");
        return peer;
    }

    /// <summary>
    /// Single throws when the name is missing or appears twice, so a test fails early if the user
    /// lists have not settled.
    /// </summary>
    static int Id(CollabClient peer, string name) { return peer.Users.Single(u => u.Name == name).ID; }

    /// <summary>
    /// Plain chat lines carry no MessageShareData and are filtered out, so the length counts only
    /// incoming shares.
    /// </summary>
    static MessageShareData[] Entries() { return Collab.TextChat.ChatObjects.Select(g => g.GetComponent<MessageShareData>()).Where(m => m != null).ToArray(); }

    static bool ChatOpen { get { return At("Canvas/Collaboration/Chat").activeSelf; } }

    // The action menu's rows, as they read, and a row's click.
    static string[] Menu() { return At("Canvas/ActionMenu").GetComponentsInChildren<PopupMenuButton>().Select(b => b.GetComponentInChildren<Text>().text).ToArray(); }

    /// <summary>
    /// Matches the row's visible text exactly; Single fails if no row or more than one row has that
    /// text.
    /// </summary>
    static void Choose(string row) { Commands.Click(At("Canvas/ActionMenu").GetComponentsInChildren<PopupMenuButton>().Single(b => b.GetComponentInChildren<Text>().text == row).gameObject); }

    static void ShareWithEngineer(string row)
    {
        Run("click Canvas/Collaboration/Scroll/List/engineer/ShareIcon");
        // One frame lets the action menu build its rows before one is chosen.
        Frames(1);
        Choose(row);
    }

    /// <summary>
    /// The order matters: the menu must list these rows in this order, and the payload test expects
    /// its shares in the same order.
    /// </summary>
    static readonly string[] Handlers = { "Send A URL", "Ask To Join Group", "Share Selected Information", "Share Selected Asset", "Send Pin List",
        "Ask for a Broadcast from user" };

    [Theory]
    [InlineData("binary")]
    [InlineData("websocket")]
    public void AShareChosenForAUserArrivesAsItsActionAndAcceptingRunsItAndClosesTheChat(string kind)
    {
        CollabClient engineer = Connect(kind);
        Run("click Canvas/Collaboration/Scroll/List/engineer/ShareIcon");
        Frames(1);
        Assert.Equal(Handlers.Append("Cancel"), Menu());
        Choose("Ask To Join Group");
        Pump(() => Heard(engineer).Length == 1);
        // The operator starts in General with ID 0; the group message sent later in the next test
        // is heard with no " (private)" ending.
        Assert.Equal("SHARE^JOINGROUP^0|General (private)", Heard(engineer)[0]);
        // The sender's own chat shows the share as a line naming the target and the chosen row.
        Assert.Equal("operator (to engineer): Ask To Join Group", ChatLines().Last());

        int maintenance = engineer.Channels.Single(c => c.Name == "Maintenance").ID;
        // The join payload is the channel ID, a bar, then the group name.
        engineer.SendTextMessageToUser("SHARE^JOINGROUP^" + maintenance + "|Maintenance", Id(engineer, "operator"));
        Pump(() => Entries().Length == 1);
        Assert.Equal("engineer would like you to join the Maintenance group", ChatLines().Last());
        // Accepting a join switches the channel and closes the chat, which the chat button then
        // reopens.
        Run("click Canvas/Collaboration/Chat/Lines/ShareMessage(Clone)/Accept");
        Pump(() => Collab.ChannelID == maintenance);
        Assert.False(ChatOpen);
        Run("click Canvas/Collaboration/Icons/ChatButton");
        Assert.True(ChatOpen);
    }

    [Fact]
    public void EachHandlersShareGoesOutAsItsPayloadAndComesBackToDoItsWork()
    {
        CollabClient engineer = Connect();
        // Makes asset 8 the current selection, so both asset shares carry 8 as their payload.
        MultiTagger.FalseScanID("8");
        PinList.AddPin("Pump 8", "Running", "{0}", "8", "8:83:value", true);
        foreach (string row in Handlers) ShareWithEngineer(row);
        // Expected payloads in Handlers order; the add-pin share carries an empty payload.
        string[] shares = { "SHARE^URL^http://www.google.com.au", "SHARE^JOINGROUP^0|General", "SHARE^SelectAsset^#8", "SHARE^SHOWASSET^8",
            "SHARE^SENDPINLIST^Pump 8,Running,{0},8,8:83:value", "SHARE^ADDPIN^" };
        // A group message sent after the six shares serves as an end marker, so waiting for it
        // means all the shares have been heard.
        Run("call Core CollabConnection.SendTextMessageToGroup done");
        Pump(() => Heard(engineer).Contains("done"));
        Assert.Equal(shares.Select(x => x + " (private)").Append("done"), Heard(engineer));

        // With the list emptied, accepting the pin-list share must rebuild the pin only from the
        // payload.
        PinList.GetPinList().Clear();
        foreach (string share in shares) engineer.SendTextMessageToUser(share, Id(engineer, "operator"));
        Pump(() => Entries().Length == 6);
        // Skips the seven earlier lines: the six outgoing shares and the group message.
        Assert.Equal(new[] { "engineer would like to share a document/web link: ", "engineer would like you to join the General group",
            "engineer would like to show you a specific asset", "engineer would like to show you a specific asset",
            "engineer is asking to send you a list of pins", "engineer wants to send you a new Pin" }, ChatLines().Skip(7));
        var closed = new List<bool>();
        foreach (MessageShareData entry in Entries())
        {
            // Selects asset 3 before each accept, so an asset share has to change the selection
            // back to 8.
            MultiTagger.FalseScanID("3");
            Frames(1);
            entry.AcceptShare();
            Frames(1);
            closed.Add(!ChatOpen);
            // Reopens the chat whether or not the accept closed it, so the next entry starts from
            // the same state.
            Run("click Canvas/Collaboration/Icons/ChatButton");
            // The link is opened with a trailing slash added to the bare host.
            if (entry.ShareData.Handler is ShareURL) Assert.Contains("OpenURL: http://www.google.com.au/", Log.ToString());
            if (entry.ShareData.Handler is ShareJoinGroup) Assert.Equal(0, Collab.ChannelID);
            if (entry.ShareData.Handler is ShareSelectAsset || entry.ShareData.Handler is ShareShowAsset) Assert.Equal("8", MultiTagger.GetCurrentARDIID());
            if (entry.ShareData.Handler is ShareSendPinList)
            {
                Assert.True(At<PinList>("Canvas/Pins").IsOpen);
                Assert.Equal("Pump 8 Running {0} 8 8:83:value", string.Join(" ", PinList.GetPinList().Select(p => p.AssetName + " " + p.Prop + " " + p.Format + " " + p.AssetID + " " + p.Code)));
                Assert.Equal("Pump 8 Running", At<Text>("Canvas/Pins/List/Pin 8:83:value/Name").text);
            }
        }
        // Only join-group, pin-list and add-pin close the chat; opening a link and showing an
        // asset leave it open.
        Assert.Equal(new[] { false, true, false, false, true, true }, closed);
    }

    /// <summary>
    /// Absolute http(s) links open unchanged, a site-relative path gets the server and site
    /// prefixed, a path starting /s/ gets only the server, and other schemes open nothing.
    /// </summary>
    [Theory]
    [InlineData("https://example.com/a?b=1", "https://example.com/a?b=1")]
    [InlineData("/media/manual.pdf", "http://HOST/s/SITE/media/manual.pdf")]
    [InlineData("/s/other/share/x.jpg", "http://HOST/s/other/share/x.jpg")]
    [InlineData("ftp://example.com/a", null)]
    public void ASharedLinkOpensOnlyForHttpAndAPathIsJoinedToTheServer(string payload, string opened)
    {
        Build("--server", "operator:secret@" + asset.Host + "/s/" + site);
        // The link is joined to the server address, so the test waits until the server connection
        // is up.
        Until(() => Scene.Core.GetComponent<ARDIServer>().Connected);
        Run("call Canvas/Collaboration ShareURL.HandleShare " + payload);
        // HOST and SITE in the expected link are swapped for this test's host and site.
        if (opened != null) Assert.Contains("OpenURL: " + opened.Replace("HOST", asset.Host).Replace("SITE", site) + Environment.NewLine, Log.ToString());
        else Assert.DoesNotContain("OpenURL", Log.ToString());
    }

    [Fact]
    public void ARightClickOnAHoveredShareRemovesItAndTheRestMoveUp()
    {
        CollabClient engineer = Connect();
        foreach (string share in new[] { "SHARE^ADDPIN^", "SHARE^URL^http://example.com/" }) engineer.SendTextMessageToUser(share, Id(engineer, "operator"));
        Pump(() => Entries().Length == 2);
        // A right-click with no share hovered removes nothing.
        Run("mousebutton 1");
        Frames(1);
        Assert.Equal(2, Entries().Length);
        // Hovers the first share clone, which is the add-pin entry, so the right-click removes it
        // and leaves only the link.
        Run("call Canvas/Collaboration/Chat/Lines/ShareMessage(Clone) MessageShareData.OnMouseEnterUI");
        Run("mousebutton 1");
        Frames(1);
        Assert.Equal(new[] { "engineer would like to share a document/web link: " }, ChatLines());
        // The remaining entry moves up to the top at y 0.
        Assert.Equal(0, ((RectTransform)Collab.TextChat.ChatObjects[0].transform).anchoredPosition.y);
    }

    [Fact]
    public void TheScreenshotIsSavedWithoutTheIconsThenUploadedAndItsLinkSharedWithTheGroupOnce()
    {
        CollabClient engineer = Connect();
        Run("click Canvas/Collaboration/Icons/ScreenShotButton");
        // Just after the click, the icons, toolbar and both images are hidden so they stay out of
        // the shot; Pump then waits for them to come back.
        Assert.False(At("Canvas/Collaboration/Icons").activeSelf || At("Canvas/Toolbar").activeSelf || Collab.ScreenShotImage.enabled || Collab.CollabButtonImage.enabled);
        Pump(() => Collab.ScreenShotImage.enabled);
        Run("call Core CollabConnection.SendTextMessageToGroup done");
        Pump(() => Heard(engineer).Contains("done"));
        string saved = Directory.GetFiles(Path.Combine(Dir, "pictures", "ARDI AR")).Single();
        // The server's share folder must hold exactly one file, byte-identical to the saved shot.
        string stored = Directory.GetFiles(Path.Combine(asset.Data, site, "share")).Single();
        Assert.EndsWith("_NoUI.jpg", saved);
        Assert.Equal(File.ReadAllBytes(saved), File.ReadAllBytes(stored));
        // Exactly one link share went to the group, with no " (private)" ending, followed by the
        // marker.
        Assert.Equal(new[] { "SHARE^URL^http://" + asset.Host + "/s/" + site + "/share/" + Path.GetFileName(stored), "done" }, Heard(engineer));
        Assert.True(At("Canvas/Collaboration/Icons").activeSelf && At("Canvas/Toolbar").activeSelf && Collab.ScreenShotImage.enabled && Collab.CollabButtonImage.enabled);
    }

    [Fact]
    public void WithoutACollaborationConnectionTheShotIsOnlySaved()
    {
        // With no connection, the shot is saved and the toolbar is restored, but nothing is sent.
        CollabConnection.Instance = null;
        Run("call Canvas/Collaboration/Icons/ScreenShotButton SendScreenButton.SendScreenShot");
        Frames(10);
        Assert.Single(Directory.GetFiles(Path.Combine(Dir, "pictures", "ARDI AR")));
        Assert.True(At("Canvas/Toolbar").activeSelf);
        Assert.DoesNotContain("Sending", Log.ToString());
    }

    [Fact]
    public void TheUploadIsOneMultipartFileAndItsReplyMakesTheLinkOrAFailureNone()
    {
        // The returned link is built from this address's host and port plus the reply's path, so
        // /s/bf is dropped: "ardi.example:80" with "/files/a.jp" gives
        // "ardi.example:80/files/a.jp".
        Scene.Core.GetComponent<CollabConnection>().ARDIServer = "ardi.example:80/s/bf";
        string file = Path.Combine(Dir, "shot.jpg");
        File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
        TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        // Port 0 lets the system choose a free port, which is then read back.
        string url = "127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/s/bf/share/attachfile";
        var requests = new List<string>();
        var answers = new Thread(() =>
        {
            // Serves two uploads in turn: the first gets 200, the second 404.
            foreach (string reply in new[] { "200 OK", "404 Not Found" })
                using (TcpClient c = server.AcceptTcpClient())
                {
                    Stream s = c.GetStream();
                    string head = "";
                    while (!head.EndsWith("\r\n\r\n")) head += (char)s.ReadByte();
                    // Answers an Expect header so the client sends its body; 25 is the byte length
                    // of that status line.
                    if (head.Contains("Expect: 100-continue")) s.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
                    // 15 is the length of "Content-Length:", so the rest of that line is the byte
                    // count of the body to read.
                    byte[] body = new BinaryReader(s).ReadBytes(int.Parse(head.Split('\n').Single(l => l.StartsWith("Content-Length:")).Substring(15).Trim()));
                    requests.Add(head + Encoding.ASCII.GetString(body));
                    // The reply body "/files/a.jp" is exactly 11 bytes, matching the declared
                    // length.
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 " + reply + "\r\nContent-Length: 11\r\nConnection: close\r\n\r\n/files/a.jp");
                    s.Write(answer, 0, answer.Length);
                }
        });
        answers.Start();
        var files = new Dictionary<string, string> { { "upload", file } };
        Assert.Equal("ardi.example:80/files/a.jp", SendScreen.UploadFilesToRemoteUrl(url, files));
        // A 404 reply gives an empty string and logs the failure checked below.
        Assert.Equal("", SendScreen.UploadFilesToRemoteUrl(url, files));
        answers.Join();
        server.Stop();
        Assert.Contains("Unable to upload to server", Log.ToString());

        // The boundary is taken from the Content-Type header, up to the end of that line.
        string boundary = requests[0].Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Split('\r')[0];
        Assert.StartsWith("POST /s/bf/share/attachfile ", requests[0]);
        Assert.Matches("^-{28}[0-9a-f]+$", boundary);
        // The single part names the form field "upload", uses the full local path as the file
        // name, and is followed by the closing boundary.
        Assert.EndsWith("\r\n\r\n\r\n--" + boundary + "\r\nContent-Disposition: form-data; name=\"upload\"; filename=\"" + file + "\"\r\n" +
            "Content-Type: image/jpeg\r\n\r\n\u0001\u0002\u0003\r\n--" + boundary + "--", requests[0]);
    }

    [Fact]
    public void AMessageIsAShareOnlyAsShareCommandPayloadForAKnownCommand()
    {
        Connect();
        // Only SHARE, a known command and a payload make a share; the payload keeps any later
        // carets, and every other message shows as a plain line with the sender's name.
        foreach (string message in new[] { "SHARE^URL^http://h/a^b", "SHARE^NOPE^x", "SHARE^URL", "URL^http://h/", "a^b" })
            Collab.TextMessageArrived(message, Id(Collab.Client, "engineer"), false);
        Frames(1);
        Assert.Equal(new[] { "engineer would like to share a document/web link: ", "engineer: SHARE^NOPE^x", "engineer: SHARE^URL",
            "engineer: URL^http://h/", "engineer: a^b" }, ChatLines());
        Assert.Equal("http://h/a^b", Entries().Single().ShareData.Payload);
    }
}
