using UnityEngine;

/// <summary>
/// The asset-server identity of a scene object.
/// </summary>
public class Identity : MonoBehaviour
{
    public int ARDIID;
    public string Name;
}
