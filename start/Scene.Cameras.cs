// The scene's camera part: the camera system on the core object, an in-world screen that plays a camera of
// the video management server, the marker tracker's controller with the webcam choice, the video panel and
// the toolbar's toggle set.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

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
        ARController controller = loading.Controller = tracker.AddComponent<ARController>();

        // The video panel: the camera list to choose from, the video, its name and status, and its closer.
        GameObject panel = Panel("VideoFeeds", Canvas);
        panel.AddComponent<Animator>();
        CameraControl control = panel.AddComponent<CameraControl>();
        GameObject list = Panel("Cameras", panel);
        CameraUI ui = list.AddComponent<CameraUI>();
        ui.Scroller = Panel("Scroller", list);
        GameObject content = Panel("Content", ui.Scroller);
        ui.Scroller.AddComponent<ScrollRect>().content = (RectTransform)content.transform;
        ui.ButtonToClone = Button("CameraButton", content);
        Label("Label", ui.ButtonToClone, "");
        ui.VideoPanel = Panel("Video", panel).AddComponent<RawImage>();
        ui.CameraName = Label("CameraName", panel, "").GetComponent<Text>();
        ui.StatusDisplay = Label("Status", panel, "").GetComponent<Text>();
        CameraOptions options = Panel("CameraOptions", panel).AddComponent<CameraOptions>();
        options.ARC = controller;
        options.Closer = Button("Closer", panel);
        options.Closer.SetActive(false);
        Wire(options.Closer, control, "ForceCloseUI");
        panel.SetActive(false);

        // The toolbar's toggle set opens one panel at a time and tints its buttons against the camera image.
        GameObject toolbar = Canvas.transform.Find("Toolbar").gameObject;
        ToggleSet set = toolbar.AddComponent<ToggleSet>();
        set.ARSource = controller;
        set.Options = toolbar.transform.Find("OptionsButton").GetComponent<Image>();
        GameObject videoButton = Button("VideoButton", toolbar);
        ((RectTransform)videoButton.transform).anchoredPosition = new Vector2(220, 0);
        Wire(videoButton, set, "ToggleTo", "Video Feeds");
        set.Toggles = new List<ToggleSet.ToggleButton> { new ToggleSet.ToggleButton {
            UIElement = control, Name = "Video Feeds", Img = videoButton.GetComponent<Image>(), Panel = Panel("Panel", videoButton).AddComponent<Image>() } };
        control.Toggle = ui.Toggle = set;
    }
}
