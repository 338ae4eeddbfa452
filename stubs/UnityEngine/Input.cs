// Stand-in for the Unity engine (UnityEngine namespace): input, as the host sets it for the coming frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Tab = 9, Escape = 27 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        public float updateInterval { get; set; }
        public Quaternion attitude { get; set; } = Quaternion.identity;
        public Vector3 gravity { get; set; } = new Vector3(0, 0, -1);
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<int> buttonsDown = new HashSet<int>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] touchList = new Touch[0];

        public static Gyroscope gyro { get; private set; } = new Gyroscope();
        public static Vector3 acceleration { get; private set; }
        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Only Reset assigns touchList, and it empties it, so touches is always empty and
        /// touchCount 0.
        /// </summary>
        public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
        public static int touchCount { get { return touchList.Length; } }

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return buttonsDown.Contains(button); }

        /// <summary>
        /// Returns the host's value as set, with no smoothing, and 0 for a name never set; Unity
        /// eases keyboard axes and throws for an undefined axis.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float v;
            return axes.TryGetValue(axisName, out v) ? v : 0;
        }

        // Host side.
        public static void PressKey(KeyCode key) { keysDown.Add(key); }
        public static void PressMouseButton(int button) { buttonsDown.Add(button); }
        public static void SetMousePosition(Vector3 position) { mousePosition = position; }
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
        public static void SetAcceleration(Vector3 value) { acceleration = value; }

        internal static void EndFrame()
        {
            keysDown.Clear();
            buttonsDown.Clear();
            axes.Remove("Mouse ScrollWheel");
        }

        internal static void Reset()
        {
            EndFrame();
            axes.Clear();
            touchList = new Touch[0];
            gyro = new Gyroscope();
            acceleration = Vector3.zero;
            mousePosition = Vector3.zero;
        }
    }
}
