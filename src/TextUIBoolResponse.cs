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
        SharedVariable V = InteractionSystem.GetChange(VarName, ref Shown);
        if (V == null)
            return;
        ToUpdate.text = V.Value == "1" ? OneText : ZeroText;
    }
}
