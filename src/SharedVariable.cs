using UnityEngine;

/// <summary>
/// A named live value. Format shows it: a composite format for a number ("{0:0.00}kPa"), or a map from
/// values to labels ("|0=Off|1=Run"). Minimum and Maximum give its range.
/// </summary>
public class SharedVariable : MonoBehaviour
{
    public string Name;
    public string Value;
    public string Format;
    public int Minimum;
    public int Maximum;
}
