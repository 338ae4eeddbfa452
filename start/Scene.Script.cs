// The scene's script-system part: the script UI on the core, the attach object, what steps find by name,
// the indicator prefabs, the gyro points view, the pedometer, the panel minimizer and the cancel panel.
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
    /// <summary>
    /// Build calls this after BuildOptions, whose InfoParent the minimizer looks up by name, and
    /// before BuildMarkers, which finds the CancelPanel made here and hands it to
    /// ScriptAddonAttach.Instance. If those calls were reordered, Find would return null for the
    /// missing object.
    /// </summary>
    static void BuildScript(Options o)
    {
        ScriptSystemNewUI ui = Core.AddComponent<ScriptSystemNewUI>();
        ui.UI = Panel("ScriptUI", Canvas);
        ((RectTransform)ui.UI.transform).anchoredPosition = new Vector2(0, 50 - o.Height / 2f);
        ui.Caption = Label("Caption", ui.UI, "").GetComponent<Text>();
        ui.BigCaption = Label("BigCaption", ui.UI, "").GetComponent<Text>();
        ui.Next = Button("Next", ui.UI);
        Wire(ui.Next, ui, "NextButtonPressed");
        ui.Cancel = Button("Cancel", ui.UI);
        Wire(ui.Cancel, ui, "CancelButtonPressed");
        ui.ScriptImagePanel = Panel("Media", ui.UI);
        ui.ScriptImagePanel.SetActive(false);
        // The fade overlay is clear and inactive, so it covers nothing until the script UI turns
        // it on.
        ui.FadeTo = Panel("FadeTo", Canvas).AddComponent<Image>();
        ui.FadeTo.color = Color.clear;
        ui.FadeTo.gameObject.SetActive(false);

        GameObject confirm = Panel("ScriptConfirm", Canvas);
        ui.POC = confirm.AddComponent<PopupConfirm>();
        ui.POC.Panel = Panel("Panel", confirm);
        ui.POC.Canvas = Canvas;
        Label("Heading", ui.POC.Panel, "");
        Wire(Button("Yes", ui.POC.Panel), ui.POC, "Commit");
        Wire(Button("No", ui.POC.Panel), ui.POC, "Cancel");
        // It is hidden only after its panel and buttons exist, so they start hidden along with it.
        confirm.SetActive(false);

        ScriptAddonAttach attach = new GameObject("ScriptAttach").AddComponent<ScriptAddonAttach>();
        attach.CullingMaterial = new Material(Shader.Find("DepthMask"));
        attach.TextureMaterial = new Material(Shader.Find("Particles/Alpha Blended"));

        GameObject beacon = new GameObject("Beacon");
        // The beacon sits under an LShaft parent, and it is hidden only after its renderer, light
        // and LightShaft are added.
        beacon.transform.SetParent(new GameObject("LShaft").transform);
        beacon.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Particles/Alpha Blended"));
        beacon.AddComponent<Light>();
        beacon.AddComponent<LightShaft>();
        beacon.SetActive(false);
        // An empty object kept for its name alone; no field here holds it.
        new GameObject("Plant Rules");

        // Each name becomes a world-space canvas with a foreground image and a text, under the
        // inactive Prefabs root. It is registered under its name as a resource path, so
        // LargeIndicator, for one, becomes ScriptSystem/Indicators/2D/LargeIndicator.
        foreach (string name in new[] { "LargeIndicator", "SmallIndicatorTop", "SmallIndicatorMid", "BubbleIndicatorBottom" })
        {
            GameObject indicator = Panel(name, Prefabs);
            indicator.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            Panel("Foreground", indicator).AddComponent<Image>().sprite = Blank("Indicator");
            Label("Text", indicator, "");
            Engine.RegisterResource("ScriptSystem/Indicators/2D/" + name, indicator);
        }

        BuildGyro(o);
        new GameObject("Pedometer").AddComponent<Pedometer>();

        GameObject minimize = Button("MinimizeButton", Canvas);
        PanelMinimize pm = minimize.AddComponent<PanelMinimize>();
        pm.Panel = Canvas.transform.Find("InfoParent").gameObject;
        pm.ButtonImage = Panel("Icon", minimize).AddComponent<Image>();
        Wire(minimize, pm, "OnClick");

        GameObject cancel = Panel("CancelPanel", Canvas);
        CancelPanel cp = cancel.AddComponent<CancelPanel>();
        cp.Dialogue = Label("Dialogue", cancel, "The item was lost. Cancel its script?").GetComponent<Text>();
        GameObject cancelButton = Button("CancelScript", cancel);
        cp.ButtonText = Label("Text", cancelButton, "Cancel").GetComponent<Text>();
        Wire(cancelButton, cp, "CancelScript");
        cancel.SetActive(false);
    }

    // The gyro points of interest: a compass strip with a point template, the info box and the no-gyro
    // notice; points come from GyroPoints.xml in the assets folder when there is one.
    static void BuildGyro(Options o)
    {
        // The object is inactive while its fields are set, so under Unity's rules GyroObjects
        // starts only when go is activated at the end, with every field in place.
        GameObject go = new GameObject("Gyro");
        go.SetActive(false);
        GyroObjects gyro = go.AddComponent<GyroObjects>();
        gyro.Base = new GameObject("GyroBase");
        gyro.NoGyroUI = Label("NoGyro", Canvas, "No gyroscope");
        gyro.NoGyroUI.SetActive(false);
        gyro.CompassBase = Panel("Compass", Canvas);
        GameObject strip = Panel("Strip", gyro.CompassBase);
        gyro.POI = (RectTransform)Panel("POI", strip).transform;
        Panel("Icon", gyro.POI.gameObject).AddComponent<Image>();
        gyro.POI.gameObject.SetActive(false);
        gyro.CompassReference = Panel("Reference", gyro.CompassBase);
        gyro.InfoImage = Panel("GyroInfo", Canvas).AddComponent<Image>();
        gyro.InfoText = Label("Text", gyro.InfoImage.gameObject, "").GetComponent<Text>();
        gyro.LevelIndicator = Blank("Level");
        gyro.LowIndicator = Blank("Low");
        gyro.HighIndicator = Blank("High");
        // When GyroPoints.xml is missing, Filename is left at its default.
        string points = Path.Combine(o.AssetsPath, "GyroPoints.xml");
        if (File.Exists(points)) gyro.Filename = points;
        go.SetActive(true);
    }
}
