using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the objects that scripts hang on markers (attachables) and the scripts that own them, and places each
/// attachable on its marker every frame.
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

    /// <summary>
    /// Offers to cancel the script of an attachable whose marker was lost.
    /// </summary>
    public CancelPanel LostPanel;

    private List<Attachable> Placed = new List<Attachable>();

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// After the tracker has placed its marker copies: each attachable goes to its marker's copy (where the marker
    /// is seen, or where a lock or the linger keeps it) plus its Offset, turned by RotationOffset when locked to the
    /// tag. Under automatic culling it shows only while that copy does; markers in ManualCulled leave it to the
    /// script's culling box. When a placed attachable's marker copy goes, LostPanel offers to cancel its script.
    /// </summary>
    void LateUpdate()
    {
        foreach (Attachable A in Attachables.ToArray())
        {
            if (A.Object == null)
                continue;
            GameObject M = MultiTagger.GetInstance(A.MarkerID);
            if (M != null)
            {
                A.Object.transform.position = M.transform.position + M.transform.rotation * A.Offset;
                if (A.LockRotationToTag)
                    A.Object.transform.rotation = M.transform.rotation * Quaternion.Euler(A.RotationOffset);
                if (A.ScaleOffset != Vector3.zero)
                    A.Object.transform.localScale = A.ScaleOffset;
                if (!Placed.Contains(A))
                    Placed.Add(A);
            }
            else if (Placed.Remove(A))
            {
                LostPanel.LostItem = A;
                LostPanel.gameObject.SetActive(true);
            }
            if (!ManualCulled.Contains(A.MarkerID))
                A.Object.SetActive(M != null && M.activeInHierarchy);
        }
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
        Instance.Placed.Remove(A);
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
