using UnityEngine;

/// <summary>
/// A row's pin button: pins the row's live value (Code, the value's binding key) to the Pins panel.
/// </summary>
public class PinThis : MonoBehaviour
{
    public string PropertyName;
    public string Code;
    public string Format;
    public string ARDIID;
    public string AssetName;

    public void Pin()
    {
        PinList.AddPin(AssetName, PropertyName, Format, ARDIID, Code, true);
    }
}
