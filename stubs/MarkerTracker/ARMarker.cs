// Stand-in for the marker tracker's marker (ARMarker of ARToolKit for Unity): a marker that the tracker looks for,
// by type and barcode ID. Once loaded it is visible while the controller's camera sees its barcode, at the pose
// that the host gives; there is no image processing, so the pattern width and the filter settings are only kept.
using UnityEngine;

public class ARMarker : MonoBehaviour
{
    public string Tag;
    public MarkerType MarkerType;
    public int BarcodeID;
    public float PatternWidth;
    public bool Filtered;
    public float FilterSampleRate;

    ARController controller;

    /// <summary>Starts tracking this marker.</summary>
    public void Load() { controller = FindObjectOfType<ARController>(); }

    public bool Visible { get { return controller != null && controller.MarkersInView.ContainsKey(BarcodeID); } }

    /// <summary>The marker's pose relative to the camera while visible; else the identity.</summary>
    public Matrix4x4 TransformationMatrix { get { return Visible ? controller.MarkersInView[BarcodeID] : Matrix4x4.identity; } }
}
