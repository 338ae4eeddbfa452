using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows OneText while a live value is "1" and ZeroText otherwise, whenever the value changes.
/// </summary>
public class TextUIBoolResponse : MonoBehaviour
{
    public string VarName;
    public string ZeroText;
    public string OneText;
    public Text ToUpdate;

    string Shown;

    void Update()
    {
        SharedVariable V = InteractionSystem.GetProp(VarName) as SharedVariable;
        if (V == null)
            return;
        if (Shown == null)
            Shown = V.Value;
        if (V.Value == Shown)
            return;
        Shown = V.Value;
        ToUpdate.text = V.Value == "1" ? OneText : ZeroText;
    }
}
