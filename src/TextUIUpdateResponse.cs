using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a live value in a text as its variable's Format gives it, after Prefix, whenever the value
/// changes. "^" is a value with no data. A value that no map entry names, or that is no number, shows as it
/// is.
/// </summary>
public class TextUIUpdateResponse : MonoBehaviour
{
    public string Prefix;
    public string VarName;
    public Text ToUpdate;

    string Shown;

    void Update()
    {
        SharedVariable V = InteractionSystem.GetChange(VarName, ref Shown);
        if (V == null)
            return;
        ToUpdate.text = Prefix + Formatted(V);
    }

    static string Formatted(SharedVariable V)
    {
        if (V.Value == "^")
            return "NO DATA";
        if (V.Format.StartsWith("|"))
        {
            foreach (string Entry in V.Format.Split('|'))
                if (Entry.StartsWith(V.Value + "="))
                    return Entry.Substring(V.Value.Length + 1);
            return V.Value;
        }
        float F;
        if (float.TryParse(V.Value, out F))
            return string.Format(V.Format, F);
        return string.Format(V.Format, V.Value);
    }
}
