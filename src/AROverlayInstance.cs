using UnityEngine;

/// <summary>
/// Sits on an overlay under the AR canvas and names the object that the overlay belongs to (Original).
/// </summary>
public class AROverlayInstance : MonoBehaviour
{
    public GameObject Original;

    /// <summary>
    /// Rebuilds the overlay's card in that view ("relationships", "menu"; any other gives the details).
    /// </summary>
    public void Reload(string Mode)
    {
        Original.GetComponent<IAR2D>().Refresh(Mode);
    }
}
