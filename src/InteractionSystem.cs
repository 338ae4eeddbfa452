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
    /// The variable of that name when its value is no longer the one in Shown, which then takes it on; the
    /// first value found counts as shown already. Otherwise null.
    /// </summary>
    public static SharedVariable GetChange(string Name, ref string Shown)
    {
        SharedVariable V = GetProp(Name) as SharedVariable;
        if (V == null || V.Value == Shown)
            return null;
        bool First = Shown == null;
        Shown = V.Value;
        return First ? null : V;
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
