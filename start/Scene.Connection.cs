// The connection screens: the status panel, the saved-server list with its add-server dialog, the site list,
// the panel that opens once connected, a quit button, and an option shown only for newer servers.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
    static void BuildConnection(Options o)
    {
        ARDIServer server = Core.AddComponent<ARDIServer>();
        // The status bar that opens once connected (its content: Scene.Cards.cs).
        ServerStatus connected = Dialog<ServerStatus>("ServerStatus");
        ServerBrowser browser = Dialog<ServerBrowser>("ServerBrowser");
        ServerCreator creator = Dialog<ServerCreator>("ServerCreator");
        SiteBrowser sites = Dialog<SiteBrowser>("SiteBrowser");
        ConnectionDetails details = Dialog<ConnectionDetails>("ConnectionDetails");
        details.gameObject.SetActive(true);
        details.OpenByDefault = true;
        details.ServerList = browser;
        details.ServerButton = connected;
        details.SiteList = sites;
        details.Status = Label("Status", details.gameObject, "").GetComponent<Text>();
        details.DemoButton = Place(Button("DemoButton", details.gameObject), -110, -150);
        Wire(details.DemoButton, details, "OpenADemo");
        Wire(Place(Button("ListButton", details.gameObject), 0, -150), details, "OpenList");
        Wire(Place(Button("CancelButton", details.gameObject), 110, -150), details, "Cancel");

        browser.AddServerUI = creator.gameObject;
        browser.StatusUI = details;
        browser.ServerList = List(browser.gameObject);
        browser.ServerButton = Row("ServerButton", browser.ServerList);
        browser.DeleteButton = Row("DeleteButton", browser.ServerList);
        Wire(browser.ServerButton, Brw(browser.ServerButton, browser), "OpenServer");
        Wire(browser.DeleteButton, Brw(browser.DeleteButton, browser), "DeleteServer");
        Wire(Button("AddButton", browser.gameObject), browser, "AddServer");
        Wire(Button("CloseButton", browser.gameObject), browser, "CloseBrowser");

        creator.TitleBar = Label("TitleBar", creator.gameObject, "").GetComponent<Text>();
        creator.URL = Entry("URLField", creator.gameObject, 40).textComponent;
        creator.Username = Entry("UserField", creator.gameObject, 0).textComponent;
        creator.Password = Entry("PasswordField", creator.gameObject, -40);
        creator.Selector = browser;
        Wire(Button("ConnectButton", creator.gameObject), creator, "Connect");
        Wire(Button("CancelButton", creator.gameObject), creator, "CloseCreator");

        sites.StatusUI = details;
        sites.ServerList = List(sites.gameObject);
        sites.ServerButton = Row("SiteButton", sites.ServerList);
        UISiteButton site = sites.ServerButton.AddComponent<UISiteButton>();
        site.Brw = sites;
        Wire(sites.ServerButton, site, "OpenServer");
        Wire(Button("CloseButton", sites.gameObject), sites, "CloseBrowser");

        GameObject quit = Place(Button("QuitButton", Canvas.transform.Find("Toolbar").gameObject), 220, 0);
        Wire(quit, quit.AddComponent<CloseUIButton>(), "CloseUp");
        Button("NewServerOption", Canvas.transform.Find("OptionList").gameObject).AddComponent<OnlyForVersion>();

        if (o.Server != null) server.Connect(o.Server, false);
    }

    // A panel that opens and closes through its animator, inactive until first opened.
    static T Dialog<T>(string name) where T : UITransition
    {
        GameObject go = Panel(name, Canvas);
        go.SetActive(false);
        go.AddComponent<Animator>();
        return go.AddComponent<T>();
    }

    static GameObject Place(GameObject go, float x, float y)
    {
        ((RectTransform)go.transform).anchoredPosition = new Vector2(x, y);
        return go;
    }

    // A scrolling list; the rows go in the returned object.
    static GameObject List(GameObject parent)
    {
        GameObject scroll = Panel("Scroll", parent);
        scroll.AddComponent<ScrollRect>();
        return Panel("List", scroll);
    }

    // A row template: a button whose first child shows its text.
    static GameObject Row(string name, GameObject list)
    {
        GameObject row = Button(name, list);
        Label("Label", row, "");
        row.SetActive(false);
        return row;
    }

    static UIServerButton Brw(GameObject row, ServerBrowser browser)
    {
        UIServerButton b = row.AddComponent<UIServerButton>();
        b.Brw = browser;
        return b;
    }

    // An input field on a background image that turns pink for a wrong entry.
    static InputField Entry(string name, GameObject parent, float y)
    {
        GameObject go = Field(name, parent, y);
        go.AddComponent<Image>();
        return go.GetComponent<InputField>();
    }
}
