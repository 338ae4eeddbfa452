using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a mesh object from OBJ text read by OBJFile.
/// </summary>
public static class OBJCreator
{
    /// <summary>
    /// One mesh for all faces, each corner its own vertex so that UVs and normals stay per face.
    /// OBJFile's y/z swap mirrors the model, so each face is wound the other way round.
    /// </summary>
    public static GameObject CreateFromText(string Text, string Name, bool AddCollider)
    {
        OBJFile OBJ = new OBJFile();
        OBJ.LoadFromText(Text);

        List<Vector3> Verts = new List<Vector3>();
        List<Vector3> Normals = new List<Vector3>();
        List<Vector2> UVs = new List<Vector2>();
        List<Color> Colours = new List<Color>();
        List<int> Tris = new List<int>();
        bool AllNormals = true;
        foreach (OBJFile.Face F in OBJ.Faces)
        {
            int[,] Corners = { { F.a, F.auv, F.anm }, { F.c, F.cuv, F.cnm }, { F.b, F.buv, F.bnm } };
            for (int i = 0; i < 3; i++)
            {
                Tris.Add(Verts.Count);
                Verts.Add(OBJ.Verticies[Corners[i, 0] - 1].ToVec3());
                OBJFile.UV U = Corners[i, 1] > 0 ? OBJ.UVs[Corners[i, 1] - 1] : null;
                UVs.Add(U == null ? Vector2.zero : new Vector2(U.u, U.v));
                AllNormals &= Corners[i, 2] > 0;
                Normals.Add(Corners[i, 2] > 0 ? OBJ.Normals[Corners[i, 2] - 1].ToVec3() : Vector3.zero);
                Colours.Add(new Color(F.cr / 255f, F.cg / 255f, F.cb / 255f));
            }
        }

        Mesh M = new Mesh();
        M.name = Name;
        M.SetVertices(Verts);
        M.SetUVs(0, UVs);
        M.SetTriangles(Tris, 0);
        if (OBJ.UsesColours)
            M.SetColors(Colours);
        if (AllNormals)
            M.SetNormals(Normals);
        else
            M.RecalculateNormals();
        M.RecalculateBounds();

        GameObject GO = new GameObject(Name);
        GO.AddComponent<MeshFilter>().mesh = M;
        GO.AddComponent<MeshRenderer>();
        if (AddCollider)
            GO.AddComponent<MeshCollider>();
        return GO;
    }
}
