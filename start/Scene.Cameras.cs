// The scene's camera part: the camera system on the core object, an in-world screen that plays a camera of
// the video management server, and the marker tracker's controller with the webcam choice.
using UnityEngine;

public static partial class Scene
{
    static void BuildCameras(Options o)
    {
        Core.AddComponent<CameraSystem>().ConnectString = o.Cameras;

        // With a video management server, a screen in the world plays its first camera and shows its name.
        string[] spl = o.Cameras.Split(';');
        if (spl[0] == "milestonexp" && spl.Length > 3)
        {
            GameObject wall = new GameObject("VideoWall");
            MilestoneCameras cameras = wall.AddComponent<MilestoneCameras>();
            cameras.ServerURL = spl[1];
            cameras.Username = spl[2];
            cameras.Password = spl[3];
            GameObject screen = GameObject.CreatePrimitive(PrimitiveType.Quad);
            screen.name = "Screen";
            screen.transform.SetParent(wall.transform, false);
            MilestoneCameraTexture texture = screen.AddComponent<MilestoneCameraTexture>();
            texture.Master = cameras;
            texture.ID = 0;
            GameObject name = new GameObject("Name");
            name.transform.SetParent(wall.transform, false);
            texture.NameText = name.AddComponent<TextMesh>();
        }

        // The webcam choice is read before the controller opens its video source.
        GameObject tracker = new GameObject("ARController");
        WindowsCameraLoading loading = tracker.AddComponent<WindowsCameraLoading>();
        loading.Controller = tracker.AddComponent<ARController>();
    }
}
