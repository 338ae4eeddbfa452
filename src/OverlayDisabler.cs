using UnityEngine;

/*
 * This Script can be used to temporarily disable overlays
 */
public class OverlayDisabler : MonoBehaviour
{
    /// <summary>
    /// Overlays stay off for as long as this object is enabled.
    /// </summary>
    void OnEnable()
    {
        CollabConnection.Instance.DisableOverlays();
    }
    void OnDisable()
    {
        CollabConnection.Instance.EnableOverlays();
    }
}
