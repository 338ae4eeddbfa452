/*
 * Drives the AR client's asset cards end to end against a local asset server. Each test writes
 * site and asset XML into the fixture's data folder, then drives the scene with marker, scan,
 * click and mode commands. It then polls the UI until the expected card text, rows, icons, pins or
 * logged URLs appear. The constructor clears the scan history, pin list and tagger history and
 * connects afresh for each test. Change edits the served XML in place to stand for values moving
 * on the server. Card, Text and Row read whatever card was added last, so assertions follow the
 * card now on screen.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// One AssetServerFixture is shared by the class; its Data folder holds the served site and its
/// Host is where the client connects.
/// </summary>
public class CardTests : SceneTest, IClassFixture<AssetServerFixture>
{
    // Pump 8 on marker 5, Valve 3 on marker 3.
    const string Pump = "<asset id='8' name='Pump 8'><description>Feed pump</description><fullname>Ground Pump 8</fullname><properties>" +
        "<artag name='AR Tag' type='ARTAG' id='80'><tagid>5</tagid></artag><p name='Equipment Tag' type='TAG' id='81'><text>P-108</text></p>" +
        "<p name='Pump 8 - Flow' type='MEASUREMENT' id='82' source='8' class='local'><measurement node='value'>12.345</measurement><units>kPa</units><places>2</places></p>" +
        "<p name='Running' type='STATUS' id='83' source='8' class='local'><state node='value'>1</state><off>Stopped</off><on>Running</on></p>" +
        "<p name='Serial' type='TEXT' id='87'><text>SN-1</text></p><p name='Manual' type='URL' id='90'><address>/media/manual.pdf</address></p>" +
        "<p name='Check' type='URL' id='91'><address>/scripts/check.script</address></p>" +
        "<p name='Feeds' type='ASSETREF' id='92'><id>3</id><shortname>Valve 3</shortname></p><p name='Position' type='LOCATION' id='94'/></properties>" +
        "<alerts><alert id='31' name='Pump 8 - High Flow' status='1'/></alerts><isolation><status>isolated</status></isolation>" +
        "<upstreamalerts>yes</upstreamalerts><zeroenergy>yes</zeroenergy><relationships><relationship name='Flow' upname='fed by' downname='feeds'>" +
        "<link direction='downstream' id='3' name='Valve 3'/></relationship></relationships><media><item name='Manual'>/media/manual.pdf</item></media></asset>";
    /// <summary>
    /// The target of the Pump's reference row and downstream link; it has no alerts, so rescanning
    /// it gives a plain card.
    /// </summary>
    const string Valve = "<asset id='3' name='Valve 3'><fullname>Level 1 Valve 3</fullname><properties><artag name='AR Tag' type='ARTAG' id='30'>" +
        "<tagid>3</tagid></artag><p name='Position' type='LOCATION' id='34'/></properties><alerts/></asset>";

    readonly AssetServerFixture asset;
    /// <summary>
    /// Site folder named works, matching the /s/works path in the connect string below.
    /// </summary>
    readonly string dir;

    public CardTests(AssetServerFixture asset)
    {
        this.asset = asset;
        dir = Path.Combine(asset.Data, "works");
        // Files under scripts/8 are the script items of asset 8; the script tests put their image
        // there.
        Directory.CreateDirectory(Path.Combine(dir, "scripts", "8"));
        // Site settings hold the login used by Connect below and a client entry with build 101,
        // which the status-bar test expects to be newer than the app's own build 100.
        File.WriteAllText(Path.Combine(dir, "site.xml"), "<site name='Works'><setting name='version'>0.9.8</setting><user name='operator' password='secret'/>" +
            "<client name='ARClient' platform='win32' build='101'>http://downloads.example/101.zip</client></site>");
        Assets(Pump + Valve);
        // Scans, pins and tagger history persist across tests in the scene, so they are cleared to
        // keep checks such as Single() exact.
        RecentScans.Scans.Clear();
        PinList.GetPinList().Clear();
        At<MultiTagger>("ARController").ClearHistory();
        Server.Connect("operator:secret@" + asset.Host + "/s/works", true);
        // Blocks until the login completes so every test starts connected.
        Until(() => Server.Connected);
    }

    /// <summary>
    /// Replaces the whole asset list, so a test that passes its own assets no longer has Pump 8 or
    /// Valve 3.
    /// </summary>
    void Assets(string assets) { File.WriteAllText(Path.Combine(dir, "assets.xml"), "<assets>" + assets + "</assets>"); }

    // Edits the site's data as the server's values change: each pair of texts, the first replaced by the second.
    void Change(params string[] pairs)
    {
        string data = File.ReadAllText(Path.Combine(dir, "assets.xml"));
        // string.Replace changes every occurrence, and pairs are applied in order, so a later pair
        // sees earlier edits; an odd count throws IndexOutOfRangeException on pairs[i + 1].
        for (int i = 0; i < pairs.Length; i += 2) data = data.Replace(pairs[i], pairs[i + 1]);
        File.WriteAllText(Path.Combine(dir, "assets.xml"), data);
    }

    /// <summary>
    /// Looked up on each use rather than cached.
    /// </summary>
    static ARDIServer Server { get { return Scene.Core.GetComponent<ARDIServer>(); } }

    // The newest card on the newest overlay.
    static Transform Card
    {
        get
        {
            // Inactive overlays are included, but only those named exactly "Overlay" are
            // considered.
            Transform o = At("Canvas/AR2D").GetComponentsInChildren<AROverlayInstance>(true).Select(x => x.transform).LastOrDefault(x => x.name == "Overlay");
            // Null when there is no overlay or it has no children, which lets Text and the Until
            // polls run before anything loads.
            return o != null && o.childCount > 0 ? o.GetChild(o.childCount - 1) : null;
        }
    }

    /// <summary>
    /// Returns null instead of throwing when the card or child is absent, so Until can poll it
    /// while the card is still loading.
    /// </summary>
    static string Text(string path) { Transform t = Card == null ? null : Card.Find(path); return t == null ? null : t.GetComponent<Text>().text; }

    // The last object of that name in the card's list: a row comes after the heading that it may share its name with.
    static Transform Row(string name) { return Card.Find("ScrollRegion/Details").Cast<Transform>().Last(t => t.name == name); }

    static void Scan(string id, string heading)
    {
        // Stands for a scan of the asset by id, then waits for a card with that heading.
        MultiTagger.FalseScanID(id);
        Until(() => Text("Heading") == heading);
    }

    /// <summary>
    /// Steps the AR mode once; the mode test traces a three-step cycle of info, ident and marker.
    /// </summary>
    static void Mode() { Run("call Canvas/OptionList/ModeButton ChangeARMode.NextARMode"); }

    [Fact]
    public void AMarkerInInfoModeShowsTheSpinnerThenTheInfoCardAndRegistersTheScan()
    {
        Run("marker 5 0 0 1");
        // Two frames show the loading card before the reply arrives.
        Frames(2);
        Assert.Equal("LoadingCard(Clone)", Card.name);
        Until(() => Text("Heading") == "Pump 8");
        // The fullname "Ground Pump 8" shows as "Ground", without the asset's name.
        Assert.Equal("Ground", Text("FullName"));
        Assert.Equal("P-108", Row("TAG(Clone)").Find("FieldName").GetComponent<Text>().text);
        // The alert named "Pump 8 - High Flow" shows as "High Flow Pump 8".
        Assert.Equal("High Flow Pump 8", Row("Alert 31").Find("FieldName").GetComponent<Text>().text);
        // 12.345 rounded to places 2 with the units appended gives 12.35kPa.
        Assert.Equal("12.35kPa", Row("Pump 8 - Flow").Find("Value").GetComponent<Text>().text);
        Assert.Equal("Running", Row("Running").Find("Value").GetComponent<Text>().text);
        Assert.Equal("Serial: SN-1", Row("Serial").Find("FieldName").GetComponent<Text>().text);
        // Only active icons are listed, in their order on the card; each matches the alert status,
        // upstreamalerts, zeroenergy and isolation values of the Pump.
        Assert.Equal(new[] { "Alert", "UpstreamAlert", "ZeroEnergy", "Isolated" },
            Card.Find("Icons").Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray());
        Assert.True(Card.Find("Map").gameObject.activeSelf);
        // Built from the host, the site path and the asset id.
        Assert.Equal("http://" + asset.Host + "/s/works/dashboard/8", Card.Find("Dashboard").GetComponent<URLButton>().URL);
        Assert.Equal(8, RecentScans.Scans.Single().AssetID);
        Assert.True(RecentScans.Scans[0].HasMap);
        // The card stands over its marker, at the screen's centre.
        Assert.Equal(new Vector3(512, 384, 0), Card.parent.position);
    }

    [Fact]
    public void IdentAndMarkerModesGiveTheirCardsAndAModeChangeReloadsTheCardsInView()
    {
        // Two steps from info mode reach marker mode, whose card only names the marker.
        Mode();
        Mode();
        Run("marker 5 0 0 1");
        Until(() => Text("Panel/Text") == "Marker 5");
        Mode();
        Until(() => Text("Heading") == "Pump 8");
        // The reload asks for details by the marker's tag number, which the newest "Accessing" log
        // line shows.
        Assert.Contains("getardetails?artag=5", Log.ToString().Split('\n').Last(l => l.Contains("Accessing")));
        Mode();
        // The ident card joins the equipment tag and description: "P-108 - Feed pump".
        Until(() => Text("Panel/Description") == "P-108 - Feed pump");
        Assert.Equal("Ground", Text("Panel/Location"));
    }

    [Theory]
    [InlineData("unknown", "Unknown tag (Tag # 7)")]
    [InlineData("unreachable", "(Tag # 7)")]
    [InlineData("garbled", "The response from the server was garbled")]
    public void ErrorRepliesGiveTheErrorCardWhichGoesAfterTwoSeconds(string reply, string message)
    {
        // The server's script items route answers with any file: here a reply that is no XML.
        Directory.CreateDirectory(Path.Combine(dir, "scripts", "api"));
        // Whatever asks for api/getardetails through the script items gets a body that is not XML.
        File.WriteAllText(Path.Combine(dir, "scripts", "api", "getardetails"), "not xml");
        // A free port with nothing listening, so the request cannot connect.
        if (reply == "unreachable") Server.WebURL = "127.0.0.1:" + AssetServerFixture.FreePort();
        if (reply == "garbled") Server.WebURL += "/proxy/scriptitem";
        // No asset has tag 7, so the plain server reports it unknown.
        MultiTagger.FalseScanMarker(7);
        Until(() => Text("Panel/Message") != null);
        Assert.Contains(message, Text("Panel/Message"));
        // Seventy frames is the wait relied on to outlast the card's two seconds.
        Frames(70);
        Assert.Null(Card);
    }

    [Fact]
    public void RelationshipsAndMediaViewsComeFromTheCachedReplyAndARowRescansItsAsset()
    {
        Scan("8", "Pump 8");
        // Counted before the view changes; the later check proves Relationships and Media made no
        // new request.
        int requests = Regex.Matches(Log.ToString(), "getardetails").Count;
        // After loading, the card is named by its asset; switching views gives InfoCard(Clone),
        // and a second Media click brings the "Pump 8" card back.
        Run("click \"Canvas/AR2D/Overlay/Pump 8/Bright/Relationships\"");
        // "feeds" is the relationship's downname, used for the downstream link to Valve 3.
        Assert.Equal("This feeds", Text("ScrollRegion/Details/RELATIONSHIP(Clone)/RelDesc"));
        Run("click Canvas/AR2D/Overlay/InfoCard(Clone)/Bright/Media");
        Assert.Equal("Manual", Text("ScrollRegion/Details/MediaItem/FieldName"));
        Run("click Canvas/AR2D/Overlay/InfoCard(Clone)/Bright/Media");
        Frames(1);
        Assert.Equal("Pump 8", Card.name);
        Assert.Equal(requests, Regex.Matches(Log.ToString(), "getardetails").Count);

        // The asset reference row's button rescans Valve 3, and BackButton returns to the Pump's
        // card.
        Commands.Click(Row("Feeds").Find("Button").gameObject);
        Until(() => Text("Heading") == "Valve 3");
        Run("click Canvas/Toolbar/BackButton");
        Until(() => Text("Heading") == "Pump 8");
    }

    // Assets on marker 4, in view or not: the rescan buttons and the pointers, and whether the card shows.
    [Theory]
    [InlineData(2, 1, true, 0, 2, false)]
    [InlineData(3, 1, true, 2, 1, true)]
    [InlineData(4, 2, true, 2, 2, true)]
    [InlineData(3, 2, true, 0, 3, false)]
    [InlineData(2, 1, false, 2, 0, true)]
    public void SeveralAssetsOnAMarkerGetRescanButtonsOrPointersWhileItIsInView(int count, int distant, bool visible, int buttons, int pointers, bool shown)
    {
        // Assets 41 onwards, named Part 1 onwards, all on tag 4; the first distant of them get a
        // 50,0,0 offset. The cases expect offset assets in view to get pointers and the rest
        // buttons, a single remaining asset a pointer, a card without buttons to be hidden, and
        // every asset a button when out of view.
        Assets(string.Concat(Enumerable.Range(1, count).Select(i => "<asset id='" + (40 + i) + "' name='Part " + i + "'><properties><artag name='AR Tag' type='ARTAG' id='1'>" +
            "<tagid>4</tagid></artag>" + (i <= distant ? "<p name='Offset' type='ARDISTANCE' id='2'><distance>50,0,0</distance></p>" : "") + "</properties></asset>")));
        if (visible) Run("marker 4 0 0 1");
        else MultiTagger.FalseScanMarker(4);
        Until(() => Card != null && Card.name == "MultipleCard(Clone)");
        // One more frame for the buttons and pointers to settle after the card appears.
        Frames(1);
        Assert.Equal(buttons, Card.Find("ScrollRegion/Details").Cast<Transform>().Count(t => t.gameObject.activeSelf));
        // Pointers are direct children of AR2D named "Base Position For #".
        Assert.Equal(pointers, At("Canvas/AR2D").transform.Cast<Transform>().Count(t => t.name.StartsWith("Base Position For #")));
        Assert.Equal(shown, Card.parent.gameObject.activeSelf);
    }

    [Fact]
    public void LiveRowsFollowTheServersValuesAndAPropertyChangeUpdatesTheTextRows()
    {
        Run("marker 5 0 0 1");
        Until(() => Text("Heading") == "Pump 8");
        Text flow = Row("Pump 8 - Flow").Find("Value").GetComponent<Text>(), running = Row("Running").Find("Value").GetComponent<Text>();
        // Moves the flow to 20, stops the pump, drops alert 31 and changes the serial in one
        // write.
        Change(">12.345<", ">20<", "<state node='value'>1", "<state node='value'>0", "status='1'", "status='0'", "SN-1", "SN-2");
        Until(() => running.text == "Stopped");
        // A status in its off state paints the row's foreground red.
        Assert.Equal(Color.red, Row("Running").Find("FGImage").GetComponent<Image>().color);
        // Numbers and alerts move to their new values over a second.
        Until(() => !Row("Alert 31").gameObject.activeSelf);
        // 20 with places 2 gives 20.00kPa.
        Assert.Equal("20.00kPa", flow.text);
        Assert.False(Card.Find("Icons/Alert").gameObject.activeSelf);
        // Text rows update when the property changes, so this is polled too.
        Until(() => Row("Serial").Find("FieldName").GetComponent<Text>().text == "Serial: SN-2");
    }

    [Fact]
    public void AHiddenAlertRowShowsWhenItsAlertIsRaisedAndHidesAgainWhenItDrops()
    {
        // The alert starts dropped so its row is hidden when the card loads.
        Change("status='1'", "status='0'");
        Scan("8", "Pump 8");
        GameObject alert = Row("Alert 31").gameObject;
        Assert.False(alert.activeSelf);
        Change("status='0'", "status='1'");
        Until(() => alert.activeSelf);
        // The Animator's Active flag is set after the row reactivates, so it is polled separately.
        Until(() => alert.GetComponent<Animator>().GetBool("Active"));
        Change("status='1'", "status='0'");
        Until(() => !alert.activeSelf);
    }

    [Fact]
    public void ARowInAClosedGroupShowsTheCurrentValueWhenItsHeadingOpens()
    {
        // Inserting a group attribute puts the Running row under a closed Drive heading.
        Change("class='local'><state", "class='local' group='Drive'><state");
        Scan("8", "Pump 8");
        Text running = Row("Running").Find("Value").GetComponent<Text>();
        Assert.False(running.gameObject.activeInHierarchy);
        Change("<state node='value'>1", "<state node='value'>0");
        // Waits until the shared variable "Pump 8.Running" holds 0, so the value changed while the
        // row was hidden.
        Until(() => ((SharedVariable)InteractionSystem.GetProp("Pump 8.Running")).Value == "0");
        // The group's heading is the first object of the row's name.
        Commands.Click(Card.Find("ScrollRegion/Details/Running").gameObject);
        // One frame for the opened row to refresh.
        Frames(1);
        Assert.Equal("Stopped", running.text);
    }

    [Fact]
    public void APinnedValueShowsOnThePinsPanelAndStaysCurrent()
    {
        Scan("8", "Pump 8");
        Commands.Click(Row("Pump 8 - Flow").Find("PinButton").gameObject);
        // A second click still leaves one pin, as Single below requires.
        Commands.Click(Row("Pump 8 - Flow").Find("PinButton").gameObject);
        PinList.PinData pin = PinList.GetPinList().Single();
        // The code joins the asset id, the property id and the measurement's node: 8, 82 and
        // value.
        Assert.Equal("8:82:value", pin.Code);
        Run("click Canvas/Toolbar/PinsButton");
        Text value = At<Text>("Canvas/Pins/List/Pin 8:82:value/Value");
        Assert.Equal("Pump 8 Pump 8 - Flow", At<Text>("Canvas/Pins/List/Pin 8:82:value/Name").text);
        Until(() => value.text == "12.35kPa");
        Change(">12.345<", ">7<");
        Until(() => value.text == "7.00kPa");
    }

    [Fact]
    public void TheSpinnersLockBringsTheCardUpLocked()
    {
        Run("marker 5 0 0 1");
        Frames(2);
        // The lock is pressed on the loading card before the details arrive.
        Commands.Click(Card.Find("Panel/Lock").gameObject);
        Assert.True(MultiTagger.Locked(5));
        Until(() => Text("Heading") == "Pump 8");
        // The info card starts locked, and a frame later the marker is still locked.
        Assert.True(Card.Find("Lock").GetComponent<ToggleLock>().Locked);
        Frames(1);
        Assert.True(MultiTagger.Locked(5));
    }

    [Fact]
    public void CardLinksOpenSignedOrPlainRunScriptsOnTheMarkerAndOpenTheWebMap()
    {
        // The script places an image label named Tag and animates it; l.png is a 2 by 2 image, so
        // a width of 2 shows the served file was loaded.
        File.WriteAllText(Path.Combine(dir, "scripts", "check.script"), "<script><imagelabel name='Tag' image='l.png' rect='' offset='0,0,0' facing='0,0,0'/><animate target='Tag' positionframes='30,0,0,0'/></script>");
        File.WriteAllBytes(Path.Combine(dir, "scripts", "8", "l.png"), new Texture2D(2, 2).EncodeToPNG());
        Scan("3", "Valve 3");
        Run("marker 5 0 0 1");
        Until(() => Text("Heading") == "Pump 8");
        Commands.Click(Card.Find("Dashboard").gameObject);
        Commands.Click(Row("Manual").Find("URLButton").gameObject);
        Commands.Click(Card.Find("Map").gameObject);
        string host = Regex.Escape("http://" + asset.Host + "/s/works/");
        // The dashboard and map links carry a token; the media link is opened plain.
        Assert.Matches("OpenURL: " + host + "dashboard/8\\?token=[0-9a-f]+", Log.ToString());
        Assert.Matches("OpenURL: " + host + "media/manual.pdf\r?\n", Log.ToString());
        Assert.Matches("OpenURL: " + host + "map\\?id=8&highlight=8_3&token=", Log.ToString());
        // Running the Check script attaches its label to marker 5, which the Pump's card came
        // from.
        Commands.Click(Row("Check").Find("URLButton").gameObject);
        Func<Renderer> label = () => ScriptAddonAttach.GetAttachableByName("Tag") == null ? null : ScriptAddonAttach.GetAttachableByName("Tag").Object.GetComponent<Renderer>();
        Until(() => label() != null && label().enabled);
        Assert.Equal(5, ScriptAddonAttach.GetAttachableByName("Tag").MarkerID);
        Assert.Equal(2, label().sharedMaterial.mainTexture.width);
    }

    [Fact]
    public void TheStatusBarShowsTheVersionANewerBuildAndGivesWayToTheConnectionPanelWhenDisconnected()
    {
        Frames(2);
        Assert.Equal("1.0 100", At<Text>("Canvas/ServerStatus/Bar/Version").text);
        GameObject newer = At("Canvas/ServerStatus/Bar/NewVersion");
        // The client entry's newer build turns NewVersion on, and clicking it opens that build's
        // download.
        Until(() => newer.activeSelf);
        Commands.Click(newer);
        Assert.Contains("OpenURL: http://downloads.example/101.zip", Log.ToString());
        // Reconnecting to a free port fails, which opens the connection panel and hides the status
        // bar.
        Server.Connect("127.0.0.1:" + AssetServerFixture.FreePort(), true);
        Until(() => Server.Connection == ARDIServer.ConnectionStatus.failed);
        Frames(1);
        Assert.True(At<ConnectionDetails>("Canvas/ConnectionDetails").IsOpen);
        Assert.False(At("Canvas/ServerStatus/Bar").activeSelf);
    }

    // A property of each type: what the row's child shows, and the binding key of its pin where it is bound ("?": not
    // looked at).
    [Theory]
    [InlineData("MEASUREMENT", "<measurement node='v'>3.14159</measurement><units> m</units><places>1</places>", "Value", "3.1 m", "20:9:v")]
    [InlineData("MEASUREMENT", "<measurement>^</measurement><places>x</places>", "Value", "NO DATA", null)]
    [InlineData("MEASUREMENT' quality='isolated", "<measurement node='v'>1</measurement>", "Value", "Unknown (Isolation)", "?")]
    [InlineData("STATUS", "<state>0</state><off>Shut</off><on>Open</on>", "Value", "Shut", null)]
    [InlineData("STATE", "<text node='v'>Auto</text>", "Value", "Auto", "20:9:v")]
    [InlineData("ENUM", "<value node='v'>2</value><enum>0=Off^1-3=Run</enum>", "Value", "Run", "20:9:v")]
    [InlineData("ENUM", "<value node='v'>10</value><enum>0=Off^1-3=Run</enum>", "Value", "10", "20:9:v")]
    [InlineData("ENUM", "<value node='v'>3</value><enum>0=Off^1-3=Run</enum>", "Value", "3", "20:9:v")]
    [InlineData("LOOKUP", "<value node='v'>1</value><text>Mains</text>", "Value", "Mains", "20:9:text")]
    [InlineData("TEXT", "<text>a&lt;br/&gt;b</text>", "FieldName", "X: a b", null)]
    [InlineData("DETAIL", "<text>d</text>", "FieldName", "X: d", null)]
    [InlineData("IPADDRESS", "<ipv4>10.0.0.8</ipv4>", "FieldName", "X: 10.0.0.8", null)]
    [InlineData("ASSETREF", "<id>3</id><shortname>Valve 3</shortname>", "RelTo", "Valve 3", null)]
    [InlineData("URL", "<address>/a</address>", "FieldName", "X", null)]
    [InlineData("STATUSPAGE", "<state>1</state><text>Page - Status</text><url>http://x</url>", "FieldName", "Status Page", null)]
    public void EachPropertyTypeGivesItsRow(string type, string content, string child, string shown, string key)
    {
        // Asset 20 with one property X of id 9, so bound pins read 20:9:node. The type text may
        // close its attribute and add another, as quality='isolated' does. LOOKUP pins bind to
        // text, not the node. A '^' value shows NO DATA.
        Assets("<asset id='20' name='Thing'><fullname>Site Thing</fullname><properties><p name='X' type='" + type + "' id='9' source='20' class='local'>" +
            content + "</p></properties><alerts/></asset>");
        Scan("20", "Thing");
        Assert.Equal(shown, Row("X").Find(child).GetComponent<Text>().text);
        Transform pin = Row("X").Find("PinButton");
        // Expects null when the pin is missing or inactive, and "" when it is active but has no
        // code.
        if (key != "?") Assert.Equal(key, pin == null || !pin.gameObject.activeSelf ? null : pin.GetComponent<PinThis>().Code ?? "");
    }

    [Theory]
    [InlineData("{0:0.00}kPa", "3.14159", "3.14kPa")]
    [InlineData("{0:0}", "2.6", "3")]
    [InlineData("|0=Off|1=Run|2=Run", "2", "Run")]
    [InlineData("|0=Off|1=Run", "7", "7")]
    [InlineData("{0:0.0}", "^", "NO DATA")]
    [InlineData("{0}", "Auto", "Auto")]
    public void LiveValuesShowInTheirVariablesFormat(string format, string value, string shown)
    {
        // A standalone row: TextUIUpdateResponse finds the variable as the object's name, a dot
        // and the variable's name, Row.V.
        GameObject row = new GameObject("Row");
        SharedVariable v = row.AddComponent<SharedVariable>();
        v.Name = "V";
        // Starts empty, so the later assignment is a change the response sees.
        v.Value = "";
        v.Format = format;
        TextUIUpdateResponse r = row.AddComponent<TextUIUpdateResponse>();
        r.VarName = "Row.V";
        r.Prefix = "";
        r.ToUpdate = row.AddComponent<Text>();
        // Registers the row's bindings; a frame passes before the value is set, and another before
        // the text is read.
        Scene.Core.GetComponent<InteractionSystem>().UpdateListUnder(row);
        Frames(1);
        v.Value = value;
        Frames(1);
        // Formats in braces act as composite formats, so 2.6 with {0:0} gives 3; a "|" list maps
        // values to names, and an unmatched 7 shows as is.
        Assert.Equal(shown, r.ToUpdate.text);
    }

    // A script's files come from the server's address without a port 80 that it names, and with any other port.
    [Theory]
    [InlineData("127.0.0.1:8080/s/works", "http://127.0.0.1:8080/s/works/proxy/scriptitem/8/l.png")]
    [InlineData("127.0.0.1:80/s/works", "http://127.0.0.1/s/works/proxy/scriptitem/8/l.png")]
    public void AScriptLoadsItsFilesFromTheServersScriptItems(string server, string file)
    {
        File.WriteAllText(Path.Combine(dir, "scripts", "check.script"), "<script><imagelabel name='Tag' image='l.png' rect='' offset='0,0,0' facing='0,0,0'/></script>");
        Scan("8", "Pump 8");
        // Set after the scan and before the click, so only the script's file loads use it.
        Server.WebServerURL = server;
        Commands.Click(Row("Check").Find("URLButton").gameObject);
        Until(() => Log.ToString().Contains("Attempting to load file: "));
        // Files come from proxy/scriptitem under the asset id 8; a port of 80 is dropped and 8080
        // kept.
        Assert.Matches("Attempting to load file: " + Regex.Escape(file) + "\r?\n", Log.ToString());
    }
}
