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

    /// <summary>
    /// Builds the cards in view again, as for a marker that has just come into view, so that they show the
    /// new mode.
    /// </summary>
    private void ReloadAllMarkers()
    {
        foreach (AR2DElement E in FindObjectsOfType<AR2DElement>())
        {
            // A pinned card's lock holds on to the marker's copy until the new card takes it over.
            int Marker = E.GetComponent<ARTagInfo>().MarkerID;
            if (MultiTagger.Locked(Marker))
                MultiTagger.Lock(Marker, true, E.gameObject);
            E.StopAllCoroutines();
            AR2DCanvas.Unregister(E.gameObject);
            AR2DCanvas.Register(E.gameObject, E);
        }
    }

}
