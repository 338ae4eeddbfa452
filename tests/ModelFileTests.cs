/*
 * Checks the PLY importer and the OBJ reader on small hand-written inputs. Ply is a unit square of
 * two triangles, read from a streaming-assets file or from a byte buffer; further cases cover
 * header and face errors and dotted decimals under a comma-decimal culture. The OBJ cases trace
 * vertices, UVs, normals, faces with and without slashes or negative indices, named objects,
 * one-face anchors, Y mirroring and face normals. In swaps the thread culture for one call and
 * always restores it.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class ModelFileTests : SceneTest
{
    /// <summary>
    /// Corners (0,0,0), (1,0,0), (1,1,0) and (0,1,0) with faces 0 1 2 and 0 2 3, a unit square in
    /// the z = 0 plane.
    /// </summary>
    const string Ply = "ply\nformat ascii 1.0\ncomment made by hand\nelement vertex 4\nproperty float x\nproperty float y\nproperty float z\n" +
        "element face 2\nproperty list uchar int vertex_indices\nend_header\n0 0 0\n1 0 0\n1 1 0\n0 1 0\n3 0 1 2\n3 0 2 3\n";

    [Fact]
    public void PlyFileBecomesAMeshOnTheImporter()
    {
        File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "square.ply"), Ply);
        // Read from a file, the mesh keeps the four shared vertices and the face indices as
        // written.
        Run("call Model importPLY.generateMesh square square.ply");
        Mesh mesh = At<MeshFilter>("Model").sharedMesh;
        Assert.Equal(4, mesh.vertexCount);
        Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, mesh.triangles);
        Assert.Equal(new Vector3(1, 1, 0), mesh.vertices[2]);
    }

    [Fact]
    public void PlyBufferBecomesChunkObjectsUnderTheImporter()
    {
        // From a buffer the vertices are unshared: 2 faces × 3 = 6 vertices indexed 0 to 5, and
        // vertex 5, the third corner of face 0 2 3, is (0,1,0).
        GameObject chunk = importPLY.GetMesh(Encoding.ASCII.GetBytes(Ply));
        Assert.Same(At("Model").transform, chunk.transform.parent);
        Assert.Equal("defaultMesh6", chunk.name);
        Mesh mesh = chunk.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(6, mesh.vertexCount);
        Assert.Equal(Enumerable.Range(0, 6).ToArray(), mesh.triangles);
        Assert.Equal(new Vector3(0, 1, 0), mesh.vertices[5]);
    }

    /// <summary>
    /// Each case fails at a different stage: the first word, the ascii format, a vertex count given
    /// by a comment rather than an element line, and a face with four corners.
    /// </summary>
    [Theory]
    [InlineData("obj\nformat ascii 1.0\n", "not of proper ply format")]
    [InlineData("ply\nformat binary_little_endian 1.0\n", "not of proper ascii format")]
    [InlineData("ply\nformat ascii 1.0\ncomment\ncomment vertex 4\n", "num vertices not found")]
    [InlineData("ply\nformat ascii 1.0\ncomment\nelement vertex 1\nproperty float x\nproperty float y\nproperty float z\nelement face 1\nproperty list uchar int vertex_indices\nend_header\n0 0 0\n4 0 0 0 0\n", "Polygon found is not a tri")]
    public void PlyHeaderAndFaceErrorsStopTheImport(string text, string error)
    {
        // A failed import returns false, logs why, and leaves no child objects under Model.
        Assert.False(importPLY.Instance.generateMeshSeparate(importPLY.Instance.threshold, Encoding.ASCII.GetBytes(text)));
        Assert.Contains(error, Log.ToString());
        Assert.Equal(0, At("Model").transform.childCount);
    }

    // Runs the work in a culture ("" for the current one), then restores the current one.
    static T In<T>(string culture, System.Func<T> work)
    {
        CultureInfo was = Thread.CurrentThread.CurrentCulture;
        if (culture != "") Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
        // finally puts the old culture back even when the work throws.
        try { return work(); } finally { Thread.CurrentThread.CurrentCulture = was; }
    }

    [Theory]
    [InlineData("buffer", "")]
    [InlineData("buffer", "de-DE")]
    [InlineData("file", "de-DE")]
    [InlineData("chunks", "de-DE")]
    public void PlyGivesDecimalPositionsAndSAndTAsUAndV(string how, string culture)
    {
        // s and t become the UVs; de-DE writes decimals with a comma, so these dotted values show
        // the parsing does not follow the current culture. Vertex 1 must read as (1.5,0,0) and
        // uv[0] as (0.25,0.75).
        string ply = "ply\nformat ascii 1.0\ncomment uv\nelement vertex 3\nproperty float x\nproperty float y\nproperty float z\nproperty float s\nproperty float t\n" +
            "element face 1\nproperty list uchar int vertex_indices\nend_header\n0.5 0 0 0.25 0.75\n1.5 0 0 1 0.75\n0.5 1 0 0.25 0\n3 0 1 2\n";
        File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "uv.ply"), ply);
        // how picks the loader; both generate calls return bool, and a false one leaves mesh null
        // so the asserts below fail.
        Mesh mesh = In(culture, () =>
            how == "buffer" ? importPLY.GetMesh(Encoding.ASCII.GetBytes(ply)).GetComponent<MeshFilter>().sharedMesh
            : how == "file" && importPLY.Instance.generateMesh("uv", "uv.ply") ? At<MeshFilter>("Model").sharedMesh
            : importPLY.Instance.generateMeshSeparate("uv", "uv.ply", 3) ? importPLY.Instance.obj.GetComponent<MeshFilter>().sharedMesh : null);
        Assert.Equal(new Vector3(1.5f, 0, 0), mesh.vertices[1]);
        Assert.Equal(new Vector2(0.25f, 0.75f), mesh.uv[0]);
    }

    [Fact]
    public void ObjFileGivesVerticesNormalsUvsFacesAndObjects()
    {
        string path = Path.Combine(Dir, "box.obj");
        // Traced: three vertices before o Lid and one after make 4; the vertices before any o line
        // go to an object named Base, and Lid starts at vertex index 3. vt 1 1 0.5 keeps 0.5 as w.
        // The quad line -4 -3 -1 2 over 4 vertices resolves to 1 2 4 2 and is fanned into 1 2 4
        // and 1 4 2, so the four f lines give 5 faces. Index slots left out of a corner read as 0.
        File.WriteAllText(path, "# test\nv 0 0 0\nv 1 0 0\nv 1 1 0\nvt 0 0\nvt 1 1 0.5\nvn 0 0 1\nf 1 2 3\nf 1/1 2/2 3/1\no Lid\nv 0 1 0\nf 1//1 3//1 4//1\nf -4/1/1 -3/2/1 -1/1/1 2/2/1\n");
        OBJFile obj = OBJFile.Load(path);
        Assert.Equal(4, obj.Verticies.Count);
        Assert.Single(obj.Normals);
        Assert.Equal(0.5f, obj.UVs[1].w);
        Assert.Equal(new[] { "Base", "Lid" }, obj.Objects.Select(o => o.Name));
        Assert.Equal(3, obj.Objects[1].StartingVert);
        Assert.Equal(5, obj.Faces.Count);
        OBJFile.Face plain = obj.Faces[0], withUv = obj.Faces[1], withNormal = obj.Faces[2], negative = obj.Faces[3], rest = obj.Faces[4];
        Assert.Equal(new[] { 1, 2, 3, 0, 0 }, new[] { plain.a, plain.b, plain.c, plain.auv, plain.anm });
        Assert.Equal(new[] { 3, 1, 0 }, new[] { withUv.c, withUv.cuv, withUv.cnm });
        Assert.Equal(new[] { 3, 0, 1 }, new[] { withNormal.b, withNormal.buv, withNormal.bnm });
        Assert.Equal(new[] { 1, 2, 4, 1 }, new[] { negative.a, negative.b, negative.c, negative.ObjectID });
        Assert.Equal(new[] { 1, 4, 2 }, new[] { rest.a, rest.b, rest.c });
    }

    // A marker with and without normals, followed by another object or last.
    [Theory]
    [InlineData("vn 0 0 1\nf 1//1 2//1 3//1\no Body\nv 0 0 1\r\n")]
    [InlineData("f 1 2 3\no Body\nv 0 0 1\n")]
    [InlineData("vn 0 0 1\nf 1//1 2//1 3//1\n")]
    [InlineData("f 1 2 3")]
    public void ObjObjectWithOneFaceBecomesAnAnchor(string rest)
    {
        OBJFile obj = new OBJFile();
        // The triangle is (0,0,0), (3,0,0), (0,3,0): the anchor sits at x = 1, its radius is
        // sqrt(18), the length of the edge from (3,0,0) to (0,3,0), and it has a direction only
        // when a normal was given. The face becomes the anchor and does not stay in Faces.
        obj.LoadFromText("o Marker\nv 0 0 0\nv 3 0 0\nv 0 3 0\n" + rest);
        OBJFile.Anchor anchor = obj.Anchors.Single();
        Assert.Equal("Marker", anchor.Name);
        Assert.Equal(1, anchor.Position.x);
        Assert.Equal(Mathf.Sqrt(18), anchor.Radius, 4);
        Assert.Equal(rest.StartsWith("vn"), anchor.Direction != null);
        Assert.Empty(obj.Faces);
    }

    // The vertices (x,y,z) and triangles (a,b,c) read, each list joined by spaces.
    [Theory]
    [InlineData("v  1 2 3\nv  4  5 6\nv 7 8 9\nf  1 2  3\n", "", "1,2,3 4,5,6 7,8,9", "1,2,3")]
    [InlineData("v 0.5 -1.25 2\nv 1 0 0\nv 0 1 0\nf 1 2 3", "de-DE", "0.5,-1.25,2 1,0,0 0,1,0", "1,2,3")]
    [InlineData("v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nv 0 0 1\nf 1 2 3 4 5\n", "", "0,0,0 1,0,0 1,1,0 0,1,0 0,0,1", "1,2,3 1,3,4 1,4,5")]
    public void ObjLinesGiveVerticesAndTriangles(string text, string culture, string vertices, string faces)
    {
        OBJFile obj = In(culture, () => { OBJFile o = new OBJFile(); o.LoadFromText(text); return o; });
        // Values are written with the invariant culture so the expected strings do not depend on
        // the culture of the machine running them.
        Assert.Equal(vertices, string.Join(" ", obj.Verticies.Select(v => v.x.ToString(CultureInfo.InvariantCulture) + "," + v.y.ToString(CultureInfo.InvariantCulture) + "," + v.z.ToString(CultureInfo.InvariantCulture))));
        Assert.Equal(faces, string.Join(" ", obj.Faces.Select(f => f.a + "," + f.b + "," + f.c)));
    }

    [Fact]
    public void ObjYAxisMirrorsAndFaceNormalsUseTheFacesCorners()
    {
        OBJFile obj = new OBJFile();
        obj.LoadFromText("v 0 0 0\nv 1 4 0\nv 0 1 0\nf 1 2 3");
        obj.Faces[0].CalculateFaceNormal(obj);
        Assert.Equal(new Vector3(0, -1, 0), obj.Faces[0].FaceNormal);
        // The y values 0, 4 and 1 become 4, 0 and 3.
        obj.InvertYAxis();
        Assert.Equal(new[] { 4f, 0, 3 }, obj.Verticies.Select(v => v.y));
    }
}
