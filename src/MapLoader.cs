/*
 * Shows a pannable, zoomable floor-plan panel. Load clears pins and maps and starts LoadMapSet,
 * which requests an XML map set; CompleteMapSet parses its bounds, per-level maps and asset
 * positions, and LoadActiveMap downloads the image of the level at MapTransDest. On the first
 * download after Load, one pin per asset is cloned from Pointer and the view snaps to the first
 * asset. Update drives the close timer, the level fade that MapUp and MapDown start, the focus
 * slide, dragging, and wheel or pinch zoom. LevelNumber is a 0-based index into Maps, while each
 * asset's OnLevel counts from 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using System.Globalization;

/// <summary>
/// Close and Load drive a "Closed" bool on the Animator of this object.
/// </summary>
public class MapLoader : MonoBehaviour
{
    public GameObject LoadingPanel;
    public Image MapPanel;

    /// <summary>
    /// MainMapLoading is set when the map list is requested and MainMapLoaded once it has been
    /// parsed; Update clears MainMapLoading after both are set.
    /// </summary>
    private bool MainMapLoading = false;
    private bool MainMapLoaded = false;

    private bool ActiveMapLoading = false;
    private bool ActiveMapLoaded = false;

    /// <summary>
    /// Set by Load and cleared at the end of the next LoadActiveMap, so pins are created and the
    /// view focused once per Load.
    /// </summary>
    private bool First = false;

    public RecentScans RC;

    /// <summary>
    /// Asset whose maps are requested; RC supplies one other asset to add to the request.
    /// </summary>
    public int AssetID = 8;

    /// <summary>
    /// TmpServer holds the full web address and is used for the map-list request, while BaseServer
    /// is the base that each map's image path is appended to.
    /// </summary>
    string TmpServer = "localhost/s/exper";
    string BaseServer = "localhost";

    /// <summary>
    /// Overall bounds of the map set in map units, built around the middle of the bounds element;
    /// MapToLocal scales by it.
    /// </summary>
    private Bounds Bnds;

    public GameObject Pointer;

    /// <summary>
    /// Time Close was called, or -1 while no close is pending; Update deactivates the object 0.8 s
    /// later.
    /// </summary>
    float ClosingTimer = -1;

    /// <summary>
    /// One level: its image path on BaseServer, its texture once downloaded (null until then), and
    /// its corners in map units.
    /// </summary>
    private class LoadedMap
    {
        public string Name;
        public string File;
        public Texture2D Texture;
        public Vector2 TopLeft;
        public Vector2 BottomRight;
    }

    List<LoadedMap> Maps = new List<LoadedMap>();

    /// <summary>
    /// A pin: position in map units, the 1-based level it sits on, and Ob, the on-screen pin, which
    /// stays null until the first LoadActiveMap after Load.
    /// </summary>
    private class MapAsset
    {
        public string Name;
        public int ID;
        public GameObject Ob;
        public Vector2 Position;
        public int OnLevel;
    }
    List<MapAsset> Assets = new List<MapAsset>();

    /// <summary>
    /// Re-enables the Animator, which MapUp and MapDown switch off, before setting the closed
    /// state.
    /// </summary>
    public void Close()
    {
        ClosingTimer = Time.time;
        gameObject.GetComponent<Animator>().enabled = true;
        Animator A = gameObject.GetComponent<Animator>();
        A.SetBool("Closed", true);
    }

    /// <summary>
    /// Fetches the map list for AssetID, adding the last other mapped asset if there is one.
    /// BaseServer keeps only the host, with its scheme if it has one, so a WebServerURL of
    /// "host:8080/s/x" gives "host" and one of "http://host:8080/s/x" gives "http://host".
    /// </summary>
    IEnumerator LoadMapSet()
    {

        ARDIServer Svr = DataCore.GetCore().GetComponent<ARDIServer>();

        TmpServer = Svr.WebServerURL;
        BaseServer = TmpServer;
        int hs = BaseServer.IndexOf("://");
        hs = hs == -1 ? 0 : hs + 3;
        int ps = BaseServer.IndexOf(':', hs);
        if (ps != -1)
        {
            BaseServer = BaseServer.Substring(0, ps);
        }

        ps = BaseServer.IndexOf('/', hs);
        if (ps != -1)
        {
            BaseServer = BaseServer.Substring(0, ps);
        }

        // Another recently scanned asset with a map, or 0 or less when there is none; only a
        // positive id is added as the asset parameter.
        int ID = RC.GetLastMappedNot(AssetID);

        MainMapLoading = true;

        string url = TmpServer + "/api/getmaps?id=" + AssetID;
        if (ID > 0)
        {
            url += "&asset=" + ID;
        }
        if (url.IndexOf("http") == -1)
        {
            url = "http://" + url;
        }

        Debug.Log("Requesting Maps From " + url);
        WWW query = new WWW(url);
        yield return query; // Wait for the call to complete

        // On failure the message goes to the loading panel's first child and CompleteMapSet is not
        // run, so no map loads and MainMapLoaded stays false.
        if (!string.IsNullOrEmpty(query.error))
        {
            Debug.LogError(query.error);
            LoadingPanel.transform.GetChild(0).GetComponent<Text>().text = "Unable To Load Maps";

        }
        else
        {
            CompleteMapSet(query.text);

        }

    }

    LoadedMap CurrentMap;


    /// <summary>
    /// Downloads the image of Maps[MapTransDest], so callers set MapTransDest before starting it;
    /// StartCoroutine runs this up to the first yield at once, which fixes the map at the call. It
    /// then sizes the panel to the map's share of the overall bounds and, on the first run after
    /// Load, creates the pins and focuses on the first asset.
    /// </summary>
    IEnumerator LoadActiveMap()
    {

        ActiveMapLoading = true;
        Debug.Log("Loading Map " + Maps[MapTransDest].Name);
        LoadedMap L = Maps[MapTransDest];
        
        string url = BaseServer + L.File;
        Debug.LogWarning(url);
        if (url.IndexOf("http") == -1)
        {
            url = "http://" + url;
        }


        WWW query = new WWW(url);
        yield return query; // Wait for the call to complete

        if (!string.IsNullOrEmpty(query.error))
        {
            Debug.LogError(query.error);
            LoadingPanel.transform.GetChild(0).GetComponent<Text>().text = "Error: " + query.error;

        }
        else
        {
            // The texture stays on L so later visits to this level reuse it; the sprite is built
            // only if L is still the shown map, since the level may have changed during the
            // download.
            L.Texture = query.texture;
            if (CurrentMap == L)
            {

                MapPanel.sprite = Sprite.Create(L.Texture, new Rect(0, 0, L.Texture.width, L.Texture.height), new Vector2(0, 0));            } 

            LoadingPanel.SetActive(false);
            MapPanel.color = new Color(1, 1, 1);

            // Frac is the map's share of the overall bounds on each axis; the panel fits the
            // screen width when the map is wider than tall, else the screen height. Example:
            // bounds 200 by 100, map 100 by 50, screen width 1000, zoom 1 give Frac (0.5, 0.5),
            // aspect 2 and a size of 500 by 250.
            Vector2 Dims = Maps[MapTransDest].BottomRight - Maps[MapTransDest].TopLeft;
            Vector2 Frac = new Vector2(1, 1);
            Frac.x = Dims.x / (MaxValues - MinValues).x;
            Frac.y = Dims.y / (MaxValues - MinValues).y;
            float AspectRatio = Dims.x / Dims.y;

            RectTransform RT = MapPanel.GetComponent<RectTransform>();
            if (AspectRatio > 1)
            {
                RT.sizeDelta = new Vector3(Screen.width * TotalZoom * Frac.x, Screen.width * TotalZoom * Frac.y / AspectRatio);

                // The offset of the map's top-left corner from the bounds' minimum uses the same
                // pixels per unit; a map starting 50 units in, within 200-unit-wide bounds on a
                // 1000-pixel screen, is placed at x -250.
                RT.anchoredPosition = new Vector2((MinValues.x - Maps[MapTransDest].TopLeft.x) / (MaxValues.x - MinValues.x) * (Screen.width * TotalZoom),
              (MinValues.y - Maps[MapTransDest].TopLeft.y) / (MaxValues.y - MinValues.y) * (Screen.width * TotalZoom));
   

            }
            else
            {
                RT.sizeDelta = new Vector3(Screen.height * TotalZoom * Frac.x * AspectRatio, Screen.height * TotalZoom * Frac.y);

                RT.anchoredPosition = new Vector2((MinValues.x - Maps[MapTransDest].TopLeft.x) / (MaxValues.x - MinValues.x) * (Screen.height * TotalZoom),
              (MinValues.y - Maps[MapTransDest].TopLeft.y) / (MaxValues.y - MinValues.y) * (Screen.height * TotalZoom));

            }


            if (First)
            {
                // Pins are cloned from the Pointer template under its parent, in reverse order;
                // only the first asset keeps the template's look, and the rest are labelled "Last
                // Scan", tinted yellow and have their animation stopped.
                for (int i = Assets.Count - 1; i >= 0; i--)
                {
                    MapAsset A = Assets[i];

                    GameObject G = GameObject.Instantiate(Pointer);
                    G.transform.SetParent(Pointer.transform.parent, false);

                    G.SetActive(true);
                    RectTransform RT2 = G.GetComponent<RectTransform>();

                    Vector2 Pos = MapToLocal(A.Position);

                    RT2.anchoredPosition = Pos;
                    A.Ob = G;

                    if (i > 0)
                    {
                        G.GetComponentInChildren<Text>().text = "Last Scan";
                        Image[] Ims = G.GetComponentsInChildren<Image>();
                        foreach (Image Im in Ims)
                        {
                            Im.color = new Color(0.8f, 0.8f, 0.2f);
                        }
                        Animator A2 = G.GetComponent<Animator>();
                        if (A2 != null)
                        {
                            A2.enabled = false;
                        }



                    }

                }
            }
            // Size at zoom 1, which wheel and pinch zoom multiply and Load restores.
            OriginalSize = RT.sizeDelta / TotalZoom;

        }

        // Name and pin layout are refreshed only when this map is still the one shown; Realign
        // needs the pins created above.
        if (CurrentMap == Maps[MapTransDest])
        {
            LevelName.text = CurrentMap.Name;
            Realign();
        }
        // Focus runs after the pins exist, since it reads the first asset's pin position.
        if (First)
        {
            First = false;
            ForceFocusOnAsset();
        }
    }

    

    /// <summary>
    /// Re-places every pin from its map position using the panel's current size, so it must follow
    /// any resize or zoom; pins on other levels are hidden by comparing the 1-based OnLevel with
    /// LevelNumber + 1. Every asset's Ob must already exist.
    /// </summary>
    public void Realign()
    {
        foreach (MapAsset A in Assets)
        {
            RectTransform RT2 = A.Ob.GetComponent<RectTransform>();
            Vector2 Pos = MapToLocal(A.Position);
            RT2.anchoredPosition = Pos;

            if (A.OnLevel != (LevelNumber + 1))
            {
                A.Ob.SetActive(false);
            }
            else
            {
                A.Ob.SetActive(true);
            }

        }


    }

    /// <summary>
    /// Turns a map-unit position into a pixel offset in the panel: x grows rightward from the
    /// bounds' minimum, and y is negated so larger map y goes down. Example: bounds from (0, 0) of
    /// size 200 by 100 and a 1000 by 500 panel turn (50, 20) into (250, -100).
    /// </summary>
    Vector2 MapToLocal(Vector2 V)
    {

        RectTransform RT = MapPanel.GetComponent<RectTransform>();

        float xs = RT.rect.width / Bnds.size.x;
        float ys = -(RT.rect.height / Bnds.size.y);

        return new Vector2((V.x - Bnds.min.x) * xs, (V.y - Bnds.min.y) * ys);
    }

    /// <summary>
    /// Parses the map-set XML: the first bounds element, then every map in order, whose index
    /// becomes its level, then every asset. A parse error is logged and keeps whatever was read so
    /// far; afterwards the chosen map is loaded and the Up and Down buttons are set from its level.
    /// </summary>
    void CompleteMapSet(string S)
    {

        Debug.Log(S);
        XmlDocument XML = new XmlDocument();

        try
        {
            XML.LoadXml(S);
            XmlNodeList Nodes;


            Nodes = XML.GetElementsByTagName("bounds");
            // Bounds gives the minimum corner and the size; numbers are read with the invariant
            // culture so a dot is the decimal separator on any device.
            Vector3 Vc = new Vector3(float.Parse(Nodes[0].Attributes["minx"].Value, CultureInfo.InvariantCulture), float.Parse(Nodes[0].Attributes["miny"].Value, CultureInfo.InvariantCulture), 0);
            Vector2 Tl = new Vector2(Vc.x, Vc.y);

            Vector3 Size = new Vector3(float.Parse(Nodes[0].Attributes["width"].Value, CultureInfo.InvariantCulture), float.Parse(Nodes[0].Attributes["height"].Value, CultureInfo.InvariantCulture), 0);
            MinValues = Tl;
            MaxValues = Tl + new Vector2(Size.x, Size.y);

            // Unity Bounds are built from a centre, so minx 10, miny 20, width 100 and height 50
            // give centre (60, 45).
            Vc = new Vector3(Vc.x + Size.x / 2, Vc.y + Size.y / 2, 0);

            Bnds = new Bounds(Vc, Size);

            int MapIndex = 0;

            Nodes = XML.GetElementsByTagName("map");
            foreach (XmlNode Node in Nodes)
            {
                LoadedMap L = new LoadedMap();
                L.Name = Node.Attributes["name"].Value;
                L.File = Node.Attributes["src"].Value;

                // Tl and Size carry over between iterations: a map without corner attributes uses
                // the last corners read, or the overall bounds if none came before.
                if (Node.Attributes.GetNamedItem("tlx") != null)
                {
                    Tl.x = float.Parse(Node.Attributes["tlx"].Value, CultureInfo.InvariantCulture);
                    Tl.y = float.Parse(Node.Attributes["tly"].Value, CultureInfo.InvariantCulture);
                    Size.x = float.Parse(Node.Attributes["brx"].Value, CultureInfo.InvariantCulture) - Tl.x;
                    Size.y = float.Parse(Node.Attributes["bry"].Value, CultureInfo.InvariantCulture) - Tl.y;

               }

                L.TopLeft = new Vector2(Tl.x, Tl.y);
                L.BottomRight = new Vector2(Tl.x + Size.x, Tl.y + Size.y);

                // A non-empty current attribute picks the level shown first; if several maps have
                // it, the last one wins.
                if (Node.Attributes.GetNamedItem("current") != null && Node.Attributes["current"].Value != string.Empty)
                {
                    CurrentMap = L;
                    LevelNumber = MapIndex;
                    MapTransDest = LevelNumber;
                }
                Maps.Add(L);

                MapIndex++;
            }

            Nodes = XML.GetElementsByTagName("asset");
            foreach (XmlNode Node in Nodes)
            {
                MapAsset A = new MapAsset();
                A.Name = Node.Attributes["name"].Value;
                // A missing id, onlevel or coordinate attribute throws here, which ends parsing at
                // that asset.
                A.ID = int.Parse(Node.Attributes["id"].Value);
                A.Position = new Vector2(float.Parse(Node.Attributes["x"].Value, CultureInfo.InvariantCulture), float.Parse(Node.Attributes["y"].Value, CultureInfo.InvariantCulture));
                A.OnLevel = int.Parse(Node.Attributes["onlevel"].Value);
                Assets.Add(A);
            }

            // Without a current map the first level is shown; with no maps the loading panel says
            // so and nothing is loaded.
            if (CurrentMap == null)
            {
                if (Maps.Count > 0)
                {
                    CurrentMap = Maps[0];
                    MapTransDest = 0;
                    LevelNumber = 0;
                } else
                {
                    LoadingPanel.transform.GetChild(0).GetComponent<Text>().text = "No Maps Available";
                }

            }
        } catch (System.Exception e)
        {
            Debug.LogError(e.ToString());
        }
        if (CurrentMap != null)
        {
            StartCoroutine(LoadActiveMap());
        }
        MainMapLoaded = true;
        // Up is disabled on the first level; with two or more maps Down is enabled unless the last
        // level is shown, and with one or none it is disabled.
        if (LevelNumber == 0)
        {
            UpButton.interactable = false;
        }
        if (Maps.Count > 1)
        {
            if (LevelNumber < Maps.Count - 1)
            {
                DownButton.interactable = true;
            }
            else
            {
                DownButton.interactable = false;
            }

            if (LevelNumber > 0)
            {
                UpButton.interactable = true;
            }
            else
            {
                UpButton.interactable = false;
            }

        }
        else
        {
            DownButton.interactable = false;

        }


    }

    // Start is called before the first frame update
    void Start()
    {
        // The panel starts at full screen size until a map is loaded.
        RectTransform RT = MapPanel.GetComponent<RectTransform>();
        RT.sizeDelta = new Vector2(Screen.width, Screen.height);
    }

    /// <summary>
    /// 0-based index into Maps of the shown level; an asset is on it when OnLevel equals
    /// LevelNumber + 1.
    /// </summary>
    private int LevelNumber;
    public Button UpButton;
    public Button DownButton;
    public Text LevelName;

    public ScrollRect SRect;


    /// <summary>
    /// Restarts the viewer. All pins are destroyed, the map list is emptied, the loading panel shows,
    /// the panel pivot, position and size are reset, and then the map set is reloaded.
    /// </summary>
    public void Load()
    {
        Animator A = gameObject.GetComponent<Animator>();
        A.SetBool("Closed", false);
        First = true;
        // Each pin is destroyed before its entry is removed, so no on-screen clone outlives the
        // list.
        for (int i = Assets.Count - 1; i >= 0; i--)
        {
            Destroy(Assets[i].Ob);
            Assets.RemoveAt(i);
        }
        Assets.Clear();
        Maps.Clear();
        CurrentMap = null;
        LevelNumber = 0;
        LoadingPanel.SetActive(true);
        TotalZoom = 1;
        MainMapLoading = false;
        ActiveMapLoading = false;
        MainMapLoaded = false;
        ActiveMapLoaded = false;
        RectTransform RT = MapPanel.GetComponent<RectTransform>();

        // Pivot and position are reset because zooming and focusing move the pivot.
        RT.pivot = new Vector2(0.5f, 0.5f);
        RT.anchoredPosition = Vector2.zero;
        RT.sizeDelta = OriginalSize;
        StartCoroutine(LoadMapSet());
    }

    /// <summary>
    /// Last pointer position while dragging; MouseMove pans by the change since it and then updates
    /// it.
    /// </summary>
    Vector2 MDPos;
    bool MDown = false;
    public void MouseDown()
    {
        MDPos = Input.mousePosition;
        MDown = true;    
    }
    public void MouseUp()
    {
        MDown = false;
    }

    public Sprite DefaultTexture;
    /// <summary>
    /// Called by Update every frame while the button is held; with two or more touches it does not
    /// pan, so a pinch only zooms, but MDPos still follows the pointer so the pan does not jump
    /// when the pinch ends.
    /// </summary>
    public void MouseMove()
    {
        if (Input.touchCount <= 1)
        {
            RectTransform RT = MapPanel.GetComponent<RectTransform>();
            RT.anchoredPosition += new Vector2(Input.mousePosition.x - MDPos.x, Input.mousePosition.y - MDPos.y);
        }
        else
        {
        }

        MDPos = Input.mousePosition;

    }




    Vector2 OriginalSize;


    /// <summary>
    /// Pinch state recorded when a second finger lands: start positions, their distance and their
    /// midpoint, which stays the zoom anchor for the whole pinch.
    /// </summary>
    Vector2 ZoomFinger1Pos;
    Vector2 ZoomFinger2Pos;
    Vector2 ZoomFingerCenter;
    float InitialZoomDistance;

    /// <summary>
    /// Start and end of the one-second slide that FocusOnAsset and FocusOnLocation start.
    /// </summary>
    Vector2 FromPos;
    Vector2 ToPos;

    // Update is called once per frame
    void Update()
    {
        if (ClosingTimer != -1)
        {
            float Dif = Time.time - ClosingTimer;
            if (Dif > 0.8)
            {
                ClosingTimer = -1;
                gameObject.SetActive(false);
            }
        }

        // A level change lasts one second: in the first half the panel shrinks from its scale to
        // half and fades out, at the midpoint the new map is swapped in, and in the second half it
        // grows from 1.2 times the old scale to 1 and fades in.
        if (MapTransTimer != -1)
        {
           
           
            float Dif = Time.time - MapTransTimer;
           
          
            if (Dif > 1)
            {
                MapTransTimer = -1;
            }
            if (Dif < 0.5)
            {
                // Doubling maps 0 to 0.5 s onto 0 to 1; at 0.25 s the panel is at three quarters
                // of its scale and half transparent.
                Dif *= 2;
                MapPanel.transform.localScale = Vector3.Lerp(MapTransScale, MapTransScale * 0.5f, Dif);
                MapPanel.GetComponent<Image>().color = new Color(1, 1, 1, 1 - Dif);
            }
            else
            {
                // The swap runs only on the first frame past the midpoint, while CurrentMap still
                // differs from the target.
                if (CurrentMap != Maps[MapTransDest])
                {
                    LevelNumber = MapTransDest;
                    CurrentMap = Maps[MapTransDest];

                    // If the download has not finished, the default sprite is used; LoadActiveMap
                    // sets the real one on arrival because CurrentMap is now this map.
                    if (CurrentMap.Texture != null)
                    {
                        MapPanel.sprite = Sprite.Create(Maps[MapTransDest].Texture, new Rect(0, 0, Maps[MapTransDest].Texture.width, Maps[MapTransDest].Texture.height), new Vector2(0, 0));

                    } else
                    {
                        MapPanel.sprite = DefaultTexture;
                        MapPanel.color = new Color(1, 1, 1, 0);
                    }

                    LoadingPanel.SetActive(false);
                    MapPanel.color = new Color(1, 1, 1);

                    Vector2 Dims = Maps[MapTransDest].BottomRight - Maps[MapTransDest].TopLeft;


                    float AspectRatio = Dims.x / Dims.y;

                    RectTransform RT = MapPanel.GetComponent<RectTransform>();
                    // Here the panel fits the whole screen width or height without the map's share
                    // of the bounds; a download that completes later resizes it with that share.
                    float Factor = 1;
                    if (AspectRatio > 1)
                    {
                        RT.sizeDelta = new Vector3(Screen.width * TotalZoom * Factor, Screen.width * TotalZoom * Factor / AspectRatio);
                    }
                    else
                    {
                        RT.sizeDelta = new Vector3(Screen.height * TotalZoom * Factor * AspectRatio, Screen.height * TotalZoom * Factor);
                    }


                    LevelName.text = CurrentMap.Name;
                    Debug.Log("New Level Number: " + LevelNumber);
                }
                // At 0.75 s Dif becomes 0.5, so the panel is halfway from 1.2 times the old scale
                // to full size and half opaque; past 1 s the lerp clamps to full size and the
                // timer has been cleared.
                Dif = (Dif - 0.5f) * 2;
                MapPanel.transform.localScale = Vector3.Lerp(MapTransScale * 1.2f, Vector3.one, Dif);
                MapPanel.GetComponent<Image>().color = new Color(1, 1, 1, Dif);
                Realign();
            }


        }

        // Eases the panel from FromPos to ToPos over one second with SmoothStep, snapping to ToPos
        // at the end.
        if (SlideIntoPlace > -1)
        {
            float Dif = Time.time - SlideIntoPlace;
            RectTransform RT = MapPanel.GetComponent<RectTransform>();
            if (Dif >= 1)
            {
                SlideIntoPlace = -1;
                RT.anchoredPosition = ToPos;
            }
            else
            {
                float Frac = Mathf.SmoothStep(0, 1, Dif);
               
                RT.anchoredPosition = Vector2.Lerp(FromPos, ToPos, Frac);
            }
        }


        if (MainMapLoading)
        {
            if (MainMapLoaded)
            {
                MainMapLoading = false;


            } 

        }
        if (ActiveMapLoading)
        {
            if (!ActiveMapLoaded)
            {
                ActiveMapLoading = false;
            }

        }

        // Dragging pans every frame while the button is held, not only on pointer events.
        if (MDown)
        {
            MouseMove();
        }

        

        // CurZoom records zoom before input, so the block below runs only when wheel or pinch
        // changed it.
        float CurZoom = TotalZoom;

        Vector2 ZPos = Vector2.zero;

        try
        {
            // The wheel step is scaled by the current zoom so each notch changes it by the same
            // proportion: a step of 0.05 takes zoom 2 to 2.1 and zoom 4 to 4.2. GetAxis throws
            // when no axis of that name is set up, which the empty catch ignores.
            float Wheel = Input.GetAxis("Mouse ScrollWheel") * WheelSensitivity;
            Wheel *= TotalZoom;
            TotalZoom += Wheel;
            ZPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        }
        catch
        {
        }

        if (Input.touchCount == 2)
        {
            // On later frames zoom scales with the finger spread: a pinch started 100 pixels apart
            // at zoom 1.5 gives 2.25 at 150 pixels.
            if (ZoomFinger1 > -1)
            {
                float CurDist = (Input.touches[1].position - Input.touches[0].position).magnitude;
                TotalZoom = InitialZoom * (CurDist / InitialZoomDistance);

                ZPos = ZoomFingerCenter;
            } else
            {
                ZoomFinger1 = Input.touches[0].fingerId;
                ZoomFinger2 = Input.touches[1].fingerId;
                ZoomFinger1Pos = Input.touches[0].position;
                ZoomFinger2Pos = Input.touches[1].position;
                InitialZoomDistance = (ZoomFinger2Pos - ZoomFinger1Pos).magnitude;
                ZoomFingerCenter = new Vector2((ZoomFinger1Pos.x + ZoomFinger2Pos.x) / 2, (ZoomFinger1Pos.y + ZoomFinger2Pos.y) / 2);
                InitialZoom = TotalZoom;
            }
        } else
        {

            // Any touch count other than two ends the pinch, so the next two-finger touch records
            // a fresh start.
            ZoomFinger1 = -1;

        }

        try
        {
            if (TotalZoom != CurZoom)
            {

                RectTransform RT = MapPanel.GetComponent<RectTransform>();



                Vector2 localCursor;
                // The null camera suits a screen-space overlay canvas; localCursor is the zoom
                // point relative to the current pivot.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(RT, ZPos, null, out localCursor);
           

               

                // The pivot moves onto the zoom point and the position shifts by the same amount
                // so the panel stays put, then resizing grows it around that point. Example: a
                // 1000 by 500 panel with pivot (0.5, 0.5) and the point at (100, -50) gets pivot
                // (0.6, 0.4) and moves by (100, -50).
                Vector2 pivotOffsetToMiddle = new Vector2(RT.pivot.x * RT.rect.width, RT.pivot.y * RT.rect.height);
                pivotOffsetToMiddle += localCursor;
                RT.pivot = new Vector2(pivotOffsetToMiddle.x / RT.rect.width, pivotOffsetToMiddle.y / RT.rect.height);
                RT.anchoredPosition += localCursor;
               
                //ZOOM!
                if (TotalZoom < 0.25f)
                {
                    //And reset our zoom
                    TotalZoom = 0.25f;
                }

                if (TotalZoom > 100)
                {
                    TotalZoom = 100;
                }
                // Size comes from the unzoomed OriginalSize, and pins follow because MapToLocal
                // reads the new size.
                RT.sizeDelta = OriginalSize * TotalZoom;
                Realign();
            }

        }
        catch
        {
            Debug.Log("Scroll Failed!");
        }

    }
    public float WheelSensitivity = 0.001f;
    /// <summary>
    /// Zoom multiplier, clamped to 0.25 through 100 whenever wheel or pinch change it.
    /// </summary>
    float TotalZoom = 1.0f;
    /// <summary>
    /// Corners of the overall bounds in map units, taken from the bounds element.
    /// </summary>
    Vector2 MinValues = Vector2.zero;
    Vector2 MaxValues = Vector2.zero;

    int ZoomFinger1 = -1;
    int ZoomFinger2 = -1;
    float InitialZoom = 1;


    Vector2 WorkingOffset = Vector2.zero;

    /// <summary>
    /// Start time of the focus slide, or -1 when none runs.
    /// </summary>
    float SlideIntoPlace = -1;

    /// <summary>
    /// Start time of a level change, or -1 when none runs.
    /// </summary>
    float MapTransTimer = -1;
    /// <summary>
    /// Level to load or move to; LoadActiveMap reads it, so it is set before each start of that
    /// coroutine.
    /// </summary>
    int MapTransDest = -1;
    /// <summary>
    /// Panel scale when the level change started, the base of both halves of the animation.
    /// </summary>
    Vector3 MapTransScale = Vector3.one;

    /// <summary>
    /// Brings the first asset into view: if it is on another level, that level is shown at once
    /// without the fade and its image is downloaded when needed; then the pivot moves to the pin
    /// and the panel slides so the pin ends at the anchor point. Pins must exist and OnLevel must
    /// index Maps.
    /// </summary>
    public void FocusOnAsset()
    {
        if (Assets[0].OnLevel != (LevelNumber + 1))
        {
            LevelNumber = Assets[0].OnLevel - 1;
            CurrentMap = Maps[LevelNumber];
            MapTransDest = LevelNumber;
 
            if (CurrentMap.Texture == null)
            {
                StartCoroutine(LoadActiveMap());
            } else
            {

                MapPanel.sprite = Sprite.Create(CurrentMap.Texture, new Rect(0, 0, CurrentMap.Texture.width, CurrentMap.Texture.height), new Vector2(0, 0));

            }

            LevelName.text = CurrentMap.Name;

            UpButton.interactable = LevelNumber > 0;
            DownButton.interactable = LevelNumber < Maps.Count - 1;

            Realign();
        }


        RectTransform RT = MapPanel.GetComponent<RectTransform>();
        RectTransform A = Assets[0].Ob.GetComponent<RectTransform>();


        Vector2 Pos = A.anchoredPosition;
        Rect Rm = RT.rect;

        // Pin x becomes a fraction of the width and its y, negative below the top edge, a fraction
        // down from the top; a pin at (250, -100) on a 1000 by 500 panel gives pivot (0.25, 0.8).
        Vector2 PivotAdj = new Vector2(Pos.x / RT.rect.width, 1 + Pos.y / RT.rect.height);
        RT.pivot = PivotAdj;
        // Moving the pivot shifts the rect; subtracting that shift keeps the panel still before
        // the slide. Pivot x going from 0.5 to 0.25 on a 1000-pixel panel moves xMin from -500 to
        // -250, so the position drops by 250.
        Vector2 Correction = new Vector2(RT.rect.xMin - Rm.xMin, RT.rect.yMin - Rm.yMin);
        RT.anchoredPosition -= Correction;
        // The slide then takes the position to zero, which puts the pin on the anchor.
        SlideIntoPlace = Time.time;
        FromPos = RT.anchoredPosition;
        ToPos = Vector2.zero;

    }

    /// <summary>
    /// Same level switch and pivot move as FocusOnAsset, but the panel jumps straight to the pin
    /// with no slide; LoadActiveMap calls it after the first load.
    /// </summary>
    public void ForceFocusOnAsset()
    {
        if (Assets[0].OnLevel != (LevelNumber + 1))
        {
            LevelNumber = Assets[0].OnLevel - 1;
            CurrentMap = Maps[LevelNumber];
            MapTransDest = LevelNumber;

            if (CurrentMap.Texture == null)
            {
                StartCoroutine(LoadActiveMap());
            }
            else
            {

                MapPanel.sprite = Sprite.Create(CurrentMap.Texture, new Rect(0, 0, CurrentMap.Texture.width, CurrentMap.Texture.height), new Vector2(0, 0));

            }

            LevelName.text = CurrentMap.Name;

            UpButton.interactable = LevelNumber > 0;
            DownButton.interactable = LevelNumber < Maps.Count - 1;

            Realign();
        }


        RectTransform RT = MapPanel.GetComponent<RectTransform>();
        RectTransform A = Assets[0].Ob.GetComponent<RectTransform>();


        Vector2 Pos = A.anchoredPosition;
      
        Vector2 PivotAdj = new Vector2(Pos.x / RT.rect.width, 1 + Pos.y / RT.rect.height);
        RT.pivot = PivotAdj;

        RT.anchoredPosition = Vector2.zero;
     

    }

    /// <summary>
    /// Same focus as FocusOnAsset for the second asset, the first pin labelled "Last Scan"; nothing
    /// happens with fewer than two assets.
    /// </summary>
    public void FocusOnLocation()
    {
        if (Assets.Count > 1)
        {
            if (Assets[1].OnLevel != (LevelNumber + 1))
            {
                LevelNumber = Assets[1].OnLevel - 1;
                CurrentMap = Maps[LevelNumber];
                MapTransDest = LevelNumber;

                if (CurrentMap.Texture == null)
                {
                    StartCoroutine(LoadActiveMap());
                } else
                {
                    MapPanel.sprite = Sprite.Create(CurrentMap.Texture, new Rect(0, 0, CurrentMap.Texture.width, CurrentMap.Texture.height), new Vector2(0, 0)); 

                }
                

                LevelName.text = CurrentMap.Name;

                UpButton.interactable = LevelNumber > 0;
                DownButton.interactable = LevelNumber < Maps.Count - 1;


                Realign();
            }


            RectTransform RT = MapPanel.GetComponent<RectTransform>();
            RectTransform A = Assets[1].Ob.GetComponent<RectTransform>();


            Vector2 Pos = A.anchoredPosition;
            Rect Rm = RT.rect;

            Vector2 PivotAdj = new Vector2(Pos.x / RT.rect.width, 1 + Pos.y / RT.rect.height);
            RT.pivot = PivotAdj;
            Vector2 Correction = new Vector2(RT.rect.xMin - Rm.xMin, RT.rect.yMin - Rm.yMin);
            RT.anchoredPosition -= Correction;
            SlideIntoPlace = Time.time;
            FromPos = RT.anchoredPosition;
            ToPos = Vector2.zero;


        }

    }


    /// <summary>
    /// Starts the one-second fade to the previous level and downloads its image if it is not
    /// cached; Update swaps the map at the midpoint. MapTransDest is set before LoadActiveMap
    /// starts because the coroutine reads it at once.
    /// </summary>
    public void MapUp()
    {
        if (LevelNumber == 0)
        {
            return;
        }

        MapTransDest = LevelNumber - 1;
        MapTransTimer = Time.time;
        MapTransScale = MapPanel.transform.localScale;
        gameObject.GetComponent<Animator>().enabled = false;

        if (Maps[MapTransDest].Texture == null)
        {
            StartCoroutine(LoadActiveMap());
        }

        // Up is disabled when the target is the first level; after moving up, Down is always
        // available.
        if (MapTransDest == 0)
        {

            UpButton.interactable = false;
        }
        DownButton.interactable = true;
    }

    /// <summary>
    /// Mirror of MapUp toward the next level: it returns on the last level and disables Down on
    /// reaching it.
    /// </summary>
    public void MapDown()
    {
        if (LevelNumber == (Maps.Count - 1))
        {
            return;
        }

        MapTransDest = LevelNumber + 1;
        MapTransTimer = Time.time;
        MapTransScale = MapPanel.transform.localScale;
        gameObject.GetComponent<Animator>().enabled = false;

        if (Maps[MapTransDest].Texture == null)
        {
            StartCoroutine(LoadActiveMap());
        }

        if (MapTransDest == Maps.Count - 1)
        {
            DownButton.interactable = false;

        }

        UpButton.interactable = true;


    }
}
