using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds live values by name: a SharedVariable under a root object is "&lt;root name&gt;.&lt;variable name&gt;".
/// </summary>
public class InteractionSystem : MonoBehaviour
{
    static readonly Dictionary<string, SharedVariable> Props = new Dictionary<string, SharedVariable>();

    /// <summary>
    /// The variable of that name, or null.
    /// </summary>
    public static object GetProp(string Name)
    {
        SharedVariable V;
        if (Props.TryGetValue(Name, out V) && V != null)
            return V;
        return null;
    }

    /// <summary>
    /// Names the variables under this root; a newer root of the same name takes the names over.
    /// </summary>
    public void UpdateListUnder(GameObject Root)
    {
        foreach (SharedVariable V in Root.GetComponentsInChildren<SharedVariable>(true))
            Props[Root.name + "." + V.Name] = V;
    }
}
