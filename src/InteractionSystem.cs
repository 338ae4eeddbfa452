using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds live values by name: a SharedVariable under a root object is "&lt;root name&gt;.&lt;variable name&gt;".
/// </summary>
public class InteractionSystem : MonoBehaviour
{
    static readonly Dictionary<string, SharedVariable> Props = new Dictionary<string, SharedVariable>();
    static readonly Dictionary<string, string> Built = new Dictionary<string, string>();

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
    /// The variable of that name when its value is no longer the one in Shown, which then takes it on; until
    /// a response has looked, it shows the value the variable had when it was named (its row was built with
    /// it), even when its row was hidden since. Otherwise null.
    /// </summary>
    public static SharedVariable GetChange(string Name, ref string Shown)
    {
        SharedVariable V = GetProp(Name) as SharedVariable;
        if (V != null && Shown == null)
            Built.TryGetValue(Name, out Shown);
        if (V == null || V.Value == Shown)
            return null;
        Shown = V.Value;
        return V;
    }

    /// <summary>
    /// Names the variables under this root; a newer root of the same name takes the names over.
    /// </summary>
    public void UpdateListUnder(GameObject Root)
    {
        foreach (SharedVariable V in Root.GetComponentsInChildren<SharedVariable>(true))
        {
            string Name = Root.name + "." + V.Name;
            Props[Name] = V;
            Built[Name] = V.Value;
        }
    }
}
