using UnityEngine;

/// <summary>
/// Finds plant objects by asset path ("/Area/Unit/Pump") or by plain name.
/// </summary>
public static class VEAssetHierarchy
{
    /// <summary>
    /// Without Root the whole scene's active objects are searched; with Root the path is taken below
    /// it. Null when nothing matches.
    /// </summary>
    public static GameObject Find(string Path, GameObject Root = null)
    {
        if (string.IsNullOrEmpty(Path))
            return null;
        if (Root == null)
            return GameObject.Find(Path);
        Transform T = Root.transform.Find(Path.Trim('/'));
        return T == null ? null : T.gameObject;
    }
}
