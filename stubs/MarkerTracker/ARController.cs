// Stand-in for the marker tracker's controller (ARController of ARToolKit for Unity). There is no camera and no
// tracking: on Start it opens the video source its configuration names, that is it makes the video background
// object "Video source 0", whose material holds the camera frame as a Texture2D. The host puts images into that
// texture (the start's "frame" command).
using System;
using UnityEngine;

public class ARController : MonoBehaviour
{
    public static Action<string> logCallback;

    public string videoConfigurationWindows0 = "";

    GameObject video;

    public bool IsRunning { get { return video != null; } }

    void Start()
    {
        string message = "Opening video source 0: " + videoConfigurationWindows0;
        if (logCallback != null) logCallback(message);
        else Debug.Log(message);
        video = new GameObject("Video source 0");
        video.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Texture")) { mainTexture = new Texture2D(4, 4) };
    }

    public GameObject GetVideoObject() { return video; }

    public Texture2D GetTexture() { return video == null ? null : video.GetComponent<Renderer>().material.mainTexture as Texture2D; }
}
