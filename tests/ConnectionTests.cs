/*
 * Exercises how ARDIServer connects to an asset server and how the connection UI reports the
 * result. Tests either call Server.Connect directly or drive the dialogs with Run commands, then
 * wait until the status leaves connecting. They check the status text, which dialogs are open, and
 * what is saved in PlayerPrefs, where ServerNameCount counts the entries stored as AddressList0,
 * AddressList1 and so on. Failures come from a free port, a local HttpListener, wrong credentials
 * or the fixture's old site.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Status = ARDIServer.ConnectionStatus;

public class ConnectionTests : SceneTest, IClassFixture<AssetServerFixture>
{
    readonly string host;
    readonly string plant;
    readonly string data;
    /// <summary>
    /// Tint for a field a failure is blamed on; the other fields stay white.
    /// </summary>
    static readonly Color Pink = new Color(1, 0.6f, 0.6f, 1);

    public ConnectionTests(AssetServerFixture asset)
    {
        host = asset.Host;
        data = asset.Data;
        // Address for the site that needs credentials, with user and password before the host in
        // the form Connect parses.
        plant = "operator:secret@" + host + "/s/plant";
    }

    static ARDIServer Server { get { return Scene.Core.GetComponent<ARDIServer>(); } }

    static string StatusText { get { return At<Text>("Canvas/ConnectionDetails/Status").text; } }

    /// <summary>
    /// Returns once the connection has left connecting, whether it connected or failed, so callers
    /// can assert the final state straight after.
    /// </summary>
    static void Connect(string url, bool demo = false)
    {
        Server.Connect(url, demo);
        Until(() => Server.Connection != Status.connecting);
    }

    static string[] Labels(string list)
    {
        // Lists the text of the first child of each active row, in order. Inactive children are
        // skipped, so positions here differ from GetChild indices.
        Transform t = At(list).transform;
        return Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).gameObject).Where(g => g.activeSelf)
            .Select(g => g.transform.GetChild(0).GetComponent<Text>().text).ToArray();
    }

    /// <summary>
    /// Both dialogs close as soon as Connect is clicked, before the connection completes. The
    /// address is saved with its credentials as entry 0, while the log shows the validated address
    /// and never the password.
    /// </summary>
    [Fact]
    public void AddingAServerConnectsSavesItClosesBothDialogsAndLogsNoPassword()
    {
        Run("click Canvas/ConnectionDetails/ListButton");
        Run("click Canvas/ServerBrowser/AddButton");
        Assert.Equal("Add An ARDI Server", At<Text>("Canvas/ServerCreator/TitleBar").text);
        Run("type Canvas/ServerCreator/URLField " + host + "/s/plant");
        Run("type Canvas/ServerCreator/UserField operator");
        Run("type Canvas/ServerCreator/PasswordField secret");
        Run("click Canvas/ServerCreator/ConnectButton");
        Assert.False(At<ServerCreator>("Canvas/ServerCreator").IsOpen);
        Assert.False(At<ServerBrowser>("Canvas/ServerBrowser").IsOpen);
        Until(() => Server.Connected);
        Assert.Equal("1", PlayerPrefs.GetString("ServerNameCount"));
        Assert.Equal(plant, PlayerPrefs.GetString("AddressList0"));
        Assert.Contains("Validating " + host + "/s/plant", Log.ToString());
        Assert.DoesNotContain("secret", Log.ToString());
    }

    /// <summary>
    /// The HttpListener answers one request with an HTML page, which gives a server that answers
    /// but is not an asset server. In the nothing-listens case the port is swapped for another free
    /// one. The wrong-password case uses the real site, so only the credentials are at fault and
    /// the user and password fields turn pink; in the other cases the URL field does. The title
    /// turns red, the dialog stays open and the status goes back to none.
    /// </summary>
    [Theory]
    [InlineData("nothing listens", "Connection Failed")]
    [InlineData("a web page", "Unexpected Response")]
    [InlineData("wrong password", "Authentication Required")]
    public void AddingAServerShowsWhyItFailsOnTheTitleAndField(string address, string error)
    {
        int port = AssetServerFixture.FreePort();
        HttpListener web = new HttpListener();
        web.Prefixes.Add("http://127.0.0.1:" + port + "/");
        web.Start();
        web.BeginGetContext(ar =>
        {
            HttpListenerResponse page = web.EndGetContext(ar).Response;
            byte[] body = Encoding.UTF8.GetBytes("<html><body>It works!</body></html>");
            page.OutputStream.Write(body, 0, body.Length);
            page.Close();
        }, null);
        if (address == "nothing listens") port = AssetServerFixture.FreePort();
        string url = address == "wrong password" ? host + "/s/plant" : "127.0.0.1:" + port;

        Run("click Canvas/ConnectionDetails/ListButton");
        Run("click Canvas/ServerBrowser/AddButton");
        Run("type Canvas/ServerCreator/URLField " + url);
        Run("type Canvas/ServerCreator/UserField operator");
        Run("type Canvas/ServerCreator/PasswordField wrong");
        Run("click Canvas/ServerCreator/ConnectButton");
        web.Close();

        Text title = At<Text>("Canvas/ServerCreator/TitleBar");
        Assert.Equal(error, title.text);
        Assert.Equal(new Color(1, 0, 0, 0.9f), title.color);
        bool credentials = address == "wrong password";
        Assert.Equal(credentials ? Color.white : Pink, At<Image>("Canvas/ServerCreator/URLField").color);
        Assert.Equal(credentials ? Pink : Color.white, At<Image>("Canvas/ServerCreator/UserField").color);
        Assert.Equal(credentials ? Pink : Color.white, At<Image>("Canvas/ServerCreator/PasswordField").color);
        Assert.True(At<ServerCreator>("Canvas/ServerCreator").IsOpen);
        Assert.Equal(Status.none, Server.Connection);
    }

    /// <summary>
    /// Entries show without their passwords, each as a label row followed by a row with an empty
    /// label. Clicking GetChild(4) connects the plant entry and GetChild(3) removes the office
    /// entry, as the asserts after each click show. The remaining entry is renumbered to
    /// AddressList0 and the count drops to 1.
    /// </summary>
    [Fact]
    public void SavedServersShowWithoutPasswordsConnectAndDelete()
    {
        PlayerPrefs.SetString("AddressList0", host + "/s/office");
        PlayerPrefs.SetString("AddressList1", plant);
        PlayerPrefs.SetString("ServerNameCount", "2");
        Run("click Canvas/ConnectionDetails/ListButton");
        Frames(2);
        Assert.Equal(new[] { host + "/s/office", "", "operator@" + host + "/s/plant", "" }, Labels("Canvas/ServerBrowser/Scroll/List"));

        Transform list = At("Canvas/ServerBrowser/Scroll/List").transform;
        Commands.Click(list.GetChild(4).gameObject);
        Assert.False(At<ServerBrowser>("Canvas/ServerBrowser").IsOpen);
        Until(() => Server.Connected);
        Assert.Equal("operator", Server.Username);
        Assert.Equal(host + "/s/plant", Server.WebServerURL);

        Commands.Click(list.GetChild(3).gameObject);
        Frames(1);
        Assert.Equal(new[] { "operator@" + host + "/s/plant", "" }, Labels("Canvas/ServerBrowser/Scroll/List"));
        Assert.Equal("1", PlayerPrefs.GetString("ServerNameCount"));
        Assert.Equal(plant, PlayerPrefs.GetString("AddressList0"));
    }

    /// <summary>
    /// Frames(1) after Connect lets the status show the connecting text. Once connected, the
    /// details dialog closes, the status bar opens, the list gains the new entry, and the site's
    /// settings and its one service are loaded.
    /// </summary>
    [Fact]
    public void OnConnectingTheStatusRefreshesTheListOpensTheStatusBarAndCloses()
    {
        Server.Connect(plant, false);
        Frames(1);
        Assert.Equal("Connecting To " + host + "/s/plant", StatusText);
        Until(() => Server.Connected);
        Frames(1);
        Assert.Equal("Connected", StatusText);
        Assert.False(At<ConnectionDetails>("Canvas/ConnectionDetails").IsOpen);
        Assert.True(At<UITransition>("Canvas/ServerStatus").IsOpen);
        Assert.Equal(new[] { "operator@" + host + "/s/plant", "" }, Labels("Canvas/ServerBrowser/Scroll/List"));
        Assert.Equal("0.9.8", Server.GetSetting("version", ""));
        Assert.Equal("videofeed", Server.Services.Single().Name);
    }

    /// <summary>
    /// Only the failed case appends the attempted address to its text. In every case
    /// ConnectionDetails stays open and nothing is saved, with the count read as 0 when it is
    /// missing.
    /// </summary>
    [Theory]
    [InlineData("", Status.failed, "Failed To Connect To ")]
    [InlineData("/s/plant", Status.authrequired, "This Server Requires Authentication")]
    [InlineData("/s/old", Status.badversion, "Your ARDI server requires an upgrade")]
    public void TheStatusShowsWhyAConnectionEnded(string site, Status state, string text)
    {
        string url = site == "" ? "127.0.0.1:" + AssetServerFixture.FreePort() : host + site;
        Connect(url);
        Frames(1);
        Assert.Equal(state, Server.Connection);
        Assert.Equal(site == "" ? text + url : text, StatusText);
        Assert.True(At<ConnectionDetails>("Canvas/ConnectionDetails").IsOpen);
        Assert.Equal("0", PlayerPrefs.GetString("ServerNameCount", "0"));
    }

    /// <summary>
    /// Two frames after the office connect returns, the countdown reads 4 and the status bar is
    /// still closed. After 155 more frames the client has connected and the details dialog has
    /// closed.
    /// </summary>
    [Fact]
    public void ALicenseErrorShowsAFiveSecondWaitBeforeGoingOn()
    {
        Connect(host + "/s/office");
        Frames(2);
        Assert.Equal("License Exceeded - Wait 4 Seconds", StatusText);
        Assert.False(At<UITransition>("Canvas/ServerStatus").IsOpen);
        Frames(155);
        Assert.Equal("Connected", StatusText);
        Assert.True(At<UITransition>("Canvas/ServerStatus").IsOpen);
        Assert.False(At<ConnectionDetails>("Canvas/ConnectionDetails").IsOpen);
    }

    /// <summary>
    /// Giving only the host leaves no site, so the client lists the host's sites and waits in
    /// selecting. Child 1 is the Head Office row, as the WebServerURL after the click shows. The
    /// click sets connecting at once, and the site's URL is what gets saved.
    /// </summary>
    [Fact]
    public void AServerWithSeveralSitesListsThemAndConnectsTheChosenOne()
    {
        Build("--server", host);
        Until(() => Server.Connection == Status.selecting);
        Frames(2);
        Assert.Equal("You need to choose a site", StatusText);
        Assert.Equal(host, Server.WebServerURL);
        Assert.Equal(new[] { "Head Office", "Old Works", "North Plant" }, Labels("Canvas/SiteBrowser/Scroll/List"));
        Commands.Click(At("Canvas/SiteBrowser/Scroll/List").transform.GetChild(1).gameObject);
        Assert.Equal(Status.connecting, Server.Connection);
        Until(() => Server.Connected);
        Assert.Equal(host + "/s/office", Server.WebServerURL);
        Assert.Equal(host + "/s/office", PlayerPrefs.GetString("AddressList0"));
    }

    // A version with a two-digit part is newer than 0.9.8: the site for it is there only while connecting.
    [Theory]
    [InlineData(false, null)]
    [InlineData(true, null)]
    [InlineData(true, "0.10.0")]
    public void AnOptionForNewerServersHidesWhenTheServerIsOlder(bool newer, string version)
    {
        // The site's files are written before Connect and deleted as soon as it returns; by then
        // Connect has waited past connecting. 0.10.0 shows the option, so versions are compared
        // part by part as numbers; compared as strings, 0.10.0 would sort before 0.9.8. Of the two
        // fixture sites, plant shows the option and office hides it.
        string site = Path.Combine(data, "newer");
        if (version != null)
        {
            Directory.CreateDirectory(site);
            File.WriteAllText(Path.Combine(site, "site.xml"), "<site name='Newer'><setting name='version'>" + version + "</setting></site>");
        }
        Connect(version != null ? host + "/s/newer" : newer ? plant : host + "/s/office");
        if (version != null) Directory.Delete(site, true);
        Assert.True(Server.Connected);
        Run("click Canvas/Toolbar/OptionsButton");
        Frames(1);
        Assert.Equal(newer, At("Canvas/OptionList/NewServerOption").activeSelf);
    }

    [Fact]
    public void TheQuitButtonEndsTheProgram()
    {
        // Only the request is checked, through Engine.QuitRequested, so the test run itself goes
        // on.
        Run("click Canvas/Toolbar/QuitButton");
        Assert.True(Engine.QuitRequested);
    }

    [Theory]
    [InlineData("127.0.0.1", "", "", "127.0.0.1", "127.0.0.1")]
    [InlineData("ann@127.0.0.1:9/s/x", "ann", "", "127.0.0.1:9", "127.0.0.1:9/s/x")]
    [InlineData("ann:p@ss:w@127.0.0.1:9", "ann", "p@ss:w", "127.0.0.1:9", "127.0.0.1:9")]
    public void AnAddressGivesUserPasswordHostAndSite(string url, string user, string password, string hostName, string webURL)
    {
        // The host starts after the last @, so a password may contain @ and :, as in p@ss:w, while
        // the user ends at the first colon. HostName drops the site path and WebURL keeps it.
        // WebServerURL stays empty because the connection has only just started.
        Server.Connect(url, false);
        Assert.Equal(Status.connecting, Server.Connection);
        Assert.Equal(user, Server.Username);
        Assert.Equal(password, Server.Password);
        Assert.Equal(hostName, Server.HostName);
        Assert.Equal(webURL, Server.WebURL);
        Assert.Equal("", Server.WebServerURL);
    }

    [Fact]
    public void EachServerIsSavedOnceAndTheDemoNot()
    {
        // Connecting to the same address twice adds one entry, and a connect with the demo flag
        // set adds none.
        Connect(plant);
        Connect(plant);
        Connect(host + "/s/office", true);
        Assert.True(Server.Connected);
        Assert.Equal("1", PlayerPrefs.GetString("ServerNameCount"));
        Assert.Equal(plant, PlayerPrefs.GetString("AddressList0"));
    }

    [Fact]
    public void SignAddsTheSessionTokenOnlyWhenSignedIn()
    {
        // Office, reached without credentials, leaves URLs untouched. Once signed in to plant, the
        // token is appended as a query parameter, after ? when the URL has no query and after &
        // when it has one.
        Connect(host + "/s/office");
        Assert.Equal("http://x/a?b=1", Server.Sign("http://x/a?b=1"));
        Connect(plant);
        Assert.Matches("^http://x/a\\?token=[^&?]+$", Server.Sign("http://x/a"));
        Assert.Matches("^http://x/a\\?b=1&token=[^&?]+$", Server.Sign("http://x/a?b=1"));
    }

    [Fact]
    public void AtStartItLooksForTheLastSavedServerOrHasNone()
    {
        // With nothing saved, the status is none. After two servers are saved, a fresh Build
        // starts searching and ends connected to office, the entry saved last as AddressList1
        // rather than the first.
        Assert.Equal(Status.none, Server.Connection);
        Assert.Equal("No ARDI Connection Available", StatusText);
        PlayerPrefs.SetString("AddressList0", plant);
        PlayerPrefs.SetString("AddressList1", host + "/s/office");
        PlayerPrefs.SetString("ServerNameCount", "2");
        Build();
        Assert.Equal(Status.searching, Server.Connection);
        Assert.Equal("Searching for Local ARDI Servers", StatusText);
        Until(() => Server.Connected);
        Assert.Equal(host + "/s/office", Server.WebURL);
    }
}
