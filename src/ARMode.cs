using UnityEngine;

public class ARMode : MonoBehaviour
{
    public ModeType CurrentMode;

    public enum ModeType
    {
        info,
        ident,
        marker
    }

    /// <summary>
    /// Steps through the modes in a fixed cycle: info, then ident, then marker, then back to info.
    /// Marker reload runs after every call.
    /// </summary>
    public void Next()
    {
        switch (CurrentMode)
        {
            case ModeType.info:
                CurrentMode = ModeType.ident;
                break;
            case ModeType.ident:
                CurrentMode = ModeType.marker;
                break;
            case ModeType.marker:
                CurrentMode = ModeType.info;
                break;
            default:
                break;
        }

        ReloadAllMarkers();

    }

    private void ReloadAllMarkers()
    {
    }

}
