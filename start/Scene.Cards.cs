// The scene's asset cards: the live-value parts on the core object, the AR canvas layer that keeps the cards over
// their markers, the card prefabs and row templates that Target's AR2DElement builds from (with the children it
// looks up by name), the Pins panel and the status bar.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
    static void BuildCards(Options o)
    {
        Core.AddComponent<DynamicServerSource>();
        Core.AddComponent<InteractionSystem>();
        Core.AddComponent<PropertyDisplay>();
        // The cards lie under the panels that open over them.
        GameObject layer = Panel("AR2D", Canvas);
        layer.transform.SetAsFirstSibling();
        layer.AddComponent<AR2DCanvas>();
        // The AR overlays that an open panel with an OverlayDisabler hides.
        CollabConnection.Instance.Overlays = layer;

        MultiTagger tagger = Object.FindObjectOfType<MultiTagger>();
        AR2DElement element = tagger.Target.AddComponent<AR2DElement>();
        GameObject cards = Panel("Cards", Prefabs);
        element.LockButton = tagger.LockButton;
        element.ExternalTextureLoader = Canvas.transform.Find("WebImage").GetComponent<WebSpriteLoader>();
        element.BackButton = Blank("Back");

        element.Marker = Panel("MarkerCard", cards);
        Label("Text", Panel("Panel", element.Marker), "");
        element.Error = Panel("ErrorCard", cards);
        GameObject panel = Panel("Panel", element.Error);
        Label("Title", panel, "Error");
        Label("Message", panel, "");
        element.Ident = Panel("IdentCard", cards);
        panel = Panel("Panel", element.Ident);
        foreach (string name in new[] { "Heading", "Location", "Description" }) Label(name, panel, "");

        // The spinner's lock button locks the marker while the card loads.
        element.Loading = Panel("LoadingCard", cards);
        panel = Panel("Panel", element.Loading);
        panel.AddComponent<Image>();
        Label("Spinner", panel, "Loading");
        GameObject loadingLock = Button("Lock", panel);
        ToggleLoadingLock toggle = loadingLock.AddComponent<ToggleLoadingLock>();
        toggle.LockImage = Blank("Locked");
        toggle.UnlockImage = Blank("Unlocked");
        Wire(loadingLock, toggle, "Toggle");

        BuildInfoCard(element, cards);

        element.Multiple = Panel("MultipleCard", cards);
        Panel("Panel", element.Multiple);
        GameObject region = Panel("ScrollRegion", element.Multiple);
        Label("Text", Act<PerformFakeScan>(Button("Button", Panel("Details", region)), "FakeScan").gameObject, "");
        Act<HistoryGoBack>(Button("Back", element.Multiple), "GoBack").gameObject.SetActive(false);

        // The pointer to a nearby asset or a part; its button rescans the asset.
        element.LocationPointer = Panel("Pointer", cards);
        Label("Heading", element.LocationPointer, "");
        Label("FullName", element.LocationPointer, "");
        Act<PerformFakeScan>(Button("Button", element.LocationPointer), "FakeScan");

        BuildTemplates(element, cards);
        BuildPins();
        BuildStatusBar();
    }

    // The info card: heading, location and description, the rows' scrolling list, the status icons, the lock,
    // back, dashboard and map buttons, and the buttons for the relationships and media views.
    static void BuildInfoCard(AR2DElement element, GameObject cards)
    {
        GameObject info = element.Info = Panel("InfoCard", cards);
        info.AddComponent<UIVerticalManager>();
        IconList icons = info.AddComponent<IconList>();
        Panel("Panel", info);
        foreach (string name in new[] { "Heading", "FullName", "Description" }) Label(name, info, "");
        Panel("Details", Panel("ScrollRegion", info));

        GameObject set = Panel("Icons", info);
        GameObject[] shown = new GameObject[5];
        string[] names = { "Alert", "UpstreamAlert", "ZeroEnergy", "Isolated", "UnknownIsolation" };
        for (int i = 0; i < 5; i++)
        {
            shown[i] = Panel(names[i], set);
            shown[i].AddComponent<Image>().sprite = Blank(names[i]);
            shown[i].SetActive(false);
        }
        icons.AlertIcon = shown[0];
        icons.USAlertIcon = shown[1];
        icons.ZeroEnergyIcon = shown[2];
        icons.IsolatedIcon = shown[3];
        icons.UnknownIsolationIcon = shown[4];

        ToggleLock cardLock = Act<ToggleLock>(Button("Lock", info), "Toggle");
        cardLock.LockImage = Blank("Locked");
        cardLock.UnlockImage = Blank("Unlocked");
        Act<HistoryGoBack>(Button("Back", info), "GoBack").gameObject.SetActive(false);
        Act<URLButton>(Button("Dashboard", info), "OpenURL");
        Act<MapSceneButton>(Button("Map", info), "ShowMap");
        GameObject views = Panel("Bright", info);
        Act<ToggleInfoType>(Button("Relationships", views), "ToggleRelationships");
        Act<ToggleInfoType>(Button("Media", views), "ToggleMenu").InfoType = ToggleInfoType.InfoTypes.menu;
    }

    // One row template a property type (and the section headings), named by the type, inactive.
    static void BuildTemplates(AR2DElement element, GameObject cards)
    {
        GameObject t = element.Templates = Panel("Templates", cards);
        Template(t, "TAG", "FieldName");
        Template(t, "SECTION", "Text");
        GameObject collapse = Template(Button("COLLAPSESECTION", t), null, "Text");
        Act<CollapsibleSet>(collapse, "Toggle");
        Act<PerformFakeScan>(Button("Button", Template(t, "REFERENCESECTION", "Text")), "FakeScan");
        GameObject alert = Template(t, "ALERT", "FieldName", "Origin");
        alert.AddComponent<Animator>();
        Act<URLButton>(Button("URLButton", alert), "OpenURL");
        foreach (string type in new[] { "MEASUREMENT", "STATUS", "STATE", "ENUM", "LOOKUP" })
        {
            GameObject row = Template(t, type, "FieldName", "Value");
            Act<PinThis>(Button("PinButton", row), "Pin");
            if (type == "STATUS")
            {
                Act<URLButton>(Button("BGImage", row), "OpenURL");
                Panel("FGImage", row).AddComponent<Image>();
            }
            else if (type != "LOOKUP") Act<URLButton>(Button("InfoButton", row), "OpenURL");
        }
        foreach (string type in new[] { "TEXT", "DETAIL", "IPADDRESS" }) Template(t, type, "FieldName");
        foreach (string type in new[] { "ASSETREF", "RELATIONSHIP" })
            Act<PerformFakeScan>(Button("Button", Template(t, type, "RelTo", "RelDesc")), "FakeScan");
        // Links: the label and the button beside it both open the address.
        foreach (string type in new[] { "URL", "FETCHPAGE", "STATUSPAGE" })
        {
            GameObject row = Template(t, type, "FieldName");
            Act<URLButton>(row.transform.Find("FieldName").gameObject, "OpenURL");
            Act<URLButton>(Button("URLButton", row), "OpenURL");
        }
        Act<URLButton>(Button("Indicator", Template(t, "WARNINGS")), "OpenURL");
    }

    // A row template under the templates (or the object given, with type null), 300 by 30, with these labels.
    static GameObject Template(GameObject parent, string type, params string[] labels)
    {
        GameObject row = type == null ? parent : Panel(type, parent);
        ((RectTransform)row.transform).sizeDelta = new Vector2(300, 30);
        foreach (string label in labels) Label(label, row, "");
        row.SetActive(false);
        return row;
    }

    // What a button does, wired as in the editor: a method of a component on it.
    static T Act<T>(GameObject button, string method) where T : Component
    {
        if (button.GetComponent<Button>() == null) button.AddComponent<Button>();
        T c = button.AddComponent<T>();
        Wire(button, c, method);
        return c;
    }

    // The Pins panel, opened from the toolbar: a row for each pinned live value.
    static void BuildPins()
    {
        PinList pins = Dialog<PinList>("Pins");
        pins.PinTemplate = Panel("Pin", Panel("List", pins.gameObject));
        Label("Name", pins.PinTemplate, "");
        Label("Value", pins.PinTemplate, "...");
        pins.PinTemplate.SetActive(false);

        GameObject toolbar = Canvas.transform.Find("Toolbar").gameObject;
        ToggleSet set = toolbar.GetComponent<ToggleSet>();
        GameObject open = Place(Button("PinsButton", toolbar), 550, 0);
        Wire(open, set, "ToggleTo", "Pins");
        set.Toggles.Add(new ToggleSet.ToggleButton { UIElement = pins, Name = "Pins", Img = open.GetComponent<Image>() });
    }

    // The status bar that opens once connected: the client's version, the server list button, and the button
    // to a newer build that the server offers.
    static void BuildStatusBar()
    {
        ServerStatus status = Canvas.transform.Find("ServerStatus").GetComponent<ServerStatus>();
        status.ClientName = "ARClient";
        status.Version = "1.0";
        status.BuildNo = 100;
        status.ServerList = Canvas.transform.Find("ServerBrowser").GetComponent<ServerBrowser>();
        status.ConDetails = Canvas.transform.Find("ConnectionDetails").GetComponent<ConnectionDetails>();
        GameObject bar = Panel("Bar", status.gameObject);
        status.VersionText = Label("Version", bar, "").GetComponent<Text>();
        Wire(Button("ServerButton", bar), status, "OpenServerList");
        status.NewVersion = Act<URLButton>(Button("NewVersion", bar), "OpenURL").gameObject;
        Label("Label", status.NewVersion, "New Version Available");
        status.NewVersion.SetActive(false);
    }
}
