// Stand-in for the Unity engine (UnityEngine namespace): the frame loop, coroutines and the host API that the
// start program and the tests drive it with (make the scene, set input, advance one frame).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<Action> endOfFrame = new List<Action>();
        static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();

        /// <summary>Set by Application.Quit: the host ends its loop.</summary>
        public static bool QuitRequested;

        /// <summary>The scene's root objects, active or not.</summary>
        public static GameObject[] RootObjects() { return Roots.ToArray(); }

        /// <summary>Empties the scene and resets the clock, input and resources.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Roots.ToArray()) DestroyNow(go);
            Roots.Clear();
            Behaviours.Clear();
            destroyQueue.Clear();
            endOfFrame.Clear();
            resources.Clear();
            WWW.Pending.Clear();
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            EventSystems.EventSystem.current = null;
            PlayerPrefs.Load();
        }

        /// <summary>Names the folders behind Application.persistentDataPath and streamingAssetsPath.</summary>
        public static void SetDataPaths(string persistentDataPath, string streamingAssetsPath)
        {
            Application.persistentPath = persistentDataPath;
            Application.streamingPath = streamingAssetsPath;
            PlayerPrefs.Load();
        }

        public static void SetScreen(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        /// <summary>What Resources.Load(path) returns.</summary>
        public static void RegisterResource(string path, Object obj) { resources[path] = obj; }

        internal static Object LoadResource(string path)
        {
            Object o;
            return resources.TryGetValue(path, out o) ? o : null;
        }

        /// <summary>Runs one frame of dt seconds: Start, FixedUpdate, Update, coroutines, LateUpdate, then end-of-frame work.</summary>
        public static void Step(float dt)
        {
            Time.Advance(dt);
            WWW.Poll();
            foreach (MonoBehaviour mb in Behaviours.ToArray())
                if (!mb.started && mb.Running)
                {
                    mb.started = true;
                    mb.CallMessage("Start");
                }
            // FixedUpdate runs exactly once per Step, whatever dt is; Unity instead calls it zero
            // or more times per frame to keep pace with its fixed timestep.
            Send("FixedUpdate");
            Send("Update");
            foreach (MonoBehaviour mb in Behaviours.ToArray())
                foreach (Coroutine co in mb.coroutines.ToArray())
                    if (!mb.destroyed && mb.gameObject.activeInHierarchy) co.Tick();
            Send("LateUpdate");
            foreach (Action a in endOfFrame.ToArray()) a();
            endOfFrame.Clear();
            foreach (var d in destroyQueue.ToArray())
                if (d.Value <= Time.time)
                {
                    destroyQueue.Remove(d);
                    if (d.Key) DestroyNow(d.Key);
                }
            Input.EndFrame();
        }

        static void Send(string message)
        {
            foreach (MonoBehaviour mb in Behaviours.ToArray())
                if (mb.started && mb.Running) mb.CallMessage(message);
        }

        internal static void AtEndOfFrame(Action a) { endOfFrame.Add(a); }

        internal static void ScheduleDestroy(Object obj, float when) { destroyQueue.Add(new KeyValuePair<Object, float>(obj, when)); }

        internal static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
                Roots.Remove(go);
                go.destroyed = true;
                return;
            }
            Component comp = obj as Component;
            if (comp != null)
            {
                if (comp is Transform) return;
                DestroyComponent(comp);
                comp.gameObject.components.Remove(comp);
                return;
            }
            obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                mb.StopAllCoroutines();
                if (mb.enableAnnounced)
                {
                    mb.enableAnnounced = false;
                    mb.CallMessage("OnDisable");
                }
                if (mb.awoken) mb.CallMessage("OnDestroy");
                Behaviours.Remove(mb);
            }
            c.destroyed = true;
        }
    }

    public class YieldInstruction { }

    public class CustomYieldInstruction : IEnumerator
    {
        public virtual bool keepWaiting { get { return false; } }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingFor;
        float resumeAt;
        internal bool Finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop() { Finished = true; stack.Clear(); }

        bool Waiting
        {
            get
            {
                if (waitingFor == null) return false;
                if (waitingFor is WaitForSeconds) return Time.time < resumeAt;
                Coroutine co = waitingFor as Coroutine;
                if (co != null) return !co.Finished;
                AsyncOperation op = waitingFor as AsyncOperation;
                if (op != null) return !op.isDone;
                return false;
            }
        }

        internal void Tick()
        {
            if (Finished || Waiting) return;
            waitingFor = null;
            Step();
        }

        // Runs the routine up to its next yield.
        internal void Step()
        {
            while (stack.Count > 0 && !Finished)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                    stack.Clear();
                }
                if (!more)
                {
                    if (stack.Count > 0) stack.Pop();
                    continue;
                }
                object y = top.Current;
                IEnumerator nested = y as IEnumerator;
                if (nested != null)
                {
                    stack.Push(nested);
                    continue;
                }
                waitingFor = y;
                WaitForSeconds w = y as WaitForSeconds;
                if (w != null) resumeAt = Time.time + w.seconds;
                return;
            }
            Finished = true;
            owner.coroutines.Remove(this);
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always reports done, so a coroutine that yields any AsyncOperation resumes on its next
        /// tick; Unity's operations report done only once their work has finished.
        /// </summary>
        public bool isDone { get { return true; } }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }

        internal static void Reset()
        {
            time = 0;
            deltaTime = 0;
        }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
        }
    }

    /// <summary>
    /// Portrait is 0 here and LandscapeLeft 2, while in Unity Portrait is 1 and LandscapeLeft 3, so
    /// values cast from integers do not match.
    /// </summary>
    public enum ScreenOrientation { Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed defaults until the host calls Engine.SetScreen; Unity reads the size
        /// from the real display or window.
        /// </summary>
        public static int width { get; internal set; } = 1024;
        public static int height { get; internal set; } = 768;
        /// <summary>
        /// Setting orientation only stores the value and nothing rotates, whereas Unity asks the
        /// device to turn the screen.
        /// </summary>
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SystemInfo
    {
        /// <summary>A host setting.</summary>
        public static bool supportsGyroscope { get; set; }
        public static string deviceName { get { return Environment.MachineName; } }
    }

    public static class Application
    {
        /// <summary>
        /// Until SetDataPaths names folders, both paths are the system temp folder; Unity gives
        /// each application its own folders.
        /// </summary>
        internal static string persistentPath = System.IO.Path.GetTempPath();
        internal static string streamingPath = System.IO.Path.GetTempPath();

        public static string persistentDataPath { get { return persistentPath; } }
        public static string streamingAssetsPath { get { return streamingPath; } }

        /// <summary>
        /// Only writes the URL to the console; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

        /// <summary>
        /// Only raises the flag that the host loop checks; a Unity player closes the application
        /// here.
        /// </summary>
        public static void Quit() { Engine.QuitRequested = true; }
    }

    public static class Debug
    {
        static void Write(string level, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            // Messages go to standard output on one line, with carriage returns dropped, line
            // feeds shown as \n and no stack trace; Unity writes them to its console and log with
            // one.
            Console.WriteLine(level + ": " + text.Replace("\r", "").Replace("\n", "\\n"));
        }

        public static void Log(object message) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        public static void LogException(Exception e) { Write("Exception", e); }
    }

    public static class Resources
    {
        public static Object Load(string path) { return Engine.LoadResource(path); }
        public static T Load<T>(string path) where T : Object { return Engine.LoadResource(path) as T; }
        /// <summary>
        /// Unloads nothing and returns an operation that is already done.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        static string FilePath { get { return System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        internal static void Load()
        {
            values.Clear();
            if (!System.IO.File.Exists(FilePath)) return;
            foreach (string line in System.IO.File.ReadAllLines(FilePath))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) values[Uri.UnescapeDataString(line.Substring(0, eq))] = Uri.UnescapeDataString(line.Substring(eq + 1));
            }
        }

        public static void Save()
        {
            System.IO.Directory.CreateDirectory(Application.persistentDataPath);
            System.IO.File.WriteAllLines(FilePath, values.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)).ToArray());
        }

        /// <summary>
        /// Each Set rewrites the whole file at once, so values persist without a Save call; Unity
        /// keeps changes in memory until Save or a normal quit.
        /// </summary>
        static void Set(string key, string value) { values[key] = value; Save(); }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { string v; return values.TryGetValue(key, out v) ? v : defaultValue; }
        public static void SetString(string key, string value) { Set(key, value); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { int i; return int.TryParse(GetString(key, null), out i) ? i : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value.ToString()); }
    }

    public static class ScreenCapture
    {
        /// <summary>Writes a blank PNG of the screen's size at the end of the frame: there is no renderer.</summary>
        public static void CaptureScreenshot(string filename)
        {
            string path = System.IO.Path.IsPathRooted(filename) ? filename : System.IO.Path.Combine(Application.persistentDataPath, filename);
            int w = Screen.width, h = Screen.height;
            Engine.AtEndOfFrame(() =>
            {
                Texture2D tex = new Texture2D(w, h);
                System.IO.File.WriteAllBytes(path, tex.EncodeToPNG());
            });
        }
    }

    // Deep copy of a hierarchy for Instantiate: serialized fields are copied, references into the copied
    // hierarchy point at the copies.
    internal static class Cloner
    {
        class RefComparer : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
        }

        internal static GameObject Clone(GameObject original, Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<object, object>(new RefComparer());
            GameObject copy = CopyTree(original, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component && !(pair.Key is Transform))
                    CopyFields(pair.Key, pair.Value, map, 0);
            copy.name = original.name + "(Clone)";
            copy.activeState = false;
            if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
            copy.RefreshActiveState();
            return copy;
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            bool rect = src.transform is RectTransform;
            GameObject dst = rect ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            dst.activeState = false;
            if (!src.activeSelf) dst.SetActive(false);
            dst.layer = src.layer;
            dst.tag = src.tag;
            map[src] = dst;
            map[src.transform] = dst.transform;
            CopyTransform(src.transform, dst.transform);
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.Attach(dst);
                dst.components.Add(n);
                MonoBehaviour mb = n as MonoBehaviour;
                if (mb != null) Engine.Behaviours.Add(mb);
                map[c] = n;
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cc = CopyTree(child.gameObject, map);
                Engine.Roots.Remove(cc);
                cc.transform.parentTransform = dst.transform;
                dst.transform.children.Add(cc.transform);
            }
            return dst;
        }

        static void CopyTransform(Transform s, Transform d)
        {
            RectTransform rs = s as RectTransform, rd = d as RectTransform;
            if (rs != null && rd != null)
            {
                rd.anchorMin = rs.anchorMin;
                rd.anchorMax = rs.anchorMax;
                rd.sizeDelta = rs.sizeDelta;
                rd.pivot = rs.pivot;
                rd.anchoredPosition3D = rs.anchoredPosition3D;
            }
            else d.storedPosition = s.storedPosition;
            d.localRotation = s.localRotation;
            d.localScale = s.localScale;
        }

        static bool EngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (EngineType(t) || f.IsPublic || f.IsDefined(typeof(SerializeField), false)) yield return f;
                }
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            bool engine = EngineType(src.GetType());
            foreach (FieldInfo f in Fields(src.GetType()))
            {
                object v;
                if (TryCopy(f.GetValue(src), map, depth, engine, out v)) f.SetValue(dst, v);
            }
        }

        static bool TryCopy(object v, Dictionary<object, object> map, int depth, bool engine, out object result)
        {
            result = v;
            if (v == null || v is string || v.GetType().IsValueType) return true;
            Object uo = v as Object;
            if (uo != null)
            {
                object mapped;
                if (map.TryGetValue(uo, out mapped)) result = mapped;
                return true;
            }
            if (depth > 10) return false;
            Events.UnityEventBase ev = v as Events.UnityEventBase;
            if (ev != null)
            {
                result = ev.CopyPersistent(o => { object m; return o != null && map.TryGetValue(o, out m) ? (Object)m : o; });
                return true;
            }
            Array arr = v as Array;
            if (arr != null)
            {
                Array n = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                {
                    object e;
                    if (!TryCopy(arr.GetValue(i), map, depth + 1, engine, out e)) return false;
                    n.SetValue(e, i);
                }
                result = n;
                return true;
            }
            Type t = v.GetType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList n = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v)
                {
                    object e;
                    if (!TryCopy(item, map, depth + 1, engine, out e)) return false;
                    n.Add(e);
                }
                result = n;
                return true;
            }
            if (t.IsSerializable && !(v is IDictionary) && !(v is Delegate) && t.GetConstructor(Type.EmptyTypes) != null)
            {
                object n = Activator.CreateInstance(t);
                CopyFields(v, n, map, depth + 1);
                result = n;
                return true;
            }
            return engine;
        }

        internal static Object CloneAsset(Object original)
        {
            Material m = original as Material;
            Object copy = m != null ? new Material(m) : original.ShallowCopy();
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }

    /// <summary>A class of the Android Java runtime, which is not here: it only takes the class's name.</summary>
    public class AndroidJavaClass
    {
        public AndroidJavaClass(string className) { }
    }
}
