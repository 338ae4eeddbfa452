/*
 * Builds and refreshes the 2D overlay card for one scanned tag or asset. SetOverlay either shows a
 * plain marker card right away or starts a coroutine that asks the server for the asset's XML,
 * keyed by asset ID or by tag number, with a loading panel in the meantime. The reply is kept in
 * ARDIDoc and handed to CreateTwoD. CreateTwoD picks a prefab by mode and fills it through
 * ShowInfo, ShowIdentity, ShowMarker or ShowMultipleTargets; ShowInfo hands off to ShowMenu or
 * ShowRels when Mode asks for them, and Refresh switches Mode and rebuilds from the stored
 * document. Live values become SharedVariable components registered with DynamicServerSource under
 * "source:id:node" codes, and pointer objects placed in the scene are kept in OffsetTracking so
 * OnDestroy can remove them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Component that must sit on an object that also carries ARTagInfo, because SetOverlay, CreateTwoD
/// and CreateError all read that component from gameObject. Start registers the object with
/// AR2DCanvas and OnDestroy unregisters it together with every pointer this card created.
/// </summary>
public class AR2DElement : MonoBehaviour, IAR2D
{
    /// <summary>
    /// Card prefabs. CreateTwoD clones Marker, Ident or Info according to the current ARMode, and
    /// clones Multiple instead whenever the reply holds more than one asset. Loading is cloned by
    /// LoadingIndicator while a request is pending, and Error is cloned by CreateError.
    /// </summary>
    public GameObject     Marker;

    public GameObject     Ident;
    public GameObject     Info;
    public GameObject     Error;
    public GameObject     Multiple;
    public GameObject     Loading;
    /// <summary>
    /// Scene object outside the card. ShowInfo activates it and points its ToggleLock at the new
    /// card and marker, so it follows whichever info card was built last.
    /// </summary>
    public GameObject     LockButton;

    /// <summary>
    /// Parent of the row prefabs. ShowInfo, ShowMenu and ShowRels index its children by upper-cased
    /// name, so a child's name must match the server's type string (TAG, SECTION, ALERT,
    /// MEASUREMENT and so on). Two children whose names match once upper-cased make Dictionary.Add
    /// throw and stop the build.
    /// </summary>
    public GameObject Templates;

    public Sprite BackButton;

    /// <summary>
    /// Asset ID of the card on screen, copied from ARTagInfo. IncomingMessage compares it with the
    /// first field of each "pchange" message, so only changes addressed to this asset are applied.
    /// </summary>
    string ARDIID = string.Empty;

    /// <summary>
    /// Last parsed server reply. Refresh rebuilds the card from it without a new request, so
    /// Refresh depends on a request coroutine having loaded it first.
    /// </summary>
    XmlDocument ARDIDoc;

    /// <summary>
    /// View selector read by ShowInfo: "menu" shows ShowMenu, "relationships" shows ShowRels, and
    /// any other value, including the empty start value and "Details", shows the property view.
    /// </summary>
    string Mode = string.Empty;

    /// <summary>
    /// Tag number copied from ARTagInfo in SetOverlay. It is used for the lock checks in the Show
    /// methods and for the marker-visibility test in ShowMultipleTargets.
    /// </summary>
    int MarkerID;

    /// <summary>
    /// Pairs a property ID with the row object built for it. ApplyPropertyChange uses these pairs
    /// to find which rows to rewrite; Type holds the server's type string, and only "TEXT" rows are
    /// rewritten.
    /// </summary>
    class PropertyObject
    {
        public string Name;
        public string Type;
        public int ID;
        public GameObject Base;

        public PropertyObject(int id, string name, string type, GameObject bas)
        {
            Name = name;
            ID = id;
            Type = type;
            Base = bas;
        }
    }

    /// <summary>
    /// Container for everything this element displays: the loader, the card and error panels are
    /// all parented under it, and CleanObject empties it before a rebuild.
    /// </summary>
    GameObject Overlay;

    /// <summary>
    /// Live bindings keyed by code. Properties use "source:id:node" (LOOKUP uses "source:id:text")
    /// and alerts use "asset:-1:alertid". Dictionary.Add throws on a repeated code and every caller
    /// catches that, so the first row with a given code keeps the binding. After the info build,
    /// each entry is passed to DynamicServerSource.AddData.
    /// </summary>
    Dictionary<string, SharedVariable> VariableNames = new Dictionary<string, SharedVariable>();
    /// <summary>
    /// Codes of STATUS, STATE, ENUM and LOOKUP bindings. They are passed to AddData with the
    /// animate flag set to false; measurement and alert bindings are passed with true.
    /// </summary>
    List<string> DontAnimate = new List<string>();

    /// <summary>
    /// Rows that ApplyPropertyChange may rewrite. Both the live-value loop and the static-property
    /// loop in ShowInfo fill it, and ShowInfo clears it at the start of each info build.
    /// </summary>
    List<PropertyObject> PropertyRows = new List<PropertyObject>();

    /// <summary>
    /// Shows the waiting panel. It destroys any earlier loader, empties Overlay, clones Loading
    /// under it and wires the panel's "Lock" toggle back to this element. ID is stored in
    /// LoadingMarkerID for ToggleLoadingLock. If MultiTagger already holds a lock for that ID, the
    /// toggle starts out locked. The clone is kept in Loader so that CreateTwoD can destroy it once
    /// the reply is shown.
    /// </summary>
    void LoadingIndicator(GameObject Ovr, int ID = 0)
    {
        if (Loader != null)
            Destroy(Loader);
        Loader = null;
        // Clears the previous card or error from Overlay so that the loader is the only thing
        // shown while the request runs.
        CleanObject(Overlay);
        GameObject G = Instantiate<GameObject>(Loading);
        // A new load starts unlocked; ToggleLoadingLock flips this flag, and the Show methods read
        // it to lock the finished card.
        LockWhenLoaded = false;
        G.transform.localPosition = Vector3.zero;
        G.transform.localRotation = Quaternion.identity;
        G.transform.localScale = Vector3.one;
        // Passing false to SetParent keeps the local position, rotation and scale set above
        // relative to Overlay rather than keeping the world pose.
        G.transform.SetParent(Overlay.transform, false);
        // The Loading prefab needs a descendant named "Lock" that carries ToggleLoadingLock.
        // GetTemplateObject returns null when no such child exists, and the GetComponent call that
        // follows then throws.
        ToggleLoadingLock b = GetTemplateObject(G, "Lock").GetComponent<ToggleLoadingLock>();
        b.element = this;
        LoadingMarkerID = ID;

        if (MultiTagger.Locked(ID))
            b.LockedByDefault();
        Overlay.SetActive(true);
        G.SetActive(true);
        Loader = G;
    }

    GameObject Loader;
    bool LockWhenLoaded = false;
    int LoadingMarkerID;

    /// <summary>
    /// Called by the loading panel's lock toggle. It flips LockWhenLoaded and passes the new state
    /// to MultiTagger for the ID being loaded, so a lock chosen during loading still applies when
    /// the card arrives.
    /// </summary>
    public void ToggleLoadingLock()
    {
        LockWhenLoaded = !LockWhenLoaded;
        MultiTagger.Lock(LoadingMarkerID, LockWhenLoaded, Overlay);
    }

    /// <summary>
    /// Entry point once the overlay exists. In marker mode, or with no server connection, it draws
    /// the marker card at once; CreateTwoD(null) forces that card whatever the mode is. Otherwise
    /// it prefers a request by asset ID and falls back to a request by tag number. Int32.Parse
    /// throws on an asset ID that is not numeric.
    /// </summary>
    public void SetOverlay(GameObject Ovr)
    {
        Overlay = Ovr;
        ARDIServer S = DataCore.GetCore().GetComponent<ARDIServer>();
        ARTagInfo ActiveInfo = gameObject.GetComponent<ARTagInfo>();

        ARMode mode = DataCore.GetCore().GetComponent<ARMode>();
        if (mode.CurrentMode == ARMode.ModeType.marker)
        {
            CreateTwoD(null, false);
        }
        else
        {
            if (S.Connected)
            {

                if (ActiveInfo.ARDIID != string.Empty)
                {
                    LoadingIndicator(Ovr, Int32.Parse(ActiveInfo.ARDIID));
                    // StartCoroutine runs the coroutine only up to its first yield, the wait on
                    // the web request, so the fields assigned after this call are in place before
                    // the reply is handled.
                    StartCoroutine(RequestAsset(ActiveInfo.ARDIID));
                }
                else
                {
                    LoadingIndicator(Ovr, ActiveInfo.MarkerID);
                    StartCoroutine(RequestMarker(ActiveInfo.MarkerID));
                }
            }
            else
            {
                CreateTwoD(null, false);
            }
        }
        MarkerID = ActiveInfo.MarkerID;
        ARDIID = ActiveInfo.ARDIID;

        // Adds an AROverlayInstance to the overlay whose Original points back at this tag object,
        // which links the overlay to the object it belongs to. Each call to SetOverlay adds one
        // more of these components.
        AROverlayInstance Inst = Overlay.AddComponent<AROverlayInstance>();
        Inst.Original = gameObject;
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so childCount does not shrink while this loop
    /// runs and the index reaches every child. The destroyed children stay in the hierarchy until
    /// that frame ends.
    /// </summary>
    private void CleanObject(GameObject G)
    {
        for (int i = 0; i < G.transform.childCount; i++)
            Destroy(G.transform.GetChild(i).gameObject);
    }

    /// <summary>
    /// Switches the view and rebuilds from ARDIDoc without a new request. Asking for the view
    /// already shown goes back to "Details". Example: Mode "" then Refresh("menu") gives "menu";
    /// calling Refresh("menu") again gives "Details", which ShowInfo draws as the property view. A
    /// reply with more than one asset is rebuilt as the list card.
    /// </summary>
    public void Refresh(string X)
    {
        Debug.Log("Refreshing AR Instance");
        CleanObject(Overlay);
        if (X == Mode)
            Mode = "Details";
        else
            Mode = X;
        // GetElementsByTagName searches the whole document. When there are no asset elements,
        // Assets[0] is null, and CreateTwoD(null) then falls back to the marker card.
        XmlNodeList Assets = ARDIDoc.GetElementsByTagName("asset");
        if (Assets.Count > 1)
            CreateTwoD(Assets[0].ParentNode, true);
        else
            CreateTwoD(Assets[0], false);
    }

    /// <summary>
    /// Builds the card for one reply node. Doc is an asset element, the parent of several asset
    /// elements when Multi is true, or null for a marker card. It removes the loader, picks the
    /// prefab, reads the asset's name, ID, description and tag number, records the asset ID on
    /// ARTagInfo, clones the prefab under Overlay and passes it to the matching Show method.
    /// </summary>
    private void CreateTwoD(XmlNode Doc, bool Multi = false)
    {
        if (Loader != null)
        {
            Destroy(Loader);
            Loader = null;
        }
        ARTagInfo ActiveInfo = gameObject.GetComponent<ARTagInfo>();
        ARMode mode = DataCore.GetCore().GetComponent<ARMode>();
        ARMode.ModeType modeType = mode.CurrentMode;


        GameObject T = null;

        // With no document there is nothing to show but the tag itself, so the current mode is
        // replaced by marker for this build.
        if (Doc == null)
            modeType = ARMode.ModeType.marker;


        switch (modeType)
        {
            case ARMode.ModeType.info:
                T = Info;
                break;
            case ARMode.ModeType.ident:
                T = Ident;
                break;
            case ARMode.ModeType.marker:
                T = Marker;
                break;
        }

        // A multi-asset reply uses the list prefab whatever the mode is.
        if (Multi)
            T = Multiple;

        string Name = string.Empty;
        string Description = string.Empty;
        int ID = 0;

        // Reads the asset's direct children. A numeric "id" sets ID; a text that is not numeric
        // makes Int32.Parse throw and ends the build. A tag number found under
        // properties/artag/tagid is written back to ActiveInfo.MarkerID, so an asset scanned by ID
        // learns its marker. A tag number that fails to parse is logged and the old value kept.
        if (Doc != null)
        {
            foreach (XmlNode X in Doc.ChildNodes)
            {
                if (X.Name == "name")
                    Name = X.InnerText;
                if (X.Name == "id")
                    ID = Int32.Parse(X.InnerText);
                if (X.Name == "description")
                    Description = X.InnerText;
                if (X.Name == "properties")
                {
                    foreach (XmlNode Nd in X.ChildNodes)
                        if (Nd.Name == "artag")
                        {
                            foreach (XmlNode Bd in Nd.ChildNodes)
                            {
                                if (Bd.Name == "tagid")
                                    try
                                    {
                                        ActiveInfo.MarkerID = Int32.Parse(Bd.InnerText);
                                    }
                                    catch
                                    {
                                        Debug.LogError("Error: TagID is not a valid MarkerID: " + Bd.InnerText);
                                    }
                            }
                            // Only the first artag property is read; the break leaves the
                            // properties loop after it.
                            break;
                        }
                }
            }
        }

        // A scan by tag learns the asset ID from the response, and so do the live-value messages; a
        // response with no asset ID leaves it empty, so that a reload asks by the tag again.
        if (ActiveInfo.ARDIID == "" && ID != 0)
            ActiveInfo.ARDIID = ID.ToString();
        // The field is refreshed from ARTagInfo so IncomingMessage matches on the ID the card now
        // shows.
        ARDIID = ActiveInfo.ARDIID;

        GameObject Base = Instantiate<GameObject>(T);

        Base.transform.localPosition = Vector3.zero;
        Base.transform.localRotation = Quaternion.identity;
        Base.transform.localScale = Vector3.one;
        // Parented with worldPositionStays false, so the zeroed local pose and unit scale set
        // above hold inside Overlay.
        Base.transform.SetParent(Overlay.transform, false);

        // The list card is filled and activated here and returns early; the mode-specific fillers
        // below are for single assets.
        if (Multi)
        {
            ShowMultipleTargets(Base, ActiveInfo, MarkerID, ID, Name, Description, Doc);
            Base.SetActive(true);
            return;
        }

        // modeType holds one value, so at most one of the three blocks below runs.
        if (modeType == ARMode.ModeType.info)
        {
            ShowInfo(Base, ActiveInfo.MarkerID, ID, Name, Description, Doc);
        }

        if (modeType == ARMode.ModeType.ident)
        {
            ShowIdentity(Base, ID, Name, Description, Doc);
            // Tag info marked Fake gets a two-second SelfDestruct on identity and marker cards;
            // info cards built here get no timer.
            if (ActiveInfo.Fake == true)
                SetTimer();
        }

        if (modeType == ARMode.ModeType.marker)
        {
            ShowMarker(Base, ActiveInfo);

            if (ActiveInfo.Fake == true)
                SetTimer();
        }

        // The card is activated only after it has been filled.
        Base.SetActive(true);
    }

    /// <summary>
    /// Adds a SelfDestruct component to this tag object with a timeout of 2.0.
    /// </summary>
    private void SetTimer()
    {
        SelfDestruct SD = gameObject.AddComponent<SelfDestruct>();
        SD.SetTimeout(2.0f);
    }

    /// <summary>
    /// Rewrites every TEXT row registered under pid. The value is cut at '|' and only the first
    /// piece is shown. Example: row "Mode" with Value "Open|Closed" becomes "Mode: Open". Every
    /// child Text named Text, FieldName or Value in the row receives that string, and rows of other
    /// types with the same ID are left alone.
    /// </summary>
    private void ApplyPropertyChange(int pid, string Value)
    {
        string[] Bits = Value.Split('|');

        foreach (PropertyObject P in PropertyRows)
        {
            if (P.ID == pid && P.Type == "TEXT")
            {

                Text[] Lst = P.Base.GetComponentsInChildren<Text>();

                foreach (Text X in Lst)
                {
                    if (X.gameObject.name == "Text" || X.gameObject.name == "FieldName" || X.gameObject.name == "Value")
                        X.text = P.Name + ": " + Bits[0];
                }
            }
        }
    }

    /// <summary>
    /// Out-of-band handler that ShowInfo registers with DynamicServerSource. A "pchange" message
    /// carries "asset&gt;property&gt;value". Example: "12&gt;40&gt;Open|x" on the card for asset
    /// "12" calls ApplyPropertyChange(40, "Open|x") and returns true. It returns false for other
    /// codes and other assets, and it also returns false, after logging, when a part is missing or
    /// the property ID is not numeric.
    /// </summary>
    private bool IncomingMessage(string Code, string Value)
    {
        try
        {
            if (Code == "pchange")
            {
                string[] V = Value.Split('>');
                if (V[0] == ARDIID)
                {
                    int PropID = int.Parse(V[1]);
                    ApplyPropertyChange(PropID, V[2]);
                    return true;
                }
            }
            return false;
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message + " / " + e.StackTrace);
            return false;
        }
    }

    /// <summary>
    /// Shows an error panel under Overlay next to whatever is already there. The tag shown in the
    /// message is the ID that was requested. When that ID parses as an int it is reported to
    /// MultiTagger.BadScan; a parse failure is swallowed, so no report is made. Tag info marked
    /// Fake gets the same two-second timer as the other cards.
    /// </summary>
    void CreateError(string ErrorMessage, string TagID)
    {
        GameObject Base = Instantiate<GameObject>(Error);
        Base.transform.SetParent(Overlay.transform, false);

        Base.transform.localPosition = Vector3.zero;
        Base.transform.localRotation = Quaternion.identity;
        Base.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        Base.SetActive(true);

        ShowError(Base, ErrorMessage + " (Tag # " + TagID + ")");

        try
        {
            MultiTagger.BadScan(int.Parse(TagID));
        }
        catch
        {
        }

        ARTagInfo ActiveInfo = GetComponent<ARTagInfo>();
        if (ActiveInfo.Fake == true)
            SetTimer();
    }

    /// <summary>
    /// Comparer for the static property list. Before comparing it puts "Y" in front of DETAIL and
    /// "Z" in front of FETCHPAGE, URL and ASSETREF, which moves those types behind the others.
    /// Example: TEXT, URL, DETAIL, WARNINGS become TEXT, ZURL, YDETAIL, WARNINGS and sort to TEXT,
    /// WARNINGS, DETAIL, URL. SortedNodes holds only nodes that have a type attribute, so reading
    /// it here finds a value.
    /// </summary>
    int CompareXmlNodes(XmlNode A, XmlNode B)
    {
        string TypeA = A.Attributes["type"].Value;
        string TypeB = B.Attributes["type"].Value;

        if (TypeA == "FETCHPAGE")
            TypeA = "Z" + TypeA;
        if (TypeA == "DETAIL")
            TypeA = "Y" + TypeA;
		if (TypeA == "URL")
			TypeA = "Z" + TypeA;
		if (TypeA == "ASSETREF")
			TypeA = "Z" + TypeA;

        if (TypeB == "FETCHPAGE")
            TypeB = "Z" + TypeB;
        if (TypeB == "DETAIL")
            TypeB = "Y" + TypeB;
		if (TypeB == "URL")
			TypeB = "Z" + TypeB;
		if (TypeB == "ASSETREF")
			TypeB = "Z" + TypeB;


        // string.CompareTo is culture-sensitive; for plain upper-case type names it follows
        // alphabetical order.
        return TypeA.CompareTo(TypeB);
    }


    IEnumerator RequestMarker(int ID)
    {
        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();

        string Query = "artag=" + ID.ToString();

        WWW www = new WWW(Srv.Sign("http://" + Srv.WebURL + "/api/getardetails?" + Query));

        Debug.Log("Accessing " + ("http://" + Srv.WebURL + "/api/getardetails?" + Query));
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("Error - " + www.error);
            CreateError(www.error, ID.ToString());
        }
        else
        {
            ARDIDoc = new XmlDocument();
            // With XmlResolver set to null, LoadXml does not fetch external entities or DTDs named
            // in the reply.
            ARDIDoc.XmlResolver = null;

            try
            {
                ARDIDoc.LoadXml(www.text);
            }
            catch
            {
                Debug.Log("Response From Server: " + www.text);
                CreateError("The response from the server was garbled or invalid. Please verify that you've connected to an ARDI server", ID.ToString());
                // Ends the coroutine once the garbled-reply error is shown, so nothing below reads
                // a half-loaded document.
                yield break;
            }

            if (ARDIDoc.DocumentElement.Name == "error")
            {
                CreateError(ARDIDoc.GetElementsByTagName("message")[0].InnerText, ID.ToString());
            }
            else
            {
                XmlNodeList Assets = ARDIDoc.GetElementsByTagName("asset");

                if (Assets.Count > 1)
                    CreateTwoD(Assets[0].ParentNode, true);
                else
                    CreateTwoD(Assets[0]);
            }
        }
    }

    /// <summary>
    /// Requests by asset ID instead of tag number and handles the reply in the same way as
    /// RequestMarker: it shows errors through CreateError and sends a single asset to CreateTwoD.
    /// It also logs the raw reply body.
    /// </summary>
    IEnumerator RequestAsset(string ID)
    {
        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();

        string Query = "asset=" + ID;

        WWW www = new WWW(Srv.Sign("http://" + Srv.WebURL + "/api/getardetails?" + Query));

        Debug.Log("Accessing " + ("http://" + Srv.WebURL + "/api/getardetails?" + Query));
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("Error - " + www.error);
            CreateError(www.error, ID);
        }
        else
        {
            Debug.Log(www.text);
            ARDIDoc = new XmlDocument();
            ARDIDoc.XmlResolver = null;

            try
            {
                ARDIDoc.LoadXml(www.text);
            }
            catch
            {
                CreateError("The response from the server was garbled or invalid. Please verify that you've connected to an ARDI server", ID);
                yield break;
            }

            if (ARDIDoc.DocumentElement.Name == "error")
            {
                CreateError(ARDIDoc.GetElementsByTagName("message")[0].InnerText, ID);
            }
            else
            {
                XmlNodeList Assets = ARDIDoc.GetElementsByTagName("asset");

                if (Assets.Count > 1) { 
                    // Multitarget!
                }
                else
                    CreateTwoD(Assets[0]);
            }
        }
    }

    /// <summary>
    /// Moves the last " - " suffix to the front. Example: "Flow - Pump 3" becomes "Pump 3 Flow",
    /// and "A - B - C" becomes "C A - B" because LastIndexOf finds only the last separator. A name
    /// without the separator is returned unchanged.
    /// </summary>
    string CleanPropName(string s)
    {
        int i = s.LastIndexOf(" - ");

        if (i != -1)
            return s.Substring(i + 3) + " " + s.Substring(0,i);

        return s;
    }

    /// <summary>
    /// Three objects that make one floating pointer. Obj is the pointer clone, Parent is its holder
    /// beside the card, and Proxy is the empty object placed at Offset under the tracked parent.
    /// OnDestroy unregisters Obj and destroys all three.
    /// </summary>
    class OffsetTrackItem
    {
        public GameObject Obj;
        public GameObject Parent;
        public GameObject Proxy;
        public Vector3 Offset;
    }

    List<OffsetTrackItem> OffsetTracking = new List<OffsetTrackItem>();

    /// <summary>
    /// Fills the card for a reply that lists several assets; PN's children are the asset elements.
    /// When the marker is visible, assets that carry an ARDISTANCE property become floating
    /// pointers at their offsets. If no more than one asset is left over, the card is hidden and
    /// that asset also gets a pointer at the marker itself. Otherwise the remaining assets are
    /// listed as buttons that rescan by ID.
    /// </summary>
    private void ShowMultipleTargets(GameObject Base, ARTagInfo Inf, int Marker, int ID, string Name, string Desc, XmlNode PN)
    {
        GameObject ButtonTemplate = GetTemplateObject(Base, "Button");
        // The template button stays hidden; only its clones are shown.
        ButtonTemplate.SetActive(false);

        GameObject Deets = GetTemplateObject(Base, "Details");

        float base_y = 0;

        int numDistant = 0;


        string LastName = string.Empty;
        string LastID = string.Empty;

        bool LastVisible = false;

        // A failure inside MultiTagger leaves LastVisible false, which places no pointers and
        // lists every asset as a button.
        try
        {
            LastVisible = MultiTagger.Instance.IsMarkerVisible(Marker);
        }
        catch
        { 
        }

        foreach (XmlNode Nd in PN.ChildNodes)
        {
            string t_Name = string.Empty;
            string t_ID = string.Empty;

            foreach (XmlNode x in Nd.ChildNodes)
            {
                if (x.Name == "name")
                    t_Name = x.InnerText;
                if (x.Name == "id")
                    t_ID = x.InnerText;
            }

            // T is the object that AR2DCanvas pairs with the card; offset proxies are parented
            // under it.
            GameObject T = AR2DCanvas.GetParentFor(Base);
            bool distant = false;
            if (LastVisible)
            {
                foreach (XmlNode x in Nd.ChildNodes)
                {
                    if (x.Name == "properties")
                    {
                        foreach (XmlNode y in x.ChildNodes)
                        {
                            if (y.Attributes["type"].Value == "ARDISTANCE")
                            {
                                Debug.Log("This item has an AR distance!");
                                distant = true;
                                // Fallback offset used when the distance text does not parse; it
                                // is still divided by the marker size below.
                                Vector3 dist = new Vector3(0, 0.4f, 2);
                                string distance_string = string.Empty;
                                string marker_size_string = string.Empty;

                                foreach (XmlNode z in y.ChildNodes)
                                {
                                    if (z.Name == "markersize")
                                        marker_size_string = z.InnerText;
                                    if (z.Name == "distance")
                                        distance_string = z.InnerText;
                                }

                                numDistant++;
                                // Distance comes as "x,y,z" and is divided by the marker size,
                                // with 25 used when the size is missing or not a number. Example:
                                // distance "50,0,100" with markersize "25" gives an offset of (2,
                                // 0, 4).
                                string[] Bits = distance_string.Split(',');

                                try
                                {
                                    dist = new Vector3(float.Parse(Bits[0]), float.Parse(Bits[1]), float.Parse(Bits[2]));
                                }
                                catch
                                {
                                    Debug.LogError("Cannot Parse Distance!");
                                }
                                float sz = 25;
                                try
                                {
                                    sz = float.Parse(marker_size_string);
                                }
                                catch
                                {
                                }

                                dist = dist / sz;

                                Debug.Log("Processed Offset: " + dist.ToString());

                                // AB holds the visible pointer next to the card, and Off marks the
                                // tracked spot at the offset. AROverlayInstance.Original and
                                // AR2DCanvas.Register pair them.
                                GameObject AB = new GameObject();
                                AB.transform.SetParent(Base.transform.parent.parent, false);
                                AB.transform.rotation = Quaternion.identity;
                                AB.transform.localScale = Vector3.one;
                                AB.name = "Base Position For #" + t_ID;
                                GameObject Off = new GameObject();
                                Off.transform.SetParent(T.transform, false);
                                Off.transform.localPosition = dist;
                                Off.transform.localRotation = Quaternion.identity;
                                Off.transform.localScale = Vector3.one;
                                Off.name = "Tracking Offset For #" + t_ID;

                                AROverlayInstance Inst = AB.AddComponent<AROverlayInstance>();
                                Inst.Original = Off;

                                GameObject NP = Instantiate<GameObject>(LocationPointer);
                                NP.transform.SetParent(AB.transform, false);
                                NP.SetActive(true);

                                OffsetTrackItem OTI = new OffsetTrackItem();
                                OTI.Obj = NP;
                                OTI.Parent = AB;
                                OTI.Proxy = Off;
                                OTI.Offset = dist;
                                OffsetTracking.Add(OTI);

                                GameObject Heading = GetTemplateObject(NP, "Heading");
                                Heading.GetComponent<Text>().text = t_Name;

                                // The pointer's scan button, if the prefab has one, rescans this
                                // asset by ID.
                                PerformFakeScan B1 = NP.GetComponentInChildren<PerformFakeScan>();
                                if (B1 != null)
                                    B1.ARDIID = t_ID;

                                AR2DCanvas.Register(Off, AB);
                                // Only the first ARDISTANCE property of an asset is used.
                                break;
                            }
                        }
                    }
                }
                // Assets without a distance are remembered, so LastName and LastID end up holding
                // the last such asset. This only happens while the marker is visible.
                if (distant == false)
                {
                    LastName = t_Name;
                    LastID = t_ID;
                }
            }
        }

        // When every entry but one was placed as a pointer, or every entry, the card is hidden and
        // the remaining named entry gets a pointer at the marker itself.
        if (numDistant >= PN.ChildNodes.Count - 1)
        {

            // Hides the whole list card by deactivating its parent.
            Base.transform.parent.gameObject.SetActive(false);

            // When every asset got a pointer there is no leftover asset to place, so nothing more
            // is done.
            if (LastID == string.Empty)
                return;

            // A zero offset puts the leftover asset's pointer at the marker itself.
            Vector3 dist = Vector3.zero;

            GameObject T = AR2DCanvas.GetParentFor(Base);
            GameObject AB = new GameObject();
            AB.transform.SetParent(Base.transform.parent.parent);
            AB.transform.rotation = Quaternion.identity;
            AB.transform.localScale = Vector3.one;
            AB.name = "Base Position For #" + LastID;
            GameObject Off = new GameObject();
            Off.transform.SetParent(T.transform);
            Off.transform.localPosition = dist;
            Off.transform.rotation = Quaternion.identity;
            Off.transform.localScale = Vector3.one;
            Off.name = "Tracking Offset For #" + LastID;
            numDistant++;

            GameObject NP = Instantiate<GameObject>(LocationPointer);
            NP.transform.SetParent(AB.transform, false);
            NP.SetActive(true);

            OffsetTrackItem OTI = new OffsetTrackItem();
            OTI.Obj = NP;
            OTI.Parent = AB;
            OTI.Proxy = Off;
            OTI.Offset = dist;
            OffsetTracking.Add(OTI);

            GameObject Heading = GetTemplateObject(NP, "Heading");
            Heading.GetComponent<Text>().text = LastName;

            PerformFakeScan B1 = NP.GetComponentInChildren<PerformFakeScan>();
            if (B1 != null)
                B1.ARDIID = LastID;

            AR2DCanvas.Register(Off, AB);


            return;
        }

        // Second pass, reached when two or more assets are left over: it lists as buttons the
        // assets that the first pass did not place.
        foreach (XmlNode Nd in PN.ChildNodes)
        {
            string t_Name = string.Empty;
            string t_ID = string.Empty;

            foreach (XmlNode x in Nd.ChildNodes)
            {
                if (x.Name == "name")
                    t_Name = x.InnerText;
                if (x.Name == "id")
                    t_ID = x.InnerText;
            }

            // This repeats the first pass's ARDISTANCE test under the same visibility condition,
            // so an asset that already has a pointer is not also listed.
            bool skip = false;
            if (LastVisible)
            {
                foreach (XmlNode x in Nd.ChildNodes)
                {
                    if (x.Name == "properties")
                    {
                        foreach (XmlNode y in x.ChildNodes)
                        {
                            if (y.Attributes["type"].Value == "ARDISTANCE")
                            {
                                skip = true;
                                break;
                            }
                        }
                    }
                }
            }

            if (skip)
                continue;

            GameObject New = Instantiate<GameObject>(ButtonTemplate);

            if (New == null)
                Debug.LogError("Failed to create an instance!");

            // Buttons step down by 35 from y 0. Example: four buttons sit at 0, -35, -70 and -105,
            // and base_y ends at -140.
            New.transform.localPosition = new Vector3(10, base_y, 0);
            New.transform.localRotation = Quaternion.identity;
            New.transform.localScale = Vector3.one;
            New.transform.SetParent(Deets.transform, false);

            GameObject Text = GetTemplateObject(New, "Text");
            Text _Text = Text.GetComponent<Text>();
            _Text.text = t_Name;

            PerformFakeScan P = New.GetComponent<PerformFakeScan>();
            P.ARDIID = t_ID;

            New.SetActive(true);
            base_y -= 35;

        }

        // The panel height is |base_y| + 75 clamped to the range 150 to 350, and the scroll
        // content height is 35 per button. Example: four buttons give spacer -215, a panel 215
        // high and content 140 high; one button gives -110, which is clamped to 150; ten buttons
        // give -425, which is clamped to 350.
        float spacer = base_y;

        spacer -= 75;

        GameObject Panel = GetTemplateObject(Base, "Panel");
        float usePoint = spacer;

        if (Mathf.Abs(usePoint) > 350)
            usePoint = -350;

        if (Mathf.Abs(usePoint) < 150)
            usePoint = -150;
        RectTransform R = Panel.GetComponent<RectTransform>();
        R.sizeDelta = new Vector2(350, -usePoint);

        Panel = GetTemplateObject(Base, "ScrollRegion");
        R = Panel.GetComponent<RectTransform>();
        R.offsetMin = new Vector2(0, 0);

        Panel = GetTemplateObject(Base, "Details");
        R = Panel.GetComponent<RectTransform>();
        R.sizeDelta = new Vector2(0, -spacer - 75);

        // The back button appears only when MultiTagger has an earlier scan to go back to.
        if (MultiTagger.HasHistory())
        {
            GameObject Back = GetTemplateObject(Base, "Back");
            if (Back != null)
                Back.SetActive(true);
        }
    }

    /// <summary>
    /// Fills the identity card: heading, location and description. The location is the fullname
    /// text with the asset's own name cut from the end. Example: fullname "Site A Pump 3" and name
    /// "Pump 3" give "Site A". The equipment tag, taken from a TAG property or a property named
    /// "Equipment Tag", goes in front of the description.
    /// </summary>
    private void ShowIdentity(GameObject Base, int ID, string Name, string Desc, XmlNode Doc)
    {
        GameObject Title = GetTemplateObject(Base, "Heading");
        Text _Title = Title.GetComponent<Text>();
        _Title.text = Name;

        string Location = string.Empty;
        string ETag = string.Empty;

        foreach (XmlNode Nd in Doc.ChildNodes)
        {
            if (Nd.Name == "properties")
            {
                foreach (XmlNode X in Nd.ChildNodes)
                {
                    // XmlNode.Attributes is null for nodes that are not elements, such as text or
                    // comment nodes, so those are skipped.
                    if (X.Attributes == null)
                        continue;

                    string PropName = X.Attributes.GetNamedItem("name").Value;
                    XmlNode typeN = X.Attributes.GetNamedItem("type");
                    if (typeN != null)
                    {

                        if ((typeN.Value == "TAG") || (PropName == "Equipment Tag"))
                        {
                            ETag = GetXml(X, "text");
                        }
                    }
                }
            }
            if (Nd.Name == "fullname")
            {
                Location = Nd.InnerText;
                Location = Location.Substring(0, Location.Length - Name.Length).Trim();
            }
        }

        // Example: tag "P-101" with description "Feed pump" gives "P-101 - Feed pump"; the same
        // tag with no description gives the tag followed by two blank lines and "No Description
        // Available".
        if (ETag != string.Empty)
        {
            if (Desc != string.Empty)
                Desc = ETag + " - " + Desc;
            else
                Desc = ETag + "\r\n\r\nNo Description Available";
        }
        if (Desc == string.Empty)
        {
            Desc = "No Description Available";
        }

        Title = GetTemplateObject(Base, "Location");
        _Title = Title.GetComponent<Text>();
        _Title.text = Location;

        // Desc was made non-empty above, so the description field is filled.
        if (Desc != string.Empty)
        {
            Title = GetTemplateObject(Base, "Description");
            _Title = Title.GetComponent<Text>();
            _Title.text = Desc;
            return;
        }

    }


    /// <summary>
    /// The Marker prefab needs a Text component on the first child of its first child; it shows
    /// "Marker" followed by the tag number.
    /// </summary>
    private void ShowMarker(GameObject Base, ARTagInfo Inf)
    {

        Transform Text = Base.transform.GetChild(0).GetChild(0);
        Text _Text = Text.gameObject.GetComponent<Text>();
        _Text.text = "Marker " + Inf.MarkerID;
    }

    /// <summary>
    /// Logs the raw message and then replaces two known server messages with longer explanations
    /// before showing it. The Error prefab needs a Text component on the second child of its first
    /// child.
    /// </summary>
    private void ShowError(GameObject Base, string Msg)
    {
        Debug.LogError("ARDI Request Error Message: '" + Msg + "'");
        if (Msg == "404 Not Found")
            Msg = "Your server did not respond correctly to the ARDI request. Please ensure your connection settings are correct.";
        if (Msg.Equals("Invalid Authentication Code"))
            Msg = "This ARDI server requires a username and password - you can not access this data without valid credentials.";

        Transform Text = Base.transform.GetChild(0).GetChild(1);
        Text _Text = Text.gameObject.GetComponent<Text>();
        _Text.text = Msg;
    }


    /// <summary>
    /// Finds a descendant by exact, case-sensitive name. It checks all direct children first and
    /// then searches each child's subtree in order, so a direct child wins over a deeper match.
    /// GetChild also returns inactive children. It returns null when nothing matches, and callers
    /// that call GetComponent on the result then throw.
    /// </summary>
    private GameObject GetTemplateObject(GameObject Base, string Name)
    {
        int ChildCount = Base.transform.childCount;

        for (int i = 0; i < ChildCount; i++)
        {
            GameObject Check = Base.transform.GetChild(i).gameObject;

            if (Check.name == Name)
                return Check;
        }

        for (int i = 0; i < ChildCount; i++)
        {
            GameObject Check = Base.transform.GetChild(i).gameObject;

            GameObject R = GetTemplateObject(Check, Name);

            if (R != null)
                return R;
        }

        return null;
    }

    /// <summary>
    /// Returns the text of the first direct child with the given name, or an empty string, so a
    /// missing element and an empty element look the same to callers.
    /// </summary>
    private string GetXml(XmlNode Nd, string Name)
    {
        foreach (XmlNode x in Nd)
        {
            if (x.Name == Name)
                return x.InnerText;
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns the first direct child with the given name, or null. Callers that read .Attributes
    /// on the result need that element to be present.
    /// </summary>
    private XmlNode GetXmlNode(XmlNode Nd, string Name)
    {
        foreach (XmlNode x in Nd)
        {
            if (x.Name == Name)
                return x;
        }
        return null;
    }

    /// <summary>
    /// Sets the IconList on card B from the asset document and then redraws it. An alert with
    /// status "1" marks InAlert; an isolation status of "isolated" or "unknown", in any case, marks
    /// isolation; an upstreamalerts text of exactly "yes" marks InUSAlert; a zeroenergy text of
    /// "yes", in any case, marks InZeroEnergy. Server settings can then turn the isolation and
    /// zero-energy icons off.
    /// </summary>
    private void UpdateIconList(XmlNode Doc, GameObject B, int ARDIID)
    {
        IconList I = B.GetComponent<IconList>();
        I.ARDIID = ARDIID;
        string location = string.Empty;

        // InZeroEnergy is cleared first; the other flags are only ever set to true here.
        I.InZeroEnergy = false;
        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();

        GameObject D = GetTemplateObject(B, "Dashboard");
        URLButton U = D.GetComponent<URLButton>();
        U.UseSSO = true;
        // The Dashboard button opens this asset's dashboard page on the server, using SSO.
        U.URL = "http://" + Srv.WebURL + "/dashboard/" + ARDIID;

        foreach (XmlNode Nd in Doc.ChildNodes)
        {
            if (Nd.Name == "properties")
            {
                foreach (XmlNode X in Nd.ChildNodes)
                {
                    XmlNode typeN = X.Attributes.GetNamedItem("type");
                    if (typeN != null)
                    {
                        // A LOCATION property gives "POSITION" and a GPS property gives "GPS";
                        // when both occur, the later one in the document wins.
                        if (typeN.Value == "LOCATION")
                            location = "POSITION";
                        if (typeN.Value == "GPS")
                            location = "GPS";
                    }
                }
            }

            if (Nd.Name == "alerts")
            {
                foreach (XmlNode X in Nd)
                {
                    if (X.Attributes["status"].Value == "1")
                    {
                        I.InAlert = true;
                        break;
                    }
                }
            }

            if (Nd.Name == "isolation")
            {
                string stat = string.Empty;
                foreach (XmlNode X in Nd.ChildNodes)
                {
                    if (X.Name == "status")
                        stat = X.InnerText;
                }

                if (stat.ToLower() == "isolated")
                {
                    I.Isolated = true;
                }

                if (stat.ToLower() == "unknown")
                {
                    I.UnknownIsolation = true;
                }
            }

            if (Nd.Name == "upstreamalerts" && Nd.InnerText == "yes")
            {
                I.InUSAlert = true;
            }

            if (Nd.Name == "zeroenergy")
            {
                string val = Nd.InnerText;

                if (val.ToLower() == "yes")
                {
                    I.InZeroEnergy = true;
                }
            }

        }
        GameObject M = GetTemplateObject(B, "Map");
        M.GetComponent<MapSceneButton>().ARDIID = ARDIID;
        // With no location the Map button is hidden and the "Bright" button is moved 44 units up
        // into its place. Otherwise the map gets the location mode and RecentScans is told that
        // the asset has a map.
        if (location == string.Empty)
        {
            M.SetActive(false);
            M = GetTemplateObject(B, "Bright");
            RectTransform _R = M.GetComponent<RectTransform>();
            _R.anchoredPosition += new Vector2(0, 44);
        }
        else
        {
            M.GetComponent<MapSceneButton>().Mode = location;
            RecentScans.AssetHasMap(ARDIID);
        }

        if (Srv.Settings.ContainsKey("isolation") && (Srv.Settings["isolation"] == "disabled"))
            I.ShowIsolation = false;
        if (Srv.Settings.ContainsKey("zeroenergy") && (Srv.Settings["zeroenergy"] == "disabled"))
            I.ShowZeroEnergy = false;

        // A server whose settings have no "version" entry also hides the zero-energy icon.
        if (Srv.Settings.ContainsKey("version") == false)
        {
            I.ShowZeroEnergy = false;
        }

        I.Refresh();
    }


    /// <summary>
    /// Builds the full info card. After dispatching on Mode it clears the bindings, scans the
    /// document for icon flags and template counts, and then takes one of two paths: a plain
    /// description, or detailed rows for alerts and live values grouped by group and source. Then
    /// come the static properties sorted by CompareXmlNodes, the panel sizing, and pointers for
    /// "arpart" behaviours. Each live row gets a SharedVariable on B plus response components named
    /// after B.
    /// </summary>
    private void ShowInfo(GameObject B, int Marker, int ID, string Name, string Desc, XmlNode Doc)
    {
        LockButton.SetActive(true);
        ToggleLock _LockButton = LockButton.GetComponent<ToggleLock>();
        _LockButton.LockID = Marker;
        _LockButton.RootGO = B;

        // The menu and relationships views return here, before the message handler is registered
        // and before the binding collections are cleared.
        if (Mode == "menu")
        {
            ShowMenu(B, Marker, ID, Name, Desc, Doc);
            return;
        }

        if (Mode == "relationships")
        {
            ShowRels(B, Marker, ID, Name, Desc, Doc);
            return;
        }

        DynamicServerSource DDR = DataCore.GetCore().GetComponent<DynamicServerSource>();
        // IncomingMessage is registered on every property-view build; it ignores messages for any
        // asset other than ARDIID.
        DDR.RegisterOOBHandler(IncomingMessage);

        GameObject FLayout = B;
        UIVerticalManager UIVMan = FLayout.GetComponent<UIVerticalManager>();

        Transform Title = GetTemplateObject(FLayout, "Heading").transform;
        Text _Title = Title.gameObject.GetComponent<Text>();
        _Title.text = Name;

        IconList IC = FLayout.GetComponent<IconList>();
        IC.ARDIID = ID;

        RecentScans.RegisterScan(Name, ID);

        XmlNode Props = null, Alerts = null;
        string Stat = null, ZeroEnergy = null;
        string SubHeading = string.Empty;
        string FullName = string.Empty;
        int numProps = 0, rdyProps = 0;

        // The collections are cleared on every info build so that a refreshed card starts its
        // bindings and its property rows fresh.
        VariableNames.Clear();
        DontAnimate.Clear();
        PropertyRows.Clear();

        // Template names are upper-cased here, so they match the server's upper-case type strings.
        Dictionary<string, GameObject> Tmplt = new Dictionary<string, GameObject>();

        for (int i = 0; i < Templates.transform.childCount; i++)
        {
            GameObject TC = Templates.transform.GetChild(i).gameObject;
            Tmplt.Add(TC.name.ToUpper(), TC);
        }

        // UpdateIconList sets the icons from the document first; the scan below sets the
        // isolation, upstream and zero-energy flags on the same IconList again.
        UpdateIconList(Doc, B, ID);

        // First scan. rdyProps counts properties whose type has a template, and numProps counts
        // MEASUREMENT, STATE, STATUS, ENUM, URL and ASSETREF properties. It also picks up the tag
        // subheading, the alerts node, the full name, the description and the isolation and
        // zero-energy flags. A property without a name attribute throws inside the try and is
        // skipped.
        foreach (XmlNode Nd in Doc.ChildNodes)
        {
            if (Nd.Name == "properties")
            {
                Props = Nd;
                foreach (XmlNode X in Nd.ChildNodes)
                {
                    if (X.Attributes == null)
                        continue;
                    try
                    {
                        string PropName = X.Attributes.GetNamedItem("name").Value;
                        XmlNode typeN = X.Attributes.GetNamedItem("type");
                        if (typeN != null)
                        {
                            if (Tmplt.ContainsKey(typeN.Value))
                                rdyProps++;
                            if (typeN.Value == "MEASUREMENT")
                                numProps++;
                            if (typeN.Value == "STATE")
                                numProps++;
                            if ((typeN.Value == "TAG") || (PropName == "Equipment Tag"))
                            {
                                SubHeading = GetXml(X, "text");
                            }
                            if (typeN.Value == "STATUS")
                                numProps++;
                            if (typeN.Value == "ENUM")
                                numProps++;
                            if (typeN.Value == "URL")
                                numProps++;
                            if (typeN.Value == "ASSETREF")
                                numProps++;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            if (Nd.Name == "alerts")
            {
                Alerts = Nd;
            }
            if (Nd.Name == "fullname")
            {
                FullName = Nd.InnerText;
            }
            if (Nd.Name == "description")
            {
                Desc = Nd.InnerText;
            }
            if (Nd.Name == "isolation")
            {
                foreach (XmlNode X in Nd.ChildNodes)
                {
                    if (X.Name == "status")
                        Stat = X.InnerText;
                }
                if (Stat.ToLower() == "isolated")
                {
                    IC.Isolated = true;
                }
                if (Stat.ToLower() == "unknown")
                {
                    IC.UnknownIsolation = true;
                }
            }

            if (Nd.Name == "upstreamalerts" && Nd.InnerText == "yes")
            {
                IC.InUSAlert = true;
            }
            if (Nd.Name == "zeroenergy")
            {
                ZeroEnergy = Nd.InnerText;
                if (ZeroEnergy.ToLower() == "yes")
                {
                    IC.InZeroEnergy = true;
                }
            }
        }

        // Only whether rdyProps is zero matters below. Example: one MEASUREMENT with a template
        // counts 2, and a MEASUREMENT with no matching template still counts 1, so the card takes
        // the detailed path either way.
        rdyProps += numProps;

        // Cuts the asset name off the end of the full name to leave the location. Example: "Site A
        // Pump 3" minus "Pump 3" gives "Site A". When the full name is not longer than the name,
        // this is logged and the full text is kept.
        if (FullName.Length - Name.Length > 0)
        {
            FullName = FullName.Substring(0, FullName.Length - Name.Length).Trim();
        }
        else
        {
            Debug.LogError("Error, full name smaller than name");
        }

        Text _FullName = GetTemplateObject(FLayout, "FullName").GetComponent<Text>();
        _FullName.text = FullName;

        RectTransform RTO = _FullName.gameObject.transform.GetComponent<RectTransform>();
        float headerHeight = RTO.rect.height;

        int numSecs = 0;
        // Secondary properties that have a template also push the card onto the detailed path.
        foreach (XmlNode Nd in Doc.ChildNodes)
        {
            if (Nd.Name == "secondaries")
            {
                foreach (XmlNode X in Nd.ChildNodes)
                {
                    if (X.Attributes == null)
                        continue;
                    XmlNode typeN = X.Attributes.GetNamedItem("type");
                    if (typeN != null)
                    {
                        if (Tmplt.ContainsKey(typeN.Value))
                            rdyProps++;
                        if (typeN.Value == "MEASUREMENT")
                            numSecs++;
                        if (typeN.Value == "STATUS")
                            numSecs++;
                        if (typeN.Value == "ENUM")
                            numSecs++;
                    }
                }
            }
        }

        // Binding names below are built as B.name + "." + variable name, so the card must be
        // renamed before any response component gets its VarName.
        B.name = Name;

        GameObject L = GetTemplateObject(FLayout, "Lock");
        ToggleLock LToggle = L.GetComponent<ToggleLock>();
        LToggle.LockID = Marker;
        LToggle.RootGO = B;

        if (Desc == string.Empty)
        {
            Desc = "This asset has no description or important properties.";
        }

        // The card starts locked when the marker or the asset is already locked in MultiTagger, or
        // when the user locked it during loading; MaintainLock then keeps that lock on this card
        // under the tag number.
        if (MultiTagger.Locked(MarkerID) || MultiTagger.Locked(ID) || LockWhenLoaded)
        {
            LToggle.LockedByDefault();
            LToggle.Locked = true;
            MultiTagger.MaintainLock(MarkerID, B);
        }

        // curVer is the y of the next row inside Details. It starts at -12 and only moves down as
        // rows are placed.
        float curVer = -12;
        GameObject Deets = GetTemplateObject(B, "Details");

        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();

        // Nothing worth listing: an asset that has a downstream entry in a "Location" relationship
        // gets the relationships view instead; any other asset shows its description text.
        if (rdyProps == 0)
        {

            foreach (XmlNode Nd in Doc)
            {
                if (Nd.Name == "relationships")
                {
                    foreach (XmlNode X in Nd.ChildNodes)
                    {
                        if (X.Attributes["name"].Value == "Location")
                        {
                            foreach (XmlNode Y in X.ChildNodes)
                            {
                                if (Y.Attributes["direction"].Value == "downstream")
                                {
                                    ShowRels(B, Marker, ID, Name, Desc, Doc);
                                    return;
                                }
                            }
                        }
                    }
                }
            }


            GameObject Descr = GetTemplateObject(B, "Description");
            _Title = Descr.gameObject.GetComponent<Text>();
            _Title.text = Desc;
        }
        else
        {

            // Detailed path: the description placeholder is removed, and a TAG row with the
            // subheading is placed 5 units above the first row position.
            GameObject Descr = GetTemplateObject(B, "Description");
            Destroy(Descr);

            if (SubHeading != string.Empty)
            {
                GameObject Tag = Instantiate<GameObject>(Tmplt["TAG"]);
                Tag.transform.SetParent(Deets.transform);
                Tag.transform.localRotation = Quaternion.identity;
                Tag.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                Tag.transform.localPosition = new Vector3(0, curVer + 5, 0);
                Tag.SetActive(true);

                GameObject FieldName = GetTemplateObject(Tag, "FieldName");

                Text _FieldName = FieldName.GetComponent<Text>();
                _FieldName.text = SubHeading;

                RectTransform Rect = Tag.GetComponent<RectTransform>();
                curVer -= Rect.rect.height;
            }

            // Start remembers where an "Important Info" heading would go. gotHeading is still
            // false when it is tested below, so the UnitSize step is undone and curVer returns to
            // Start.
            float Start = curVer;

            curVer -= UnitSize;
            bool gotHeading = false;

            // Isolation icons are turned on here and then turned off again by the same server
            // settings that UpdateIconList checks.
            IC.ShowIsolation = true;

            if (Srv.Settings.ContainsKey("isolation") && (Srv.Settings["isolation"] == "disabled"))
            {
                IC.ShowIsolation = false;
            }

            if (Srv.Settings.ContainsKey("zeroenergy") && (Srv.Settings["zeroenergy"] == "disabled"))
            {
                IC.ShowZeroEnergy = false;
            }

            if (Srv.Settings.ContainsKey("version") == false)
            {
                IC.ShowZeroEnergy = false;
            }

            if (gotHeading)
            {
                GameObject SecNd = Instantiate<GameObject>(Tmplt["SECTION"]);
                SecNd.transform.SetParent(Deets.transform);
                SecNd.transform.localRotation = Quaternion.identity;
                SecNd.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                SecNd.transform.localPosition = new Vector3(-10, Start, 0);
                SecNd.name = "Alert Heading";
                SecNd.SetActive(true);
                GameObject txt = GetTemplateObject(SecNd, "Text");
                Text lbl = txt.GetComponent<Text>();
                lbl.text = "Important Info";
            }
            else
            {
                curVer += UnitSize;
            }

            // Collects the live-value properties (MEASUREMENT, STATUS, STATE, ENUM and LOOKUP)
            // that have a template. A missing group attribute gives an empty group. int.Parse on
            // the source attribute throws on a value that is not numeric and ends the build.
            List<MeasurementPoint> MLocs = new List<MeasurementPoint>();

            foreach (XmlNode X in Props.ChildNodes)
            {
                if (X.Attributes == null)
                    continue;
                XmlNode typeN = X.Attributes.GetNamedItem("type");

                if (typeN == null)
                    continue;

                string gname = string.Empty;
                XmlNode gnameN = X.Attributes.GetNamedItem("group");
                if (gnameN != null)
                    gname = gnameN.Value;

                string PropType = typeN.Value;

                if (typeN != null)
                {
                    if (Tmplt.ContainsKey(PropType))
                    {
                        if (typeN.Value == "TAG")
                            continue;

                        if (
                            (typeN.Value == "MEASUREMENT") ||
                            (typeN.Value == "STATUS") ||
                            (typeN.Value == "STATE") ||
                            (typeN.Value == "ENUM") ||
                            (typeN.Value == "LOOKUP"))
                        {
                            MeasurementPoint ML = new MeasurementPoint();
                            ML.Nd = X;
                            ML.Name = X.Attributes["name"].Value;
                            ML.Source = int.Parse(X.Attributes["source"].Value);
                            ML.Group = gname;
                            MLocs.Add(ML);
                            continue;
                        }
                    }
                }
                else
                {
                    Debug.Log("Property " + X.Name + " ( " + X.InnerXml + " ) Has No Type!");
                }
            }


            // MeasurementPoint sorts by group, then source, then type, then name, so rows that
            // share a group and a source are adjacent; the section headers below depend on that
            // order.
            MLocs.Sort();

            bool first = true;
            string running = string.Empty;
            string localclass = "local";

            string grname = string.Empty;

            CollapsibleSet pSet = null;

            // Alerts get a collapsible section holding one ALERT row each. A row is activated only
            // when its status is not "0", and all rows are added to the section's set.
            if (Alerts.ChildNodes.Count > 0)
            {
                GameObject SecNd = Instantiate<GameObject>(Tmplt["COLLAPSESECTION"]);
                SecNd.transform.SetParent(Deets.transform);
                SecNd.transform.localRotation = Quaternion.identity;
                SecNd.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                SecNd.transform.localPosition = new Vector3(-10, curVer, 0);
                SecNd.name = "Alert Sep.";
                UIVMan.AddElement(SecNd);
                SecNd.SetActive(true);
                SecNd.GetComponentInChildren<Text>().text = "Alerts";
                pSet = SecNd.GetComponent<CollapsibleSet>();
                pSet.Manager = UIVMan;


                string txt = "Alerts";
                GameObject lblObj = GetTemplateObject(SecNd, "Text");
                Text lbl = lblObj.GetComponent<Text>();
                lbl.text = txt;

                curVer -= UnitSize;

                foreach (XmlNode X in Alerts)
                {
                    GameObject New = Instantiate<GameObject>(Tmplt["ALERT"]);
                    New.transform.SetParent(Deets.transform);
                    New.transform.localRotation = Quaternion.identity;
                    New.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    New.transform.localPosition = new Vector3(0, curVer, 0);
                    New.name = "Alert " + X.Attributes["id"].Value;
                    UIVMan.AddElement(New);
                    pSet.AddChild(New);

                    string o_Provider = string.Empty;
                    // An alert from another asset carries an "asset" attribute. Its variable name
                    // gets "-asset" appended and its code uses that asset. Example: alert "High
                    // Temp" from asset 55 gives variable "High Temp-55" and code "55:-1:" followed
                    // by the alert ID.
                    string o_AssetID = ID.ToString();

                    XmlNode T = X.Attributes.GetNamedItem("asset");
                    if (T != null)
                    {
                        o_AssetID = T.Value;
                        o_Provider = o_Provider + "-" + T.Value;
                    }

                    if (X.Attributes["status"].Value != "0")
                        New.SetActive(true);

                    GameObject FieldName = GetTemplateObject(New, "FieldName");

                    Text _FieldName = FieldName.GetComponent<Text>();
                    _FieldName.text = CleanPropName(X.Attributes["name"].Value);

                    GameObject Origin = GetTemplateObject(New, "Origin");
                    // For an alert from another asset, the origin label shows assetern, or
                    // assetname when assetern is empty, and the name text switches to a fixed size
                    // of 18, aligned upper left. Alerts from this asset hide the origin label.
                    if (T != null)
                    {
                        string o_text = X.Attributes["assetern"].Value;
                        if (o_text == string.Empty)
                        {
                            o_text = X.Attributes["assetname"].Value;
                        }
                        Origin.GetComponent<Text>().text = o_text;
                        _FieldName.resizeTextForBestFit = false;
                        _FieldName.fontSize = 18;
                        _FieldName.alignment = TextAnchor.UpperLeft;
                    }
                    else
                    {
                        Origin.SetActive(false);
                    }

                    Srv = DataCore.GetCore().GetComponent<ARDIServer>();

                    FieldName = GetTemplateObject(New, "URLButton");
                    URLButton U = FieldName.GetComponent<URLButton>();
                    U.URL = "http://" + Srv.WebURL + "/alert/" + X.Attributes["id"].Value;
                    U.UseSSO = true;

                    // The first binding on the card, whether an alert or a live row, adds a single
                    // DynamicDataUser to B; the later bindings share it.
                    if (first)
                    {
                        B.AddComponent<DynamicDataUser>();
                        first = false;
                    }

                    // Each alert becomes a 0–1 variable added to the IconList's alarm properties.
                    // When the code is already taken, the exception is swallowed and this variable
                    // stays out of VariableNames.
                    SharedVariable SV = B.AddComponent<SharedVariable>();
                    SV.Name = X.Attributes["name"].Value + o_Provider;
                    SV.Value = "0";
                    SV.Format = "{0}";
                    SV.Minimum = 0;
                    SV.Maximum = 1;
                    IC.AddAlarmProperty(SV);
                    string codeName = o_AssetID + ":-1:" + X.Attributes["id"].Value;
                    try
                    {
                        VariableNames.Add(codeName, SV);
                    }
                    catch
                    {
                    }


                    // Status "1" marks the row active and "^" marks it active and unknown; both
                    // set the variable to "1". Other statuses leave the animator as it is and the
                    // variable at "0".
                    if (X.Attributes["status"].Value == "1")
                    {
                        New.GetComponent<Animator>().SetBool("Active", true);
                        New.GetComponent<Animator>().SetBool("Unknown", false);
                        SV.Value = "1";
                    }
                    if (X.Attributes["status"].Value == "^")
                    {
                        New.GetComponent<Animator>().SetBool("Unknown", true);
                        New.GetComponent<Animator>().SetBool("Active", true);
                        SV.Value = "1";
                    }


                    // These responses watch "cardname.variable": one drives the row's "Active"
                    // animator flag, and the other feeds the row to UIVerticalManager for priority
                    // ordering.
                    BooleanAnimationResponse B1 = New.AddComponent<BooleanAnimationResponse>();
                    B1.PropertyName = B.name + "." + SV.Name;
                    B1.BooleanName = "Active";

                    UIVerticalPriorityResponse B2 = New.AddComponent<UIVerticalPriorityResponse>();
                    B2.PropertyName = B.name + "." + SV.Name;
                    B2.Manager = UIVMan;

                    RectTransform Rect = New.GetComponent<RectTransform>();
                    curVer -= Rect.rect.height;
                    curVer -= 5.0f;

                    gotHeading = true;

                }


            }


            // Clearing pSet keeps property rows out of the alerts section.
            pSet = null;
            foreach (MeasurementPoint PP in MLocs)
            {
                XmlNode X = PP.Nd;

                XmlNode typeN = X.Attributes.GetNamedItem("type");
                string ourclass = X.Attributes["class"].Value;

                if (ourclass == "overridden")
                    ourclass = "local";

                // Properties of class "template" are grouped under this asset's own ID instead of
                // their source attribute.
                string checkclass = X.Attributes["class"].Value;

                string sourceid = X.Attributes["source"].Value;
                if (checkclass == "template")
                {
                    sourceid = ID.ToString();
                }


                // A new group opens a new collapsible section labelled with the group name and
                // resets grname, so the next row starts a source header. Example: sorted rows
                // (group "", source 12), ("", 40), ("Elec", 12) give header 12, header 40, section
                // Elec, and then header 12 inside it. The first group "" matches the starting
                // running value, so it gets no section.
                if (PP.Group != running)
                {
                    
                    running = PP.Group;
                    GameObject NewSec = Instantiate<GameObject>(Tmplt["COLLAPSESECTION"]);
                    NewSec.transform.SetParent(Deets.transform);
                    NewSec.transform.localRotation = Quaternion.identity;
                    NewSec.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    NewSec.transform.localPosition = new Vector3(-10, curVer, 0);
                    NewSec.name = X.Attributes["name"].Value;
                    UIVMan.AddElement(NewSec);
                    NewSec.SetActive(true);
                    NewSec.GetComponentInChildren<Text>().text = "Additional Properties";
                    pSet = NewSec.GetComponent<CollapsibleSet>();
                    pSet.Manager = UIVMan;
                    string txt = PP.Group;
                    GameObject lblObj = GetTemplateObject(NewSec, "Text");
                    Text lbl = lblObj.GetComponent<Text>();
                    lbl.text = txt;
                    
                    curVer -= UnitSize;
                    grname = string.Empty;
                }

                // A source header is added when the source ID changes.
                if (sourceid != grname)
                {
                    grname = sourceid;
                    GameObject SecNd = null;
                    if (localclass == "local")
                        SecNd = Instantiate<GameObject>(Tmplt["SECTION"]);
                    else
                        SecNd = Instantiate<GameObject>(Tmplt["REFERENCESECTION"]);


                    SecNd.transform.SetParent(Deets.transform);
                    SecNd.transform.localRotation = Quaternion.identity;
                    SecNd.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    SecNd.transform.localPosition = new Vector3(-10, curVer, 0);
                    SecNd.name = X.Attributes["name"].Value;
                    UIVMan.AddElement(SecNd);
                    // Inside a group, headers and rows are added to the collapsible set, which
                    // controls their visibility; outside a group they are activated directly.
                    if (pSet != null)
                        pSet.AddChild(SecNd);
                    else
                        SecNd.SetActive(true);
                    string txt = string.Empty;
                    if (localclass == "local")
                        txt = "Measured Here";
                    else
                        txt = "From " + X.Attributes["sourcename"].Value;
                    GameObject lblObj = GetTemplateObject(SecNd, "Text");
                    Text lbl = lblObj.GetComponent<Text>();
                    lbl.text = txt;

                    if (localclass != "local")
                    {
                        PerformFakeScan P = SecNd.GetComponentInChildren<PerformFakeScan>();
                        P.ARDIID = sourceid;
                    }

                    curVer -= UnitSize;

                }




                // The row template is looked up by the exact type string; MLocs only holds types
                // that have a template.
                GameObject New = Instantiate<GameObject>(Tmplt[typeN.Value]);
                New.transform.SetParent(Deets.transform);
                New.transform.localRotation = Quaternion.identity;
                New.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                New.transform.localPosition = new Vector3(0, curVer, 0);
                New.name = X.Attributes["name"].Value;
                UIVMan.AddElement(New);

                if (pSet != null)
                    pSet.AddChild(New);
                else
                    New.SetActive(true);

                // A missing quality attribute makes the indexer return null, and reading .Value
                // then throws inside the try, so quality stays "good". Any other quality turns the
                // value text yellow.
                string quality = "good";
                try
                {
                    quality = X.Attributes["quality"].Value;
                }
                catch
                {
                }

                string PName = X.Attributes["name"].Value;
                try
                {
                    // Rows whose id attribute is missing or not numeric are not added to
                    // PropertyRows, so they get no "pchange" updates.
                    PropertyRows.Add(new PropertyObject(int.Parse(X.Attributes["id"].Value), PName, typeN.Value, New));
                }
                catch
                {
                }

                if (typeN.Value == "MEASUREMENT")
                {
                    // An isolated measurement shows a placeholder and gets no binding. The
                    // continue moves on to the next property, which is harmless because the type
                    // blocks below exclude each other.
                    if (quality == "isolated")
                    {

                        GameObject IsoFieldName = GetTemplateObject(New, "FieldName");

                        Text _IsoFieldName = IsoFieldName.GetComponent<Text>();
                        _IsoFieldName.text = CleanPropName(PName);

                        GameObject IsoNewText = GetTemplateObject(New, "Value");
                        Text _IsoNewText = IsoNewText.GetComponent<Text>();
                        _IsoNewText.text = "Unknown (Isolation)";
                        curVer -= New.GetComponent<RectTransform>().rect.height;
                        curVer -= 5;
                        continue;
                    }

                    // Builds the display format from the places and units elements. Example:
                    // places "2" and units " kW" give "{0:0.00} kW", and a value of "3.14159"
                    // shows "3.14 kW". A missing or zero places gives "{0:0}". An empty value is
                    // treated as "0", and "^" shows "NO DATA".
                    string mValue = GetXml(X, "measurement");
                    string mUnits = GetXml(X, "units");
                    string mPlaces = GetXml(X, "places");

                    if (mValue == string.Empty)
                    {
                        mValue = "0";
                    }

                    string gv = "{0:0";
                    int places = 0;
                    try
                    {
                        places = int.Parse(mPlaces);
                    }
                    catch
                    {
                    }
                    if (places != 0)
                    {
                        gv = gv + ".";
                        for (int i = 0; i < places; i++)
                            gv = gv + "0";
                    }
                    gv = gv + "}" + mUnits;

                    string out_value = string.Empty;

                    if (mValue == "^")
                        out_value = "NO DATA";
                    else
                        out_value = string.Format(gv, float.Parse(mValue));

                    GameObject FieldName = GetTemplateObject(New, "FieldName");

                    Text _FieldName = FieldName.GetComponent<Text>();
                    _FieldName.text = CleanPropName(PName);

                    GameObject NewText = GetTemplateObject(New, "Value");
                    Text _NewText = NewText.GetComponent<Text>();
                    _NewText.text = out_value;

                    if (quality != "good")
                        _NewText.color = Color.yellow;

                    // The "node" attribute on the measurement element decides whether the row is
                    // live. Without it the row stays static and its pin and info buttons stay
                    // hidden.
                    XmlNode MeasNode = GetXmlNode(X, "measurement");
                    XmlNode NodeAttr = MeasNode.Attributes.GetNamedItem("node");

                    GameObject InfoBut = GetTemplateObject(New, "InfoButton");
                    URLButton InfoURL = InfoBut.GetComponent<URLButton>();
                    // The info button opens the live trend chart for this source and property,
                    // using SSO.
                    InfoURL.URL = "http://" + Srv.WebURL + "/chart/trend/live/" + X.Attributes["source"].Value + "/" + X.Attributes["id"].Value;
                    InfoURL.UseSSO = true;

                    InfoBut.SetActive(false);

                    GameObject PinBut = GetTemplateObject(New, "PinButton");
                    PinBut.SetActive(false);

                    if (NodeAttr != null)
                    {
                        SharedVariable SV = B.AddComponent<SharedVariable>();
                        SV.Name = X.Attributes["name"].Value;
                        SV.Value = mValue;
                        SV.Format = gv;

                        // Min and max are parsed as ints. If min parses and max fails, only the
                        // minimum is set; the other value keeps its default.
                        try
                        {
                            SV.Minimum = int.Parse(GetXml(X, "min"));
                            SV.Maximum = int.Parse(GetXml(X, "max"));
                        }
                        catch
                        {
                        }

                        if (first)
                        {
                            B.AddComponent<DynamicDataUser>();
                            first = false;
                        }

                        // The text response rewrites the value label when "cardname.variable"
                        // changes.
                        TextUIUpdateResponse r = New.gameObject.AddComponent<TextUIUpdateResponse>();
                        r.Prefix = string.Empty;
                        r.VarName = B.name + "." + SV.Name;
                        r.ToUpdate = _NewText;

                        try
                        {
                            // When the code is already bound, Dictionary.Add throws before the pin
                            // and info buttons are switched on, so they stay hidden for this row
                            // and a warning is logged.
                            string codeName = X.Attributes["source"].Value + ":" + X.Attributes["id"].Value + ":" + NodeAttr.Value;
                            VariableNames.Add(codeName, SV);
                            PinThis P = PinBut.GetComponent<PinThis>();
                            P.PropertyName = PName;
                            P.Code = codeName;
                            P.Format = SV.Format;

                            P.ARDIID = ID.ToString();
                            P.AssetName = Name;
                            PinBut.SetActive(true);
                            InfoBut.SetActive(true);

                        }
                        catch
                        {
                            Debug.LogWarning("Conflicting Variable Binding!");
                        }

                    }

                    RectTransform Rect = New.GetComponent<RectTransform>();
                    curVer -= Rect.rect.height;
                    curVer -= 5.0f;
                }

                // A STATUS row shows the on text when state is "1" and the off text for any other
                // value. Its format maps values to labels. Example: off "Stopped" and on "Running"
                // give "|0=Stopped|1=Running".
                if (typeN.Value == "STATUS")
                {
                    string mValue = GetXml(X, "state");
                    string mOff = GetXml(X, "off");
                    string mOn = GetXml(X, "on");
                    string useValue = mOff;
                    if (mValue == "1")
                        useValue = mOn;

                    GameObject FieldName = GetTemplateObject(New, "FieldName");

                    Text _FieldName = FieldName.GetComponent<Text>();
                    _FieldName.text = CleanPropName(PName);

                    GameObject NewText = GetTemplateObject(New, "Value");
                    Text _NewText = NewText.GetComponent<Text>();
                    _NewText.text = useValue;

                    if (quality != "good")
                        _NewText.color = Color.yellow;

                    XmlNode MeasNode = GetXmlNode(X, "state");
                    XmlNode NodeAttr = MeasNode.Attributes.GetNamedItem("node");
                    GetTemplateObject(New, "PinButton").SetActive(false);

                    if (NodeAttr != null)
                    {
                        SharedVariable SV = B.AddComponent<SharedVariable>();
                        SV.Name = X.Attributes["name"].Value;
                        SV.Value = useValue;
                        SV.Format = "|0=" + mOff + "|1=" + mOn;

                        try
                        {
                            SV.Minimum = 0;
                            SV.Maximum = 1;
                        }
                        catch
                        {
                        }

                        if (first)
                        {
                            B.AddComponent<DynamicDataUser>();
                            first = false;
                        }

                        // The pin button is found again and kept hidden; it is switched on only
                        // when the binding below succeeds.
                        GameObject PinBut = GetTemplateObject(New, "PinButton");
                        PinBut.SetActive(false);

                        GameObject BGImg = GetTemplateObject(New, "BGImage");
                        URLButton BGURL = BGImg.GetComponent<URLButton>();
                        BGURL.URL = "http://" + Srv.WebURL + "/chart/trend/live/" + X.Attributes["source"].Value + "/" + X.Attributes["id"].Value;
                        BGURL.UseSSO = true;

                        TextUIBoolResponse b1 = New.gameObject.AddComponent<TextUIBoolResponse>();
                        b1.VarName = B.name + "." + SV.Name;
                        b1.ToUpdate = _NewText;
                        b1.ZeroText = mOff;
                        b1.OneText = mOn;
                        SpriteUIColourResponse b2 = New.gameObject.AddComponent<SpriteUIColourResponse>();
                        // Default colours are red for state "0" and green for "1". A
                        // PropertyDisplay digital with a matching property ID replaces them: state
                        // "0" gets its Zero colour and "1" gets its One colour. When several
                        // match, the last one wins. "^" is always shown in grey, and any failure
                        // keeps the defaults.
                        Color onCol = Color.red;
                        Color offCol = Color.green;


                        try
                        {
                            PropertyDisplay Display = DataCore.GetCore().GetComponent<PropertyDisplay>();
                            
                            int PropID = int.Parse(X.Attributes["id"].Value);

                            foreach (PropertyDisplay.Digital DB in Display.Digitals)
                            {
                                if (DB.ID == PropID)
                                {
                                    onCol = DB.Zero;
                                    offCol = DB.One;
                                }
                            }

                        }
                        catch
                        { 
                        }

                        b2.States.Add(new SpriteUIColourResponse.State("0", onCol));
                        b2.States.Add(new SpriteUIColourResponse.State("1", offCol));
                        b2.States.Add(new SpriteUIColourResponse.State("^", new Color(0.3f, 0.3f, 0.3f, 0.9f)));
                        b2.ToUpdate = GetTemplateObject(New, "FGImage").GetComponent<Image>();
                        b2.VarName = B.name + "." + SV.Name;
                        
                        try
                        {
                            string codeName = X.Attributes["source"].Value + ":" + X.Attributes["id"].Value + ":" + NodeAttr.Value;
                            VariableNames.Add(codeName, SV);
                            // Codes in DontAnimate reach AddData with the animate flag set to
                            // false.
                            DontAnimate.Add(codeName);
                            PinThis P = PinBut.GetComponent<PinThis>();
                            P.PropertyName = PName;
                            P.Code = codeName;
                            P.Format = SV.Format;
                            P.ARDIID = ID.ToString();
                            P.AssetName = Name;
                            PinBut.SetActive(true);
                        }
                        catch
                        {
                            Debug.LogWarning("Conflicting Variable Binding!");
                        }
                    }

                    RectTransform Rect = New.GetComponent<RectTransform>();
                    curVer -= Rect.rect.height;
                    // STATUS, STATE, ENUM and LOOKUP rows leave a 25-unit gap below them, where
                    // measurement and alert rows leave 5.
                    curVer -= 25.0f;
                }

                // A STATE row shows its text element. A "node" attribute on that element makes it
                // live, with format "{0}" and a range of 0 to 0.
                if (typeN.Value == "STATE")
                {
                    string mState = GetXml(X, "text");
                    GameObject FieldName = GetTemplateObject(New, "FieldName");

                    Text _FieldName = FieldName.GetComponent<Text>();
                    _FieldName.text = CleanPropName(PName);

                    GameObject NewText = GetTemplateObject(New, "Value");
                    Text _NewText = NewText.GetComponent<Text>();
                    _NewText.text = mState;

                    GameObject PinBut = GetTemplateObject(New, "PinButton");
                    PinBut.SetActive(false);

                    GameObject InfoBut = GetTemplateObject(New, "InfoButton");
                    URLButton InfoURL = InfoBut.GetComponent<URLButton>();
                    InfoURL.URL = "http://" + Srv.WebURL + "/chart/trend/live/" + X.Attributes["source"].Value + "/" + X.Attributes["id"].Value;
                    InfoURL.UseSSO = true;
                    InfoBut.SetActive(false);

                    XmlNode MeasNode = GetXmlNode(X, "text");
                    XmlNode NodeAttr = MeasNode.Attributes.GetNamedItem("node");

                    if (NodeAttr != null)
                    {
                        SharedVariable SV = B.AddComponent<SharedVariable>();
                        SV.Name = X.Attributes["name"].Value;
                        SV.Value = mState;
                        SV.Format = "{0}";

                        try
                        {
                            SV.Minimum = 0;
                            SV.Maximum = 0;
                        }
                        catch
                        {
                        }

                        if (first)
                        {
                            B.AddComponent<DynamicDataUser>();
                            first = false;
                        }

                        TextUIUpdateResponse r = New.gameObject.AddComponent<TextUIUpdateResponse>();
                        r.Prefix = string.Empty;
                        r.VarName = B.name + "." + SV.Name;
                        r.ToUpdate = _NewText;

                        if (quality != "good")
                            _NewText.color = Color.yellow;

                        try
                        {
                            string codeName = X.Attributes["source"].Value + ":" + X.Attributes["id"].Value + ":" + NodeAttr.Value;
                            VariableNames.Add(codeName, SV);
                            DontAnimate.Add(codeName);
                            PinThis P = PinBut.GetComponent<PinThis>();
                            P.PropertyName = PName;
                            P.Code = codeName;
                            P.Format = SV.Format;
                            P.ARDIID = ID.ToString();
                            P.AssetName = Name;
                            PinBut.SetActive(true);
                            InfoBut.SetActive(true);
                        }
                        catch
                        {
                            Debug.LogWarning("Conflicting Variable Binding!");
                        }
                    }

                    RectTransform Rect = New.GetComponent<RectTransform>();
                    curVer -= Rect.rect.height;
                    curVer -= 25.0f;
                }

                // An ENUM row replaces the raw value with its label from the "^"-separated
                // "key=label" list. Example: "0=Off^1=On^2-5=Fault" with value "1" shows "On".
                // Entries are checked in order against the current value, and a match replaces it,
                // so a later entry is compared against the label.
                if (typeN.Value == "ENUM")
                {
                    string mValue = GetXml(X, "value");
                    GameObject FieldName = GetTemplateObject(New, "FieldName");

                    Text _FieldName = FieldName.GetComponent<Text>();
                    _FieldName.text = CleanPropName(PName);

                    GameObject NewText = GetTemplateObject(New, "Value");
                    Text _NewText = NewText.GetComponent<Text>();

                    // Entries without "=" are ignored; a key containing "-" is treated as a range.
                    string mEnum = GetXml(X, "enum");
                    string[] Bits = mEnum.Split('^');
                    foreach (string Entry in Bits)
                    {
                        string[] KeyAndLabel = Entry.Split('=');
                        if (KeyAndLabel.Length > 1)
                        {
                            string[] KeyRange = KeyAndLabel[0].Split('-');
                            if (KeyRange.Length == 1)
                            {
                                if (mValue == KeyRange[0])
                                {
                                    mValue = KeyAndLabel[1];
                                }
                            }
                            else
                            {
                                // A range covers lo up to hi-1, as in the live format below.
                                // Example: "1-3=Run" with value "2" shows Run, and with "3" or
                                // "10" does not. A range bound that does not parse as an int
                                // throws out of ShowInfo.
                                for (int i = int.Parse(KeyRange[0]); i < int.Parse(KeyRange[1]); i++)
                                {
                                    if (mValue == i.ToString())
                                    {
                                        mValue = KeyAndLabel[1];
                                    }
                                }
                            }
                        }
                    }

                    _NewText.text = mValue;
                    if (quality != "good")
                        _NewText.color = Color.yellow;

                    GameObject PinBut = GetTemplateObject(New, "PinButton");
                    PinBut.SetActive(false);

                    XmlNode MeasNode = GetXmlNode(X, "value");
                    XmlNode NodeAttr = MeasNode.Attributes.GetNamedItem("node");


                    if (NodeAttr != null)
                    {
                        SharedVariable SV = B.AddComponent<SharedVariable>();
                        SV.Name = X.Attributes["name"].Value;
                        SV.Value = mValue;
                        SV.Format = "{0}";

                        try
                        {
                            SV.Minimum = 0;
                            SV.Maximum = 0;
                            // Builds a "|key=label" format, expanding ranges to lo through hi-1.
                            // Example: "0=Off^1=On^2-4=Fault" gives "|0=Off|1=On|2=Fault|3=Fault".
                            // A single key raises Maximum to that key and a range raises it to hi,
                            // so the example ends at 4. A key that is not numeric throws, and the
                            // format stays "{0}".
                            string formatSpec = string.Empty;
                            mEnum = GetXml(X, "enum");
                            Bits = mEnum.Split('^');
                            foreach (string Entry in Bits)
                            {
                                string[] KeyAndLabel = Entry.Split('=');
                                if (KeyAndLabel.Length > 1)
                                {
                                    string[] KeyRange = KeyAndLabel[0].Split('-');
                                    if (KeyRange.Length == 1)
                                    {

                                        formatSpec += "|" + KeyRange[0] + "=" + KeyAndLabel[1];
                                        int intVal = int.Parse(KeyRange[0]);
                                        if (intVal > SV.Maximum)
                                            SV.Maximum = intVal;
                                    }
                                    else
                                    {
                                        for (int i = int.Parse(KeyRange[0]); i < int.Parse(KeyRange[1]); i++)
                                        {
                                            formatSpec += "|" + i.ToString() + "=" + KeyAndLabel[1];
                                            int intVal = int.Parse(KeyRange[1]);
                                            if (intVal > SV.Maximum)
                                                SV.Maximum = intVal;
                                        }
                                    }
                                }
                            }

                            SV.Format = formatSpec;
                        }
                        catch
                        {
                        }

                        GameObject InfoBut = GetTemplateObject(New, "InfoButton");
                        URLButton InfoURL = InfoBut.GetComponent<URLButton>();
                        InfoURL.URL = "http://" + Srv.WebURL + "/chart/trend/live/" + X.Attributes["source"].Value + "/" + X.Attributes["id"].Value;
                        InfoURL.UseSSO = true;

                        if (first)
                        {
                            B.AddComponent<DynamicDataUser>();
                            first = false;
                        }

                        TextUIUpdateResponse r = New.gameObject.AddComponent<TextUIUpdateResponse>();
                        r.Prefix = string.Empty;
                        r.VarName = B.name + "." + SV.Name;
                        r.ToUpdate = _NewText;
                        try
                        {
                            string codeName = X.Attributes["source"].Value + ":" + X.Attributes["id"].Value + ":" + NodeAttr.Value;
                            VariableNames.Add(codeName, SV);
                            DontAnimate.Add(codeName);
                            PinThis P = PinBut.GetComponent<PinThis>();
                            P.PropertyName = PName;
                            P.Code = codeName;
                            P.Format = SV.Format;
                            P.ARDIID = ID.ToString();
                            P.AssetName = Name;
                            PinBut.SetActive(true);
                        }
                        catch
                        {
                            Debug.LogWarning("Conflicting Variable Binding!");
                        }
                    }

                    RectTransform Rect = New.GetComponent<RectTransform>();
                    curVer -= Rect.rect.height;
                    curVer -= 25.0f;
                }

                // A LOOKUP row shows its text element. Its code ends in the fixed ":text" instead
                // of the node value, and the variable starts out holding that text.
                if (typeN.Value == "LOOKUP")
                {
                    string mValue = GetXml(X, "value");
                    GameObject FieldName = GetTemplateObject(New, "FieldName");

                    Text _FieldName = FieldName.GetComponent<Text>();
                    _FieldName.text = CleanPropName(PName);

                    GameObject NewText = GetTemplateObject(New, "Value");
                    Text _NewText = NewText.GetComponent<Text>();

                    XmlNode NM = GetXmlNode(X, "text");
                    _NewText.text = NM.InnerText;

                    GameObject PinBut = GetTemplateObject(New, "PinButton");
                    PinBut.SetActive(false);

                    XmlNode MeasNode = GetXmlNode(X, "value");
                    XmlNode NodeAttr = MeasNode.Attributes.GetNamedItem("node");


                    if (NodeAttr != null)
                    {
                        SharedVariable SV = B.AddComponent<SharedVariable>();
                        SV.Name = X.Attributes["name"].Value;
                        SV.Value = mValue;
                        SV.Format = "{0}";

                        try
                        {
                            SV.Minimum = 0;
                            SV.Maximum = 0;
                            SV.Format = "{0}";
                            SV.Value = NM.InnerText;
                        }
                        catch
                        {
                        }

                        if (first)
                        {
                            B.AddComponent<DynamicDataUser>();
                            first = false;
                        }

                        TextUIUpdateResponse r = New.gameObject.AddComponent<TextUIUpdateResponse>();
                        r.Prefix = string.Empty;
                        r.VarName = B.name + "." + SV.Name;
                        r.ToUpdate = _NewText;

                        if (quality != "good")
                            _NewText.color = Color.yellow;

                        try
                        {
                            string codeName = X.Attributes["source"].Value + ":" + X.Attributes["id"].Value + ":text";
                            VariableNames.Add(codeName, SV);
                            DontAnimate.Add(codeName);
                            PinThis P = PinBut.GetComponent<PinThis>();
                            P.PropertyName = PName;
                            P.Code = codeName;
                            P.Format = SV.Format;
                            P.ARDIID = ID.ToString();
                            P.AssetName = Name;
                            PinBut.SetActive(true);
                        }
                        catch
                        {
                            Debug.LogWarning("Conflicting Variable Binding!");
                        }
                    }

                    RectTransform Rect = New.GetComponent<RectTransform>();
                    curVer -= Rect.rect.height;
                    curVer -= 25.0f;
                }

            }


            // InteractionSystem is told to rescan B once all rows exist.
            InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
            IS.UpdateListUnder(B);

            // Hands every binding to DynamicServerSource, passing the animate flag as false for
            // codes listed in DontAnimate.
            if (VariableNames.Count > 0)
            {
                DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
                foreach (KeyValuePair<string, SharedVariable> SVK in VariableNames)
                {
                    if (DontAnimate.Contains(SVK.Key))
                        DSS.AddData(SVK.Value, SVK.Key, false);
                    else
                        DSS.AddData(SVK.Value, SVK.Key, true);
                }
            }

        }

        // Static properties, drawn on both paths under one "Properties" heading. The list excludes
        // TAG, MEASUREMENT, STATUS and STATE here, and ENUM and LOOKUP in the drawing loop.
        bool gotPHead = false;

        List<XmlNode> SortedNodes = new List<XmlNode>();

        foreach (XmlNode X in Props.ChildNodes)
        {
            XmlNode typeN = X.Attributes.GetNamedItem("type");
            if (typeN == null)
                continue;
            string PropType = typeN.Value;
            // IPADDRESS properties are admitted to the list when a TEXT template exists.
            if (PropType == "IPADDRESS")
                PropType = "TEXT";

            if (typeN != null)
            {
                if (Tmplt.ContainsKey(PropType))
                {
                    if (typeN.Value == "TAG")
                        continue;

                    if ((typeN.Value == "MEASUREMENT") || (typeN.Value == "STATUS") || (typeN.Value == "STATE"))
                        continue;

                    SortedNodes.Add(X);
                }
            }
        }

        // Sorted so that DETAIL rows come after the ordinary types, followed by FETCHPAGE, URL and
        // ASSETREF.
        SortedNodes.Sort(CompareXmlNodes);

        if (MultiTagger.HasHistory())
        {
            GameObject Back = GetTemplateObject(B, "Back");
            if (Back != null)
                Back.SetActive(true);
        }

        foreach (XmlNode X in SortedNodes)
        {
            if (X.Attributes == null)
                continue;
            XmlNode typeN = X.Attributes.GetNamedItem("type");

            if (typeN != null)
            {
                string PropType = typeN.Value;
                if (Tmplt.ContainsKey(PropType))
                {
                    if (typeN.Value == "TAG")
                        continue;

                    if ((typeN.Value == "MEASUREMENT") || (typeN.Value == "STATUS") || (typeN.Value == "STATE")
                        || (typeN.Value == "ENUM") || (typeN.Value == "LOOKUP"))
                        continue;

                    // The heading is placed before the first static row only, and only when at
                    // least one such row exists.
                    if (gotPHead == false)
                    {
                        GameObject SecNd = Instantiate<GameObject>(Tmplt["SECTION"]);
                        SecNd.transform.SetParent(Deets.transform);
                        SecNd.transform.localRotation = Quaternion.identity;
                        SecNd.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                        SecNd.transform.localPosition = new Vector3(-10, curVer, 0);
                        SecNd.name = X.Attributes["name"].Value;
                        UIVMan.AddElement(SecNd);
                        SecNd.SetActive(true);
                        GameObject txt = GetTemplateObject(SecNd, "Text");
                        Text lbl = txt.GetComponent<Text>();
                        lbl.text = "Properties";
                        curVer -= UnitSize;
                        gotPHead = true;
                    }

                    GameObject New = Instantiate<GameObject>(Tmplt[PropType]);
                    New.transform.SetParent(Deets.transform);
                    New.transform.localRotation = Quaternion.identity;
                    New.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    New.transform.localPosition = new Vector3(0, curVer, 0);
                    New.name = X.Attributes["name"].Value;
                    UIVMan.AddElement(New);
                    New.SetActive(true);

                    string pn_Name = X.Attributes["name"].Value;

                    try
                    {
                        PropertyRows.Add(new PropertyObject(int.Parse(X.Attributes["id"].Value), pn_Name, typeN.Value, New));
                    }
                    catch
                    {
                    }

                    // TEXT and DETAIL rows write "Name: text" into the row's Value label, with
                    // "<br/>" replaced by a space. If there is no Value child, GetComponent on
                    // null throws and the FieldName label is used instead.
                    if ((PropType == "TEXT") || (PropType == "DETAIL"))
                    {
                        string gotText = string.Empty;
                        try
                        {
                            gotText = GetXml(X, "text");
                        }
                        catch
                        {
                            try
                            {
                                gotText = X.Value;
                            }
                            catch
                            {
                                Debug.LogWarning("Can't Deal With Value!");
                            }
                        }

                        gotText = gotText.Replace("<br/>", " ");

                        try
                        {
                            Text _Text = GetTemplateObject(New, "Value").GetComponent<Text>();
                            _Text.text = pn_Name + ": " + gotText;
                        }
                        catch
                        {

                            try
                            {
                                Text _Text = GetTemplateObject(New, "FieldName").GetComponent<Text>();
                                _Text.text = pn_Name + ": " + gotText;
                            }
                            catch
                            {
                                Debug.Log("Couldn't find the actual text object!");
                            }
                        }
                    }
                    // IPADDRESS rows show the ipv4 element, using the same Value-then-FieldName
                    // fallback as TEXT rows.
                    if (PropType == "IPADDRESS")
                    {
                        string gotText = string.Empty;
                        try
                        {
                            gotText = GetXml(X, "ipv4");
                        }
                        catch
                        {
                        }

                        try
                        {
                            Text _Text = GetTemplateObject(New, "Value").GetComponent<Text>();
                            _Text.text = pn_Name + ": " + gotText;
                        }
                        catch
                        {

                            try
                            {
                                Text _Text = GetTemplateObject(New, "FieldName").GetComponent<Text>();
                                _Text.text = pn_Name + ": " + gotText;
                            }
                            catch
                            {
                                Debug.Log("Couldn't find the actual text object!");
                            }
                        }
                    }
                    // An ASSETREF row shows the referenced asset's short name and the cleaned
                    // property name; its button rescans the referenced ID.
                    if (PropType == "ASSETREF")
                    {
                        GameObject FieldName = GetTemplateObject(New, "RelTo");

                        Text _FieldName = FieldName.GetComponent<Text>();
                        _FieldName.text = GetXml(X, "shortname");


                        FieldName = GetTemplateObject(New, "RelDesc");
                        _FieldName = FieldName.GetComponent<Text>();
                        _FieldName.text = CleanPropName(X.Attributes["name"].Value);

                        GameObject BBut = GetTemplateObject(New, "Button");

                        PerformFakeScan P = BBut.GetComponent<PerformFakeScan>();
                        P.ARDIID = GetXml(X, "id");
                    }
                    if (PropType == "URL")
                    {
                        GameObject FieldName = GetTemplateObject(New, "FieldName");

                        Text _FieldName = FieldName.GetComponent<Text>();
                        _FieldName.text = CleanPropName(X.Attributes["name"].Value);

                        FieldName = GetTemplateObject(New, "URLButton");

                        string Address = GetXml(X, "address");

                        if (Address[0] == '/')
                        {
                            if (Address.Contains("/s/"))
                            {

                                string webURL_n = Srv.WebURL;

                                int stN = webURL_n.IndexOf('/');

                                if (stN != -1)
                                {
                                    Address = "http://" + webURL_n.Substring(0, stN) + Address;
                                }
                                else
                                {
                                    Address = "http://" + webURL_n + Address;
                                }
                            }
                            else
                            {
                                Address = "http://" + Srv.WebURL + Address;
                            }
                        }

                        URLButton U = FieldName.GetComponent<URLButton>();
                        U.URL = Address;

                        FieldName = GetTemplateObject(New, "FieldName");
                        U = FieldName.GetComponent<URLButton>();
                        U.URL = Address;
                    }

                    // WARNINGS rows clone the Indicator once for each "^"-separated name, 75 units
                    // apart, and then hide the original. Each icon image is loaded from
                    // WebServerURL cut at "/s/", with "/media/warnings/name.png" added. Clicking
                    // opens the same media path under WebURL with spaces written as %20, using
                    // SSO.
                    if (PropType == "WARNINGS")
                    {
                        GameObject Indicator = GetTemplateObject(New, "Indicator");

                        string warning_text = GetXml(X, "warnings");
                        string[] warning_icons = warning_text.Split('^');
                        int deltax = 0;

                        RectTransform Src = Indicator.GetComponent<RectTransform>();


                        foreach (string s in warning_icons)
                        {
                            GameObject Icon = Instantiate<GameObject>(Indicator);
                            Icon.transform.SetParent(Indicator.transform.parent, false);
                            RectTransform IconRect = Icon.GetComponent<RectTransform>();
                            IconRect.anchoredPosition = new Vector2(Src.anchoredPosition.x + deltax, Src.anchoredPosition.y);
                            string ServerBase = Srv.WebServerURL;
                            int SiteStart = ServerBase.IndexOf("/s/");
                            if (SiteStart != -1)
                            {
                                ServerBase = ServerBase.Substring(0, SiteStart);
                            }
                            if (ServerBase[0] != 'h' || ServerBase[1] != 't')
                                ServerBase = "http://" + ServerBase;
                            Debug.Log("Grabbing " + ServerBase + "/media/warnings/" + s + ".png");
                            ExternalTextureLoader.Add(Icon.GetComponent<Image>(), ServerBase + "/media/warnings/" + s + ".png");
                            deltax += 75;
                            Icon.SetActive(true);
                            URLButton Url = Icon.GetComponent<URLButton>();
                            Url.URL = "http://" + Srv.WebURL + "/media/warnings/" + s.Replace(" ", "%20");
                            Url.UseSSO = true;
                        }
                        Indicator.SetActive(false);
                    }

                    // FETCHPAGE rows point both the button and the name label at the url element
                    // as given.
                    if (PropType == "FETCHPAGE")
                    {
                        GameObject FieldName = GetTemplateObject(New, "FieldName");

                        Text _FieldName = FieldName.GetComponent<Text>();
                        _FieldName.text = CleanPropName(X.Attributes["name"].Value);

                        FieldName = GetTemplateObject(New, "URLButton");
                        URLButton U = FieldName.GetComponent<URLButton>();
                        U.URL = GetXml(X, "url");

                        FieldName = GetTemplateObject(New, "FieldName");
                        U = FieldName.GetComponent<URLButton>();
                        U.URL = GetXml(X, "url");


                    }

                    // STATUSPAGE rows label themselves from the text element; state "1" tints the
                    // button image and the label red.
                    if (PropType == "STATUSPAGE")
                    {
                        bool red = false;

                        string mValue = GetXml(X, "state");
                        if (mValue == "1")
                            red = true;

                        GameObject FieldName = GetTemplateObject(New, "FieldName");
                        Text _FieldName = FieldName.GetComponent<Text>();
                        _FieldName.text = CleanPropName(GetXml(X, "text"));

                        FieldName = GetTemplateObject(New, "URLButton");
                        URLButton U = FieldName.GetComponent<URLButton>();
                        U.URL = GetXml(X, "url");
                        if (red == true)
                            U.GetComponent<Image>().color = new Color(0.8f, 0.2f, 0.2f);

                        FieldName = GetTemplateObject(New, "FieldName");
                        U = FieldName.GetComponent<URLButton>();
                        U.URL = GetXml(X, "url");
                        if (red == true)
                            U.GetComponent<Text>().color = new Color(0.8f, 0.2f, 0.2f);


                    }

                    RectTransform Rect = New.GetComponent<RectTransform>();
                    curVer -= Rect.rect.height;
                    curVer -= 5.0f;
                }
            }
            else
            {
                Debug.Log("Property " + X.Name + " ( " + X.InnerXml + " ) Has No Type!");
            }
        }

        // The IconList is redrawn once all the flags from the scans above are set.
        IC.Refresh();

        // Sizing: the panel height is min(|curVer|, 350) + 150 and the scroll content height is
        // |curVer| - 75. Example: rows ending at -300 give curVer -375, a panel 500 high and
        // content 300 high.
        curVer -= UnitSize;
        curVer -= 40;

        GameObject Panel = GetTemplateObject(B, "Panel");
        float usePoint = curVer;

        if (Mathf.Abs(usePoint) > 350)
            usePoint = -350;


        RectTransform R = Panel.GetComponent<RectTransform>();
        R.sizeDelta = new Vector2(350, -(usePoint - 150));

        Panel = GetTemplateObject(B, "ScrollRegion");

        // The scroll region is moved down by the FullName label's height minus 20; a 60-unit
        // header moves it 40 units.
        Panel.transform.localPosition += new Vector3(0, -(headerHeight - 20), 0);

        R = Panel.GetComponent<RectTransform>();
        R.offsetMin = new Vector2(0, 0);


        Panel = GetTemplateObject(B, "Details");
        R = Panel.GetComponent<RectTransform>();
        R.sizeDelta = new Vector2(-350, -curVer - 75);

        Debug.LogWarning("Applied Manager Positions!");
        
        // UIVerticalManager is initialised after every AddElement call for this card.
        UIVMan.Initialise();

        // Each "arpart" behaviour gets a floating pointer at its "x,y,z" position, used without
        // any marker-size scaling. A coordinate that does not parse throws. The pointer shows the
        // part name, shows the desc attribute when present and hides that label otherwise, and has
        // its Button component removed.
        foreach (XmlNode Nd in Doc.ChildNodes)
        {
            if (Nd.Name == "behaviours")
            {
                foreach (XmlNode X in Nd.ChildNodes)
                {
                    if (X.Name == "arpart")
                    {
                        GameObject T = B;
                        Vector3 dist = Vector3.zero;

                        string[] Bits = X.Attributes["position"].Value.Split(',');
                        dist.x = float.Parse(Bits[0]);
                        dist.y = float.Parse(Bits[1]);
                        dist.z = float.Parse(Bits[2]);

                        GameObject PT = AR2DCanvas.GetParentFor(T);
                        GameObject AB = new GameObject();
                        AB.transform.SetParent(T.transform.parent.parent);
                        AB.transform.rotation = Quaternion.identity;
                        AB.transform.localScale = Vector3.one;
                        AB.name = "Base Position For Part";
                        GameObject Off = new GameObject();
                        Off.transform.SetParent(PT.transform);
                        Off.transform.localPosition = dist;
                        Off.transform.rotation = Quaternion.identity;
                        Off.transform.localScale = Vector3.one;
                        Off.name = "Tracking Offset For Part";

                        GameObject NP = Instantiate<GameObject>(LocationPointer);
                        NP.transform.SetParent(AB.transform, false);
                        NP.SetActive(true);

                        OffsetTrackItem OTI = new OffsetTrackItem();
                        OTI.Obj = NP;
                        OTI.Parent = AB;
                        OTI.Proxy = Off;
                        OTI.Offset = dist;
                        OffsetTracking.Add(OTI);

                        GameObject Heading = GetTemplateObject(NP, "Heading");
                        Heading.GetComponent<Text>().text = X.Attributes["name"].Value;


                        Heading = GetTemplateObject(NP, "FullName");

                        XmlAttribute DescAttr = X.Attributes["desc"];
                        if (DescAttr == null)
                        {
                            Heading.SetActive(false);
                        }
                        else
                        {
                            Heading.GetComponent<Text>().text = X.Attributes["desc"].Value;
                        }

                        Button B1 = NP.GetComponentInChildren<Button>();
                        if (B1 != null)
                            Destroy(B1);

                        AR2DCanvas.Register(Off, AB);
                    }
                }
            }
        }


    }

    /// <summary>
    /// Media view. Each media child becomes a URL row that opens the item, with a "No Media
    /// Available" row when there is none. It also sets the location label, applies the lock state
    /// and sizes the panel between 150 and 350.
    /// </summary>
    private void ShowMenu(GameObject B, int Marker, int ID, string Name, string Desc, XmlNode Doc)
    {
        GameObject FLayout = B;
        UpdateIconList(Doc, B, ID);
        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();

        Transform Title = GetTemplateObject(FLayout, "Heading").transform;
        Text _Title = Title.gameObject.GetComponent<Text>();
        _Title.text = Name;

        Dictionary<string, GameObject> Tmplt = new Dictionary<string, GameObject>();

        for (int i = 0; i < Templates.transform.childCount; i++)
        {
            GameObject TC = Templates.transform.GetChild(i).gameObject;
            Tmplt.Add(TC.name.ToUpper(), TC);
        }

        // Rows step down 35 from -5. Example: two items end at -75 and then -150 after the 75-unit
        // margin, giving a panel 150 high and content 75 high.
        float curVer = -5.0f;

        GameObject Descr = GetTemplateObject(FLayout, "Description");
        Destroy(Descr);

        GameObject Deets = GetTemplateObject(FLayout, "Details");


        GameObject L = GetTemplateObject(FLayout, "Lock");
        ToggleLock LToggle = L.GetComponent<ToggleLock>();
        LToggle.LockID = Marker;
        LToggle.RootGO = B;


        if (MultiTagger.Locked(MarkerID) || MultiTagger.Locked(ID) || LockWhenLoaded)
        {
            LToggle.LockedByDefault();
            LToggle.Locked = true;
            MultiTagger.MaintainLock(MarkerID, B);
        }

        bool Got = false;

        foreach (XmlNode Nd in Doc.ChildNodes)
        {
            if (Nd.Name == "media")
            {
                foreach (XmlNode X in Nd.ChildNodes)
                {
                    Got = true;
                    GameObject New = Instantiate<GameObject>(Tmplt["URL"]);
                    New.transform.SetParent(Deets.transform);
                    New.transform.localRotation = Quaternion.identity;
                    New.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    New.transform.localPosition = new Vector3(0, curVer, 0);
                    New.name = "MediaItem";

                    GameObject FieldName = GetTemplateObject(New, "URLButton");
                    GameObject Text = GetTemplateObject(New, "FieldName");

                    URLButton U = FieldName.GetComponent<URLButton>();

                    string pendingURL = X.InnerText;

                    bool pendingSSO = false;

                    // An address containing "/s/" is cut at the next '/' after it. Example:
                    // ".../s/plant/media/a.pdf" becomes "/media/a.pdf", which is then opened under
                    // WebServerURL with SSO. An address that still contains "http" after cutting
                    // is used unchanged and without SSO.
                    string cutOn = X.InnerText;

                    int where = cutOn.IndexOf("/s/");
                    if (where != -1)
                    {
                        where = cutOn.IndexOf('/', where + 3);
                    }


                    if (where != -1)
                    {
                        cutOn = cutOn.Substring(where);
                    }

                    where = cutOn.IndexOf("http");
                    if (where != -1)
                    {
                        pendingURL = cutOn;
                    }
                    else
                    {
                        pendingURL = "http://" + Srv.WebServerURL + cutOn;
                        if (pendingURL.IndexOf(Srv.WebServerURL) > -1)
                        {
                            pendingSSO = true;
                        }
                    }
                    U.URL = pendingURL;

                    U.UseSSO = pendingSSO;

                    _Title = Text.GetComponent<Text>();
                    _Title.text = X.Attributes["name"].Value;

                    U = Text.GetComponent<URLButton>();
                    U.URL = pendingURL;
                    U.UseSSO = pendingSSO;
                    New.SetActive(true);

                    curVer -= 35.0f;
                }
            }
        }

        if (!Got)
        {
            GameObject New = Instantiate<GameObject>(Tmplt["TEXT"]);
            New.transform.SetParent(Deets.transform);
            New.transform.localRotation = Quaternion.identity;
            New.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            New.transform.localPosition = new Vector3(0, curVer, 0);
            New.name = "MediaItem";

            GameObject FieldName = GetTemplateObject(New, "FieldName");
            _Title = FieldName.GetComponent<Text>();
            _Title.text = "No Media Available";
            New.SetActive(true);
            curVer -= 35.0f;
        }

        string Location = string.Empty;

        foreach (XmlNode Nd in Doc.ChildNodes)
        {
            if (Nd.Name == "fullname")
            {
                Location = Nd.InnerText;
                break;
            }
        }

        // Cuts the asset name off the end of the full name, as ShowInfo does.
        Location = Location.Substring(0, Location.Length - Name.Length).Trim();

        Text _Text = GetTemplateObject(FLayout, "FullName").GetComponent<Text>();
        _Text.text = Location;

        RectTransform RTO = _Text.gameObject.transform.GetComponent<RectTransform>();
        float headerHeight = RTO.rect.height;

        curVer -= 75.0f;
        GameObject Panel = GetTemplateObject(FLayout, "Panel");
        float usePoint = curVer;

        if (Mathf.Abs(usePoint) > 350)
            usePoint = -350;

        if (Mathf.Abs(usePoint) < 150)
            usePoint = -150;
        RectTransform R = Panel.GetComponent<RectTransform>();
        R.sizeDelta = new Vector2(350, -usePoint);


        Panel = GetTemplateObject(FLayout, "ScrollRegion");

        Panel.transform.localPosition += new Vector3(0, -(headerHeight - 20), 0);

        R = Panel.GetComponent<RectTransform>();
        R.offsetMin = new Vector2(0, 0);

        Panel = GetTemplateObject(FLayout, "Details");
        R = Panel.GetComponent<RectTransform>();
        R.sizeDelta = new Vector2(-350, -curVer - 75);


    }

    /// <summary>
    /// Relationships view. Each relationship kind gets a SECTION header, followed by rows for its
    /// upstream entries and then its downstream entries. Each row's button rescans the related
    /// asset, and the row is labelled "This is" plus upname or "This" plus downname, with the
    /// related asset's name beside it.
    /// </summary>
    private void ShowRels(GameObject B, int Marker, int ID, string Name, string Desc, XmlNode Doc)
    {
        GameObject FLayout = B;
        UpdateIconList(Doc, B, ID);

        Transform Title = GetTemplateObject(FLayout, "Heading").transform;
        Text _Title = Title.gameObject.GetComponent<Text>();
        _Title.text = Name;

        Dictionary<string, GameObject> Tmplt = new Dictionary<string, GameObject>();

        for (int i = 0; i < Templates.transform.childCount; i++)
        {
            GameObject TC = Templates.transform.GetChild(i).gameObject;
            Tmplt.Add(TC.name.ToUpper(), TC);
        }

        float curVer = -5.0f;

        GameObject Descr = GetTemplateObject(FLayout, "Description");
        Destroy(Descr);

        GameObject Deets = GetTemplateObject(FLayout, "Details");


        string FullName = string.Empty;

        GameObject L = GetTemplateObject(FLayout, "Lock");
        ToggleLock LToggle = L.GetComponent<ToggleLock>();
        LToggle.LockID = Marker;
        LToggle.RootGO = B;


        if (MultiTagger.Locked(MarkerID) || MultiTagger.Locked(ID) || LockWhenLoaded)
        {
            LToggle.LockedByDefault();
            LToggle.Locked = true;
            MultiTagger.MaintainLock(MarkerID, B);
        }

        foreach (XmlNode Nd in Doc.ChildNodes)
        {
            if (Nd.Name == "fullname")
            {
                FullName = Nd.InnerText;
            }
            if (Nd.Name == "relationships")
            {
                foreach (XmlNode X in Nd.ChildNodes)
                {
                    GameObject New = Instantiate<GameObject>(Tmplt["SECTION"]);
                    New.transform.SetParent(Deets.transform);
                    New.transform.localRotation = Quaternion.identity;
                    New.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    New.transform.localPosition = new Vector3(-10, curVer - 5, 0);
                    New.name = X.Attributes["name"].Value;
                    New.SetActive(true);

                    string txt = X.Attributes["name"].Value;

                    GameObject lblObj = GetTemplateObject(New, "Text");
                    Text lbl = lblObj.GetComponent<Text>();
                    lbl.text = txt;

                    curVer -= 35.0f;

                    bool up = true;

                    // The loop makes exactly two passes over the entries, upstream first and then
                    // downstream, so each direction stays together under its header.
                    while (true)
                    {
                        foreach (XmlNode SN in X.ChildNodes)
                        {
                            string dir = SN.Attributes["direction"].Value;

                            if (up && (dir != "upstream"))
                                continue;

                            if (!up && (dir != "downstream"))
                                continue;

                            New = Instantiate<GameObject>(Tmplt["RELATIONSHIP"]);
                            New.transform.SetParent(Deets.transform);
                            New.transform.localRotation = Quaternion.identity;
                            New.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                            New.transform.localPosition = new Vector3(0, curVer, 0);

                            New.SetActive(true);

                            GameObject FieldName = GetTemplateObject(New, "Button");
                            PerformFakeScan P = FieldName.GetComponent<PerformFakeScan>();

                            if (P != null)
                            {
                                P.ARDIID = SN.Attributes["id"].Value;

                                try
                                {
                                    // An entry with a "threesixty" attribute also passes this
                                    // asset's ID as OriginARDIID to the scan it starts.
                                    if (SN.Attributes.GetNamedItem("threesixty") != null)
                                        P.OriginARDIID = ID.ToString();
                                }
                                catch
                                {
                                }
                            }

                            string RelatedName = SN.Attributes["name"].Value;

                            if (dir == "upstream")
                                txt = "This is " + X.Attributes["upname"].Value;
                            else
                                txt = "This " + X.Attributes["downname"].Value;

                            FieldName = GetTemplateObject(New, "RelDesc");
                            lbl = FieldName.GetComponent<Text>();
                            lbl.text = txt;

                            FieldName = GetTemplateObject(New, "RelTo");
                            lbl = FieldName.GetComponent<Text>();
                            lbl.text = RelatedName;

                            RectTransform Rect = New.GetComponent<RectTransform>();
                            // Relationship rows advance by their sizeDelta height rather than
                            // their rect height.
                            curVer -= Rect.sizeDelta.y;
                        }

                        if (up == false)
                            break;

                        up = false;
                    }

                }
            }
        }

        // Removes the asset name from the end of the full name before showing the location; the
        // panel is then sized the same way as in ShowMenu.
        FullName = FullName.Substring(0, FullName.Length - Name.Length).Trim();

        Text _FullName = GetTemplateObject(FLayout, "FullName").GetComponent<Text>();
        _FullName.text = FullName;

        RectTransform RTO = _FullName.gameObject.transform.GetComponent<RectTransform>();
        float headerHeight = RTO.rect.height;

        curVer -= 75.0f;
        GameObject Panel = GetTemplateObject(FLayout, "Panel");
        float usePoint = curVer;

        if (Mathf.Abs(usePoint) > 350)
            usePoint = -350;

        if (Mathf.Abs(usePoint) < 150)
            usePoint = -150;
        RectTransform R = Panel.GetComponent<RectTransform>();
        R.sizeDelta = new Vector2(350, -usePoint);

        Panel = GetTemplateObject(FLayout, "ScrollRegion");

        Panel.transform.localPosition += new Vector3(0, -(headerHeight - 20), 0);

        R = Panel.GetComponent<RectTransform>();
        R.offsetMin = new Vector2(0, 0);

        Panel = GetTemplateObject(FLayout, "Details");
        R = Panel.GetComponent<RectTransform>();
        R.sizeDelta = new Vector2(-350, -curVer - 75);

    }

    // Use this for initialization
    void Start()
    {
        AR2DCanvas.Register(gameObject , this);
    }

    /// <summary>
    /// Unregisters this card and each pointer from AR2DCanvas, then destroys every pointer's three
    /// objects. Each Destroy is wrapped in its own try so that one failure does not stop the
    /// others, and the list is cleared at the end.
    /// </summary>
    void OnDestroy()
    {
        AR2DCanvas.Unregister(gameObject);
        foreach (OffsetTrackItem OBJ in OffsetTracking)
        {
            AR2DCanvas.Unregister(OBJ.Obj);
            try
            {
                Destroy(OBJ.Obj);
            }
            catch
            { }
            try
            {
                Destroy(OBJ.Parent);
            }
            catch
            { }
            try
            {
                Destroy(OBJ.Proxy);
            }
            catch
            { }
        }
        OffsetTracking.Clear();
    }
    void Update()
    {
    }
    /// <summary>
    /// Vertical step used for section headers and for the bottom margin in ShowInfo.
    /// </summary>
    public float UnitSize = 35.0f;

    /// <summary>
    /// Pointer prefab. It needs a "Heading" text, and a "FullName" text for parts, and it may carry
    /// a PerformFakeScan and a Button.
    /// </summary>
    public GameObject LocationPointer;
    /// <summary>
    /// Loader for the warning icon images fetched from the server.
    /// </summary>
    public WebSpriteLoader ExternalTextureLoader;


    /// <summary>
    /// Sort key for live rows: group, then numeric source, then type, then name. Example: two rows
    /// in group "" from sources 40 and 12 sort with source 12 first. Group is never null, because
    /// ShowInfo sets it to the group attribute or to the empty string.
    /// </summary>
    class MeasurementPoint : IComparable<MeasurementPoint>
    {
        public string Name;
        public int Source;
        public XmlNode Nd;
        public string Group;

        public int CompareTo(MeasurementPoint other)
        {
            int R = Group.CompareTo(other.Group);
            if (R != 0)
                return R;

            R = Source.CompareTo(other.Source);
            if (R != 0)
                return R;

            R = Nd.Attributes["type"].Value.CompareTo(other.Nd.Attributes["type"].Value);
            if (R != 0)
                return R;

            return Name.CompareTo(other.Name);
        }

    }
}
