using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The screen overlay that keeps 2-D cards over the tracked objects they belong to.
/// </summary>
public static class AR2DCanvas
{
    /// <summary>
    /// Each tracked object with the overlay kept over it.
    /// </summary>
    static readonly Dictionary<GameObject, GameObject> Overlays = new Dictionary<GameObject, GameObject>();

    /// <summary>
    /// Stops keeping an overlay over this object; an object without one is ignored.
    /// </summary>
    public static void Unregister(GameObject Tracked)
    {
        Overlays.Remove(Tracked);
    }
}
