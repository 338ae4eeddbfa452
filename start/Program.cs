// The start: does the engine host's part. It builds the scene, runs frames in real time and reads commands,
// one a line, from standard input; the log goes to standard output.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Target length of one loop pass, 1/30 s (about 33 ms); whatever part of it the step and the
    /// command leave unused is slept off below.
    /// </summary>
    const float FrameTime = 1f / 30;

    /// <summary>
    /// Returns 2 after printing the parse error and the usage to standard error; otherwise it runs
    /// frames until a quit is requested or input runs out, then ends the process with exit code 0.
    /// </summary>
    public static int Main(string[] args)
    {
        Options options;
        // Only ArgumentException is caught here, which is what Options.Parse throws for an unknown
        // option or a value option with nothing after it.
        try
        {
            options = Options.Parse(args);
        }
        catch (ArgumentException e)
        {
            Console.Error.WriteLine(e.Message);
            Console.Error.WriteLine(Options.Usage);
            return 2;
        }
        Scene.Build(options);

        // Lines are read on their own thread so that a blocking ReadLine never holds up a frame;
        // the loop only polls the collection with TryTake.
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) lines.Add(line);
            // Marking the end of input lets IsCompleted end the loop once every line has been
            // taken.
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        // last holds the time of the previous step, so each step gets the real seconds since then.
        // waitUntil is when the next command may be taken: a "wait 2" read at 5.0 s holds further
        // commands until 7.0 s while frames keep running.
        double last = 0, waitUntil = 0;
        while (!Engine.QuitRequested)
        {
            double now = clock.Elapsed.TotalSeconds;
            // The first step gets only the near-zero time since the stopwatch started.
            Engine.Step((float)(now - last));
            last = now;
            if (now >= waitUntil)
            {
                string line;
                // At most one command is taken per pass, after the step, so each command sees the
                // frame that ran just before it.
                if (lines.TryTake(out line))
                {
                    try
                    {
                        // A command that throws leaves waitUntil as it was, so the next line can
                        // be taken on the next pass.
                        waitUntil = now + Commands.Run(line);
                    }
                    catch (Exception e)
                    {
                        // The inner exception is preferred because Call's reflective Invoke wraps
                        // the method's own exception in a TargetInvocationException.
                        Console.WriteLine("Command failed: " + line + ": " + (e.InnerException ?? e).Message);
                    }
                }
                else if (lines.IsCompleted) break;
            }
            // Only the rest of the frame time is slept; after a pass that ran longer than 1/30 s,
            // the next pass starts at once and is given a larger step.
            double sleep = FrameTime - (clock.Elapsed.TotalSeconds - now);
            if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
        }
        // As the engine does on quitting, the app's own threads (camera sessions) end with it.
        Environment.Exit(0);
        // Environment.Exit does not return, so this line is not reached.
        return 0;
    }
}

/// <summary>The start's settings, from its command line.</summary>
public class Options
{
    /// <summary>
    /// Both folders default to places under the system temp folder; --data and --assets replace
    /// them with full paths.
    /// </summary>
    public string DataPath = Path.Combine(Path.GetTempPath(), "arclient-data");
    public string AssetsPath = Path.Combine(Path.GetTempPath(), "arclient-assets");
    public int Width = 1024, Height = 768;
    public bool Gyroscope = true;
    public string Server;
    public string Cameras = "";
    public string Collab = "binary";

    public const string Usage = "usage: mono Start.exe [--data DIR] [--assets DIR] [--screen WxH] [--no-gyro] [--server ADDRESS] [--cameras CONNECTION] [--collab binary|websocket] < commands.txt";

    /// <summary>
    /// A value option also takes the next argument, which is why i is moved on inside its case.
    /// </summary>
    public static Options Parse(string[] args)
    {
        Options o = new Options();
        for (int i = 0; i < args.Length; i++)
        {
            // This look-ahead is taken for every argument, flags too, and is null past the end so
            // that Need can report the missing value.
            string value = i + 1 < args.Length ? args[i + 1] : null;
            switch (args[i])
            {
                // GetFullPath resolves a relative path against the working directory at start.
                case "--data": o.DataPath = Path.GetFullPath(Need(value, args[i])); i++; break;
                case "--assets": o.AssetsPath = Path.GetFullPath(Need(value, args[i])); i++; break;
                case "--screen":
                    // "800x600" splits into "800" and "600", giving Width 800 and Height 600.
                    string[] wh = Need(value, args[i]).Split('x');
                    o.Width = int.Parse(wh[0]);
                    o.Height = int.Parse(wh[1]);
                    i++;
                    break;
                case "--no-gyro": o.Gyroscope = false; break;
                case "--server": o.Server = Need(value, args[i]); i++; break;
                case "--cameras": o.Cameras = Need(value, args[i]); i++; break;
                case "--collab": o.Collab = Need(value, args[i]); i++; break;
                default: throw new ArgumentException("unknown option " + args[i]);
            }
        }
        return o;
    }

    /// <summary>
    /// Throws when a value option was the last argument.
    /// </summary>
    static string Need(string value, string option)
    {
        if (value == null) throw new ArgumentException(option + " needs a value");
        return value;
    }
}

/// <summary>The start's commands: what a user's hands and eyes do.</summary>
public static class Commands
{
    /// <summary>Runs one command line; returns how many seconds to let frames run before the next.</summary>
    public static double Run(string line)
    {
        // Blank lines, and lines whose first token starts with "#", run nothing and wait zero
        // seconds.
        List<string> t = Tokens(line);
        if (t.Count == 0 || t[0].StartsWith("#")) return 0;
        switch (t[0])
        {
            // This is the only command that returns a nonzero wait.
            case "wait": return Num(t[1]);
            case "click": Click(Find(t[1])); break;
            case "call": Call(t[1], t[2], t.Skip(3).ToArray()); break;
            case "type": TypeText(Find(t[1]), t.Count > 2 ? t[2] : ""); break;
            // Key names match KeyCode case-insensitively, so "space" and "Space" both give
            // KeyCode.Space.
            case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), t[1], true)); break;
            case "tilt": Input.gyro.gravity = new Vector3(Num(t[1]), Num(t[2]), Num(t[3])); break;
            // The three numbers are Euler angles in degrees.
            case "attitude": Input.gyro.attitude = Quaternion.Euler(Num(t[1]), Num(t[2]), Num(t[3])); break;
            // ScriptAddonAttach.Instance is only set in its Awake; if it has not run yet, reading
            // gameObject throws.
            case "script": ScriptSystem2.RunFile(ScriptAddonAttach.Instance.gameObject, t[1]); break;
            case "accel": Input.SetAcceleration(new Vector3(Num(t[1]), Num(t[2]), Num(t[3]))); break;
            case "mouse": Input.SetMousePosition(new Vector3(Num(t[1]), Num(t[2]), 0)); break;
            case "wheel": Input.SetAxis("Mouse ScrollWheel", Num(t[1])); break;
            case "mousebutton": Input.PressMouseButton(int.Parse(t[1])); break;
            case "frame":
                // A false result from ShowFrame is reported as a line of output, not thrown.
                if (!GameObject.FindObjectOfType<ARController>().ShowFrame(File.ReadAllBytes(t[1]))) Console.WriteLine("Not an image: " + t[1]);
                break;
            case "marker":
                // "marker 3 off" passes null in place of a pose. "marker 3 0 0 1" puts marker 3
                // one unit along z with no turn. The rotation is used only when all three angles
                // follow, that is when there are more than 7 tokens.
                GameObject.FindObjectOfType<ARController>().SetMarker(int.Parse(t[1]), t[2] == "off" ? (Matrix4x4?)null : Matrix4x4.TRS(
                    new Vector3(Num(t[2]), Num(t[3]), Num(t[4])), t.Count > 7 ? Quaternion.Euler(Num(t[5]), Num(t[6]), Num(t[7])) : Quaternion.identity, Vector3.one));
                break;
            case "voice": CollabConnection.Instance.Client.SendAudio(File.ReadAllBytes(t[1])); break;
            // With no path given, every root object is dumped.
            case "dump": Console.Write(Dump(t.Count > 1 ? Find(t[1]) : null)); break;
            case "quit": Application.Quit(); break;
            default: Console.WriteLine("Unknown command: " + t[0]); break;
        }
        return 0;
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same whatever the machine's locale.
    /// </summary>
    static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    // Splits on spaces; double quotes keep spaces inside one token.
    public static List<string> Tokens(string line)
    {
        // The quote characters are dropped: say "a b" c gives the three tokens say, a b and c.
        var tokens = new List<string>();
        var current = new StringBuilder();
        bool quoted = false, any = false;
        foreach (char c in line.Trim())
        {
            // Setting any on a quote keeps "" as one empty token instead of dropping it.
            if (c == '"') { quoted = !quoted; any = true; }
            else if (c == ' ' && !quoted)
            {
                // Because any is false right after a separator, runs of spaces add no empty
                // tokens.
                if (any) tokens.Add(current.ToString());
                current.Clear();
                any = false;
            }
            else { current.Append(c); any = true; }
        }
        if (any) tokens.Add(current.ToString());
        return tokens;
    }

    /// <summary>The object at a scene path ("Canvas/Panel/Button"), active or not.</summary>
    public static GameObject Find(string path)
    {
        // Slashes at either end are trimmed, so "/Canvas/Panel" and "Canvas/Panel" name the same
        // object.
        string[] parts = path.Trim('/').Split('/');
        // Several roots may share the first name; each one is tried, and the first whose whole
        // path resolves wins.
        foreach (GameObject root in Roots())
        {
            if (root.name != parts[0]) continue;
            Transform t = root.transform;
            // Each step takes the first direct child with that exact name, active or not.
            for (int i = 1; i < parts.Length && t != null; i++) t = Child(t, parts[i]);
            if (t != null) return t.gameObject;
        }
        // Throwing rather than returning null makes a bad path show up as a failed command.
        throw new ArgumentException("no object at " + path);
    }

    static Transform Child(Transform t, string name)
    {
        for (int i = 0; i < t.childCount; i++)
            if (t.GetChild(i).name == name) return t.GetChild(i);
        return null;
    }

    static IEnumerable<GameObject> Roots()
    {
        return Engine.RootObjects();
    }

    public static void Click(GameObject go)
    {
        Button b = go.GetComponent<Button>();
        if (b == null) throw new ArgumentException(go.name + " has no Button");
        // This is only a warning: the event is still sent, and Unity's Button makes the same
        // checks itself before it invokes onClick.
        if (!b.IsActive() || !b.interactable) Console.WriteLine("Click ignored: " + go.name + " is not active or not interactable");
        b.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
    }

    /// <summary>Calls a public method of a component at a path, or with the path "-" a static method of a class.</summary>
    public static object Call(string path, string componentMethod, string[] args)
    {
        // Only the first two dot-separated parts are used, the class and the method, as in
        // "IconList.Refresh".
        string[] cm = componentMethod.Split('.');
        Type type;
        Component c = null;
        if (path == "-")
        {
            // Assembly.GetType takes a full type name, so a class inside a namespace has to be
            // given with its namespace.
            type = typeof(DataCore).Assembly.GetType(cm[0]);
            if (type == null) throw new ArgumentException("no class " + cm[0]);
        }
        else
        {
            GameObject go = Find(path);
            // Components are matched by the short name of their type; the first match on the
            // object is used.
            c = go.GetComponents<Component>().FirstOrDefault(x => x.GetType().Name == cm[0]);
            if (c == null) throw new ArgumentException(go.name + " has no " + cm[0]);
            type = c.GetType();
        }
        // Overloads are told apart only by parameter count: the first public method, instance or
        // static, with that name and as many parameters as there are arguments is the one called.
        MethodInfo m = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
            .FirstOrDefault(x => x.Name == cm[1] && x.GetParameters().Length == args.Length);
        if (m == null) throw new ArgumentException(cm[0] + " has no public " + cm[1] + " taking " + args.Length + " arguments");
        object[] values = m.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
        // For a static method no target is passed, so the component found, if any, is ignored.
        object result = m.Invoke(m.IsStatic ? null : c, values);
        // Only non-void results are printed, through Describe.
        if (m.ReturnType != typeof(void)) Console.WriteLine(cm[1] + " returned " + Describe(result));
        return result;
    }

    /// <summary>
    /// The order of checks matters. A string is passed as it is. An enum is matched by name,
    /// case-insensitively. A GameObject or Component parameter takes a scene path, and byte[] takes
    /// a file path. Anything else goes through invariant-culture ChangeType, so "12" becomes the
    /// int 12.
    /// </summary>
    static object Convert(string s, Type type)
    {
        if (type == typeof(string)) return s;
        if (type.IsEnum) return Enum.Parse(type, s, true);
        if (type == typeof(GameObject)) return Find(s);
        // When the object lacks that component, GetComponent gives null and null is what the
        // method receives.
        if (typeof(Component).IsAssignableFrom(type)) return Find(s).GetComponent(type);
        if (type == typeof(byte[])) return File.ReadAllBytes(s);
        return System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
    }

    static void TypeText(GameObject go, string text)
    {
        // Without an InputField the object must carry a Text; otherwise GetComponent gives null
        // and the assignment throws.
        InputField field = go.GetComponent<InputField>();
        if (field != null) field.text = text;
        else go.GetComponent<Text>().text = text;
    }

    /// <summary>The stand-in for the screen: each object's name, active state, and what its UI shows.</summary>
    public static string Dump(GameObject start)
    {
        var sb = new StringBuilder();
        // Output is one line per object, indented two spaces per level of depth.
        IEnumerable<GameObject> roots = start != null ? new[] { start } : Roots();
        foreach (GameObject go in roots) Dump(go, 0, sb);
        return sb.ToString();
    }

    static void Dump(GameObject go, int depth, StringBuilder sb)
    {
        sb.Append(new string(' ', depth * 2)).Append(go.name).Append(go.activeSelf ? "" : " [inactive]");
        // A world position is shown only for objects that are not UI and not at the origin.
        if (!(go.transform is RectTransform) && go.transform.position != Vector3.zero) sb.Append(" at ").Append(go.transform.position);
        foreach (Component c in go.GetComponents<Component>())
        {
            // Newlines are escaped so that each object stays on a single output line.
            if (c is Text) sb.Append(" Text=\"").Append(((Text)c).text.Replace("\n", "\\n")).Append("\"").Append(Tint((Text)c));
            else if (c is InputField) sb.Append(" InputField=\"").Append(((InputField)c).text).Append("\"");
            else if (c is Image) sb.Append(" Image=").Append(((Image)c).sprite == null ? "none" : ((Image)c).sprite.name).Append(Tint((Image)c));
            else if (c is RawImage) sb.Append(" RawImage=").Append(Describe(((RawImage)c).texture));
            else if (c is Button) sb.Append(((Button)c).interactable ? " Button" : " Button(not interactable)");
            else if (c is MeshFilter && ((MeshFilter)c).sharedMesh != null)
                sb.Append(" Mesh=").Append(((MeshFilter)c).sharedMesh.vertexCount).Append(" vertices, ").Append(((MeshFilter)c).sharedMesh.triangles.Length / 3).Append(" triangles");
            else if (c is Renderer && ((Renderer)c).sharedMaterial != null) sb.Append(" Texture=").Append(Describe(((Renderer)c).sharedMaterial.mainTexture));
            else if (c is TextMesh) sb.Append(" TextMesh=\"").Append(((TextMesh)c).text).Append("\"");
            else if (c is AudioSource) sb.Append(" AudioSource=").Append(((AudioSource)c).clip == null ? "none" : ((AudioSource)c).clip.name).Append(((AudioSource)c).isPlaying ? " playing" : "");
            else if (c.GetType().Assembly == typeof(DataCore).Assembly) sb.Append(" ").Append(c.GetType().Name).Append(State(c));
            // This mark comes after whatever the component itself wrote.
            if (c is Behaviour && !((Behaviour)c).enabled) sb.Append("(disabled)");
        }
        sb.AppendLine();
        for (int i = 0; i < go.transform.childCount; i++) Dump(go.transform.GetChild(i).gameObject, depth + 1, sb);
    }

    /// <summary>
    /// White, the default tint, is left out to keep lines short.
    /// </summary>
    static string Tint(Graphic g) { return g.color == Color.white ? "" : " " + g.color; }

    // A project component's plain public fields (numbers, flags, enums, strings, lists of strings).
    static string State(Component c)
    {
        // Only fields of these plain types are listed, so references to other objects are skipped;
        // a List<string> prints as "[a, b]".
        var fields = c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
            .Where(f => f.FieldType.IsPrimitive || f.FieldType.IsEnum || f.FieldType == typeof(string) || f.FieldType == typeof(List<string>))
            .Select(f => f.Name + "=" + (f.GetValue(c) is List<string> ? "[" + string.Join(", ", (List<string>)f.GetValue(c)) + "]" : f.GetValue(c))).ToArray();
        // A component with no plain fields shows only its type name.
        return fields.Length == 0 ? "" : "(" + string.Join(", ", fields) + ")";
    }

    static string Describe(Texture t) { return t == null ? "none" : t.name + " " + t.width + "x" + t.height; }

    // A returned value: plain values as they print, objects by their public fields (lists by their length).
    static string Describe(object result)
    {
        if (result == null) return "null";
        Type type = result.GetType();
        // Primitives, strings, engine objects and UnityEngine values such as Vector3 print through
        // ToString. Any other object lists its public fields, with collections given as a count,
        // as in "Scan {Name=Pump, AssetID=7, HasMap=True}".
        if (type.IsPrimitive || result is string || result is UnityEngine.Object || type.Namespace == "UnityEngine") return result.ToString();
        return type.Name + " {" + string.Join(", ", type.GetFields().Select(f =>
        {
            object v = f.GetValue(result);
            return f.Name + "=" + (v is System.Collections.ICollection ? ((System.Collections.ICollection)v).Count + " items" : v);
        })) + "}";
    }
}
