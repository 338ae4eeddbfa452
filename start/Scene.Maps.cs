// The scene's floor maps: the map panel (the map image in a scroll view with its pin template, the loading
// panel, the level name, and the buttons that change level, focus the pins and close), the recent scans, and
// the toolbar button that opens the panel. The web map opens from the asset cards (Scene.Cards.cs).
using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
    static void BuildMaps(Options o)
    {
        GameObject panel = Panel("Map", Canvas);
        panel.AddComponent<Animator>();
        MapLoader map = panel.AddComponent<MapLoader>();
        map.RC = panel.AddComponent<RecentScans>();
        GameObject scroll = Panel("Scroll", panel);
        map.SRect = scroll.AddComponent<ScrollRect>();
        GameObject image = Panel("MapImage", scroll);
        map.SRect.content = (RectTransform)image.transform;
        map.MapPanel = image.AddComponent<Image>();
        map.DefaultTexture = Blank("NoMap");
        // The pin template: its clones go beside it on the map image.
        map.Pointer = Panel("Pointer", image);
        map.Pointer.AddComponent<Image>().sprite = Blank("Pin");
        map.Pointer.AddComponent<Animator>();
        Label("Label", map.Pointer, "This Asset");
        map.Pointer.SetActive(false);
        map.LoadingPanel = Panel("LoadingPanel", panel);
        Label("Message", map.LoadingPanel, "Loading Maps");
        map.LevelName = Label("LevelName", panel, "").GetComponent<Text>();
        map.UpButton = Place(Button("UpButton", panel), 450, 60).GetComponent<Button>();
        Wire(map.UpButton.gameObject, map, "MapUp");
        map.DownButton = Place(Button("DownButton", panel), 450, -60).GetComponent<Button>();
        Wire(map.DownButton.gameObject, map, "MapDown");
        Wire(Place(Button("AssetButton", panel), -450, 60), map, "FocusOnAsset");
        Wire(Place(Button("LastScanButton", panel), -450, -60), map, "FocusOnLocation");
        Wire(Place(Button("CloseButton", panel), 450, 330), map, "Close");
        panel.SetActive(false);

        GameObject toolbar = Canvas.transform.Find("Toolbar").gameObject;
        GameObject open = Place(Button("FloorPlanButton", toolbar), 330, 0);
        Wire(open, panel, "SetActive", true);
        Wire(open, map, "Load");
    }
}
