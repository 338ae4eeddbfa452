/*
 * Runs XML scripts through ScriptSystem2 and checks what their steps do to the scene: shapes,
 * meshes, image labels, indicators, animations, culling, beacons, world scale, fades, the script
 * UI buttons, gyro points, effect labels and ray points. Script hands a body to ScriptSystem2.Run
 * with Dir as the base for resources, so files written into Dir are found by their relative names.
 * Many bodies end with an animate step so the script is still running while the test looks at it;
 * once a script ends, what it made is cleaned up. Tests that change static state such as
 * WorldScale or the thread culture put it back in finally blocks.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScriptTests : SceneTest
{
    /// <summary>
    /// Four vertices, three UVs and one normal, with two triangles that share corners 1 and 2.
    /// </summary>
    const string Obj = "v 0 0 0\nv 1 0 0\nv 0 1 0\nv 0 0 1\nvt 0 0\nvt 1 0\nvt 0 1\nvn 0 0 1\nf 1/1/1 2/2/1 3/3/1\nf 1/1/1 2/2/1 4/3/1\n";

    // Runs a script body as a server script is run: synchronously up to its first wait, resources from Dir.
    ScriptSystem2 Script(string body)
    {
        return ScriptSystem2.Run(null, "<script>" + body + "</script>", "file://" + Dir);
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        // A 0.01 tolerance, looser than in the marker checks, since these values also pass through
        // animation and scaling.
        Assert.True(Vector3.Distance(expected, actual) < 0.01f, "expected " + expected + " got " + actual);
    }

    static ScriptAddonAttach.Attachable Attached(string name) { return ScriptAddonAttach.GetAttachableByName(name); }

    [Fact]
    public void ScriptFileRunsItsStepsSkipsUnknownOnesAndCleansUpAfter()
    {
        string path = Path.Combine(Dir, "boxes.xml");
        // Unknown foo is logged and skipped; the loop runs 1 to 3, naming boxes from %INDEX% and
        // placing them at %LOOP%, so Box1 sits at x = 0 and Box3 at x = 2.
        File.WriteAllText(path, "<?xml version=\"1.0\"?>\n<!-- boxes -->\n<script><foo/><for start=\"1\" end=\"3\">" +
            "<addshape shape=\"cube\" name=\"Box%INDEX%\" position=\"%LOOP%,0,0\"/></for></script>");
        Run("script " + path);
        Until(() => GameObject.Find("Box3") != null);
        Assert.Contains("Error: Type Not Found: foo - Step Will Be Skipped", Log.ToString());
        Near(new Vector3(0, 0, 0), GameObject.Find("Box1").transform.position);
        Near(new Vector3(2, 0, 0), GameObject.Find("Box3").transform.position);
        // Three frames after the last step, the boxes are gone and the ScriptSystem2 component has
        // been removed.
        Frames(3);
        Assert.Null(GameObject.Find("Box1"));
        Assert.Null(ScriptAddonAttach.Instance.GetComponent<ScriptSystem2>());
        Assert.Contains("Closing UI...", Log.ToString());
    }

    [Fact]
    public void ScriptFromAUrlLoadsItsMeshAndTextureFromTheUrlsFolder()
    {
        Directory.CreateDirectory(Path.Combine(Dir, "site"));
        File.WriteAllText(Path.Combine(Dir, "site", "m.xml"), "<script><addmesh file=\"tri.obj\" texture=\"t.png\" name=\"M1\" target=\"!2\" " +
            "offset=\"1,0,0\" rotation=\"0,90,0\" scale=\"2,2,2\" color=\"0,1,0\"/><addmesh file=\"none.obj\" name=\"M2\"/>" +
            "<indicator name=\"Hold\"/><animate target=\"Hold\" positionframes=\"1000,1,0,0\"/></script>");
        File.WriteAllText(Path.Combine(Dir, "site", "tri.obj"), Obj);
        File.WriteAllBytes(Path.Combine(Dir, "site", "t.png"), new Texture2D(4, 2).EncodeToPNG());
        var listener = new HttpListener();
        // The port is picked from 20000 to 39999; the background thread serves files from Dir/site
        // and ends when Close makes GetContext throw.
        int port = 20000 + new System.Random().Next(20000);
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    HttpListenerContext ctx = listener.GetContext();
                    // The leading slash of the request path is dropped so the rest names a file in
                    // the site folder.
                    string file = Path.Combine(Dir, "site", ctx.Request.Url.AbsolutePath.Substring(1));
                    ctx.Response.StatusCode = File.Exists(file) ? 200 : 404;
                    if (File.Exists(file)) ctx.Response.OutputStream.Write(File.ReadAllBytes(file), 0, (int)new FileInfo(file).Length);
                    ctx.Response.Close();
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
        try
        {
            Run("script http://127.0.0.1:" + port + "/m.xml");
            // A missing mesh only logs a problem; the script goes on, so the test waits for both
            // M1 and that log line.
            Until(() => Attached("M1") != null && Log.ToString().Contains("Problems loading mesh or texture none.obj"));
            ScriptAddonAttach.Attachable a = Attached("M1");
            // target "!2" gives marker 2; offset, scale, rotation and colour come from their
            // attributes, and the mesh's two triangles have 6 unshared vertices.
            Assert.Equal(2, a.MarkerID);
            Near(new Vector3(1, 0, 0), a.Offset);
            Assert.True(a.LockRotationToTag);
            Assert.Equal("M1", a.Object.name);
            Near(new Vector3(2, 2, 2), a.Object.transform.localScale);
            Near(new Vector3(0, 90, 0), a.Object.transform.rotation.eulerAngles);
            Material m = a.Object.GetComponent<MeshRenderer>().sharedMaterial;
            Assert.Equal("Standard", m.shader.name);
            Assert.Equal(new Color(0, 1, 0, 1), m.color);
            Assert.Equal(4, m.mainTexture.width);
            Assert.Equal(6, a.Object.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        }
        finally
        {
            listener.Close();
        }
    }

    [Theory]
    [InlineData("b", true)]
    [InlineData("c", false)]
    [InlineData(null, false)]
    public void IfRunsItsChildrenOnlyWhenThePropertyMatches(string mode, bool yes)
    {
        // Run directly with StartScript on a fresh component; the value list a|B must match b
        // whatever the case, never c or an unset property, and the step after the if runs either
        // way.
        ScriptSystem2 s = Scene.Core.AddComponent<ScriptSystem2>();
        if (mode != null) s.Properties["mode"] = mode;
        s.StartScript("<script><if property=\"mode\" value=\"a|B\"><addshape shape=\"cube\" name=\"Yes\"/></if><addshape shape=\"cube\" name=\"After\"/></script>");
        Assert.Equal(yes, GameObject.Find("Yes") != null);
        Assert.NotNull(GameObject.Find("After"));
    }

    [Theory]
    [InlineData("<OBJFile/>", "Error: Not A Script Step: OBJFile - Step Will Be Skipped")]
    [InlineData("<setworldscale scale=\"x\"/>", "Error: Desired World Scale is not a valid float value")]
    [InlineData("<addshape SHAPE=\"Cube\" state=\"finished\" parent=\"x\" vposition=\"1\"/>", "Shape gotten Cube")]
    [InlineData("<scriptaddshape shape=\"sphere\"/>", "Shape gotten Sphere")]
    public void ElementsResolveToStepsAndAttributesBindByName(string step, string logged)
    {
        Script(step + "<addshape shape=\"cube\" name=\"Next\"/>");
        Assert.Contains(logged, Log.ToString());
        Assert.NotNull(GameObject.Find("Next"));
    }

    [Fact]
    public void AddShapeMakesColouredPrimitivesPolygonsAndAttachedShapes()
    {
        GameObject pump = GameObject.CreatePrimitive(PrimitiveType.Cube);
        pump.name = "Pump";
        pump.transform.position = new Vector3(5, 0, 0);
        // The polygon is an L of six points in a 2 by 2 square, extruded by 1. Traced: two caps of
        // 6 vertices and 6 side quads of 4 make 36 vertices; two caps of 4 triangles and 6 sides
        // of 2 make 20 triangles, 60 indices. The bounds show the points laid out on x and z with
        // the extrusion along y.
        Script("<addshape shape=\"cube\" name=\"RedCube\" position=\"1,2,3\" color=\"1,0,0\"/>" +
            "<addshape shape=\"polygon\" name=\"L\" points=\"0 0,2 0,2 1,1 1,1 2,0 2\" extrude=\"1\" transparent=\"true\" color=\"0,0,1,0.5\"/>" +
            "<addshape shape=\"sphere\" name=\"Ball\" attachto=\"Pump\" position=\"0,1,0\"/><animate target=\"x\"/>");
        GameObject red = GameObject.Find("RedCube");
        Near(new Vector3(1, 2, 3), red.transform.position);
        Assert.NotNull(red.GetComponent<ScriptedObject>());
        // Opaque shapes set _Color; the transparent polygon uses Particles/Alpha Blended with
        // _TintColor.
        Assert.Equal(new Color(1, 0, 0, 1), red.GetComponent<MeshRenderer>().sharedMaterial.GetColor("_Color"));
        Mesh l = GameObject.Find("L").GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(36, l.vertexCount);
        Assert.Equal(60, l.triangles.Length);
        Assert.Equal(new Bounds(new Vector3(1, 0.5f, 1), new Vector3(2, 1, 2)), l.bounds);
        Material lm = GameObject.Find("L").GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal("Particles/Alpha Blended", lm.shader.name);
        Assert.Equal(new Color(0, 0, 1, 0.5f), lm.GetColor("_TintColor"));
        Transform ball = GameObject.Find("Ball").transform;
        // attachto makes Ball a child of Pump, and its position is taken from Pump's: (5,0,0) +
        // (0,1,0).
        Assert.Same(pump.transform, ball.parent);
        Near(new Vector3(5, 1, 0), ball.position);
    }

    /// <summary>
    /// Cases: no shape, a cone with a texture, an empty shape with a texture, and a polygon with no
    /// extrude height. Each must end the script through its normal close, without the trouble
    /// message.
    /// </summary>
    [Theory]
    [InlineData("<addshape/>")]
    [InlineData("<addshape shape=\"cone\" texture=\"t.png\"/>")]
    [InlineData("<addshape shape=\"empty\" name=\"E\" texture=\"t.png\"/>")]
    [InlineData("<addshape shape=\"polygon\" name=\"P\" points=\"0 0,1 0,0 1\"/>")]
    public void AddShapeWithoutAShapeOrARendererOrAHeightEndsAndTheScriptWithIt(string step)
    {
        File.WriteAllBytes(Path.Combine(Dir, "t.png"), new Texture2D(4, 2).EncodeToPNG());
        Script(step);
        Until(() => Log.ToString().Contains("Closing UI..."));
        Assert.DoesNotContain("Trouble Running Script", Log.ToString());
    }

    [Fact]
    public void AddMeshFitsItsRectAndUnnamedMeshesAndIndicatorsEachKeepTheirOwn()
    {
        File.WriteAllText(Path.Combine(Dir, "tri.obj"), Obj);
        // Unnamed steps are registered under the negated marker id, so target !2 is found as -2.
        // The rect's corners 2,0,2 and 4,0,4 put the offset at their middle, (3,0,3). The mesh
        // after block only appears once the test waits for marker 3.
        Script("<addmesh file=\"tri.obj\" target=\"!2\" rect=\"2,0,2 4,0,4\"/><block/><addmesh file=\"tri.obj\" target=\"!3\"/>" +
            "<indicator text=\"A\" target=\"!4\"/><indicator text=\"B\" target=\"!5\"/><animate target=\"-5\" positionframes=\"1000,1,0,0\"/>");
        Until(() => ScriptAddonAttach.Instance.Attachables.Any(x => x.MarkerID == 3));
        ScriptAddonAttach.Attachable a = Attached("-2");
        Near(new Vector3(3, 0, 3), a.Offset);
        Near(new Vector3(0.2f, 0, 0.2f), a.Object.transform.localScale);
        Assert.Equal(3, Attached("-3").MarkerID);
        // true includes inactive children in the search for the indicator's Text.
        Assert.Equal("A", Attached("-4").Object.GetComponentInChildren<Text>(true).text);
        Assert.Equal("B", Attached("-5").Object.GetComponentInChildren<Text>(true).text);
    }

    [Fact]
    public void TriangulatorCoversAConcavePolygonWithItsOwnWinding()
    {
        // An L-shaped hexagon of area 2 × 2 − 1 × 1 = 3, listed counter-clockwise; 4 triangles
        // with positive cross products must cover exactly that area.
        Vector2[] p = { new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 1), new Vector2(1, 1), new Vector2(1, 2), new Vector2(0, 2) };
        int[] t = new Triangulator(p).Triangulate();
        Assert.Equal(12, t.Length);
        float area = 0;
        for (int i = 0; i < t.Length; i += 3)
        {
            // Cross product of two edges from the first corner: twice the signed area, positive
            // when the corners run the same way round as the polygon.
            float a = (p[t[i + 1]].x - p[t[i]].x) * (p[t[i + 2]].y - p[t[i]].y) - (p[t[i + 1]].y - p[t[i]].y) * (p[t[i + 2]].x - p[t[i]].x);
            Assert.True(a > 0);
            area += a / 2;
        }
        Assert.Equal(3, area, 4);
    }

    [Fact]
    public void ObjCreatorMirrorsYAndZAndRewindsFaces()
    {
        // Traced: face 1 2 3 is (0,0,0), (1,0,0), (0,1,0); corners come out in the order a, c, b
        // with y and z swapped, giving (0,0,0), (0,0,1), (1,0,0). The UV of corner c, (0,1),
        // becomes uv[1], and the normal (0,0,1) becomes (0,1,0).
        GameObject go = OBJCreator.CreateFromText(Obj, "AssetInfo", false);
        Mesh m = go.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal("AssetInfo", go.name);
        Assert.NotNull(go.GetComponent<MeshRenderer>());
        Assert.Equal(Enumerable.Range(0, 6).ToArray(), m.triangles);
        Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 0) }, m.vertices.Take(3));
        Assert.Equal(new Vector2(0, 1), m.uv[1]);
        Assert.Equal(new Vector3(0, 1, 0), m.normals[0]);
    }

    [Fact]
    public void ImageLabelShowsItsImageOnceLoadedAndGoesAtTheEnd()
    {
        File.WriteAllBytes(Path.Combine(Dir, "img.png"), new Texture2D(64, 32).EncodeToPNG());
        // The renderer stays off until the image has loaded; the animate keeps the script running
        // for one second, after which the label is removed.
        Script("<imagelabel name=\"Lbl\" image=\"img.png\" target=\"!5\" colour=\"1,0,0\" rect=\"10,20,-10,-20\"/><animate target=\"Lbl\" positionframes=\"1,0,0,0\"/>");
        ScriptAddonAttach.Attachable a = Attached("Lbl");
        Renderer r = a.Object.GetComponent<Renderer>();
        Assert.False(r.enabled);
        Assert.Equal(5, a.MarkerID);
        Near(new Vector3(90, 180, 0), a.RotationOffset);
        Near(new Vector3(0.2f, 0.4f, 1), a.Object.transform.localScale);
        Until(() => r.enabled);
        Assert.Equal(64, r.sharedMaterial.mainTexture.width);
        Assert.Equal(new Color(1, 0, 0, 1), r.sharedMaterial.GetColor("_TintColor"));
        Assert.Equal("Particles/Alpha Blended", r.sharedMaterial.shader.name);
        Until(() => Attached("Lbl") == null);
        Frames(1);
        // The attachable goes first and its object is destroyed a frame later, which == null
        // checks through Unity's overload.
        Assert.True(a.Object == null);
    }

    [Fact]
    public void IndicatorClonesItsPrefabWithTextColourAndScale()
    {
        // The style picks the SmallIndicatorTop prefab; with no offset given the indicator sits at
        // (1,0,0).
        Script("<indicator name=\"Ind\" text=\"VALVE\" colour=\"1,1,0\" scale=\"2\" target=\"!3\" style=\"Small Top 2D\"/>");
        ScriptAddonAttach.Attachable a = Attached("Ind");
        Assert.Equal("SmallIndicatorTop(Clone)", a.Object.name);
        Assert.Equal("VALVE", a.Object.GetComponentInChildren<Text>().text);
        Assert.Equal(new Color(1, 1, 0, 1), a.Object.transform.Find("Foreground").GetComponent<Image>().color);
        Near(new Vector3(2, 2, 2), a.Object.transform.localScale);
        Assert.Equal(3, a.MarkerID);
        Near(new Vector3(1, 0, 0), a.Offset);
    }

    [Fact]
    public void AnimateMovesAndScalesItsAttachableAndHoldsTheBlock()
    {
        // Keyframes are time,x,y,z. Traced at 1/30 s per frame: at 0.5 s the scale is halfway from
        // 1 to 2 and the position still holds (1,0,0); at 1.5 s it is halfway to (1,1,0). block
        // holds back B until the animation is done, so B is missing at 45 frames and present after
        // 62. The missing target Gone is logged without stopping the script.
        Script("<indicator name=\"Ind\"/><animate target=\"Ind\" positionframes=\"1,1,0,0 2,1,1,0\" scaleframes=\"1,2,2,2\"/>" +
            "<animate target=\"Gone\"/><block/><addshape shape=\"cube\" name=\"B\"/><animate target=\"Ind\" rotationframes=\"1,0,90,0\"/>");
        Assert.Contains("Error: Could not find Object: Gone", Log.ToString());
        ScriptAddonAttach.Attachable a = Attached("Ind");
        Frames(15);
        Near(new Vector3(1, 0, 0), a.Offset);
        Near(new Vector3(1.5f, 1.5f, 1.5f), a.ScaleOffset);
        Frames(15);
        Near(new Vector3(2, 2, 2), a.ScaleOffset);
        Frames(15);
        Near(new Vector3(1, 0.5f, 0), a.Offset);
        Assert.Null(GameObject.Find("B"));
        Frames(17);
        Near(new Vector3(1, 1, 0), a.Offset);
        Assert.NotNull(GameObject.Find("B"));
    }

    [Fact]
    public void CullingStepsSwitchTheMarkerToManualCullingUntilCleanup()
    {
        // The culling box goes on marker 1 at offset (0,0,10) with the culling material and marks
        // marker 1 as manually culled until the script's cleanup.
        Script("<cullingbox/><animate target=\"CullingBox\" positionframes=\"1,0,0,10\"/>");
        Frames(1);
        Assert.Null(GameObject.Find("TESTCUBE"));
        ScriptAddonAttach.Attachable a = Attached("CullingBox");
        Assert.Equal(1, a.MarkerID);
        Near(new Vector3(0, 0, 10), a.Offset);
        Near(new Vector3(1.6f, 1.6f, 1.6f), a.Object.transform.localScale);
        Assert.Same(ScriptAddonAttach.Instance.CullingMaterial, a.Object.GetComponent<Renderer>().sharedMaterial);
        Assert.Contains("Scale Offset = 20", Log.ToString());
        Assert.Equal(new[] { 1 }, ScriptAddonAttach.Instance.ManualCulled);
        Until(() => Attached("CullingBox") == null);
        Assert.Empty(ScriptAddonAttach.Instance.ManualCulled);

        // The marker id is set after disableculling has already run, so marker 1 stays in the
        // list; enableculling in a new script then empties it.
        ScriptSystem2 s = Script("<disableculling/><animate target=\"x\"/>");
        s.MarkerID = 4;
        Assert.Equal(new[] { 1 }, ScriptAddonAttach.Instance.ManualCulled);
        Script("<enableculling/>");
        Assert.Empty(ScriptAddonAttach.Instance.ManualCulled);
    }

    [Fact]
    public void BeaconsDuplicatesRulesScaleAndRemoveActOnSceneObjects()
    {
        GameObject pump = GameObject.CreatePrimitive(PrimitiveType.Cube);
        pump.name = "Pump";
        pump.transform.position = new Vector3(3, 0, 0);
        try
        {
            // Traced: the beacon's light keeps Pump's red with alpha 0.1 and follows Pump when it
            // moves; the copy set at 1,2,3 ends at (1,3,2); scale 2 makes WorldScale 0.5; removing
            // Ind works and removing Nope logs a failure. Pump2 outlives the script.
            Script("<addbeacon target=\"Pump\" color=\"1,0,0\"/><duplicateobject target=\"Pump\" name=\"Pump2\" position=\"1,2,3\"/>" +
                "<rulesystem on=\"no\"/><setworldscale scale=\"2\"/><indicator name=\"Ind\"/><remove target=\"Ind\"/><remove target=\"Nope\"/>");
            LightShaft shaft = UnityEngine.Object.FindObjectsOfType<LightShaft>().Single();
            Assert.Same(pump, shaft.TargetObject);
            Assert.Equal(new Color(1, 0, 0, 0.1f), shaft.GetComponent<Light>().color);
            pump.transform.position = new Vector3(3, 1, 0);
            Frames(1);
            Near(pump.transform.position, shaft.transform.position);
            Near(new Vector3(1, 3, 2), GameObject.Find("Pump2").transform.position);
            Assert.False(At("Plant Rules").activeSelf);
            Script("<rulesystem on=\"yes\"/>");
            Assert.True(At("Plant Rules").activeSelf);
            Assert.Equal(0.5f, ScriptAddonAttach.WorldScale);
            Assert.Contains("Ind successfully removed", Log.ToString());
            Assert.Contains("Failed to remove: Nope", Log.ToString());
            Frames(2);
            Assert.NotNull(GameObject.Find("Pump2"));

            Script("<removebeacon target=\"Pump\"/>");
            Frames(1);
            Assert.Contains("Destroying this piece of bacon", Log.ToString());
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<LightShaft>());
        }
        finally
        {
            // WorldScale is static, so it is reset for the tests that follow.
            ScriptAddonAttach.WorldScale = 1;
        }
    }

    [Fact]
    public void FadeToCoversTheScreenAndFadeFromUncoversItNextSkipsAFade()
    {
        // Traced: 15 frames bring the fade halfway; Next jumps it to full black; fadefrom then
        // uncovers it, halfway after 16 frames and hidden after 16 more.
        Script("<fadeto colour=\"0,0,0\"/><fadefrom/>");
        Image fade = At<Image>("Canvas/FadeTo");
        Frames(15);
        Assert.True(fade.gameObject.activeSelf);
        Assert.Equal(0.5f, fade.color.a, 1);
        Run("click Canvas/ScriptUI/Next");
        Assert.Equal(new Color(0, 0, 0, 1), fade.color);
        Frames(16);
        Assert.Equal(0.5f, fade.color.a, 1);
        Frames(16);
        Assert.False(fade.gameObject.activeSelf);
    }

    [Fact]
    public void NextSkipsTheWaitAndCancelStopsTheScriptAfterConfirming()
    {
        Script("<addshape shape=\"cube\" name=\"A\"/><indicator name=\"Ind\"/><animate target=\"Ind\" positionframes=\"10,1,0,0\"/>");
        Frames(1);
        // Next cuts the 10 s wait short, so the script ends and A is cleaned up within two frames.
        Run("click Canvas/ScriptUI/Next");
        Frames(2);
        Assert.Null(GameObject.Find("A"));

        Script("<addshape shape=\"cube\" name=\"A\"/><indicator name=\"Ind\"/><animate target=\"Ind\" positionframes=\"10,1,0,0\"/>");
        Frames(1);
        Run("click Canvas/ScriptUI/Cancel");
        Assert.Equal("Are you sure you wish to cancel?", At<Text>("Canvas/ScriptConfirm/Panel/Heading").text);
        // Cancel only asks; Yes stops the script, removes the attachable and clears the Instance.
        Run("click Canvas/ScriptConfirm/Panel/Yes");
        Frames(1);
        Assert.Null(GameObject.Find("A"));
        Assert.Null(Attached("Ind"));
        Assert.True(ScriptSystem2.Instance == null);
    }

    [Fact]
    public void AStepInsertedWhileTheScriptWaitsRunsNextAndStopEndsTheRun()
    {
        ScriptSystem2 s = Script("<indicator name=\"Ind\"/><animate target=\"Ind\" positionframes=\"1,1,0,0\"/><block/><addshape shape=\"cube\" name=\"B\"/>");
        // The inserted step runs before the blocked B, so Late exists once B does.
        s.InsertStep(new scriptaddshape { Shape = "cube", Name = "Late" });
        Until(() => GameObject.Find("B") != null);
        Assert.NotNull(GameObject.Find("Late"));

        s = Script("<indicator name=\"Ind2\"/><animate target=\"Ind2\" positionframes=\"1,1,1,0\"/><block/><addshape shape=\"cube\" name=\"C\"/>");
        ScriptAddonAttach.Attachable a = Attached("Ind2");
        // After Stop the animation goes no further: 40 frames later the indicator still has its
        // (1,0,0) starting offset and nothing logged an exception.
        s.Stop();
        Frames(40);
        Near(new Vector3(1, 0, 0), a.Offset);
        Assert.False(s.Playing);
        Assert.DoesNotContain("Exception", Log.ToString());
    }

    [Fact]
    public void CancelPanelStopsTheScriptOfTheLostItem()
    {
        Script("<indicator name=\"Ind\"/><animate target=\"Ind\" positionframes=\"10,1,0,0\"/>");
        CancelPanel panel = At<CancelPanel>("Canvas/CancelPanel");
        panel.LostItem = Attached("Ind");
        panel.gameObject.SetActive(true);
        // Cancelling from the panel stops the script that owns the lost item: the panel closes,
        // the attachable goes at once and the script component a frame later.
        Run("click Canvas/CancelPanel/CancelScript");
        Assert.False(panel.gameObject.activeSelf);
        Assert.Null(Attached("Ind"));
        Frames(1);
        Assert.Null(Scene.Core.GetComponent<ScriptSystem2>());
    }

    [Fact]
    public void PanelMinimizesWhileAScriptRunsAndCaptionsHideAfterAHide()
    {
        GameObject info = At("Canvas/InfoParent");
        Script("<indicator name=\"Ind\"/><animate target=\"Ind\" positionframes=\"1,1,0,0\"/>");
        // The info panel hides while a script runs; each Minimize click flips it.
        Frames(2);
        Assert.False(info.activeSelf);
        Run("click Canvas/MinimizeButton");
        Frames(1);
        Assert.True(info.activeSelf);
        Run("click Canvas/MinimizeButton");
        Assert.False(info.activeSelf);

        ScriptSystemNewUI ui = Scene.Core.GetComponent<ScriptSystemNewUI>();
        ui.ShowLittleText("Open the valve");
        ui.ShowBigText("Step 1");
        ui.ShowMedia();
        Assert.Equal("Open the valve", ui.Caption.text);
        Assert.True(ui.ScriptImagePanel.activeSelf);
        // Once the script ends, 20 frames later the captions are cleared, the image panel is
        // hidden and the info panel is back.
        Until(() => Attached("Ind") == null);
        Frames(20);
        Assert.Equal("", ui.Caption.text);
        Assert.Equal("", ui.BigCaption.text);
        Assert.False(ui.ScriptImagePanel.activeSelf);
        Assert.True(info.activeSelf);
    }

    [Fact]
    public void WalkingPressesNextWhenTheScriptWaitsForMovement()
    {
        Script("<indicator name=\"Ind\"/><animate target=\"Ind\" positionframes=\"100,1,0,0\"/>");
        Scene.Core.GetComponent<ScriptSystemNewUI>().WaitForMovement = true;
        for (int i = 0; i < 150 && Attached("Ind") != null; i++)
        {
            // z acceleration alternates between 0 and -1.2 every 8 frames, like steps; the loop
            // stops once Ind is gone or after 150 frames, and waiting for movement and the
            // pedometer are then switched off.
            Input.SetAcceleration(new Vector3(0, 0, i / 8 % 2 == 0 ? 0 : -1.2f));
            Frames(1);
        }
        Assert.Contains("MOVE TRIGGER!", Log.ToString());
        Assert.Null(Attached("Ind"));
        Assert.False(Scene.Core.GetComponent<ScriptSystemNewUI>().WaitForMovement);
        Assert.False(At<Pedometer>("Pedometer").enabled);
    }

    [Fact]
    public void GyroPointsComeFromTheFileAndStepsAndTheOneInViewIsDescribed()
    {
        // Traced: the file's 0,5,0 becomes (0,0,5) and the step's 1,2,3 becomes (3,2,1); the file
        // points come first. Facing one way puts the strip at 0 and describes Tank, 5 m away; the
        // other way moves it to 180 and hides the info image. The step's point goes when the
        // script ends.
        File.WriteAllText(Path.Combine(Dir, "assets", "GyroPoints.xml"), "<points><point name=\"Tank\" description=\"Water\" position=\"0,5,0\"/></points>");
        Build();
        GyroObjects gyro = GyroObjects.Instance;
        Script("<gyroobject name=\"Gate\" description=\"Main gate\" position=\"1,2,3\"/><animate target=\"x\"/>");
        Assert.Equal(new[] { "Tank", "Gate" }, gyro.Objects.Select(v => v.Name));
        Assert.Equal(new Vector3(0, 0, 5), gyro.Objects[0].Position);
        Assert.Equal(new Vector3(3, 2, 1), gyro.Objects[1].Position);
        RectTransform strip = (RectTransform)At("Canvas/Compass/Strip").transform;
        Run("attitude 0 -90 0");
        Frames(40);
        Assert.Equal(0, strip.anchoredPosition.x, 1);
        Assert.Equal("<b>Tank</b> ( <i>5 m</i> )\r\n\r\nWater", gyro.InfoText.text);
        Run("attitude 0 90 0");
        Frames(40);
        Assert.Equal(180, strip.anchoredPosition.x, 1);
        Assert.False(gyro.InfoImage.gameObject.activeSelf);
        Until(() => gyro.Objects.Count == 1);
    }

    [Fact]
    public void GyroPointsReadDotDecimalsInAnyLocaleAndAGyroViewSetsUpOnceWithOrWithoutANotice()
    {
        // Build runs under de-DE, so 2.5 must still read as 2.5. The copy made with no NoGyroUI
        // and an offset of (1,0,0) ends with (0,0,-1) and shows the compass; disabling it hides
        // the compass again.
        File.WriteAllText(Path.Combine(Dir, "assets", "GyroPoints.xml"), "<points><marker orientation=\"90\"/><point name=\"Tank\" position=\"0,2.5,0\"/></points>");
        CultureInfo culture = CultureInfo.CurrentCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try { Build(); } finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        Assert.Equal(new Vector3(0, 0, 2.5f), GyroObjects.Instance.Objects[0].Position);

        GameObject go = At("Gyro");
        go.SetActive(false);
        go.GetComponent<GyroObjects>().NoGyroUI = null;
        go.GetComponent<GyroObjects>().PositionOffset = new Vector3(1, 0, 0);
        GameObject copy = UnityEngine.Object.Instantiate(go);
        copy.SetActive(true);
        Frames(2);
        Near(new Vector3(0, 0, -1), copy.GetComponent<GyroObjects>().PositionOffset);
        Assert.True(At("Canvas/Compass").activeSelf);
        copy.SetActive(false);
        Assert.False(At("Canvas/Compass").activeSelf);
    }

    [Fact]
    public void AStepsDecimalsReadTheSameInAnyLocale()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // Under de-DE, 2.5 still reads as 2.5, and WorldScale becomes 1 / 2.5 = 0.4.
            Script("<setworldscale scale=\"2.5\"/>");
            Assert.Equal(0.4f, ScriptAddonAttach.WorldScale);
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
            ScriptAddonAttach.WorldScale = 1;
        }
    }

    [Fact]
    public void AGyroPointStepShowsTheHiddenGyroView()
    {
        GameObject go = At("Gyro");
        go.SetActive(false);
        // With the gyro object inactive and no Instance, a gyroobject step must bring the gyro
        // view back and add its point last.
        GyroObjects.Instance = null;
        Script("<gyroobject name=\"Gate\" position=\"1,2,3\"/><animate target=\"x\"/>");
        Assert.True(go.activeSelf);
        Assert.Equal("Gate", GyroObjects.Instance.Objects.Last().Name);
    }

    [Fact]
    public void WithoutAGyroscopeTheNoGyroPanelShows()
    {
        // --no-gyro shows the no-gyro panel instead of the compass and leaves GyroObjects
        // disabled.
        Build("--no-gyro");
        Assert.True(At("Canvas/NoGyro").activeSelf);
        Assert.False(At("Canvas/Compass").activeSelf);
        Assert.False(At<GyroObjects>("Gyro").enabled);
    }

    [Fact]
    public void EffectLabelFollowsItsTargetAndHidesWithIt()
    {
        GameObject pump = GameObject.CreatePrimitive(PrimitiveType.Cube);
        GameObject label = new GameObject("Label");
        label.AddComponent<Canvas>();
        EffectHandler e = label.AddComponent<EffectHandler>();
        e.TrackTarget = pump;
        e.Name = "";
        e.LocalOffset = new Vector3(0, 1, 0);
        // The label follows its target plus LocalOffset, (2,0,0) + (0,1,0), and its canvas turns
        // off once the target's renderer does.
        e.Initialize();
        pump.transform.position = new Vector3(2, 0, 0);
        Frames(2);
        Near(new Vector3(2, 1, 0), label.transform.position);
        Assert.Equal(-2, label.GetComponent<Identity>().ARDIID);
        pump.GetComponent<MeshRenderer>().enabled = false;
        Frames(1);
        Assert.False(label.GetComponent<Canvas>().enabled);
    }

    [Fact]
    public void RayPointLightsTheSequenceItHitsUntilTheDelayRunsOut()
    {
        GameObject point = new GameObject("Point");
        point.AddComponent<RCPoint>().BasePoint = new GameObject("Base");
        // The point stays at the origin, so the cube at (0,0,5) lies between it and the base at
        // (0,0,10) and its light turns on.
        point.GetComponent<RCPoint>().BasePoint.transform.position = new Vector3(0, 0, 10);
        GameObject valve = GameObject.CreatePrimitive(PrimitiveType.Cube);
        valve.transform.position = new Vector3(0, 0, 5);
        EE_Sequence seq = valve.AddComponent<EE_Sequence>();
        seq.LightIndicator = new GameObject("Light");
        seq.LightIndicator.SetActive(false);
        Frames(2);
        Assert.True(seq.LightIndicator.activeSelf);
        valve.transform.position = new Vector3(0, 5, 0);
        // Moved off that line, the light stays on through 80 frames (about 2.7 s) and is off by
        // 100 (about 3.3 s).
        Frames(80);
        Assert.True(seq.LightIndicator.activeSelf);
        Frames(20);
        Assert.False(seq.LightIndicator.activeSelf);
    }
}
