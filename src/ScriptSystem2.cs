/*
 * Loads an XML script, turns its elements into ScriptStep objects and plays them one after another
 * in a coroutine on a MonoBehaviour. Run or RunFile add a ScriptSystem2 component, and StartScript
 * parses the XML, expands for loops, resolves each element name to a step type by reflection,
 * fills the step from the attributes and starts RunScript. RunScript begins each step, keeps
 * unfinished ones in WaitingOn so Update can drive them every frame, and waits while a step is
 * blocking. A scriptif step with a false condition marks its sub-steps for skipping. At the end,
 * or on Stop, steps are finished and cleaned up in reverse order and the UI captions are closed,
 * while ScriptStepUtils holds the string parsers and scene lookups the steps share.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using System.Collections.Generic;
using System;
using System.Globalization;

/// <summary>
/// Parsers for attribute strings and scene lookups; the parsers return a fallback value when a
/// number cannot be read.
/// </summary>
public static class ScriptStepUtils
{
    /// <summary>
    /// Scans every active Identity component in the scene on each call and returns the first one
    /// whose ARDIID matches, or null if none does.
    /// </summary>
    public static GameObject GetObjectByARDIID(int id)
    {

        Identity[] ArrObj = GameObject.FindObjectsOfType<Identity>();
        foreach (Identity ID in ArrObj)
            if (ID.ARDIID == id)
                return ID.gameObject;

        return null;


    }

    /// <summary>
    /// Any failure of int.Parse, such as null, empty text, letters or a value beyond the Int32
    /// range, yields Default; the parse follows the current culture.
    /// </summary>
    public static int ParseInt(string S, int Default)
    {
        try
        {
            return (int.Parse(S));
        }
        catch
        {

        }
        return Default;
    }

    /// <summary>
    /// Reads comma-separated red, green, blue and optional alpha floats with the invariant culture.
    /// An empty string means opaque black, and fewer than three parts or an unreadable number gives
    /// white. Example: "1,0.5,0" becomes (1, 0.5, 0, 1).
    /// </summary>
    public static Color ParseColour(string S, string BindPoint = "", MonoBehaviour MB = null)
    {
        if (S == string.Empty)
            S = "0,0,0,1";

        if (S[0] == '#')
        {
            string s = (System.Convert.ToInt32(S.Substring(1, 2), 16) / 255f).ToString();

        }

        string[] SPl = S.Split(',');
        try
        {
            // A fourth part becomes alpha; any parts beyond the fourth are ignored.
            if (SPl.Length > 3)
                return new Color(float.Parse(SPl[0], CultureInfo.InvariantCulture), float.Parse(SPl[1], CultureInfo.InvariantCulture), float.Parse(SPl[2], CultureInfo.InvariantCulture), float.Parse(SPl[3], CultureInfo.InvariantCulture));
            return new Color(float.Parse(SPl[0], CultureInfo.InvariantCulture), float.Parse(SPl[1], CultureInfo.InvariantCulture), float.Parse(SPl[2], CultureInfo.InvariantCulture), 1.0f);

        }
        catch
        {

        }
        return Color.white;

    }

    /// <summary>
    /// Evaluates the Catmull-Rom segment between p1 and p2, with p0 and p3 shaping the tangents. At
    /// t = 0 the sum reduces to 0.5 * 2p1 = p1, and at t = 1 the p0, p1 and p3 terms cancel,
    /// leaving 0.5 * 2p2 = p2.
    /// </summary>
    public static Vector3 GetCatmullRomPosition(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        //The coefficients of the cubic polynomial (except the 0.5f * which I added later for performance)
        Vector3 a = 2f * p1;
        Vector3 b = p2 - p0;
        Vector3 c = 2f * p0 - 5f * p1 + 4f * p2 - p3;
        Vector3 d = -p0 + 3f * p1 - 3f * p2 + p3;
        //The cubic polynomial: a + b * t + c * t^2 + d * t^3
        Vector3 pos = 0.5f * (a + (b * t) + (c * t * t) + (d * t * t * t));
        return pos;
    }

    /// <summary>
    /// Same curve for a single scalar, so t from 0 to 1 moves the value from p1 to p2.
    /// </summary>
    public static float GetCatmullRomFloat(float t, float p0, float p1, float p2, float p3)
    {
        //The coefficients of the cubic polynomial (except the 0.5f * which I added later for performance)
        float a = 2f * p1;
        float b = p2 - p0;
        float c = 2f * p0 - 5f * p1 + 4f * p2 - p3;
        float d = -p0 + 3f * p1 - 3f * p2 + p3;
        //The cubic polynomial: a + b * t + c * t^2 + d * t^3
        float pos = 0.5f * (a + (b * t) + (c * t * t) + (d * t * t * t));
        return pos;
    }

    /// <summary>
    /// Expects "x,y,z" in the invariant culture. Fewer than three parts or a bad number returns
    /// Vector3.zero, and extra parts are ignored.
    /// </summary>
    public static Vector3 ParseVector3(string S)
    {
        try
        {
            string[] Dimensions = S.Split(',');
            Vector3 Ret = new Vector3(float.Parse(Dimensions[0], CultureInfo.InvariantCulture), float.Parse(Dimensions[1], CultureInfo.InvariantCulture), float.Parse(Dimensions[2], CultureInfo.InvariantCulture));
            return Ret;
        }
        catch
        {
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Reads "x,y" the same way and returns zero on failure.
    /// </summary>
    public static Vector2 ParseVector2(string S)
    {
        try
        {
            string[] Dimensions = S.Split(',');
            // The Vector3 converts implicitly to Vector2 on return, keeping x and y.
            Vector3 Ret = new Vector3(float.Parse(Dimensions[0], CultureInfo.InvariantCulture), float.Parse(Dimensions[1], CultureInfo.InvariantCulture));
            return Ret;
        }
        catch
        {
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Swaps the second and third numbers, so "1,2,3" becomes (1, 3, 2); failure returns zero.
    /// </summary>
    public static Vector3 ParsePosition(string S)
    {
        try
        {
            string[] Dimensions = S.Split(',');
            Vector3 Ret = new Vector3(float.Parse(Dimensions[0], CultureInfo.InvariantCulture), float.Parse(Dimensions[2], CultureInfo.InvariantCulture), float.Parse(Dimensions[1], CultureInfo.InvariantCulture));
            return Ret;
        }
        catch
        {
        }
        return Vector3.zero;
    }


}

/// <summary>
/// Step built from an if element. StartScript fills Property and Value from its attributes and puts
/// its child steps into SubSteps, and RunScript evaluates Condition instead of calling Begin.
/// </summary>
class scriptif : ScriptStep
{
    public string Property = string.Empty;
    public string Value = string.Empty;

    /// <summary>
    /// These same step objects also follow the if step in ScriptSystem2's step list, and a false
    /// Condition makes RunScript skip them there.
    /// </summary>
    public List<ScriptStep> SubSteps = new List<ScriptStep>();

    /// <summary>
    /// Looks Property up in the owning script's Properties and compares it case-insensitively with
    /// each '|'-separated alternative in Value. Example: Value "on|Yes" with the property set to
    /// "YES" is true, while a missing or null property is false. Parent must be set first;
    /// RunScript assigns it just before calling this.
    /// </summary>
    public bool Condition()
    {
        string PropValue;
        if (!Parent.Properties.TryGetValue(Property, out PropValue) || PropValue == null)
            return false;

        string[] Values = Value.Split('|');
        foreach (string S in Values)
            if (PropValue.ToLower() == S.ToLower())
                return true;
        return false;
    }
}

/// <summary>
/// Each component plays one script; Instance points at the component whose Start ran most recently,
/// and SkipAll acts on that one.
/// </summary>
public class ScriptSystem2 : MonoBehaviour
{

    /// <summary>
    /// Handle for a file fetched relative to Folder; the caller polls State and reads Content once
    /// it is success.
    /// </summary>
    public class ScriptResource
    {
        public enum DownloadState
        {
            /// <summary>
            /// First member, so a new ScriptResource starts here. FetchExternal sets downloading
            /// before GetExternalResource returns, because StartCoroutine runs the coroutine up to
            /// its first yield at once.
            /// </summary>
            pending,
            downloading,
            success,
            failed
        }

        public string URL;
        public WWW Content;
        public DownloadState State;


    }

    public ScriptSystemNewUI UI;
    /// <summary>
    /// Expanded steps in run order, built by StartScript and walked by RunScript through
    /// CurrentStep.
    /// </summary>
    List<ScriptStep> Steps = new List<ScriptStep>();
    System.Xml.XmlNodeList StepList;
    public string Folder = string.Empty;


    public GameObject FocusedObject = null;
    bool FreezeCamera;
    bool ReturnCamera;
    bool SelfDestruct = true;
    /// <summary>
    /// Maps a marker name to its index in the expanded node list. Comments, options and markers
    /// count toward that index, so it can differ from the index in Steps.
    /// </summary>
    Dictionary<string, int> Markers = new Dictionary<string, int>();

    public string ARDIID = string.Empty;
    public int MarkerID = 1;

    public static ScriptSystem2 Instance;
    public string ScriptName = string.Empty;
    public int CurrentStep;
    bool isPlaying = false;
    /// <summary>
    /// Name and value pairs that scriptif conditions read.
    /// </summary>
    public Dictionary<string, string> Properties = new Dictionary<string, string>();
    /// <summary>
    /// Steps begun but not finished; Update drives them each frame and AnyWaiting inspects them.
    /// </summary>
    List<ScriptStep> WaitingOn = new List<ScriptStep>();

    /// <summary>
    /// Sub-steps of the most recent if whose condition was false; RunScript skips any step found
    /// here, compared by reference.
    /// </summary>
    public List<ScriptStep> SkipSteps = new List<ScriptStep>();

    /// <summary>
    /// UI lives on the DataCore object. RunScript repeats this lookup because Run starts the script
    /// before Start has had a chance to run.
    /// </summary>
    void Start()
    {
        UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        Instance = this;
    }

    public int NumSteps()
    {
        return Steps.Count;
    }

    /// <summary>
    /// A name without "//" is treated as a local path, relative to the working folder if it is not
    /// absolute. Backslashes become '/', and the full path gets a "file:///" prefix. Example:
    /// "C:\s\a.xml" becomes "file:///C:/s/a.xml" with Folder "file:///C:/s", and "/s/a.xml" becomes
    /// "file:///s/a.xml". Resources fetched later resolve against Folder.
    /// </summary>
    public static ScriptSystem2 RunFile(GameObject GO, string Filename)
    {


        string Type = "http";
        string newFN = string.Empty;
        int Indx = Filename.IndexOf("//");
        if (Indx == -1)
        {
            Type = "file";
            // TrimStart keeps the result at three slashes when the full path already begins with
            // '/'.
            newFN += Type + ":///" + System.IO.Path.GetFullPath(Filename).Replace("\\", "/").TrimStart('/');
        }
        else
        {
            Type = Filename.Substring(0, Indx).ToLower();
            newFN = Filename;
        }

        int Lindx = newFN.LastIndexOf('/');

        // Each call adds a new component, so several scripts can run side by side on one object.
        ScriptSystem2 SS2 = GO.AddComponent<ScriptSystem2>();
        SS2.SelfDestruct = true;
        Debug.LogError("Setting folder to " + newFN.Substring(0, Lindx));
        SS2.Folder = newFN.Substring(0, Lindx);
        // The script downloads in a coroutine, and its steps start only after the text arrives.
        SS2.LoadScriptFrom(newFN);

        return SS2;
    }

    /// <summary>
    /// On success the whole text goes to StartScript; on failure the error is only logged and
    /// nothing runs.
    /// </summary>
    IEnumerator LoadExternalScript(string URL)
    {
        WWW Downloader = new WWW(URL);
        yield return Downloader;
        if (string.IsNullOrEmpty(Downloader.error))
        {
            StartScript(Downloader.text);
        }
        else
        {
            Debug.LogError("Unable to retrieve script: " + Downloader.error);
        }


    }

    IEnumerator FetchExternal(ScriptResource SR)
    {
        SR.State = ScriptResource.DownloadState.downloading;
        if (Folder != string.Empty && Folder[Folder.Length - 1] != '/')
            Folder += "/";

        Debug.LogError("Attempting to load file: " + Folder + SR.URL);
        SR.Content = new WWW(Folder + SR.URL);

        // Resumes once the WWW request completes, whether it succeeded or failed.
        yield return SR.Content;
        if (string.IsNullOrEmpty(SR.Content.error))
        {
            SR.State = ScriptResource.DownloadState.success;
        }
        else
        {
            SR.State = ScriptResource.DownloadState.failed;
            Debug.LogError("Unable to download external resource " + Folder + SR.URL + " : " + SR.Content.error);
        }

    }

    /// <summary>
    /// Returns at once while the download goes on in a coroutine on this component, so Stop or
    /// destroying the component ends it.
    /// </summary>
    public ScriptResource GetExternalResource(string URL)
    {
        ScriptResource Ret = new ScriptResource();
        Ret.URL = URL;
        StartCoroutine(FetchExternal(Ret));
        return Ret;

    }

    public void LoadScriptFrom(string URL)
    {
        StartCoroutine(LoadExternalScript(URL));
    }

    /// <summary>
    /// Steps are read from the children of the document's root element. If the first of those is a
    /// "script" element, its children are used instead. Option elements are searched across the
    /// whole document. Any exception aborts the whole script and only logs it.
    /// </summary>
    public void StartScript(string Content)
    {
        // Empty text starts nothing, and the component is left without steps.
        if (Content == string.Empty)
            return;

        try
        {
            System.Xml.XmlDocument XD = new XmlDocument();
            XD.LoadXml(Content);
            StepList = XD.DocumentElement.ChildNodes;

            if (StepList == null)
            {
                return;
            }

            if (StepList.Count == 0)
            {
                return;
            }

            // A root whose first child is a script element, such as
            // <doc><script>...</script></doc>, takes its steps from that element.
            if (StepList[0].Name == "script")
            {
                StepList = StepList[0].ChildNodes;
            }


            // Searched across the whole document, nested elements included. Every option needs a
            // name attribute, or the resulting exception aborts the script.
            XmlNodeList Options = XD.GetElementsByTagName("option");
            if (Options != null)
            {
                foreach (XmlNode N in Options)
                {
                    string name = N.Attributes["name"].Value;
                    Debug.Log("Processing Option: " + name);
                    if (name == "lockcamera")
                    {
                        FreezeCamera = true;
                    }
                    if (name == "noreturn")
                    {
                        ReturnCamera = true;
                    }
                }
            }


            // Copied to a list so that for expansion can insert nodes right after the for element,
            // where this same loop reaches them next.
            List<XmlNode> Nodes = new List<XmlNode>();
            foreach (XmlNode N in StepList) { Nodes.Add(N); }
            bool TransitionRaised = true;
            // Starts at -1 so the first node counts as 0; it stays equal to i.
            int mindx = -1;
            for (int i = 0; i < Nodes.Count; i++)
            {
                XmlNode N = Nodes[i];
                mindx++;   //For marker location
                Type T = null;
                switch (N.Name)
                {
                    case "#comment":
                        continue;

                    case "marker":
                        string MarkerName = N.Attributes["name"].Value;
                        // A duplicate marker name makes Dictionary.Add throw, which aborts the
                        // whole script.
                        Markers.Add(MarkerName, mindx);
                        continue;

                    // Option elements in the step list create no step.
                    case "option":
                        if (N.Attributes["name"].Value == "transitionin")
                            TransitionRaised = true;
                        continue;


                    // Repeats the children once per value from start to end inclusive, and start
                    // greater than end makes no copies. Each copy is a new element with the
                    // child's attributes, with %INDEX% replaced by the value and %LOOP% by the
                    // zero-based pass count; grandchildren are not copied. Example: start 3, end 4
                    // and a child with attribute a="%INDEX%-%LOOP%" yield two copies with a="3-0"
                    // and a="4-1".
                    case "for":
                        try
                        {
                            string start = N.Attributes["start"].Value;
                            string stop = N.Attributes["end"].Value;
                            try
                            {
                                int Start = int.Parse(start);
                                int Stop = int.Parse(stop);
                                // Jump keeps growing across passes, so copies land in order: all
                                // of the first pass's children, then the second pass's, and so on.
                                int Jump = 1;
                                int Loop = -1;
                                for (int x = Start; x <= Stop; x++)
                                {
                                    Loop++;
                                    foreach (XmlNode Child in N.ChildNodes)
                                    {

                                        if (Child.Name.Contains("#comment"))
                                            continue;

                                        XmlNode newNode = XD.CreateElement(Child.Name);

                                        foreach (XmlAttribute Att in Child.Attributes)
                                        {
                                            // An attribute whose value contains "#comment" is left
                                            // out of the copy.
                                            if (Att.Value.Contains("#comment"))
                                                continue;
                                            XmlAttribute newAtt = XD.CreateAttribute(Att.Name);
                                            newAtt.Value = Att.Value.Replace("%INDEX%", x.ToString());
                                            newAtt.Value = newAtt.Value.Replace("%LOOP%", Loop.ToString());
                                            newNode.Attributes.Append(newAtt);



                                        }
                                        Nodes.Insert(i + Jump, newNode);
                                        Jump++;
                                    }


                                }
                            }
                            catch (Exception e)
                            {
                                // A non-integer start or end is only logged. Copies already
                                // inserted stay, and the for element itself creates no step.
                                Debug.LogError("Unable to add 'for loop' item " + e.Message);
                            }
                            continue;
                        }
                        catch
                        {
                        }
                        // Reached only when start or end is missing; the for element then goes
                        // through the generic type lookup below.
                        break;

                    // Builds the scriptif from the element's attributes and a step from each
                    // child. It then appends the if followed by its children, so RunScript meets
                    // them right after the condition.
                    case "if":
                        try
                        {
                            try
                            {
                                // Tries the element name as a type name first, then with the
                                // "script" prefix, so <if> resolves to scriptif; both lookups are
                                // case-sensitive.
                                T = Type.GetType(N.Name);
                                if (T == null)
                                {
                                    T = Type.GetType("script" + N.Name);

                                    if (T == null)
                                    {
                                        Debug.LogError("Type Not Found: " + N.Name + " - Step Will Be Skipped");
                                        continue;
                                    }

                                }
                            }
                            catch
                            {
                                continue;
                            }

                            if (T == null)
                                continue;

                            if (!typeof(ScriptStep).IsAssignableFrom(T))
                            {
                                Debug.LogError("Not A Script Step: " + N.Name + " - Step Will Be Skipped");
                                continue;
                            }

                            object O = Activator.CreateInstance(T);
                            //Look for the properties of this class
                            System.Reflection.PropertyInfo[] PIs = T.GetProperties();
                            foreach (System.Reflection.PropertyInfo PI in PIs)
                            {
                                string name = PI.Name.ToLower();

                                foreach (XmlAttribute Att in N.Attributes)
                                {

                                    if (Att.Name.ToLower() == name)
                                    {
                                        PI.SetValue(O, Att.InnerText, null);
                                        break;
                                    }
                                }
                            }
                            //Look for the fields of this class
                            System.Reflection.FieldInfo[] FIs = T.GetFields();
                            foreach (System.Reflection.FieldInfo FI in FIs)
                            {
                                if (FI.Name == "Persistent") continue;
                                if (FI.Name == "Parent") continue;
                                if (FI.Name == "Blocking") continue;
                                if (FI.Name == "Complete") continue;

                                string name = FI.Name.ToLower();

                                foreach (XmlAttribute Att in N.Attributes)
                                {

                                    if (Att.Name.ToLower() == name)
                                    {
                                        try
                                        {
                                            switch (FI.FieldType.Name)
                                            {
                                                case "Single":
                                                    FI.SetValue(O, float.Parse(Att.InnerText, CultureInfo.InvariantCulture));
                                                    break;
                                                case "Double":
                                                    FI.SetValue(O, double.Parse(Att.InnerText, CultureInfo.InvariantCulture));
                                                    break;
                                                case "Int32":
                                                    FI.SetValue(O, int.Parse(Att.InnerText));
                                                    break;
                                                case "Boolean":
                                                    FI.SetValue(O, bool.Parse(Att.InnerText));
                                                    break;
                                                default:
                                                    FI.SetValue(O, Att.InnerText);
                                                    break;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    }
                                }
                            }


                            scriptif SIF;
                            foreach (XmlNode Child in N.ChildNodes)
                            {
                                try
                                {
                                    T = Type.GetType(Child.Name);
                                    if (T == null)
                                    {
                                        T = Type.GetType("script" + Child.Name);

                                        if (T == null)
                                        {
                                            Debug.LogError("Type Not Found: " + Child.Name + " - Step Will Be Skipped");
                                            continue;
                                        }
                                    }
                                }
                                catch
                                {
                                    continue;
                                }

                                if (T == null)
                                    continue;

                                if (!typeof(ScriptStep).IsAssignableFrom(T))
                                {
                                    Debug.LogError("Not A Script Step: " + Child.Name + " - Step Will Be Skipped");
                                    continue;
                                }

                                object Od = Activator.CreateInstance(T);
                                //Look for the properties of this class
                                System.Reflection.PropertyInfo[] PId = T.GetProperties();
                                foreach (System.Reflection.PropertyInfo PI in PId)
                                {
                                    string name = PI.Name.ToLower();

                                    foreach (XmlAttribute Att in Child.Attributes)
                                    {

                                        if (Att.Name.ToLower() == name)
                                        {
                                            PI.SetValue(Od, Att.InnerText, null);
                                            break;
                                        }
                                    }
                                }
                                //Look for the fields of this class
                                System.Reflection.FieldInfo[] FId = T.GetFields();
                                foreach (System.Reflection.FieldInfo FI in FId)
                                {
                                    if (FI.Name == "Persistent") continue;
                                    if (FI.Name == "Parent") continue;
                                    if (FI.Name == "Blocking") continue;
                                    if (FI.Name == "Complete") continue;

                                    string name = FI.Name.ToLower();

                                    foreach (XmlAttribute Att in Child.Attributes)
                                    {

                                        if (Att.Name.ToLower() == name)
                                        {
                                            try
                                            {
                                                switch (FI.FieldType.Name)
                                                {
                                                    case "Single":
                                                        FI.SetValue(Od, float.Parse(Att.InnerText, CultureInfo.InvariantCulture));
                                                        break;
                                                    case "Double":
                                                        FI.SetValue(Od, double.Parse(Att.InnerText, CultureInfo.InvariantCulture));
                                                        break;
                                                    case "Int32":
                                                        FI.SetValue(Od, int.Parse(Att.InnerText));
                                                        break;
                                                    case "Boolean":
                                                        FI.SetValue(Od, bool.Parse(Att.InnerText));
                                                        break;
                                                    default:
                                                        FI.SetValue(Od, Att.InnerText);
                                                        break;
                                                }
                                            }
                                            catch
                                            {
                                            }
                                            break;
                                        }
                                    }
                                }
                                // Each child step joins the if's SubSteps in document order.
                                SIF = O as scriptif;
                                SIF.SubSteps.Add(Od as ScriptStep);
                            }
                            // The if goes in first and its sub-steps follow directly after it.
                            Steps.Add(O as ScriptStep);
                            SIF = O as scriptif;
                            foreach (ScriptStep SPS in SIF.SubSteps)
                            {
                                Steps.Add(SPS);
                            }
                            continue;
                        }
                        catch
                        {
                        }
                        // Reached only after an exception inside the if handling; the element then
                        // goes through the generic lookup below.
                        break;
                }

                // Every other element becomes one step, filled from its attributes by the same
                // property and field rules as above.
                try
                {
                    T = Type.GetType(N.Name);
                    if (T == null)
                    {
                        T = Type.GetType("script" + N.Name);

                        if (T == null)
                        {
                            Debug.LogError("Type Not Found: " + N.Name + " - Step Will Be Skipped");
                            continue;
                        }
                    }
                }
                catch
                {
                    continue;
                }

                if (T == null)
                    continue;

                if (!typeof(ScriptStep).IsAssignableFrom(T))
                {
                    Debug.LogError("Not A Script Step: " + N.Name + " - Step Will Be Skipped");
                    continue;
                }

                object O1 = Activator.CreateInstance(T);
                //Look for the properties of this class
                System.Reflection.PropertyInfo[] PIs1 = T.GetProperties();
                foreach (System.Reflection.PropertyInfo PI in PIs1)
                {
                    string name = PI.Name.ToLower();

                    foreach (XmlAttribute Att in N.Attributes)
                    {

                        if (Att.Name.ToLower() == name)
                        {
                            PI.SetValue(O1, Att.InnerText, null);
                            break;
                        }
                    }
                }
                //Look for the fields of this class
                System.Reflection.FieldInfo[] FIs1 = T.GetFields();
                foreach (System.Reflection.FieldInfo FI in FIs1)
                {
                    if (FI.Name == "Persistent") continue;
                    if (FI.Name == "Parent") continue;
                    if (FI.Name == "Blocking") continue;
                    if (FI.Name == "Complete") continue;

                    string name = FI.Name.ToLower();

                    foreach (XmlAttribute Att in N.Attributes)
                    {

                        if (Att.Name.ToLower() == name)
                        {
                            try
                            {
                                switch (FI.FieldType.Name)
                                {
                                    case "Single":
                                        FI.SetValue(O1, float.Parse(Att.InnerText, CultureInfo.InvariantCulture));
                                        break;
                                    case "Double":
                                        FI.SetValue(O1, double.Parse(Att.InnerText, CultureInfo.InvariantCulture));
                                        break;
                                    case "Int32":
                                        FI.SetValue(O1, int.Parse(Att.InnerText));
                                        break;
                                    case "Boolean":
                                        FI.SetValue(O1, bool.Parse(Att.InnerText));
                                        break;
                                    default:
                                        FI.SetValue(O1, Att.InnerText);
                                        break;
                                }
                            }
                            catch
                            {
                            }
                            break;
                        }
                    }
                }
                // An exception from the step's constructor or a property assignment reaches the
                // outer catch and aborts the whole script.
                Steps.Add((ScriptStep)O1);
            }

            if (!TransitionRaised)
            {
                scriptfadeto FT = new scriptfadeto();
                FT.Colour = "white";
                Steps.Insert(0, FT);
                scriptfadefrom FF = new scriptfadefrom();
                Steps.Insert(1, FF);

                Steps.Add(FT);
                Steps.Add(FF);
            }

            // A block step with Parent set is appended after every script step.
            block BKL = new block();
            BKL.Parent = this;
            Steps.Add(BKL);
            // Parsing is finished before any step's Begin runs; playback happens in RunScript.
            StartCoroutine(RunScript());
        }
        catch (Exception err)
        {
            // Any parse or build error stops the script before RunScript starts, and only the
            // message is logged.
            Debug.LogError("Error: " + err.Message);
        }
    }

    /// <summary>
    /// True while any started step is in the stopped state.
    /// </summary>
    public bool AnyWaiting()
    {
        foreach (ScriptStep S in WaitingOn)
            if (S.State == ScriptStep.StepStyle.stopped)
                return true;
        return false;
    }

    /// <summary>
    /// Depth-first, pre-order search over all descendants, inactive ones included, because it walks
    /// transforms. A match deep under an earlier child wins over a direct child listed later.
    /// </summary>
    GameObject GetChildByName(GameObject Par, string Name)
    {
        for (int i = 0; i < Par.transform.childCount; i++)
        {
            GameObject O = Par.transform.GetChild(i).gameObject;
            if (O.name == Name)
                return O;
            O = GetChildByName(O, Name);
            if (O != null)
                return O;
        }
        return null;
    }

    /// <summary>
    /// Resolves only the first two parts of a path: the root by GetObjectByName, then the second
    /// part anywhere beneath it. A name without '/' returns null.
    /// </summary>
    public GameObject GetInactiveObjectByName(string Name)
    {
        string[] Levels = Name.Split('/');
        if (Levels.Length > 1)
        {
            GameObject O = GetObjectByName(Levels[0]);
            if (O != null)
            {
                return GetChildByName(O, Levels[1]);
            }
            else
                Debug.LogError("Unable To Find Base Object " + Levels[0]);


        }
        return null;
    }
    /// <summary>
    /// A leading '/' goes to VEAssetHierarchy.Find. A path "A/B/C" finds A by name, then B anywhere
    /// under A, then C anywhere under B. A single name is searched under FocusedObject first and
    /// then with GameObject.Find, which finds only active objects.
    /// </summary>
    public GameObject GetObjectByName(string Name)
    {
        if (Name == null) return null;

        //Is it an absolute path?
        if (Name != string.Empty && Name[0] == '/')
            return VEAssetHierarchy.Find(Name);

        string[] Levels = Name.Split('/');
        if (Levels.Length > 1)
        {
            GameObject O = GetObjectByName(Levels[0]);
            if (O != null)
            {
                GameObject Cur = O;
                // Each later part searches the whole subtree of the previous match, not just its
                // direct children, and any missing part gives null.
                for (int i = 1; i < Levels.Length; i++)
                {
                    Cur = GetChildByName(Cur, Levels[i]);
                    if (Cur == null)
                        return null;
                }
                return Cur;
            }
            return null;

        }

        if (FocusedObject == null)
            return GameObject.Find(Name);

        GameObject GO = GetChildByName(FocusedObject, Name);
        if (GO != null)
            return GO;

        return GameObject.Find(Name);
    }

    public bool Playing
    {
        get
        {
            return isPlaying;
        }
    }

    /// <summary>
    /// Numbers out of range, negative ones included, return null instead of throwing.
    /// </summary>
    public ScriptStep GetStep(int StepNum)
    {
        if (Steps.Count == 0 || StepNum >= Steps.Count || StepNum < 0)
            return null;
        return Steps[StepNum];
    }

    /// <summary>
    /// Tries the normal lookup first, then the two-level path search.
    /// </summary>
    public GameObject Get(string Name)
    {
        GameObject Obj = GetObjectByName(Name);
        if (Obj == null)
            Obj = GetInactiveObjectByName(Name);
        return Obj;
    }



    /// <summary>
    /// Cleans steps up in reverse order. Persistent steps are kept unless CleanPersistent is true,
    /// and an exception in one step is logged without stopping the rest. With at least one step,
    /// CurrentStep ends at 0.
    /// </summary>
    public void Cleanup(bool CleanPersistent = false)
    {
        for (int i = Steps.Count - 1; i >= 0; i--)
        {
            try
            {
                if (CleanPersistent == false)
                    if (Steps[i].State == ScriptStep.StepStyle.persistent)
                        continue;
                Steps[i].Cleanup();
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }

            CurrentStep = 0;

        }
    }

    /// <summary>
    /// Ends the run at once: stopped and persistent steps get OnFinish and are marked finished,
    /// every step is cleaned up in reverse order with exceptions ignored, captions and media are
    /// hidden, and Steps and WaitingOn are emptied. The Destroy at the end of RunScript is never
    /// reached, so the component stays attached.
    /// </summary>
    public void Stop()
    {
        // RunScript and the downloads end here, so nothing runs on with the steps cleaned up below.
        StopAllCoroutines();

        foreach (ScriptStep S in Steps)
        {
            if (S.State == ScriptStep.StepStyle.stopped || S.State == ScriptStep.StepStyle.persistent)
            {
                S.OnFinish();
                S.State = ScriptStep.StepStyle.finished;
            }
        }


        for (int i = Steps.Count - 1; i >= 0; i--)
        {
            try
            {
                Steps[i].Cleanup();

            }
            catch (Exception)
            {

            }
        }

        UI.CloseAll();
        Steps.Clear();
        WaitingOn.Clear();
        isPlaying = false;


    }

    /// <summary>
    /// A null Home falls back to the DataCore object, and Flr becomes Folder for relative
    /// resources. ARDIID and MarkerID are copied only when they differ from their defaults, so
    /// MarkerID stays 1 when -1 is passed. Parsing happens now, and the steps begin in the
    /// coroutine.
    /// </summary>
    public static ScriptSystem2 Run(GameObject Home, string ScriptXML, string Flr = "", string ARDIID = "", int MarkerID = -1)
    {

        if (Home == null)
            Home = DataCore.GetCore();

        ScriptSystem2 S2 = Home.AddComponent<ScriptSystem2>();
        S2.SelfDestruct = true;
        S2.Folder = Flr;
        if (ARDIID != string.Empty)
        {
            S2.ARDIID = ARDIID;
        }
        if (MarkerID != -1)
            S2.MarkerID = MarkerID;

        S2.StartScript(ScriptXML);
        return S2;
    }

    /// <summary>
    /// Acts only on Instance, not on every running script; steps that are blocking or stopped get
    /// Skip.
    /// </summary>
    public static void SkipAll()
    {
        foreach (ScriptStep SS in Instance.Steps)
        {
            if (SS.State == ScriptStep.StepStyle.blocking || SS.State == ScriptStep.StepStyle.stopped)
                SS.Skip();
        }
    }

    /// <summary>
    /// Walks Steps by CurrentStep, giving each step its Parent and then Begin with the state set to
    /// running. A step left unfinished joins WaitingOn, and the loop yields one frame at a time
    /// while the step is blocking. After the last step, persistent steps are skipped and finished,
    /// all steps are cleaned up in reverse, and the UI is closed. One frame later the component
    /// removes itself if SelfDestruct is set.
    /// </summary>
    IEnumerator RunScript()
    {

        WaitingOn.Clear();
        isPlaying = true;
        if (UI == null)
            UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        // Lets the UI's cancel action stop this script.
        UI.ActiveScript = this;
        // Steps.Count is read on every pass, so steps added by InsertStep during the run are
        // reached.
        for (CurrentStep = 0; CurrentStep < Steps.Count; CurrentStep++)
        {
            ScriptStep Current = Steps[CurrentStep];

            bool Skip = false;
            foreach (ScriptStep SS in SkipSteps)
            {
                if (SS == Current)
                {
                    Skip = true;
                    break;
                }
            }


            Current.Parent = this;
            // An if never calls Begin. A false condition replaces SkipSteps with its sub-steps,
            // and a true one leaves SkipSteps as it is.
            if (Current is scriptif)
            {

                scriptif SIF = Current as scriptif;

                if (!SIF.Condition())
                {
                    SkipSteps.Clear();
                    foreach (ScriptStep SSi in SIF.SubSteps)
                    {
                        SkipSteps.Add(SSi);
                    }
                }
                Current.OnFinish();
                continue;
            }

            try
            {

                // A skipped step goes through the catch, so it gets Skip and OnFinish without
                // Begin.
                if (Skip == true)
                    throw new Exception("Skip");


                Current.State = ScriptStep.StepStyle.running;
                Current.Begin();

            }
            catch (Exception e)
            {
                // Exceptions thrown by Skip or OnFinish themselves are ignored.
                try
                {
                    Current.Skip();
                    Current.OnFinish();
                }
                catch
                {



                }

                // Only real errors are forced to finished and logged; a skipped step keeps
                // whatever state Skip and OnFinish left it in.
                if (e.Message != "Skip")
                {
                    Current.State = ScriptStep.StepStyle.finished;
                    Debug.LogWarning("Trouble Running Script: " + Current.ToString() + ": " + e.Message + " @ " + e.StackTrace);
                }
            }
            // Steps still running, blocking, stopped or persistent are kept, so Update can call
            // OnUpdate on them.
            if (Current.State != ScriptStep.StepStyle.finished)
            {
                WaitingOn.Add(Current);
            }


            // Only blocking holds the script up; a step in any other unfinished state runs
            // alongside the steps that follow it.
            while (Current.State == ScriptStep.StepStyle.blocking)
            {
                yield return 0;
            }
        }

        // Persistent steps still alive at the end are skipped and finished before cleanup.
        Debug.Log("Cleaning Up Persistent Scripts...");
        for (int i = 0; i < Steps.Count; i++)
        {
            if (Steps[i].State == ScriptStep.StepStyle.persistent)
            {
                try
                {
                    Steps[i].Skip();
                    Steps[i].OnFinish();
                }
                catch (Exception E)
                {
                    Debug.LogWarning("Trouble Finishing Script: " + E.Message);
                }
            }
        }

        // Reverse order, so later steps are cleaned up before the steps they followed.
        for (int i = Steps.Count - 1; i >= 0; i--)
        {
            try
            {
                Steps[i].Cleanup();
            }
            catch (Exception)
            {

            }
        }

        Debug.Log("Closing UI...");
        UI.CloseAll();
        isPlaying = false;
        // Destroy happens one frame after isPlaying turns false.
        yield return 0;
        if (SelfDestruct)
            Destroy(this);



    }


    /// <summary>
    /// Each frame, every waiting step that is neither stopped nor finished gets OnUpdate.
    /// </summary>
    void Update()
    {
        foreach (ScriptStep S in WaitingOn)
        {
            if (S.State != ScriptStep.StepStyle.stopped && S.State != ScriptStep.StepStyle.finished)
                S.OnUpdate();
        }
    }

    /// <summary>
    /// The step runs next, after the one running now.
    /// </summary>
    public void InsertStep(ScriptStep Step)
    {
        // RunScript reaches the step because it re-reads Steps.Count, and it assigns Parent before
        // Begin.
        Steps.Insert(CurrentStep + 1, Step);
    }

}
