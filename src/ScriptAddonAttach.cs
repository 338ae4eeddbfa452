using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the objects that scripts hang on markers (attachables) and the scripts that own them. The
/// per-frame placement of each attachable on its tracked marker belongs to the marker tracker.
/// </summary>
public class ScriptAddonAttach : MonoBehaviour
{
    public class Attachable
    {
        public string Name;
        public GameObject Object;
        public int MarkerID;
        public Vector3 Offset;
        public Vector3 RotationOffset;
        public Vector3 ScaleOffset;
        public bool LockRotationToTag;
        public ScriptSystem2 ScriptSystem;
    }

    public static ScriptAddonAttach Instance;

    /// <summary>
    /// Script units to world units; setworldscale changes it.
    /// </summary>
    public static float WorldScale = 1;

    public List<Attachable> Attachables = new List<Attachable>();
    public Material CullingMaterial;
    public Material TextureMaterial;

    /// <summary>
    /// Markers whose attachables a script culls itself (a culling box) instead of hiding them when the
    /// marker is lost.
    /// </summary>
    public List<int> ManualCulled = new List<int>();

    void Awake()
    {
        Instance = this;
    }

    public static void Attach(Attachable A)
    {
        Instance.Attachables.Add(A);
    }

    /// <summary>
    /// Takes the attachable out of the scene; null, or one already removed, is ignored.
    /// </summary>
    public static void Remove(Attachable A)
    {
        if (A == null)
            return;
        Instance.Attachables.Remove(A);
        if (A.Object != null)
            Destroy(A.Object);
    }

    public static Attachable GetAttachableByName(string Name)
    {
        return Instance.Attachables.Find(A => A.Name == Name);
    }

    /// <summary>
    /// Stops the script, which cleans up its steps, and ends its runner.
    /// </summary>
    public static void StopScript(ScriptSystem2 Script)
    {
        if (Script == null)
            return;
        Script.StopAllCoroutines();
        Script.Stop();
        Destroy(Script);
    }

    public static void StopScript(Attachable A)
    {
        StopScript(A.ScriptSystem);
    }

    public static void ManualCulling(int MarkerID)
    {
        if (!Instance.ManualCulled.Contains(MarkerID))
            Instance.ManualCulled.Add(MarkerID);
    }

    public static void AutoCulling(int MarkerID)
    {
        Instance.ManualCulled.Remove(MarkerID);
    }
}
