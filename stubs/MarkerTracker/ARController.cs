// Stand-in for the marker tracker's controller (ARController of ARToolKit for Unity). There is no camera and no
// tracking: the host hands it the camera's frames (the start's "frame" command) and says which square barcode
// markers the camera sees, and where (the start's "marker" command). The first frame starts the video: then the
// video background object "Video source 0" appears, whose material holds the camera frame as a Texture2D, and
// IsRunning turns true.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ARController : MonoBehaviour
{
    public static Action<string> logCallback;

    public string videoConfigurationWindows0 = "";

    GameObject video;

    // The barcode IDs of the markers in view, with their poses relative to the camera.
    internal readonly Dictionary<int, Matrix4x4> MarkersInView = new Dictionary<int, Matrix4x4>();

    public bool IsRunning { get { return video != null; } }

    void Start()
    {
        string message = "Opening video source 0: " + videoConfigurationWindows0;
        Debug.Log(message);
        if (logCallback != null) logCallback(message);
    }

    public GameObject GetVideoObject() { return video; }

    public Texture2D GetTexture() { return video == null ? null : video.GetComponent<Renderer>().material.mainTexture as Texture2D; }

    /// <summary>Host side: the camera's next frame, a PNG or JPEG file's bytes; false when they are not an image.</summary>
    public bool ShowFrame(byte[] image)
    {
        Texture2D frame = video == null ? new Texture2D(4, 4) : GetTexture();
        if (!frame.LoadImage(image)) return false;
        if (video == null)
        {
            video = new GameObject("Video source 0");
            video.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Texture")) { mainTexture = frame };
        }
        return true;
    }

    /// <summary>Host side: the camera sees the square barcode marker with this ID at this pose, or with null no longer sees it.</summary>
    public void SetMarker(int barcodeID, Matrix4x4? pose)
    {
        if (pose.HasValue) MarkersInView[barcodeID] = pose.Value;
        else MarkersInView.Remove(barcodeID);
    }
}
