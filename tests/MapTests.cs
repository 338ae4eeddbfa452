/*
 * Tests MapLoader's floor plan panel against sites written into the fixture's data folder. Each
 * test instance writes site.xml, assets.xml and PNG images for the works and empty sites. It
 * clears the static RecentScans list, connects as operator with the demo flag, opens the panel
 * from the toolbar, and waits with Shows for a level and its image. Assertions read the level
 * name, the sprite name, the pins under the map image, the level buttons, and the image's size and
 * position for a 1024x768 screen.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MapTests : SceneTest, IClassFixture<AssetServerFixture>
{
    /// <summary>
    /// World bounds of 100 by 50, with maps listed top first, so Up from Ground goes to Level 1.
    /// </summary>
    const string Levels = "<bounds minx='0' miny='0' width='100' height='50'/><map name='Level 1' image='level1.png'/><map name='Ground' image='ground.png'/>";
    readonly AssetServerFixture asset;

    public MapTests(AssetServerFixture asset)
    {
        this.asset = asset;
        // The client fetches the map images from the bare host: a second stand-in answers there.
        asset.AlsoOnPort80();
        // RecentScans is static, so without clearing it, scans from an earlier test would change
        // which last scan this test sees.
        RecentScans.Scans.Clear();
        Site("works", Levels, "<asset id='8' name='Pump 8' x='25' y='10' level='Ground'/><asset id='3' name='Valve 3' x='70' y='40' level='Level 1'/><asset id='5' name='Fan 5'/>");
        Site("empty", "", "");
    }

    // A site with a user, its bounds and levels, the images they name, and its assets.
    void Site(string name, string maps, string assets)
    {
        // Writing an existing site again replaces its files; the last test relies on this to give
        // a site new levels before reopening. Each image attribute in the maps text gets a 40 by
        // 20 PNG in the maps folder.
        string dir = Path.Combine(asset.Data, name);
        Directory.CreateDirectory(Path.Combine(dir, "maps"));
        File.WriteAllText(Path.Combine(dir, "site.xml"), "<site name='" + name + "'><user name='operator' password='secret'/>" + maps + "</site>");
        File.WriteAllText(Path.Combine(dir, "assets.xml"), "<assets>" + assets + "</assets>");
        foreach (Match m in Regex.Matches(maps, "image='(.*?)'"))
            File.WriteAllBytes(Path.Combine(dir, "maps", m.Groups[1].Value), new Texture2D(40, 20).EncodeToPNG());
    }

    static ARDIServer Server { get { return Scene.Core.GetComponent<ARDIServer>(); } }
    static MapLoader Map { get { return At<MapLoader>("Canvas/Map"); } }
    static RectTransform Image { get { return (RectTransform)At("Canvas/Map/Scroll/MapImage").transform; } }

    void Connect(string site)
    {
        // The demo flag keeps these connections out of the saved server list.
        Server.Connect("operator:secret@" + asset.Host + "/s/" + site, true);
        Until(() => Server.Connected);
    }

    void Open(string site)
    {
        Connect(site);
        Run("click Canvas/Toolbar/FloorPlanButton");
    }

    // Waits until the level shows with its image.
    static void Shows(string level, string image)
    {
        // The sprite must carry the image's name, so a level whose image has not arrived yet does
        // not count. The 40 frames after that let the panel settle before the assertions.
        Until(() => Map.LevelName.text == level && Map.MapPanel.sprite != null && Map.MapPanel.sprite.name == image);
        Frames(40);
    }

    // The labels of the pins, only those shown or all.
    static string[] Pins(bool all = false)
    {
        Transform t = Image;
        // Pins are the image's Pointer(Clone) children, and the text of each pin's first child is
        // its label.
        return Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).gameObject).Where(g => g.name == "Pointer(Clone)" && (all || g.activeSelf))
            .Select(g => g.transform.GetChild(0).GetComponent<Text>().text).ToArray();
    }

    // What an asset card does when it shows: the scan is registered, and marked when the asset has a map.
    static void Scan(int id, string name, bool mapped)
    {
        RecentScans.RegisterScan(name, id);
        if (mapped) RecentScans.AssetHasMap(id);
    }

    static void Buttons(bool up, bool down)
    {
        // Up goes to the level listed above the current one, and Down to the one below.
        Assert.Equal(up, Map.UpButton.interactable);
        Assert.Equal(down, Map.DownButton.interactable);
    }

    // The server's address as connected, and with a scheme.
    [Theory]
    [InlineData("")]
    [InlineData("http://")]
    public void OpeningTheFloorPlanShowsTheAssetsLevelWithItsPinAndTheLastScan(string scheme)
    {
        // Valve 3 is the last scan with a map, so the request for the default asset 8 also names
        // asset 3. Both pins are created, but only This Asset is active on Ground, because Last
        // Scan belongs to Level 1. Ground is the last level, so only Up is enabled.
        Scan(3, "Valve 3", true);
        Connect("works");
        Server.WebServerURL = scheme + Server.WebServerURL;
        Run("click Canvas/Toolbar/FloorPlanButton");
        Shows("Ground", "ground.png");
        Assert.Contains("/s/works/api/getmaps?id=8&asset=3", Log.ToString());
        Assert.False(Map.LoadingPanel.activeSelf);
        Assert.Equal(new[] { "This Asset" }, Pins());
        Assert.Equal(new[] { "Last Scan", "This Asset" }, Pins(true));
        Buttons(true, false);
    }

    [Theory]
    [InlineData(null, 8, "Unable To Load Maps")]
    [InlineData("empty", 8, "No Maps Available")]
    [InlineData("works", 5, "No Maps Available")]
    public void OpeningTheFloorPlanSaysWhyThereIsNone(string site, int id, string message)
    {
        // Without a connection the load fails outright. The empty site has no maps, and asset 5 in
        // works has no level, so both of those cases say No Maps Available and the loading panel
        // stays up.
        Map.AssetID = id;
        if (site != null) Connect(site);
        Run("click Canvas/Toolbar/FloorPlanButton");
        Text shown = At<Text>("Canvas/Map/LoadingPanel/Message");
        Until(() => shown.text != "Loading Maps");
        Assert.Equal(message, shown.text);
        Assert.True(Map.LoadingPanel.activeSelf);
    }

    [Fact]
    public void ReopeningForASiteWithoutMapsSaysSoWithBothLevelButtonsGrey()
    {
        // The works levels must not linger after the switch to the empty site, so both level
        // buttons end up disabled.
        Open("works");
        Shows("Ground", "ground.png");
        Run("click Canvas/Map/CloseButton");
        Frames(30);
        Connect("empty");
        Run("click Canvas/Toolbar/FloorPlanButton");
        Text shown = At<Text>("Canvas/Map/LoadingPanel/Message");
        Until(() => shown.text == "No Maps Available");
        Assert.True(Map.LoadingPanel.activeSelf);
        Buttons(false, false);
    }

    [Fact]
    public void AMapThatArrivesAfterTheUserMovedOnStaysWithItsLevel()
    {
        // The map for Bottom is still downloading when the user returns to Top. After a second of
        // frames Top's image remains, so the late map did not replace it. The next jump to the
        // last scan shows bottom.png with no frame in between, so the map that downloaded was kept
        // for its level.
        Scan(3, "Valve 3", true);
        Site("yard", "<bounds minx='0' miny='0' width='100' height='50'/><map name='Top' image='top.png'/><map name='Middle' image='middle.png'/><map name='Bottom' image='bottom.png'/>",
            "<asset id='8' name='Pump 8' x='25' y='10' level='Top'/><asset id='3' name='Valve 3' x='70' y='40' level='Bottom'/>");
        Open("yard");
        Shows("Top", "top.png");
        // To the last scan's level and straight back while its map downloads.
        Run("click Canvas/Map/LastScanButton");
        Run("click Canvas/Map/AssetButton");
        for (Stopwatch clock = Stopwatch.StartNew(); clock.ElapsedMilliseconds < 1000; Thread.Sleep(5))
            Frames(1);
        Assert.Equal("top.png", Map.MapPanel.sprite.name);
        Run("click Canvas/Map/LastScanButton");
        Assert.Equal("bottom.png", Map.MapPanel.sprite.name);
    }

    [Fact]
    public void LevelButtonsAndFocusChangeLevelAndGreyAtTheEnds()
    {
        // Up shows Level 1, where only the Last Scan pin is active. The Last Scan and Asset
        // buttons jump to those pins' levels, and going back to the asset recentres the image at
        // zero.
        Scan(3, "Valve 3", true);
        Open("works");
        Shows("Ground", "ground.png");
        Run("click Canvas/Map/UpButton");
        Shows("Level 1", "level1.png");
        Assert.Equal(new[] { "Last Scan" }, Pins());
        Buttons(false, true);
        Run("click Canvas/Map/DownButton");
        Shows("Ground", "ground.png");
        Buttons(true, false);
        Run("click Canvas/Map/LastScanButton");
        Shows("Level 1", "level1.png");
        Buttons(false, true);
        Run("click Canvas/Map/AssetButton");
        Shows("Ground", "ground.png");
        Assert.Equal(Vector2.zero, Image.anchoredPosition);
        Buttons(true, false);
    }

    [Fact]
    public void DragPansTheWheelZoomsAndCloseHidesThePanel()
    {
        // Holding the mouse while it moves from (500, 400) to (600, 380) shifts the image by (100,
        // -20). One wheel step of 500 scales the width from 1024 to 1536, a factor of 1.5. Close
        // sets the Animator's Closed flag, and the panel is inactive 30 frames later.
        Open("works");
        Shows("Ground", "ground.png");
        Vector2 before = Image.anchoredPosition;
        Run("mouse 500 400");
        Run("call Canvas/Map MapLoader.MouseDown");
        Run("mouse 600 380");
        Frames(1);
        Run("call Canvas/Map MapLoader.MouseUp");
        Run("mouse 0 0");
        Frames(1);
        Assert.Equal(before + new Vector2(100, -20), Image.anchoredPosition);
        Run("wheel 500");
        Frames(1);
        Assert.Equal(1536, Image.rect.width, 3);
        Run("click Canvas/Map/CloseButton");
        Assert.True(At<Animator>("Canvas/Map").GetBool("Closed"));
        Frames(30);
        Assert.False(At("Canvas/Map").activeSelf);
    }

    /// <summary>
    /// Scans are applied in order, and m marks one with a map. The result is the newest mapped scan
    /// that is not asset 8, or else 0. 8m alone gives 0. In 3m 5, scan 5 has no map, so 3 wins. In
    /// 3m 4m 3, scanning 3 again makes it newest, and it keeps the map mark from its first scan.
    /// </summary>
    [Theory]
    [InlineData("", 0)]
    [InlineData("8m", 0)]
    [InlineData("3m 4m", 4)]
    [InlineData("3m 5", 3)]
    [InlineData("3m 4m 3", 3)]
    public void LastMappedScanIsTheNewestOtherAssetWithAMap(string scans, int expected)
    {
        foreach (string s in scans.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            Scan(int.Parse(s.TrimEnd('m')), "Asset", s.EndsWith("m"));
        Assert.Equal(expected, Map.RC.GetLastMappedNot(8));
    }

    // The level first loaded, and the map image's size (1024x768 screen) on the asset's level.
    [Theory]
    [InlineData(Levels, "Level 1", 1024, 512)]
    [InlineData("<bounds minx='0' miny='0' width='100' height='50'/><map name='Level 1' image='level1.png'/><map name='Ground' image='ground.png' current='yes'/>", "Ground", 1024, 512)]
    [InlineData("<bounds minx='0' miny='0' width='100' height='50'/><map name='Level 1' image='level1.png' tlx='0' tly='0' brx='50' bry='50' current='yes'/><map name='Ground' image='ground.png'/>", "Level 1", 384, 768)]
    public void TheMapSetGivesTheStartLevelAndEachLevelsRectangle(string maps, string first, float width, float height)
    {
        // The log's first Loading Map line names the level loaded first. With no current attribute
        // that is Level 1, the first one listed, even though the asset then shows on Ground;
        // current='yes' picks that level instead. With the 100 by 50 bounds, the first two cases
        // give a Ground image of 1024 by 512: the screen's width at the bounds' 2:1 ratio.
        Site("yard", maps, "<asset id='8' name='Pump 8' x='25' y='10' level='Ground'/>");
        Open("yard");
        Shows("Ground", "ground.png");
        Assert.Equal(first, Regex.Match(Log.ToString(), "Loading Map (.*)").Groups[1].Value.Trim());
        Assert.Equal(new Vector2(width, height), Image.sizeDelta);
    }

    [Theory]
    [InlineData("minx='0' miny='0' width='100' height='50'", 25, 10, 256, -102.4, "")]
    [InlineData("minx='-50' miny='100' width='200' height='100'", 50, 150, 512, -256, "")]
    [InlineData("minx='0.5' miny='0.5' width='100' height='50'", 25.5, 10.5, 256, -102.4, "de-DE")]
    public void PinsGoFromWorldToMapByTheBounds(string bounds, float x, float y, float mapX, float mapY, string culture)
    {
        // A pin's position is its offset into the bounds, scaled to the 1024 by 512 image, with y
        // growing downward. First case: 25/100 of 1024 is 256, and 10/50 of 512 gives -102.4.
        // Second case: (50+50)/200 and (150-100)/100 both give a half, so 512 and -256. German
        // culture writes decimals with a comma, so the third case checks that 0.5 is still read as
        // a half; finally restores the culture.
        Site("yard", "<bounds " + bounds + "/><map name='Ground' image='ground.png'/>", "<asset id='8' name='Pump 8' x='" + x.ToString(CultureInfo.InvariantCulture) + "' y='" + y.ToString(CultureInfo.InvariantCulture) + "' level='Ground'/>");
        CultureInfo was = Thread.CurrentThread.CurrentCulture;
        if (culture != "") Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
        try
        {
            Open("yard");
            Shows("Ground", "ground.png");
        }
        finally { Thread.CurrentThread.CurrentCulture = was; }
        Vector2 pin = ((RectTransform)Image.Find("Pointer(Clone)")).anchoredPosition;
        Assert.Equal(mapX, pin.x, 3);
        Assert.Equal(mapY, pin.y, 3);
    }

    [Fact]
    public void ZoomScalesFromTheUnzoomedSizeOnNewLevelsAndReopeningStartsAfresh()
    {
        // Wheel steps multiply: 1.5 on Ground and 1.5 again on Level 1 give 1024 times 2.25. The
        // site is then rewritten while the panel is open, and reopening loads Top, the asset's
        // level, at the unzoomed width of 1024.
        Site("yard", Levels.Replace("ground.png'", "ground.png' current='yes'"), "<asset id='8' name='Pump 8' x='25' y='10' level='Ground'/>");
        Open("yard");
        Shows("Ground", "ground.png");
        Run("wheel 500");
        Frames(1);
        Run("click Canvas/Map/UpButton");
        Shows("Level 1", "level1.png");
        Run("wheel 500");
        Frames(1);
        Assert.Equal(1024 * 2.25f, Image.rect.width, 3);

        // New levels, with the asset on the first, the level shown last.
        Site("yard", "<bounds minx='0' miny='0' width='100' height='50'/><map name='Top' image='top.png'/><map name='Middle' image='middle.png'/>",
            "<asset id='8' name='Pump 8' x='25' y='10' level='Top'/>");
        Run("click Canvas/Map/CloseButton");
        Frames(30);
        Run("click Canvas/Toolbar/FloorPlanButton");
        Shows("Top", "top.png");
        Assert.Equal(1024, Image.rect.width, 3);
    }
}
