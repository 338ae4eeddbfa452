// The scene's marker part: the marker tracker's MultiTagger beside the controller, with the site root, the origin
// that its marker copies go under and the Target they copy; the camera-loading panel, the lock and back buttons,
// simulated scans with the action menu (which hides the AR overlays while open), the QR readout, and the panel
// that offers to cancel the script of a lost item.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
    static void BuildMarkers(Options o)
    {
        GameObject origin = new GameObject("OriginPoint");

        MultiTagger tagger = Object.FindObjectOfType<ARController>().gameObject.AddComponent<MultiTagger>();
        tagger.SiteRoot = new GameObject("SiteRoot");
        tagger.OriginPoint = origin;
        // The asset cards go on it (Scene.Cards.cs).
        tagger.Target = new GameObject("Target");
        tagger.Target.transform.SetParent(Prefabs.transform, false);
        tagger.LingerTiming = 2;
        GameObject toolbar = Canvas.transform.Find("Toolbar").gameObject;
        tagger.Toggles = toolbar.GetComponent<ToggleSet>();
        tagger.ConnectionUI = Canvas.transform.Find("ConnectionDetails").GetComponent<ConnectionDetails>();
        tagger.CameraLoadingUI = Label("CameraLoading", Canvas, "Loading Camera");
        tagger.CameraLoadingUI.AddComponent<Animator>();
        tagger.CameraLoadingUI.SetActive(false);

        tagger.LockButton = Place(Button("LockButton", toolbar), 330, 0);
        ToggleLock lockToggle = tagger.LockButton.AddComponent<ToggleLock>();
        lockToggle.LockImage = Blank("Locked");
        lockToggle.UnlockImage = Blank("Unlocked");
        Wire(tagger.LockButton, lockToggle, "Toggle");
        GameObject back = Place(Button("BackButton", toolbar), 440, 0);
        Wire(back, back.AddComponent<HistoryGoBack>(), "GoBack");

        // The action menu: a titled panel with a scrolling list of rows cloned from StyleButton.
        GameObject menu = Panel("ActionMenu", Canvas);
        menu.SetActive(false);
        PopupListMenu list = menu.AddComponent<PopupListMenu>();
        menu.AddComponent<OverlayDisabler>();
        list.Canvas = Canvas;
        list.Panel = Panel("Panel", menu);
        Label("Heading", list.Panel, "");
        GameObject scroll = Panel("Scroll", list.Panel);
        GameObject content = Panel("Content", scroll);
        scroll.AddComponent<ScrollRect>().content = (RectTransform)content.transform;
        list.ListItem = Button("StyleButton", content);
        Label("Name", list.ListItem, "");
        Wire(list.ListItem, list.ListItem.AddComponent<PopupMenuButton>(), "Pressed");
        list.ListItem.SetActive(false);
        list.ScrollBar = Panel("ScrollBar", list.Panel);
        list.ScrollBar.AddComponent<Scrollbar>();

        // Simulated scans: of a marker, and of an asset reached from another (the origin of its 360 route).
        GameObject scans = Place(Panel("FakeScans", Canvas), -400, -250);
        PerformFakeScan marker = Button("ScanMarker", scans).AddComponent<PerformFakeScan>();
        marker.ID = 3;
        PerformFakeScan asset = Place(Button("ScanAsset", scans), 0, -40).AddComponent<PerformFakeScan>();
        asset.ARDIID = "8";
        asset.OriginARDIID = "3";
        foreach (PerformFakeScan scan in new[] { marker, asset })
        {
            scan.PopupList = list;
            Wire(scan.gameObject, scan, "FakeScan");
        }

        GameObject qr = Panel("QRCode", Canvas);
        qr.AddComponent<QRCScan>().QRCReadout = Label("Readout", qr, "").GetComponent<Text>();

        ScriptAddonAttach.Instance.LostPanel = Canvas.transform.Find("CancelPanel").GetComponent<CancelPanel>();
    }
}
