/*
 * Places named points of interest around the device and turns them with the gyroscope, so that
 * looking toward one shows its name, distance and description. Points come from an XML file in
 * LoadFile, or from the static AddObject and RemoveObject. Refresh rebuilds, for each point, a
 * scene object under Base and three compass markers. Start enables the gyro, loads the file, turns
 * PositionOffset by the marker angle and then runs OnEnable, which calls Refresh. Update then
 * turns Base against the device attitude, scrolls the compass strip and picks the point nearest
 * the view centre, and the static methods act on the static Instance that Start and OnEnable set.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GyroObjects : MonoBehaviour
{
    /// <summary>
    /// One point of interest; Refresh fills Angle and Instance, and loading or AddObject fills the
    /// rest.
    /// </summary>
    [System.Serializable]
    public class VirtualObject
    {
        public Vector3 Position;

        public float Angle;

        public float Height;

        public string Name;

        public string Description;

        public GameObject Instance;

        /// <summary>
        /// Refresh scales this by a tenth, so the default of 1 gives a 0.1 object.
        /// </summary>
        public float Size = 1;
    }

    public float Orientation = 0;

    public Sprite LevelIndicator;

    public Sprite LowIndicator;

    public Sprite HighIndicator;

    /// <summary>
    /// The most recently enabled or started component, which the static methods act on; Update sets
    /// it to null when its parent script is gone.
    /// </summary>
    public static GyroObjects Instance = null;

    /// <summary>
    /// Degrees about the vertical axis; Start turns PositionOffset by this angle.
    /// </summary>
    public float MarkerMountingAngle = 0;

    public GameObject NoGyroUI;

    public GameObject CompassBase;

    public GameObject CompassReference;

    public GameObject Base;

    /// <summary>
    /// Template marker that Refresh clones three times per point into the same parent; only the
    /// clones are shown.
    /// </summary>
    public RectTransform POI;

    public GameObject VirtualCamera;

    private Quaternion BaseRotation;

    private bool Initialised = false;

    private RectTransform CompassOffset;

    public ScriptSystem2 ParentScript;

    private bool RunFromScript = false;

    public GameObject ObjectPrefab;

    public Image InfoImage;

    public Text InfoText;

    public Vector3 BasePos;
    public Vector3 AdjustedPos;

    public List<VirtualObject> Objects = new List<VirtualObject>();
    public  string Filename = string.Empty;
    public Vector3 PositionOffset = Vector3.zero;

    /// <summary>
    /// Replaces Objects with the file's points but creates no scene objects, so Refresh must run
    /// afterwards. A bad number, or a position with fewer than three comma parts, throws and leaves
    /// Objects partly filled.
    /// </summary>
    public void LoadFile(string FileName)
    {

        Debug.Log("Loading File: " + FileName);
        Objects.Clear();
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.Load(FileName);
        Debug.Log("Loaded Info...");
        // Each marker element with an orientation attribute overwrites the angle, so the last one
        // wins.
        foreach (XmlNode node in doc.GetElementsByTagName("marker"))
        {
            var item = node.Attributes.GetNamedItem("orientation");
            if (item != null)
            {
                MarkerMountingAngle = float.Parse(item.Value, CultureInfo.InvariantCulture);
            }



        }
        foreach (XmlNode node in doc.GetElementsByTagName("point"))
        {
            VirtualObject vo = new VirtualObject();

            foreach (XmlNode ChildNode in node.Attributes)
            {
                if (ChildNode.Name == "name")
                {
                    vo.Name = ChildNode.InnerText;
                }

                if (ChildNode.Name == "description")
                {
                    vo.Description = ChildNode.InnerText;
                }

                if (ChildNode.Name == "position")
                {
                    // Text "a, b, c" becomes (a, c, b): the third value goes to Y, the height, and
                    // the second to Z. A missing position attribute leaves the point at zero.
                    string[] SplitInfo = ChildNode.InnerText.Split(',');
                    vo.Position = new Vector3(float.Parse(SplitInfo[0].Trim(), CultureInfo.InvariantCulture), float.Parse(SplitInfo[2].Trim(), CultureInfo.InvariantCulture), float.Parse(SplitInfo[1].Trim(), CultureInfo.InvariantCulture));
                }
            }
            Objects.Add(vo);
        }

    }

    /// <summary>
    /// Removes only the first point with exactly this name and then rebuilds everything; an unknown
    /// name does nothing.
    /// </summary>
    public static void RemoveObject(string Name)
    {
        VirtualObject item= Instance.Objects.Find(x => x.Name == Name);
        if (item != null)
        {
            Instance.Objects.Remove(item);
            Destroy(item.Instance);
            Instance.Refresh();
        }
    }

    public static void AddObject(string Name,string Description, string Position)
    {
        VirtualObject vo = new VirtualObject();
        vo.Name = Name;
        vo.Description = Description;
        string[] SplitInfo = Position.Split(',');
        // Here "a, b, c" becomes (c, b, a), with the first value going to Z; fewer than three
        // parts throws.
        vo.Position = new Vector3(float.Parse(SplitInfo[2].Trim(), CultureInfo.InvariantCulture), float.Parse(SplitInfo[1].Trim(), CultureInfo.InvariantCulture), float.Parse(SplitInfo[0].Trim(), CultureInfo.InvariantCulture));

        Instance.Objects.Add(vo);
        Instance.Refresh();
    }

    /// <summary>
    /// Destroys everything from the last build before making new objects, so repeated calls leave
    /// no duplicates.
    /// </summary>
    public void Refresh()
    {
        foreach (GameObject go in CreatedItems)
        {
            Destroy(go);
        }
        CreatedItems.Clear();

        foreach (VirtualObject vo in Objects)
        {
            Vector3 Position = vo.Position - PositionOffset;
            // Bearing in degrees from +Z, signed about +Y and between -180 and 180: a point at (1,
            // 0, 0) relative to the offset gives 90, and one at (-1, 0, 0) gives -90.
            vo.Angle = Vector3.SignedAngle(Vector3.forward, Position, Vector3.up);
        }


       

        // Base is held at identity while children are parented and aimed, so the rotation each
        // child gets from LookAt becomes its rotation relative to Base; the saved rotation is
        // restored at the end.
        Quaternion Q = Base.transform.rotation;
        Base.transform.rotation = Quaternion.identity;
        int ObjectNumber = -1;

        foreach (VirtualObject vo in Objects)
        {

            ObjectNumber++;

            GameObject go = null;
            if (ObjectPrefab == null)
            {
                go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            }
            else
            {
                go = Instantiate(ObjectPrefab);
                go.SetActive(true);
            }
            go.name = "Object #" + ObjectNumber.ToString();

            Sprite DisplayIndicator = LevelIndicator;

            // Heights above 5 or below -5 pick the high or low sprite, and the test reads the
            // position before the offset is removed.
            if (vo.Position.y > 5)
            {
                DisplayIndicator = HighIndicator;
            }
            if (vo.Position.y < -5)
            {
                DisplayIndicator = LowIndicator;
            }


            vo.Instance = go;
            CreatedItems.Add(go);
            go.transform.SetParent(Base.transform, true);
            go.transform.localPosition = vo.Position - PositionOffset;
            // Each object faces Base's origin, and Update relies on this when it compares
            // forwards.
            go.transform.LookAt(Base.transform);
            go.transform.localScale = new Vector3(vo.Size / 10f, vo.Size / 10f, vo.Size / 10f);


            // Markers sit at x equal to the bearing, with copies 360 to either side so the strip
            // wraps: a bearing of 170 gives 170, 530 and -190.
            GameObject go2 = Instantiate(POI.gameObject);
            go2.transform.SetParent(POI.gameObject.transform.parent, true);
            go2.name = "POI " + ObjectNumber.ToString();
            RectTransform Rec = go2.GetComponent<RectTransform>();
            Rec.anchoredPosition = new Vector2(vo.Angle, 18.7f);
            CreatedItems.Add(go2);
            go2.SetActive(true);
            go2.GetComponentInChildren<Image>().sprite = DisplayIndicator;

            go2 = Instantiate(POI.gameObject);
            go2.transform.SetParent(POI.gameObject.transform.parent, true);
            go2.name = "POI " + ObjectNumber.ToString() + "A";
            Rec = go2.GetComponent<RectTransform>();
            Rec.anchoredPosition = new Vector2(vo.Angle + 360, 18.7f);
            CreatedItems.Add(go2);
            go2.SetActive(true);
            go2.GetComponentInChildren<Image>().sprite = DisplayIndicator;

            go2 = Instantiate(POI.gameObject);
            go2.transform.SetParent(POI.gameObject.transform.parent, true);
            go2.name = "POI " + ObjectNumber.ToString() + "B";
            Rec = go2.GetComponent<RectTransform>();
            Rec.anchoredPosition = new Vector2(vo.Angle - 360, 18.7f);
            CreatedItems.Add(go2);
            go2.SetActive(true);
            go2.GetComponentInChildren<Image>().sprite = DisplayIndicator;
        }


        Base.transform.rotation = Q;
    }

    private List<GameObject> CreatedItems = new List<GameObject>();

    public void Close()
    {
        

    }

    

    private void OnEnable()
    {
        if(ParentScript != null)
        {
            RunFromScript = true;
        }
        Instance = this;
        
        // Start may run from here, and it calls OnEnable itself at its end; after that nested call
        // returns, this call repeats the same steps, so the second Refresh replaces the first
        // build. Without gyro support Start returns early and leaves Initialised false, so each
        // enable tries it again.
        if(Initialised == false)
        {
            Start();
        }
        CompassBase.SetActive(false);
        // Without an active gyro the component disables itself, which skips Refresh and leaves
        // Update idle. It disables itself first, so that OnDisable does not hide the notice again.
        if (!SystemInfo.supportsGyroscope || !Input.gyro.enabled)
        {
            enabled = false;
            if(NoGyroUI != null)
            {
                NoGyroUI.SetActive(true);
            }
           
            Debug.Log("Gyroscope Not Found");
            return;
        }
        if (NoGyroUI != null)
        {
            NoGyroUI.SetActive(false);
        }
        CompassBase.SetActive(true);
        CompassReference.SetActive(true);
        BaseRotation = GetRotation();
        // The first child of the compass base is the strip that Update scrolls; it is set only
        // when a gyro is active.
        CompassOffset = CompassBase.transform.GetChild(0).GetComponent<RectTransform>();
        Refresh();
        BasePos = transform.position;
        AdjustedPos = transform.position;
    }

    void OnDisable()
    {
        
        foreach (GameObject go in CreatedItems)
        {
            Destroy(go);
        }
        CreatedItems.Clear();
        if (NoGyroUI != null)
        {
            NoGyroUI.SetActive(false);
        }
        CompassBase.SetActive(false);
        CompassReference.SetActive(false);
        POI.gameObject.SetActive(false);
    }

    /// <summary>
    /// Roll about Z that matches the screen orientation: -90 for landscape left, 90 for landscape
    /// right, 180 for upside down, and none for portrait or any other value.
    /// </summary>
    private Quaternion GetRotFix()
    {
        if (Screen.orientation == ScreenOrientation.Portrait)
            return Quaternion.identity;

        if (Screen.orientation == ScreenOrientation.LandscapeLeft)
            return Quaternion.Euler(0, 0, -90);

        if (Screen.orientation == ScreenOrientation.LandscapeRight)
            return Quaternion.Euler(0, 0, 90);

        if (Screen.orientation == ScreenOrientation.PortraitUpsideDown)
            return Quaternion.Euler(0, 0, 180);
        return Quaternion.identity;
    }



    /// <summary>
    /// Wraps the raw gyro attitude between two fixed rotations to express it in the frame used by
    /// the camera and Base; the right-hand factor is a half turn about Z.
    /// </summary>
    Quaternion GetRotation()
    {
        return new Quaternion(0.5f, 0.5f, -0.5f, 0.5f) * Input.gyro.attitude * new Quaternion(0, 0, 1, 0);
       }

    private void OnDrawGizmosSelected()
    {
    }
    Quaternion YCorrection = Quaternion.identity;

    private void Start()
    {
        // OnEnable may have run it already; the engine's own call then leaves the setup as it is.
        if (Initialised)
        {
            return;
        }
        if (ParentScript != null)
        {
            RunFromScript = true;
        }

        Instance = this;
        if (!SystemInfo.supportsGyroscope)
        {
            Debug.Log("Platform does not support gyroscopic sensors.");
            return;
        }
        Debug.Log("Attempting to activate gyroscope...");


        Input.gyro.enabled = true;
        // Requests a reading every 1/60 of a second.
        Input.gyro.updateInterval = 0.0166666675f;
        Initialised = true;

        if (Filename != string.Empty)
        {
            LoadFile(Filename);
        }


        // A rotation times a translation, applied to the origin, is PositionOffset turned about Y
        // by the mounting angle: (1, 0, 0) with 90 degrees becomes (0, 0, -1). The Initialised
        // guard makes this happen only once.
        Matrix4x4 Matrix = Matrix4x4.Rotate(Quaternion.AngleAxis(MarkerMountingAngle , Vector3.up)) * Matrix4x4.Translate(PositionOffset);
        Debug.Log("Moving " + PositionOffset + " to " + Matrix.MultiplyPoint(Vector3.zero));
       PositionOffset = Matrix.MultiplyPoint(Vector3.zero);

        OnEnable();
    }



    public static string Units = " m";


    void Update()
    {
        

        // When an assigned parent script has been destroyed, the component releases Instance and
        // stops itself.
        if (RunFromScript == true && ParentScript == null)
        {
            Instance = null;
            
            enabled = false;
            return;
        }
        if (Input.gyro.enabled)
        {


            {
                Quaternion Attitude = GetRotation();

                if (VirtualCamera != null)
                {
                    VirtualCamera.transform.rotation = Attitude;
                }
                // Each frame Base moves a fixed fraction of the way toward the inverse attitude:
                // 0.25 covers a quarter of the remaining angle, 1 snaps and 0 never moves, so the
                // smoothing depends on the frame rate.
                Base.transform.rotation = Quaternion.Slerp(Base.transform.rotation, Quaternion.Inverse(Attitude) * YCorrection, LowPassFilterFactor);
            }

        }



        Vector3 Forward = Camera.main.transform.forward;

        // Two cross products with up remove the vertical part: forward (0, 0, 1) gives Side (-1,
        // 0, 0) and heading (0, 0, 1). A view straight up or down gives a zero heading.
        Vector3 Side = Vector3.Cross(Forward, Vector3.up);
        Vector3 CameraHeading = -Vector3.Cross(Side, Vector3.up);


        Vector3 BaseForward = Base.transform.forward;


        Side = Vector3.Cross(BaseForward, Vector3.up);
        Vector3 BaseHeading = -Vector3.Cross(Side, Vector3.up);

        // The difference in degrees scrolls the strip in the same units as the marker positions.
        float Angle = Vector3.SignedAngle(BaseHeading, CameraHeading, Vector3.up);




        CompassOffset.anchoredPosition = new Vector2(-Angle, 0);

        VirtualObject ClosestVo = null;
        float ClosestDistance = 999;

        foreach (VirtualObject vo in Objects)
        {
            {
                // Because objects face Base, looking straight at one from the centre makes the two
                // forwards opposite and this value 0; it grows with the angle off the line of
                // sight.
                float InfoAngle = 180 - Mathf.Abs(Vector3.Angle(Forward, vo.Instance.transform.forward));


                // Only points within 10 degrees give a value below 1, and the smallest wins; each
                // point needs the Instance that Refresh gives it.
                float Dis = InfoAngle / 10f;

                if (Dis < 1 && Dis < ClosestDistance)
                {
                    ClosestDistance = Dis;
                    ClosestVo = vo;
                }
            }
        }

        if (ClosestVo != null)
        {
            // Full opacity up to 5 degrees off, falling toward 0.5 at 10: 4 degrees gives 0.4 and
            // alpha 1, while 9 degrees gives 0.9 and alpha 0.6. The background uses half of that
            // alpha.
            float Alpha = Mathf.Clamp(1.5f - ClosestDistance, 0, 1);
            InfoImage.gameObject.SetActive(true);
            InfoImage.color = new Color(0, 0, 0, Alpha * 0.5f);
            // The distance is the length of the stored position, not of the offset one, shown with
            // at most two decimals.
            InfoText.text = "<b>" + ClosestVo.Name + "</b> ( <i>" + ClosestVo.Position.magnitude.ToString("#.##") + GyroObjects.Units + "</i> )\r\n\r\n" + ClosestVo.Description;
            InfoText.color = new Color(1, 1, 1, Alpha);
        }
        else
        {
            InfoImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The fraction of the remaining rotation that Base covers per frame in Update.
    /// </summary>
    [Range(0f, 1f)]
    public float LowPassFilterFactor = 0.25f;
    public float AccelThreshold = 0.05f;

}
