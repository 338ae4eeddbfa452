/*
 * Drives the built scene with text commands, button clicks and explicit frame steps, then checks
 * how markers, their copies under OriginPoint, locks, scan history, the action menu, overlays and
 * the QR readout respond. Each test starts from the scene that SceneTest builds. Image writes PNG
 * camera frames into the test folder, and Choose opens a scan button's action menu and clicks one
 * row. Time only moves through Frames, so linger and timeout windows can be probed just before and
 * just after their edge.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZXing;
using ZXing.Rendering;

public class MarkerTests : SceneTest
{
    /// <summary>
    /// Compares by distance with a 0.001 tolerance, because positions and directions come out of
    /// rotations and matrices where exact float equality would fail on rounding.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 0.001f, "expected " + expected + " got " + actual);
    }

    // A PNG file in the test folder: blank, or holding a QR code of the text.
    string Image(string name, string qrText = null)
    {
        // A blank image stays this 8x8 texture; only a QR request replaces it with one sized to
        // the rendered code.
        Texture2D t = new Texture2D(8, 8);
        if (qrText != null)
        {
            // Width and height are requested as 100, but the sizes used below are read back from
            // the result rather than assumed.
            PixelData qr = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = { Width = 100, Height = 100 } }.Write(qrText);
            int w = qr.Width, h = qr.Height;
            t = new Texture2D(w, h);
            // The writer's pixels run 4 bytes each in rows from the top, while SetPixels32 fills
            // rows from the bottom, so texture row i / w reads source row h - 1 - i / w. Example
            // with w = h = 100: i = 0 reads byte (99 * 100 + 0) * 4, the first pixel of the last
            // source row. Only the first byte of each pixel is read and copied to R, G and B,
            // which keeps a two-tone image as it is.
            t.SetPixels32(Enumerable.Range(0, w * h).Select(i => { byte v = qr.Pixels[((h - 1 - i / w) * w + i % w) * 4]; return new Color32(v, v, v, 255); }).ToArray());
        }
        string path = Path.Combine(Dir, name);
        // The PNG goes into Dir, which Dispose deletes along with its contents.
        File.WriteAllBytes(path, t.EncodeToPNG());
        return path;
    }

    // Opens the action menu of a scan button and chooses the row with this label.
    void Choose(string scanButton, string label)
    {
        // The menu is opened by calling OpenDashboard on the button's PerformFakeScan component,
        // and one frame is stepped so the rows exist before they are searched.
        Run("call Canvas/FakeScans/" + scanButton + " PerformFakeScan.OpenDashboard");
        Frames(1);
        // A row is found through its Text child and the click goes to the text's parent, the row
        // itself; First throws when no row has the label, which fails the test.
        Commands.Click(At("Canvas/ActionMenu").GetComponentsInChildren<Text>().First(t => t.text == label).transform.parent.gameObject);
    }

    [Fact]
    public void AMarkerInViewGetsACopyOfTargetAtItsPoseThatLingersWhenLostAndTheLoadingPanelWaitsForTheCamera()
    {
        // The loading panel stays hidden until the connection details are cancelled, then waits
        // for the camera: the first camera frame sets CameraReady on its animator.
        GameObject loading = At("Canvas/CameraLoading");
        Frames(1);
        Assert.False(loading.activeSelf);
        Run("click Canvas/ConnectionDetails/CancelButton");
        Frames(1);
        Assert.True(loading.activeSelf);
        Run("frame " + Image("frame.png"));
        Frames(1);
        Assert.True(loading.GetComponent<Animator>().GetBool("CameraReady"));

        // Arguments are the marker id, the position x y z and the Euler angles; a yaw of 90 turns
        // forward from +z to +x, which is what the direction check below expects.
        Run("marker 2 0.1 0 0.5 0 90 0");
        Frames(1);
        GameObject copy = At("OriginPoint/Marker 2");
        Near(new Vector3(0.1f, 0, 0.5f), copy.transform.position);
        Near(Vector3.right, copy.transform.forward);
        Assert.Equal(2, copy.GetComponent<ARTagInfo>().MarkerID);
        Run("marker 2 off");
        Frames(1);
        // Frame times add up to 1/30 + 1.9 ≈ 1.93 s after the loss with the copy still there, and
        // 2.13 s after the next frame with it gone, so the linger window ends between those two
        // times.
        Frames(1, 1.9f);
        // Unity's overloaded == makes a destroyed object equal null, so == is used here rather
        // than Assert.Null.
        Assert.True(copy != null);
        Frames(1, 0.2f);
        Assert.True(copy == null);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ALostMarkersCopyLingersAndComesBackUnlessABadScanFlaggedIt(bool bad)
    {
        Run("marker 4 0 0 1");
        Frames(1);
        GameObject copy = At("OriginPoint/Marker 4");
        // BadScan flags marker 4 before it is lost; with the flag the copy goes on the very next
        // frame, without it the copy lingers.
        if (bad) MultiTagger.BadScan(4);
        Run("marker 4 off");
        Frames(1);
        Assert.Equal(bad, copy == null);
        // 1.9 s stays inside the linger window timed in the first test, so an unflagged copy still
        // exists when the marker returns.
        Frames(1, 1.9f);
        Run("marker 4 1 0 1");
        Frames(1);
        // An unflagged copy is reused and moved to the new pose; a flagged one stays destroyed,
        // and the path lookup below finds a new copy at (1,0,1).
        Assert.Equal(bad, copy == null);
        Near(new Vector3(1, 0, 1), At("OriginPoint/Marker 4").transform.position);
    }

    [Fact]
    public void TheCopyTakesThePoseOfTheMarkersMatrix()
    {
        // All three Euler angles are non-zero so the check covers rotation order, comparing
        // orientations with Quaternion.Angle to within 0.05 degrees.
        Run("marker 1 0.2 -0.3 0.8 30 45 60");
        Frames(1);
        Transform copy = At("OriginPoint/Marker 1").transform;
        Near(new Vector3(0.2f, -0.3f, 0.8f), copy.position);
        Assert.True(Quaternion.Angle(Quaternion.Euler(30, 45, 60), copy.rotation) < 0.05f);
    }

    [Fact]
    public void ASimulatedScanPutsALockedCopyUnderTheOriginAndIntoTheHistory()
    {
        // ScanMarker yields marker 3 and ScanAsset asset "8"; both copies are named Target(Clone),
        // each is marked Fake, each scan locks its id and the scans are recorded as history.
        Run("click Canvas/FakeScans/ScanMarker");
        Frames(1);
        ARTagInfo info = At<ARTagInfo>("OriginPoint/Target(Clone)");
        Assert.True(info.Fake);
        Assert.Equal(3, info.MarkerID);
        Assert.True(MultiTagger.Locked(3));
        Run("click Canvas/FakeScans/ScanAsset");
        Frames(1);
        info = At<ARTagInfo>("OriginPoint/Target(Clone)");
        Assert.True(info.Fake);
        Assert.Equal("8", info.ARDIID);
        Assert.Equal("8", MultiTagger.GetCurrentARDIID());
        Assert.True(MultiTagger.Locked(8));
        Assert.True(MultiTagger.HasHistory());
    }

    [Fact]
    public void AnAssetScanByAnIdThatIsNoNumberLeavesTheCurrentScan()
    {
        Run("click Canvas/FakeScans/ScanAsset");
        Frames(1);
        // Passes the non-numeric id Pump; the asset 8 copy, the single child under OriginPoint,
        // the current id and the lock must all stay as they were.
        Run("call - MultiTagger.SetCurrentARDIID Pump");
        Frames(1);
        Assert.Equal("8", At<ARTagInfo>("OriginPoint/Target(Clone)").ARDIID);
        Assert.Equal(1, At("OriginPoint").transform.childCount);
        Assert.Equal("8", MultiTagger.GetCurrentARDIID());
        Assert.True(MultiTagger.Locked(8));
    }

    [Fact]
    public void BackReplaysThePreviousMarkerOrAssetScanThenClearsThePins()
    {
        // History is cleared first so that only the three scans below are in it.
        At<MultiTagger>("ARController").ClearHistory();
        // The scans run marker 3, asset 8, marker 3 with no frames between; each Back then steps
        // one entry back: asset 8, then marker 3, then an empty OriginPoint with no history left.
        foreach (string scan in new[] { "ScanMarker", "ScanAsset", "ScanMarker" }) Run("click Canvas/FakeScans/" + scan);
        Run("click Canvas/Toolbar/BackButton");
        Frames(1);
        Assert.Equal("8", At<ARTagInfo>("OriginPoint/Target(Clone)").ARDIID);
        Run("click Canvas/Toolbar/BackButton");
        Frames(1);
        Assert.Equal(3, At<ARTagInfo>("OriginPoint/Target(Clone)").MarkerID);
        Run("click Canvas/Toolbar/BackButton");
        Frames(1);
        Assert.Equal(0, At("OriginPoint").transform.childCount);
        Assert.False(MultiTagger.HasHistory());
    }

    [Fact]
    public void LockPinsTheContentWhileTheMarkerMovesAndTheIconFollowsTheLockState()
    {
        Run("marker 2 0 0 1");
        Frames(1);
        GameObject copy = At("OriginPoint/Marker 2");
        Image icon = At<Image>("Canvas/Toolbar/LockButton");
        // What an asset card does when it shows: the lock button acts on its marker and its content.
        ToggleLock toggle = icon.GetComponent<ToggleLock>();
        toggle.LockID = 2;
        toggle.RootGO = copy;
        // While locked, moving the marker to (1,0,1) leaves the copy at the origin; toggling again
        // unlocks it and the copy takes the marker's position.
        Run("call Canvas/Toolbar/LockButton ToggleLock.Toggle");
        Run("marker 2 1 0 1");
        Frames(1);
        Near(Vector3.zero, copy.transform.position);
        Assert.Equal("Locked", icon.sprite.name);
        Run("call Canvas/Toolbar/LockButton ToggleLock.Toggle");
        Frames(1);
        Near(new Vector3(1, 0, 1), copy.transform.position);
        Assert.Equal("Unlocked", icon.sprite.name);
        // A lock that goes another way (here Escape) turns the icon back too.
        Run("call Canvas/Toolbar/LockButton ToggleLock.Toggle");
        Frames(1);
        // Escape releases the last lock, as the Escape test shows, and the lock icon must follow
        // that change too.
        Run("key Escape");
        Frames(1);
        Assert.False(MultiTagger.Locked(2));
        Assert.Equal("Unlocked", icon.sprite.name);
    }

    [Fact]
    public void ANewLockReplacesTheOldOneAndDestroysItsContent()
    {
        Run("marker 1 0 0 1");
        Run("marker 2 0 0 1");
        Frames(1);
        GameObject one = At("OriginPoint/Marker 1");
        // Locking marker 1 a second time must not stop marker 2's lock from replacing it; the
        // replaced copy is then destroyed, so one == null holds.
        MultiTagger.Lock(1, true, one);
        MultiTagger.Lock(1, true, one);
        MultiTagger.Lock(2, true, At("OriginPoint/Marker 2"));
        Frames(1);
        Assert.True(one == null);
        Assert.False(MultiTagger.Locked(1));
        Assert.True(MultiTagger.Locked(2));
    }

    [Fact]
    public void EscapeClosesAPanelThenTheSimulatedScanThenTheLastLockElseQuits()
    {
        // Rebuilds the scene with a --cameras option; the scene built by the constructor is
        // replaced by this one.
        Build("--cameras", "local;" + CameraTests.Data + "/Lobby;30");
        Run("click Canvas/FakeScans/ScanMarker");
        // Escape works through a fixed order: first the simulated scan goes, emptying OriginPoint,
        // then an open panel closes with the lock kept, then the lock is released, and only then
        // is a quit requested.
        Run("key Escape");
        Frames(1);
        Assert.Equal(0, At("OriginPoint").transform.childCount);
        Run("marker 2 0 0 1");
        Frames(1);
        MultiTagger.Lock(2, true, At("OriginPoint/Marker 2"));
        Run("click Canvas/Toolbar/VideoButton");
        Frames(1);
        CameraControl panel = At<CameraControl>("Canvas/VideoFeeds");
        Run("key Escape");
        Frames(1);
        Assert.False(panel.IsOpen);
        Assert.True(MultiTagger.Locked(2));
        Run("key Escape");
        Frames(1);
        Assert.False(MultiTagger.Locked(2));
        Assert.False(Engine.QuitRequested);
        Run("key Escape");
        Frames(1);
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void TheActionMenuListsTheAssetsPagesAndOpensTheChosenOne()
    {
        Scene.Core.GetComponent<ARDIServer>().WebServerURL = "127.0.0.1:8080/s/plant";
        Run("call Canvas/FakeScans/ScanAsset PerformFakeScan.OpenDashboard");
        Frames(1);
        GameObject menu = At("Canvas/ActionMenu");
        Assert.Equal("Choose Action", At<Text>("Canvas/ActionMenu/Panel/Heading").text);
        Assert.Equal(new[] { "Show Dashboard", "Show Media", "Show 360 Photo", "Show 360 Route", "Show Map", "Cancel" },
            menu.GetComponentsInChildren<Text>().Skip(1).Select(t => t.text));
        Choose("ScanAsset", "Show Dashboard");
        Assert.False(menu.activeSelf);
        Assert.Contains("OpenURL: http://127.0.0.1:8080/s/plant/dashboard/8", Log.ToString());
        Run("call Canvas/FakeScans/ScanAsset PerformFakeScan.Open360Route");
        // The route's from=3 comes from the button's OriginARDIID: once it is set empty below, the
        // two 360 rows drop out of the menu.
        Assert.Contains("OpenURL: http://127.0.0.1:8080/s/plant/360/client/route?from=3&to=8", Log.ToString());
        At<PerformFakeScan>("Canvas/FakeScans/ScanAsset").OriginARDIID = "";
        Run("call Canvas/FakeScans/ScanAsset PerformFakeScan.OpenDashboard");
        Frames(1);
        Assert.Equal(new[] { "Show Dashboard", "Show Media", "Show Map", "Cancel" }, menu.GetComponentsInChildren<Text>().Skip(1).Select(t => t.text));
    }

    /// <summary>
    /// Rows opened through the menu log their own query forms, such as route?id=8&amp;from=3 rather
    /// than the from=3&amp;to=8 of the direct Open360Route call; Cancel only closes the menu and
    /// logs no OpenURL.
    /// </summary>
    [Theory]
    [InlineData("Show Media", "/asset/dashboard-media?assetid=8")]
    [InlineData("Show 360 Photo", "/360/client/asset?id=8")]
    [InlineData("Show 360 Route", "/360/client/route?id=8&from=3")]
    [InlineData("Show Map", "/map/?id=8")]
    [InlineData("Cancel", null)]
    public void EachMenuCodeOpensItsPage(string label, string page)
    {
        Choose("ScanAsset", label);
        Assert.False(At("Canvas/ActionMenu").activeSelf);
        if (page == null) Assert.DoesNotContain("OpenURL", Log.ToString());
        else Assert.Contains("OpenURL: http://" + page, Log.ToString());
    }

    [Fact]
    public void TheQrReadoutShowsTheCodeInTheCameraFrameOrWhyThereIsNone()
    {
        Text readout = At<Text>("Canvas/QRCode/Readout");
        Frames(1);
        // Before any camera frame exists, the readout reports the missing video source.
        Assert.Equal("Video Source Not Found", readout.text);
        Run("frame " + Image("qr.png", "Pump 8"));
        // Two quarter-second frames give the reader half a second of scene time to see the new
        // frame.
        Frames(2, 0.25f);
        Assert.Equal("Pump 8", readout.text);
        Run("frame " + Image("blank.png"));
        Frames(2, 0.25f);
        Assert.Equal("Nothing Happened", readout.text);
    }

    [Fact]
    public void ScriptContentFollowsItsMarkerAndTheCullingStepsSwitchItsCulling()
    {
        // Marker 1 at (0,0,1) with a yaw of 90; the script's label is placed relative to it, and
        // disableculling keeps the label shown after the marker is lost.
        Run("marker 1 0 0 1 0 90 0");
        Frames(1);
        File.WriteAllText(Path.Combine(Dir, "a.xml"), "<script><addshape shape=\"cube\" name=\"Box\" attachto=\"Marker 1\" position=\"0,2,0\"/>" +
            "<imagelabel name=\"Lbl\" rect=\"\" offset=\"1,0,0\" facing=\"0,0,0\"/><disableculling/><animate target=\"Lbl\" positionframes=\"100,1,0,0\"/></script>");
        Run("script " + Path.Combine(Dir, "a.xml"));
        // The script is run by file path, so the test steps frames with Until until the label has
        // been registered.
        Until(() => ScriptAddonAttach.GetAttachableByName("Lbl") != null);
        GameObject label = ScriptAddonAttach.GetAttachableByName("Lbl").Object;
        Near(Vector3.zero, label.transform.position);
        Run("marker 1 1 0 1 0 90 0");
        Frames(1);
        // After the marker moves to (1,0,1) the label is at (1,0,0) and the box attached with
        // position 0,2,0 is at (1,0.16,1).
        Near(new Vector3(1, 0, 0), label.transform.position);
        Near(new Vector3(1, 0.16f, 1), GameObject.Find("Box").transform.position);
        Run("marker 1 off");
        Frames(1);
        // More than 2 s after the loss, the label is still active and the cancel panel shows with
        // it as the lost item.
        Frames(1, 2.1f);
        Assert.True(label.activeSelf);
        Assert.Same(ScriptAddonAttach.GetAttachableByName("Lbl"), At<CancelPanel>("Canvas/CancelPanel").LostItem);
        Assert.True(At("Canvas/CancelPanel").activeSelf);
        // Running enableculling turns culling back on, so the lost marker's label is hidden on the
        // next frame.
        ScriptSystem2.Run(null, "<script><enableculling/></script>");
        Frames(1);
        Assert.False(label.activeSelf);
    }

    [Fact]
    public void OverlaysHideWhileAnOverlayDisablerIsActive()
    {
        GameObject menu = At("Canvas/ActionMenu");
        // No frames are stepped, so the AR2D overlay must switch as soon as the action menu is
        // activated or deactivated.
        menu.SetActive(true);
        Assert.False(At("Canvas/AR2D").activeSelf);
        menu.SetActive(false);
        Assert.True(At("Canvas/AR2D").activeSelf);
    }
}
