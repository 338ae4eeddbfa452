// Stand-in for the Unity engine (UnityEngine namespace): objects, game objects, components and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId = 1;
        int instanceId = nextId++;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value ?? ""; } }

        internal Object ShallowCopy()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = nextId++;
            return copy;
        }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public override int GetHashCode() { return instanceId; }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (other != null && ReferenceEquals(o, null)) return false;
            return this == o;
        }

        static bool IsGone(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static implicit operator bool(Object o) { return !IsGone(o); }

        public static bool operator ==(Object a, Object b)
        {
            bool ga = IsGone(a), gb = IsGone(b);
            if (ga || gb) return ga && gb;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static void Destroy(Object obj) { Destroy(obj, 0); }

        public static void Destroy(Object obj, float t)
        {
            if (IsGone(obj)) return;
            Engine.ScheduleDestroy(obj, Time.time + t);
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }

        public static Object Instantiate(Object original)
        {
            GameObject go = original as GameObject;
            if (go != null) return Cloner.Clone(go, null, false);
            Component c = original as Component;
            if (c != null) return Cloner.Clone(c.gameObject, null, false).GetComponent(c.GetType());
            return Cloner.CloneAsset(original);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            GameObject go = original as GameObject;
            if (go != null) return Cloner.Clone(go, parent, false);
            Component c = original as Component;
            if (c != null) return Cloner.Clone(c.gameObject, parent, false).GetComponent(c.GetType());
            return Cloner.CloneAsset(original);
        }

        public static T FindObjectOfType<T>(bool includeInactive = false) where T : Object { return (T)FindObjectsOfType(typeof(T), includeInactive).FirstOrDefault(); }

        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

        public static Object[] FindObjectsOfType(Type type, bool includeInactive = false)
        {
            var found = new List<Object>();
            foreach (GameObject root in Engine.Roots.ToArray())
                foreach (GameObject go in root.SelfAndDescendants(includeInactive))
                {
                    if (type.IsAssignableFrom(typeof(GameObject))) found.Add(go);
                    foreach (Component c in go.components)
                        if (type.IsInstanceOfType(c) && (includeInactive || !(c is Behaviour) || ((Behaviour)c).enabled)) found.Add(c);
                }
            return found.ToArray();
        }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        bool activeSelfFlag = true;
        internal bool activeState;   // activeInHierarchy as last announced to the components

        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            transformComponent = rect ? new RectTransform() : new Transform();
            transformComponent.Attach(this);
            this.components.Add(transformComponent);
            Engine.Roots.Add(this);
            activeState = true;
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get { return transformComponent; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return activeSelfFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                for (Transform t = transformComponent; t != null; t = t.parentTransform)
                    if (!t.gameObject.activeSelfFlag) return false;
                return true;
            }
        }

        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            activeSelfFlag = value;
            RefreshActiveState();
        }

        // Announces OnEnable / OnDisable (and Awake on first activation) to this object and its children
        // when their activeInHierarchy changed.
        internal void RefreshActiveState()
        {
            bool now = activeInHierarchy;
            if (now != activeState)
            {
                activeState = now;
                foreach (Component c in components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null) continue;
                    if (now) mb.Activate();
                    else mb.Deactivate();
                }
            }
            foreach (Transform child in transformComponent.children.ToArray())
                child.gameObject.RefreshActiveState();
        }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (destroyed || (!includeInactive && !activeSelfFlag)) yield break;
            yield return this;
            foreach (Transform child in transformComponent.children.ToArray())
                foreach (GameObject go in child.gameObject.SelfAndDescendants(includeInactive))
                    yield return go;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transformComponent is RectTransform)) ConvertToRect();
                return transformComponent;
            }
            // Only an exact duplicate type is refused here, and silently with null. Unity also
            // refuses a second MeshFilter or renderer, but it lets one object carry several
            // colliders, even of the same type. So a second BoxCollider gives null in this stub,
            // where Unity adds it.
            if ((typeof(MeshFilter).IsAssignableFrom(type) || typeof(Renderer).IsAssignableFrom(type) || typeof(Collider).IsAssignableFrom(type))
                && components.Any(c => c.GetType() == type))
                return null;
            if ((typeof(EventSystems.UIBehaviour).IsAssignableFrom(type) || type == typeof(Canvas)) && !(transformComponent is RectTransform)) ConvertToRect();
            Component comp = (Component)Activator.CreateInstance(type, true);
            comp.Attach(this);
            components.Add(comp);
            MonoBehaviour mb = comp as MonoBehaviour;
            if (mb != null)
            {
                Engine.Behaviours.Add(mb);
                if (activeInHierarchy) mb.Activate();
            }
            return comp;
        }

        void ConvertToRect()
        {
            Transform old = transformComponent;
            RectTransform rt = new RectTransform();
            rt.Attach(this);
            rt.TakeOver(old);
            components[components.IndexOf(old)] = rt;
            transformComponent = rt;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (T c in GetComponentsInChildren<T>(includeInactive)) return c;
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return new T[0];
            return SelfAndDescendants(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();
        }

        /// <summary>
        /// Every ancestor is searched whether it is active or not. Unity's GetComponentInParent
        /// without includeInactive skips components on inactive game objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transformComponent; t != null; t = t.parentTransform)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string[] parts = name.Split('/');
            bool rooted = name.StartsWith("/");
            if (parts.Length > 1)
            {
                IEnumerable<GameObject> starts = rooted ? Engine.Roots.Where(r => r.activeSelf)
                    : Engine.Roots.SelectMany(r => r.SelfAndDescendants(false));
                var rest = parts.Where(p => p.Length > 0).ToArray();
                foreach (GameObject s in starts.ToArray())
                {
                    if (s.name != rest[0]) continue;
                    Transform t = s.transform;
                    for (int i = 1; i < rest.Length && t != null; i++) t = t.FindActiveChild(rest[i]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject root in Engine.Roots.ToArray())
                foreach (GameObject go in root.SelfAndDescendants(false))
                    if (go.name == name) return go;
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            // A cylinder falls through to a MeshCollider in this stub, while Unity gives its
            // cylinder primitive a CapsuleCollider. A plane and a quad get a MeshCollider in both.
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Capsule) go.AddComponent<CapsuleCollider>();
            else if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            else go.AddComponent<MeshCollider>();
            return go;
        }

    }

    public class Component : Object
    {
        GameObject owner;

        internal virtual void Attach(GameObject go) { owner = go; }

        public GameObject gameObject { get { return owner; } }

        public Transform transform { get { return owner.transform; } }

        public override string name { get { return owner.name; } set { owner.name = value; } }

        public bool CompareTag(string t) { return owner.tag == t; }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }

        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }

        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }

        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }

    }

    public class Behaviour : Component
    {
        bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null && gameObject.activeInHierarchy)
                {
                    if (value) mb.Activate();
                    else mb.Deactivate();
                }
            }
        }

        public bool isActiveAndEnabled { get { return enabledFlag && gameObject != null && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enableAnnounced;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();

        // Finds a message method by name on the most derived class that declares one, private ones too.
        internal static MethodInfo FindMessage(Type type, string message, int argCount = 0)
        {
            string key = type.FullName + ":" + message + ":" + argCount;
            MethodInfo m;
            lock (messages)
            {
                if (messages.TryGetValue(key, out m)) return m;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == message && x.GetParameters().Length == argCount);
                    if (m != null) break;
                }
                messages[key] = m;
            }
            return m;
        }

        internal void CallMessage(string message)
        {
            MethodInfo m = FindMessage(GetType(), message);
            if (m == null) return;
            try
            {
                // Any message method that returns an IEnumerator is run as a coroutine here, Awake
                // and OnEnable included. Unity reports an error for an Awake written as a
                // coroutine instead of running it.
                object result = m.Invoke(this, null);
                IEnumerator routine = result as IEnumerator;
                if (routine != null) StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal void Activate()
        {
            if (!awoken)
            {
                awoken = true;
                CallMessage("Awake");
            }
            if (enabled && !enableAnnounced && !destroyed && gameObject.activeInHierarchy)
            {
                enableAnnounced = true;
                CallMessage("OnEnable");
            }
        }

        internal void Deactivate()
        {
            if (!gameObject.activeInHierarchy) StopAllCoroutines();
            if (!enableAnnounced) return;
            enableAnnounced = false;
            CallMessage("OnDisable");
        }

        internal bool Running { get { return !destroyed && enabled && gameObject.activeInHierarchy; } }

        /// <summary>
        /// The coroutine starts even when the game object is inactive. Unity refuses that with an
        /// error and returns null.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray()) co.Stop();
            coroutines.Clear();
        }

    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }
}
