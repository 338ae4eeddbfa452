// The scene the engine would load, built in code: the core object, the camera, the canvas with its panels,
// and the objects that the code finds by name or reads from its public fields. Art is blank placeholders.
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scene
{
    public static GameObject Core, Canvas, Prefabs;

    /// <summary>Empties the engine and builds the scene for these settings.</summary>
    public static void Build(Options o)
    {
        Engine.Reset();
        Directory.CreateDirectory(o.DataPath);
        Directory.CreateDirectory(o.AssetsPath);
        Engine.SetDataPaths(o.DataPath, o.AssetsPath);
        Engine.SetScreen(o.Width, o.Height);
        SystemInfo.supportsGyroscope = o.Gyroscope;

        Prefabs = new GameObject("Prefabs");
        Prefabs.SetActive(false);
        Core = new GameObject("Core");
        Core.AddComponent<DataCore>();
        Core.AddComponent<ARMode>();
        Core.AddComponent<StayAwake>();
        GameObject cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        new GameObject("EventSystem").AddComponent<EventSystem>();

        Canvas = new GameObject("Canvas", typeof(RectTransform));
        Canvas.AddComponent<Canvas>();
        RectTransform crt = (RectTransform)Canvas.transform;
        crt.anchorMin = crt.anchorMax = Vector2.zero;
        crt.sizeDelta = new Vector2(o.Width, o.Height);
        crt.anchoredPosition = new Vector2(o.Width / 2f, o.Height / 2f);

        BuildOptions(o);
        BuildPopups();
        BuildForms();
        BuildConnection(o);
        BuildScript(o);
        BuildCameras(o);
        BuildCollab(o);
        BuildMarkers(o);
        BuildMaps(o);
        BuildCards(o);
        BuildShares(o);
    }

    // The toolbar with the options and glove buttons; the options list with the AR mode button and a sub-menu.
    static void BuildOptions(Options o)
    {
        GameObject toolbar = Panel("Toolbar", Canvas);
        ((RectTransform)toolbar.transform).anchoredPosition = new Vector2(0, o.Height / 2f - 50);
        GameObject list = Panel("OptionList", Canvas);
        list.SetActive(false);
        GameObject options = Button("OptionsButton", toolbar);
        ShowOptions show = options.AddComponent<ShowOptions>();
        show.OptionList = list;
        Wire(options, show, "ShowOptionList");

        GameObject mode = Button("ModeButton", list);
        Wire(mode, mode.AddComponent<ChangeARMode>(), "NextARMode");

        GameObject glove = new GameObject("Glove");
        GloveController ctrl = glove.AddComponent<GloveController>();
        GameObject gloveButton = Button("GloveButton", toolbar);
        ((RectTransform)gloveButton.transform).anchoredPosition = new Vector2(110, 0);
        ctrl.GloveModeButton = gloveButton;
        GloveToggle toggle = gloveButton.AddComponent<GloveToggle>();
        toggle.Ctrl = ctrl;
        toggle.NotTracking = Blank("NotTracking");
        toggle.Tracking = Blank("Tracking");
        Wire(gloveButton, toggle, "ToggleGloveMode");

        GameObject subMenu = Panel("SubMenu", Prefabs);
        Label("Title", subMenu, "Sub Menu");
        GameObject infoParent = Panel("InfoParent", Canvas);
        GameObject open = Button("SubMenuButton", list);
        OpenSubMenu osm = open.AddComponent<OpenSubMenu>();
        osm.SubMenuPrefab = subMenu;
        osm.InfoParent = infoParent;
        Wire(open, osm, "OpenMenu");
    }

    // The text entry popup, with the children it looks up by name; the group button hands it its handler.
    static void BuildPopups()
    {
        GameObject entry = Panel("TextEntryPopup", Canvas);
        PopupTextEntry pte = entry.AddComponent<PopupTextEntry>();
        GameObject panel = Panel("Panel", entry);
        Label("Heading", panel, "");
        pte.EntryField = Field("EntryField", panel, 0).GetComponent<InputField>();
        pte.Panel = panel;
        pte.Canvas = Canvas;
        Wire(Button("OK", panel), pte, "Commit");
        Wire(Button("Cancel", panel), pte, "Cancel");
        entry.SetActive(false);
    }

    // Two fields that Tab moves between, the on-screen keyboard, a web image, a notice, a PLY importer.
    static void BuildForms()
    {
        GameObject form = Panel("Form", Canvas);
        form.AddComponent<TabToNextField>();
        Field("FirstField", form, 40);
        Field("SecondField", form, -40);
        Panel("Keyboard", Canvas).AddComponent<OnScreenKeyboard>();
        GameObject web = Panel("WebImage", Canvas);
        web.AddComponent<Image>();
        web.AddComponent<WebSpriteLoader>();
        Label("Notice", Canvas, "Notice").AddComponent<SelfDestruct>();
        new GameObject("Upright").AddComponent<ForceDefaultRotation>();
        new GameObject("Model").AddComponent<importPLY>();
    }

    public static GameObject Panel(string name, GameObject parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    public static GameObject Label(string name, GameObject parent, string text)
    {
        GameObject go = Panel(name, parent);
        go.AddComponent<Text>().text = text;
        return go;
    }

    public static GameObject Button(string name, GameObject parent)
    {
        GameObject go = Panel(name, parent);
        go.AddComponent<Image>();
        go.AddComponent<Button>();
        return go;
    }

    /// <summary>What wiring a button's click to a component's method in the editor does.</summary>
    public static void Wire(GameObject button, Object target, string method, object argument = null)
    {
        button.GetComponent<Button>().onClick.AddPersistentListener(target, method, argument);
    }

    public static GameObject Field(string name, GameObject parent, float y)
    {
        GameObject go = Panel(name, parent);
        ((RectTransform)go.transform).anchoredPosition = new Vector2(0, y);
        InputField field = go.AddComponent<InputField>();
        Label("Placeholder", go, "");
        field.placeholder = go.transform.Find("Placeholder").GetComponent<Text>();
        field.textComponent = Label("Text", go, "").GetComponent<Text>();
        return go;
    }

    /// <summary>A blank placeholder sprite standing for missing art.</summary>
    public static Sprite Blank(string name)
    {
        Sprite s = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        s.name = name;
        return s;
    }
}
