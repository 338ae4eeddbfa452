/*
 * Parses ASCII PLY text, either from a byte buffer or from a file in the streaming assets folder,
 * into Unity meshes. Each loader reads a fixed header layout by position: a line containing "ply",
 * a line containing "ascii", one skipped line, the vertex element and its property lines, the face
 * element, one more line, then end_header. It then reads one row per vertex and one triangle row
 * per face. generateMesh places everything in one mesh on this object's own filter, while both
 * generateMeshSeparate variants cut the triangle index list into chunks and create one child
 * GameObject per chunk. Start must run first, because it sets the static Instance used by GetMesh
 * and the mf and mr fields used by generateMesh.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System;
using System.Globalization;

/// <summary>
/// Imports ascii PLY data (from streaming assets or a memory buffer) and builds Unity meshes from it
/// </summary>

public class importPLY : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start; when several importers start, the last one to run Start is the one
    /// GetMesh uses.
    /// </summary>
    public static importPLY Instance;
    /// <summary>
    /// Only generateMesh writes to this and mr; the split builders give each chunk its own filter
    /// and renderer instead.
    /// </summary>
    private MeshFilter mf;
    private MeshRenderer mr;
    /// <summary>
    /// Applied to the renderer of every mesh built here, both this object's own mesh and each
    /// chunk.
    /// </summary>
    public Material mat;
    /// <summary>
    /// Replaced for every chunk, so after a split build it holds the last chunk created. GetMesh
    /// returns it.
    /// </summary>
    public GameObject obj;

    /// <summary>
    /// Names the single mesh in generateMesh and is the prefix of every chunk GameObject's name.
    /// </summary>
    public string meshName = "defaultMesh";
    /// <summary>
    /// The file-based builders resolve this relative to Application.streamingAssetsPath; the buffer
    /// builder does not read it.
    /// </summary>
    public string fileName = "spheres.ply";
    /// <summary>
    /// Maximum number of triangle indices, and therefore duplicated vertices, per chunk when
    /// GetMesh is used. 64998 is 3 × 21666, so it passes the multiple-of-3 check and stays below
    /// 65535, the vertex limit of Unity's default 16-bit mesh index format.
    /// </summary>
    public int threshold = 64998;

    // Start is called before the first frame update
    void Start()
    {
        Instance = this;
        mf = GetComponent<MeshFilter>();
        mr = GetComponent<MeshRenderer>();

        // Existing components are reused and missing ones are added, so generateMesh always has a
        // filter and renderer to fill.
        if (mf == null)
            mf = gameObject.AddComponent<MeshFilter>();
        if (mr == null)
            mr = gameObject.AddComponent<MeshRenderer>();
    }

    /// <summary>
    /// Builds meshes from a PLY buffer and returns the last generated game object
    /// </summary>
    public static GameObject GetMesh(byte[] buffer)
    {
        // The success flag is discarded. On a failed parse no chunk is created, and the returned
        // obj is whatever it held before, possibly null. Instance is only set in Start, so this
        // needs a started importer.
        Instance.generateMeshSeparate(Instance.threshold, buffer);
        return Instance.obj;
    }

    /// <summary>
    /// Basic helper for setting the mesh and file name before separating a mesh
    /// </summary>
    public bool generateMeshSeparate(string name, string fname, int separation)
    {
        // These fields keep the new values after the call, so later parameterless calls reuse
        // them.
        meshName = name;
        fileName = fname;
        return generateMeshSeparate(separation);
    }

    /// <summary>
    /// Basic helper for setting the mesh and file name before generating a mesh
    /// </summary>
    public bool generateMesh(string name, string fname)
    {
        meshName = name;
        fileName = fname;
        return generateMesh();
    }

    /// <summary>
    /// Basic helper for  getting components to make a GameObject mesh
    /// </summary>
    public bool generateMesh(string name)
    {
        // fileName keeps its current value, either the default or the last one set by another
        // overload.
        meshName = name;
        return generateMesh();
    }

    /// <summary>
    /// Generate a list of game object meshes from a PLY memory buffer, split by a vertex threshold
    /// </summary>
    public bool generateMeshSeparate(int threshold, byte[] MemBuffer)
    {
        // Threshold must be divisible by 3 so no triangle is split
        if (threshold % 3 != 0)
        {
            // Each triangle contributes three consecutive entries to the index list, so chunk
            // boundaries at multiples of 3 never cut one. For example, 65000 % 3 = 2 is rejected
            // and 64998 % 3 = 0 passes.
            UnityEngine.Debug.Log("Error: Vertex separation threshold must be a multiple of 3");
            return false;
        }

        // These flags are set while the header is parsed. They decide which per-vertex lists get
        // filled and which mesh channels are set later.
        bool normalsActive = false;
        bool uvActive      = false;
        bool colorActive   = false;

        Mesh tempMesh = new Mesh();
        tempMesh.name = meshName;

        int numVertices = 0;
        List<UnityEngine.Vector3> vertices = new List<UnityEngine.Vector3>();
        List<UnityEngine.Vector3> normals = new List<UnityEngine.Vector3>();
        List<UnityEngine.Vector2> uvCoords = new List<UnityEngine.Vector2>();
        List<UnityEngine.Color> colors = new List<UnityEngine.Color>(); //Vertex colors
        int numTris = 0;

        // Triangles are a list of vertices grouped by order
        List<int> tris = new List<int>();

        // Properties tell what attribute belongs to what order within the vertex [example: x -> 0; y -> 1; z -> 2]
        List<Property> properties = new List<Property>();

        // Lines are split on single spaces only, so a doubled or trailing space produces an empty
        // token. On a vertex row that extra token breaks the token-count check.
        string whitespaceChar = " ";
        string bufferstring;

        MemoryStream readPlyMemStream = new MemoryStream(MemBuffer);
        StreamReader readPlyFile = new StreamReader(readPlyMemStream);

        bufferstring = readPlyFile.ReadLine();

        if (!bufferstring.Contains("ply"))
        {
            UnityEngine.Debug.Log("Error: File is not of proper ply format");
            return false;
        }
        UnityEngine.Debug.Log("File is proper ply format");

        bufferstring = readPlyFile.ReadLine();

        if (!bufferstring.Contains("ascii"))
        {
            UnityEngine.Debug.Log("Error: File is not of proper ascii format");
            return false;
        }
        UnityEngine.Debug.Log("File is proper ascii format");

        bufferstring = readPlyFile.ReadLine();

        UnityEngine.Debug.Log("Skpping - " + bufferstring);

        bufferstring = readPlyFile.ReadLine();
        // Expects "element <name> <count>", with token 2 as the count; for example, "element
        // vertex 8" gives numVertices = 8. The element name itself is not checked, and a
        // non-numeric count makes int.Parse throw.
        string[] readValues = bufferstring.Split(whitespaceChar.ToCharArray());
        if (readValues[0] == "element")
        {
            numVertices = int.Parse(readValues[2]);
            UnityEngine.Debug.Log(numVertices + " vertices found");
        }
        else
        {
            UnityEngine.Debug.Log("Error: num vertices not found");
            return false;
        }

        // Check whether there are normals, uv's, or color information in the buffer
        while ((bufferstring = readPlyFile.ReadLine()).Contains("property"))
        {
            readValues = bufferstring.Split(whitespaceChar.ToCharArray());

            if (readValues[0] == "property")
            {
                if (!normalsActive)
                {
                    // These are substring tests on the name token, and one hit sets the flag for
                    // the whole file.
                    if (readValues[2].Contains("nx") || readValues[2].Contains("ny") || readValues[2].Contains("nz"))
                    {
                        normalsActive = true;
                        UnityEngine.Debug.Log("Normals property found, setting normals to true");
                    }
                }

                if (!uvActive)
                {
                    // This matches any property name containing an s or a t, not only the exact
                    // names s and t.
                    if (readValues[2].Contains("s") || readValues[2].Contains("t"))
                    {
                        UnityEngine.Debug.Log("UV property found, setting uvs to true");
                        uvActive = true;
                    }
                }

                if (!colorActive)
                {
                    if (readValues[2].Contains("red") || readValues[2].Contains("green") || readValues[2].Contains("blue") || readValues[2].Contains("alpha"))
                    {
                        UnityEngine.Debug.Log("Color property found, setting colors to true");
                        colorActive = true;
                    }
                }

                // A property's position in this list is its column position in every vertex row.
                // For example, the header order "x y z nx ny nz red green blue" puts red at index
                // 6. Names or types that toCoordinate does not recognise still get an entry, which
                // keeps later columns aligned.
                properties.Add(toCoordinate(readValues[1], readValues[2]));
            }
            else
            {
                UnityEngine.Debug.Log("Error: File does not have the appropriate properties");
                return false;
            }
        }

        // bufferstring still holds the line that ended the property loop; it must read "element
        // <name> <count>", and the count becomes numTris.
        readValues = bufferstring.Split(whitespaceChar.ToCharArray());

        if (readValues[0] == "element")
        {
            numTris = int.Parse(readValues[2]);
            UnityEngine.Debug.Log(numTris + " tris found");
        }
        else
        {
            UnityEngine.Debug.Log("Error: num of tri's not found");
            return false;
        }

        // The end_header line follows the line after the num_tri element
        bufferstring = readPlyFile.ReadLine();
        // The line between the face element and end_header is read and ignored. A face element
        // followed by more than one property line therefore fails this check.
        bufferstring = readPlyFile.ReadLine();
        if (!bufferstring.Contains("end_header"))
        {
            UnityEngine.Debug.Log("End header not found on correct line, something went wrong here");
            return false;
        }

        // Read vertices, normals, uvcoords, and colors in the declared property order
        for (int i = 0; i < numVertices; i++)
        {
            // Defaults are reset for each row. Missing columns leave the position, normal and UV
            // at zero and the colour at Color.black, whose alpha is 1, so a file without an alpha
            // column yields opaque colours.
            UnityEngine.Vector3 tempVertex = UnityEngine.Vector3.zero;
            UnityEngine.Vector3 tempNormal = UnityEngine.Vector3.zero;
            UnityEngine.Vector2 tempUV = UnityEngine.Vector2.zero;
            UnityEngine.Color tempCol = UnityEngine.Color.black;

            bufferstring = readPlyFile.ReadLine();
            readValues = bufferstring.Split(whitespaceChar.ToCharArray());

            // A row needs exactly one token per declared property, so nine properties need nine
            // tokens. Here i is the vertex row index.
            if (readValues.Length != properties.Count)
            {
                UnityEngine.Debug.Log("Error: string length of polygon " + i + " is incorrect, please investigate source file");
                return false;
            }

            for (int j = 0; j < properties.Count; j++)
            {
                // Columns whose type became unknown are skipped without parsing. A known name
                // under the other type, such as a float "red", is parsed but matches no inner
                // case, so its value is dropped.
                switch (properties[j].propType)
                {
                    case propertyType.Float:
                        {
                            // InvariantCulture makes '.' the decimal separator whatever the system
                            // locale is.
                            float tempvalue = float.Parse(readValues[j], CultureInfo.InvariantCulture);
                            switch (properties[j].prop)
                            {
                                case property.x:
                                    tempVertex.x = tempvalue;
                                    break;
                                case property.y:
                                    tempVertex.y = tempvalue;
                                    break;
                                case property.z:
                                    tempVertex.z = tempvalue;
                                    break;

                                case property.nx:
                                    tempNormal.x = tempvalue;
                                    break;
                                case property.ny:
                                    tempNormal.y = tempvalue;
                                    break;
                                case property.nz:
                                    tempNormal.z = tempvalue;
                                    break;

                                // The s value is the UV x component and t is y.
                                case property.s:
                                    tempUV.x = tempvalue;
                                    break;
                                case property.t:
                                    tempUV.y = tempvalue;
                                    break;
                            }
                            break;
                        }
                    case propertyType.Uchar:
                        {
                            // Byte channels are scaled to Unity's 0–1 colour range: 255 becomes 1,
                            // 128 about 0.502, and 0 stays 0.
                            float tempvalue = float.Parse(readValues[j]);
                            switch (properties[j].prop)
                            {
                                case property.r:
                                    tempCol.r = tempvalue / 255f;
                                    break;
                                case property.g:
                                    tempCol.g = tempvalue / 255f;
                                    break;
                                case property.b:
                                    tempCol.b = tempvalue / 255f;
                                    break;
                                case property.a:
                                    tempCol.a = tempvalue / 255f;
                                    break;
                            }
                            break;
                        }
                }
            }

            // Only active channels are appended, so each filled list stays index-aligned with
            // vertices and a face index can address all of them.
            if (uvActive)
                uvCoords.Add(tempUV);
            if (normalsActive)
                normals.Add(tempNormal);
            if (colorActive)
                colors.Add(tempCol);

            vertices.Add(tempVertex);
        }

        // Read the triangle index list
        for (int i = 0; i < numTris; i++)
        {
            // Each line must start with 3, any other polygon fails
            bufferstring = readPlyFile.ReadLine();
            readValues = bufferstring.Split(whitespaceChar.ToCharArray());
            // Only the first token is checked. Tokens 1 to 3 are indices into vertices, and any
            // tokens after them are ignored; for example, "3 0 1 2" appends 0, 1 and 2.
            if (readValues[0] != "3")
            {
                UnityEngine.Debug.Log("Error: Polygon found is not a tri");
                return false;
            }

            // Indices are not range-checked here. An index at or beyond the vertex count throws
            // later, when the chunk loop reads vertices at that position.
            tris.Add(Int32.Parse(readValues[1]));
            tris.Add(Int32.Parse(readValues[2]));
            tris.Add(Int32.Parse(readValues[3]));
        }

        // All data is in memory from here on, and chunking works only on the lists.
        readPlyFile.Close();

        // This is the offset in tris where the next chunk starts. Each pass advances it by the
        // number of indices that chunk took.
        int startVertex = 0;

        List<UnityEngine.Vector3> partialVertices   = new List<UnityEngine.Vector3>();
        List<UnityEngine.Vector3> partialNormals    = new List<UnityEngine.Vector3>();
        List<UnityEngine.Vector2> partialUVs        = new List<UnityEngine.Vector2>();
        List<UnityEngine.Color>   partialColors     = new List<UnityEngine.Color>();
        List<int>                 partialTris       = new List<int>();
        List<UnityEngine.Vector3> missingVertices = new List<UnityEngine.Vector3>();

        // Split the index list into chunks of at most threshold vertices
        while (startVertex < tris.Count)
        {
            // Example: 150000 indices with threshold 64998 give three chunks of 64998, 64998 and
            // 20004 indices. The loop ends once startVertex reaches tris.Count, and an empty face
            // list creates no chunk at all.
            Mesh newMesh = new Mesh();

            int subloop = 0;

            // The loop stops at threshold or when tris runs out, whichever comes first. After it,
            // subloop holds the chunk's size.
            for (; subloop < threshold; subloop++)
            {
                if (subloop + startVertex >= tris.Count)
                    break;

                // Each index entry gets its own copy of the vertex, so vertices shared between
                // triangles are duplicated. The chunk's triangle list is then just 0, 1, 2, …, and
                // each chunk stands alone without reference to the others.
                partialVertices.Add(vertices[tris[startVertex + subloop]]);
                partialTris.Add(subloop);
                if (normalsActive)
                    partialNormals.Add(normals[tris[startVertex + subloop]]);
                if (uvActive)
                    partialUVs.Add(uvCoords[tris[startVertex + subloop]]);
                if (colorActive)
                    partialColors.Add(colors[tris[startVertex + subloop]]);
            }

            foreach (UnityEngine.Vector3 i in missingVertices)
                partialVertices.Add(i);

            // Create a game object holding this chunk
            obj = new GameObject();
            MeshFilter chunkFilter = obj.AddComponent<MeshFilter>();
            MeshRenderer chunkRenderer = obj.AddComponent<MeshRenderer>();

            // Vertices must be set before triangles, because Unity checks triangle indices against
            // the mesh's current vertex count.
            newMesh.SetVertices(partialVertices);
            newMesh.SetTriangles(partialTris, 0);
            if (normalsActive)
                newMesh.SetNormals(partialNormals);
            if (uvActive)
                newMesh.SetUVs(0, partialUVs);
            if (colorActive)
                newMesh.SetColors(partialColors);

            // Bounds come from the new vertices. Normals are computed only when the file supplied
            // none, so normals read from the file are kept.
            newMesh.RecalculateBounds();
            if (!normalsActive)
                newMesh.RecalculateNormals();
            newMesh.RecalculateTangents();

            // Chunks are children of this importer, placed at its origin
            obj.transform.parent = transform;
            // Chunks share this importer's origin, so their vertex coordinates are interpreted in
            // its local space.
            obj.transform.localPosition = UnityEngine.Vector3.zero;

            // startVertex is advanced before naming, so each chunk's name ends with the end offset
            // of its indices. With 150000 indices and threshold 64998, the names end in 64998,
            // 129996 and 150000.
            startVertex += subloop;

            obj.name = meshName + startVertex.ToString();

            // sharedMesh hands the new mesh to the filter directly, so no per-renderer copy is
            // made here.
            chunkFilter.sharedMesh = newMesh;
            chunkRenderer.material = mat;

            // The lists are reused for the next chunk; clearing them restarts its local triangle
            // numbering at 0. The mesh keeps its own data after the Set calls.
            partialVertices.Clear();
            partialNormals.Clear();
            partialTris.Clear();
            partialUVs.Clear();
            partialColors.Clear();
            missingVertices.Clear();
        }

        // Returns true even when the face count is zero, in which case no GameObject is created.
        return true;
    }

    /// <summary>
    /// Generate a list of game object meshes from the PLY file in streaming assets, split by a vertex threshold
    /// </summary>
    public bool generateMeshSeparate(int threshold)
    {
        // Threshold must be divisible by 3 so no triangle is split
        if (threshold % 3 != 0)
        {
            // The same multiple-of-3 rule as the buffer version, because chunking here works the
            // same way.
            UnityEngine.Debug.Log("Error: Vertex separation threshold must be a multiple of 3");
            return false;
        }

        bool normalsActive = false;
        bool uvActive      = false;
        bool colorActive   = false;

        Mesh tempMesh = new Mesh();
        tempMesh.name = meshName;

        int numVertices = 0;
        List<UnityEngine.Vector3> vertices = new List<UnityEngine.Vector3>();
        List<UnityEngine.Vector3> normals = new List<UnityEngine.Vector3>();
        List<UnityEngine.Vector2> uvCoords = new List<UnityEngine.Vector2>();
        List<UnityEngine.Color> colors = new List<UnityEngine.Color>(); //Vertex colors
        int numTris = 0;

        // Triangles are a list of vertices grouped by order
        List<int> tris = new List<int>();

        // Properties tell what attribute belongs to what order within the vertex in the PLY data [example: x -> 0; y -> 1; z -> 2]
        List<Property> properties = new List<Property>();

        string whitespaceChar = " ";
        string bufferstring;

        using StreamReader readPlyFile = File.OpenText(Path.Combine(Application.streamingAssetsPath, fileName));
        // The using declaration above disposes the reader when the method exits, including on
        // every early return false. Opening a missing file throws before any header check runs.
        bufferstring = readPlyFile.ReadLine();

        // This can be changed in the generation of the algorithm
        if (!bufferstring.Contains("ply"))
        {
            UnityEngine.Debug.Log("Error: File is not of proper ply format");
            return false;
        }
        UnityEngine.Debug.Log("File is proper ply format");

        bufferstring = readPlyFile.ReadLine();

        if (!bufferstring.Contains("ascii"))
        {
            UnityEngine.Debug.Log("Error: File is not of proper ascii format");
            return false;
        }
        UnityEngine.Debug.Log("File is proper ascii format");

        bufferstring = readPlyFile.ReadLine();

        UnityEngine.Debug.Log("Skpping - " + bufferstring);

        bufferstring = readPlyFile.ReadLine();
        // Header parsing from here to end_header follows the same rules as the buffer version:
        // fixed line positions, count in token 2, and property order fixed by the header.
        string[] readValues = bufferstring.Split(whitespaceChar.ToCharArray());
        if (readValues[0] == "element")
        {
            numVertices = int.Parse(readValues[2]);
            UnityEngine.Debug.Log(numVertices + " vertices found");
        }
        else
        {
            UnityEngine.Debug.Log("Error: num vertices not found");
            return false;
        }

        // Double check is there are normals, uv's, or color information on this mesh
        while ((bufferstring = readPlyFile.ReadLine()).Contains("property"))
        {
            // Every line before the face element must both contain "property" and start with it.
            // Otherwise the method logs and returns false.
            readValues = bufferstring.Split(whitespaceChar.ToCharArray());

            if (readValues[0] == "property")
            {
                if (!normalsActive)
                {
                    if (readValues[2].Contains("nx") || readValues[2].Contains("ny") || readValues[2].Contains("nz"))
                    {
                        normalsActive = true;
                        UnityEngine.Debug.Log("Normals property found, setting normals to true");
                    }
                }

                if (!uvActive)
                {
                    if (readValues[2].Contains("s") || readValues[2].Contains("t"))
                    {
                        UnityEngine.Debug.Log("UV property found, setting uvs to true");
                        uvActive = true;
                    }
                }

                if (!colorActive)
                {
                    if (readValues[2].Contains("red") || readValues[2].Contains("green") || readValues[2].Contains("blue") || readValues[2].Contains("alpha"))
                    {
                        UnityEngine.Debug.Log("Color property found, setting colors to true");
                        colorActive = true;
                    }
                }

                // Adds one descriptor per property line, including unrecognised ones, so the
                // column count matches the token count of each vertex row.
                properties.Add(toCoordinate(readValues[1], readValues[2]));
            }
            else
            {
                UnityEngine.Debug.Log("Error: File does not have the appropriate properties");
                return false;
            }
        }

        readValues = bufferstring.Split(whitespaceChar.ToCharArray());

        if (readValues[0] == "element")
        {
            numTris = int.Parse(readValues[2]);
            UnityEngine.Debug.Log(numTris + " tris found");
        }
        else
        {
            UnityEngine.Debug.Log("Error: num of tri's not found");
            return false;
        }

        // Read end_header directly, must be on next line of the num_tri element
        bufferstring = readPlyFile.ReadLine();
        // Two reads happen here: the first consumes the line after the face element, and the
        // second must contain end_header.
        bufferstring = readPlyFile.ReadLine();
        if (!bufferstring.Contains("end_header"))
        {
            UnityEngine.Debug.Log("End header not found on correct line, something went wrong here");
            return false;
        }

        // Generate vertices, normals, uvcoords, and colors from given format
        for (int i = 0; i < numVertices; i++)
        {
            UnityEngine.Vector3 tempVertex = UnityEngine.Vector3.zero;
            UnityEngine.Vector3 tempNormal = UnityEngine.Vector3.zero;
            UnityEngine.Vector2 tempUV = UnityEngine.Vector2.zero;
            UnityEngine.Color tempCol = UnityEngine.Color.black;

            bufferstring = readPlyFile.ReadLine();
            readValues = bufferstring.Split(whitespaceChar.ToCharArray());

            // An element count larger than the number of rows present means ReadLine eventually
            // returns null, and Split then throws instead of this check failing.
            if (readValues.Length != properties.Count)
            {
                UnityEngine.Debug.Log("Error: string length of polygon " + i + " is incorrect, please investigate source file");
                return false;
            }

            for (int j = 0; j < properties.Count; j++)
            {
                switch (properties[j].propType)
                {
                    case propertyType.Float:
                        {
                            float tempvalue = float.Parse(readValues[j], CultureInfo.InvariantCulture);
                            switch (properties[j].prop)
                            {
                                case property.x:
                                    tempVertex.x = tempvalue;
                                    break;
                                case property.y:
                                    tempVertex.y = tempvalue;
                                    break;
                                case property.z:
                                    tempVertex.z = tempvalue;
                                    break;

                                case property.nx:
                                    tempNormal.x = tempvalue;
                                    break;
                                case property.ny:
                                    tempNormal.y = tempvalue;
                                    break;
                                case property.nz:
                                    tempNormal.z = tempvalue;
                                    break;

                                case property.s:
                                    tempUV.x = tempvalue;
                                    break;
                                case property.t:
                                    tempUV.y = tempvalue;
                                    break;
                            }
                            break;
                        }
                    case propertyType.Uchar:
                        {
                            // Colour bytes become floats divided by 255. A colour channel missing
                            // from the header keeps the black default of 0, or 1 for alpha.
                            float tempvalue = float.Parse(readValues[j]);
                            switch (properties[j].prop)
                            {
                                case property.r:
                                    tempCol.r = tempvalue / 255f;
                                    break;
                                case property.g:
                                    tempCol.g = tempvalue / 255f;
                                    break;
                                case property.b:
                                    tempCol.b = tempvalue / 255f;
                                    break;
                                case property.a:
                                    tempCol.a = tempvalue / 255f;
                                    break;
                            }
                            break;
                        }
                }
            }

            // UVs, normals and colours are appended only for channels found in the header, so
            // later lookups by face index stay aligned with vertices.
            if (uvActive)
                uvCoords.Add(tempUV);
            if (normalsActive)
                normals.Add(tempNormal);
            if (colorActive)
                colors.Add(tempCol);

            vertices.Add(tempVertex);
        }

        // Generate triangle list, these are the vertices grouped together by what is making the shape possible
        for (int i = 0; i < numTris; i++)
        {
            // Be mindful that this array should have 4 indexes iff this is a tri, any other polygon and this will fail
            bufferstring = readPlyFile.ReadLine();
            readValues = bufferstring.Split(whitespaceChar.ToCharArray());
            // A face with 4 or more corners, such as a quad starting with "4", ends the whole
            // build with false. No partial mesh is kept.
            if (readValues[0] != "3")
            {
                UnityEngine.Debug.Log("Error: Polygon found is not a tri");
                return false;
            }

            tris.Add(Int32.Parse(readValues[1]));
            tris.Add(Int32.Parse(readValues[2]));
            tris.Add(Int32.Parse(readValues[3]));
        }

        readPlyFile.Close();

        // From here on the file is closed and only the in-memory lists are chunked.
        int startVertex = 0;

        List<UnityEngine.Vector3> partialVertices   = new List<UnityEngine.Vector3>();
        List<UnityEngine.Vector3> partialNormals    = new List<UnityEngine.Vector3>();
        List<UnityEngine.Vector2> partialUVs        = new List<UnityEngine.Vector2>();
        List<UnityEngine.Color>   partialColors     = new List<UnityEngine.Color>();
        List<int>                 partialTris       = new List<int>();
        List<UnityEngine.Vector3> missingVertices = new List<UnityEngine.Vector3>();

        // Begin division of vertex count
        while (startVertex < tris.Count)
        {
            //Create a new mesh to house the next set of indexes
            Mesh newMesh = new Mesh();

            // Where to start on the next new mesh iteration
            int subloop = 0;

            // Procedural part of this loop, not a pretty algorithm, but it does the job at hand
            for (; subloop < threshold; subloop++)
            {
                // Stop once all indexes have been consumed
                if (subloop + startVertex >= tris.Count)
                    break;

                // The vertex and each active attribute are copied per index, so the chunk holds
                // one vertex per triangle corner.
                partialVertices.Add(vertices[tris[startVertex + subloop]]);
                partialTris.Add(subloop);
                if (normalsActive)
                    partialNormals.Add(normals[tris[startVertex + subloop]]);
                if (uvActive)
                    partialUVs.Add(uvCoords[tris[startVertex + subloop]]);
                if (colorActive)
                    partialColors.Add(colors[tris[startVertex + subloop]]);
            }

            foreach (UnityEngine.Vector3 i in missingVertices)
                partialVertices.Add(i);

            // Create a game object on our newly generated meshes
            obj = new GameObject();
            MeshFilter chunkFilter = obj.AddComponent<MeshFilter>();
            MeshRenderer chunkRenderer = obj.AddComponent<MeshRenderer>();

            // The vertex count equals the index count of the chunk, at most threshold, which keeps
            // each chunk within the 16-bit index range while threshold stays at or below 65535.
            newMesh.SetVertices(partialVertices);
            newMesh.SetTriangles(partialTris, 0);
            if (normalsActive)
                newMesh.SetNormals(partialNormals);
            if (uvActive)
                newMesh.SetUVs(0, partialUVs);
            if (colorActive)
                newMesh.SetColors(partialColors);

            newMesh.RecalculateBounds(); // Should only be called because the mesh is not simple by any means
            // RecalculateNormals runs only when the header declared no normals.
            if (!normalsActive)
                newMesh.RecalculateNormals();
            newMesh.RecalculateTangents();

            // Default all objects as children of this spawner
            obj.transform.parent = transform;

            obj.transform.localPosition = UnityEngine.Vector3.zero;

            // Adding subloop moves startVertex to the first index not yet used by any chunk.
            startVertex = startVertex + subloop;

            obj.name = meshName + startVertex.ToString();

            // Apply constructed information to buffer objects
            chunkFilter.sharedMesh = newMesh;
            // Every chunk gets the same mat. If mat is unset, the renderers get no material.
            chunkRenderer.material = mat;

            partialVertices.Clear();
            partialNormals.Clear();
            partialTris.Clear();
            partialUVs.Clear();
            partialColors.Clear();
            missingVertices.Clear();
        }

        // Children created before a later exception stay in the scene, because nothing removes
        // them.
        return true;
    }

    /// <summary>
    /// Standard mesh generator helper
    /// </summary>
    public bool generateMesh()
    {
        // Unlike the split builders, this keeps shared vertices: face indices go straight into one
        // triangle list, and the whole file becomes a single mesh on this object's own filter,
        // with no threshold applied.
        bool normalsActive = false;
        bool uvActive = false;
        bool colorActive = false;

        Mesh tempMesh = new Mesh();
        tempMesh.name = meshName;

        int numVertices = 0;
        List<UnityEngine.Vector3> vertices = new List<UnityEngine.Vector3>();
        List<UnityEngine.Vector3> normals = new List<UnityEngine.Vector3>();
        List<UnityEngine.Vector2> uvCoords = new List<UnityEngine.Vector2>();
        List<UnityEngine.Color> colors = new List<UnityEngine.Color>(); //Vertex colors
        int numTris = 0;

        // Triangles are a list of vertices grouped by order
        List<int> tris = new List<int>();

        // Properties tell what attribute belongs to what order within the vertex
        List<Property> properties = new List<Property>();

        string whitespaceChar = " ";
        string bufferstring;

        using StreamReader readPlyFile = File.OpenText(Path.Combine(Application.streamingAssetsPath, fileName));

        bufferstring = readPlyFile.ReadLine();

        // This can be changed in the generation of the algorithm
        if (!bufferstring.Contains("ply"))
        {
            UnityEngine.Debug.Log("Error: File is not of proper ply format");
            return false;
        }
        UnityEngine.Debug.Log("File is proper ply format");

        bufferstring = readPlyFile.ReadLine();

        if (!bufferstring.Contains("ascii"))
        {
            UnityEngine.Debug.Log("Error: File is not of proper ascii format");
            return false;
        }
        UnityEngine.Debug.Log("File is proper ascii format");

        bufferstring = readPlyFile.ReadLine();

        UnityEngine.Debug.Log("Skpping - " + bufferstring);

        bufferstring = readPlyFile.ReadLine();
        string[] readValues = bufferstring.Split(whitespaceChar.ToCharArray());
        if (readValues[0] == "element")
        {
            numVertices = int.Parse(readValues[2]);
            UnityEngine.Debug.Log(numVertices + " vertices found");
        }
        else
        {
            UnityEngine.Debug.Log("Error: num vertices not found");
            return false;
        }

        // Double check is there are normals, uv's, or color information on this mesh
        while ((bufferstring = readPlyFile.ReadLine()).Contains("property"))
        {
            readValues = bufferstring.Split(whitespaceChar.ToCharArray());

            if (readValues[0] == "property")
            {
                if (!normalsActive)
                {
                    if (readValues[2].Contains("nx") || readValues[2].Contains("ny") || readValues[2].Contains("nz"))
                    {
                        normalsActive = true;
                        UnityEngine.Debug.Log("Normals property found, setting normals to true");
                    }
                }

                if (!uvActive)
                {
                    if (readValues[2].Contains("s") || readValues[2].Contains("t"))
                    {
                        UnityEngine.Debug.Log("UV property found, setting uvs to true");
                        uvActive = true;
                    }
                }

                if (!colorActive)
                {
                    if (readValues[2].Contains("red") || readValues[2].Contains("green") || readValues[2].Contains("blue") || readValues[2].Contains("alpha"))
                    {
                        UnityEngine.Debug.Log("Color property found, setting colors to true");
                        colorActive = true;
                    }
                }

                properties.Add(toCoordinate(readValues[1], readValues[2]));
                // Logs each property's column index as it is registered, to help match header
                // order against vertex rows.
                UnityEngine.Debug.Log(toCoordinate(readValues[1], readValues[2]) + " assigned to order - " + (properties.Count - 1));
            }
            else
            {
                UnityEngine.Debug.Log("Error: File does not have the appropriate properties");
                return false;
            }
        }

        readValues = bufferstring.Split(whitespaceChar.ToCharArray());

        if (readValues[0] == "element")
        {
            numTris = int.Parse(readValues[2]);
            UnityEngine.Debug.Log(numTris + " tris found");
        }
        else
        {
            UnityEngine.Debug.Log("Error: num of tri's not found");
            // Dumps the line that was read in place of the face element.
            UnityEngine.Debug.Log("buffer dump: " + bufferstring);
            return false;
        }

        // Read end_header directly, must be on next line of the num_tri element
        bufferstring = readPlyFile.ReadLine();
        bufferstring = readPlyFile.ReadLine();
        if (!bufferstring.Contains("end_header"))
        {
            UnityEngine.Debug.Log("End header not found on correct line, something went wrong here");
            return false;
        }

        // Generate vertices, normals, uvcoords, and colors from given format
        for (int i = 0; i < numVertices; i++)
        {
            UnityEngine.Vector3 tempVertex = UnityEngine.Vector3.zero;
            UnityEngine.Vector3 tempNormal = UnityEngine.Vector3.zero;
            UnityEngine.Vector2 tempUV = UnityEngine.Vector2.zero;
            UnityEngine.Color tempCol = UnityEngine.Color.black;

            bufferstring = readPlyFile.ReadLine();
            readValues = bufferstring.Split(whitespaceChar.ToCharArray());

            if (readValues.Length != properties.Count)
            {
                UnityEngine.Debug.Log("Error: string length of polygon " + i + " is incorrect, please investigate source file");
                return false;
            }

            for (int j = 0; j < properties.Count; j++)
            {
                switch (properties[j].propType)
                {
                    case propertyType.Float:
                        {
                            float tempvalue = float.Parse(readValues[j], CultureInfo.InvariantCulture);
                            switch (properties[j].prop)
                            {
                                case property.x:
                                    tempVertex.x = tempvalue;
                                    break;
                                case property.y:
                                    tempVertex.y = tempvalue;
                                    break;
                                case property.z:
                                    tempVertex.z = tempvalue;
                                    break;

                                case property.nx:
                                    tempNormal.x = tempvalue;
                                    break;
                                case property.ny:
                                    tempNormal.y = tempvalue;
                                    break;
                                case property.nz:
                                    tempNormal.z = tempvalue;
                                    break;

                                case property.s:
                                    tempUV.x = tempvalue;
                                    break;
                                case property.t:
                                    tempUV.y = tempvalue;
                                    break;
                            }
                            break;
                        }
                    case propertyType.Uchar:
                        {
                            float tempvalue = float.Parse(readValues[j]);
                            switch (properties[j].prop)
                            {
                                case property.r:
                                    tempCol.r = tempvalue / 255f;
                                    break;
                                case property.g:
                                    tempCol.g = tempvalue / 255f;
                                    break;
                                case property.b:
                                    tempCol.b = tempvalue / 255f;
                                    break;
                                case property.a:
                                    tempCol.a = tempvalue / 255f;
                                    break;
                            }
                            break;
                        }
                }
            }

            // Two log lines per vertex and one per face (below) make the log grow with the size of
            // the file.
            UnityEngine.Debug.Log("Adding vertex - " + tempVertex);
            UnityEngine.Debug.Log("Adding normal - " + tempNormal);

            if (uvActive)
                uvCoords.Add(tempUV);
            if (normalsActive)
                normals.Add(tempNormal);
            if (colorActive)
                colors.Add(tempCol);

            vertices.Add(tempVertex);
        }

        // Generate triangle list, these are the vertices grouped together by what is making the shape possible
        for (int i = 0; i < numTris; i++)
        {
            bufferstring = readPlyFile.ReadLine();
            readValues = bufferstring.Split(whitespaceChar.ToCharArray());
            if (readValues[0] != "3")
            {
                UnityEngine.Debug.Log("Error: Polygon found is not a tri");
                return false;
            }

            tris.Add(Int32.Parse(readValues[1]));
            tris.Add(Int32.Parse(readValues[2]));
            tris.Add(Int32.Parse(readValues[3]));

            UnityEngine.Debug.Log("buffer dump: " + bufferstring);
        }

        readPlyFile.Close();

        // tris indexes the shared vertex list directly. Setting vertices first lets Unity accept
        // those indices.
        tempMesh.SetVertices(vertices);
        tempMesh.SetTriangles(tris, 0);
        if (normalsActive)
            tempMesh.SetNormals(normals);
        if (uvActive)
            tempMesh.SetUVs(0, uvCoords);
        if (colorActive)
            tempMesh.SetColors(colors);

        tempMesh.RecalculateBounds(); // Should only be called because the mesh is not simple by any means
        // This runs unconditionally, so normals read from the file are replaced by normals
        // computed from the triangles.
        tempMesh.RecalculateNormals();
        tempMesh.RecalculateTangents();

        // Apply constructed information to meshfilter objects
        mf.sharedMesh = tempMesh;
        // mf and mr come from Start; this method fills this GameObject's own components rather
        // than creating a new object.
        mr.material = mat;

        return true;
    }

    /// <summary>
    /// Helper for converting properties to there axis representation
    /// </summary>
    public Property toCoordinate(string type, string coord)
    {
        // Returns a new descriptor for each call, so separate calls never share an instance.
        Property ret = new Property();

        // Names are matched exactly and case-sensitively. Anything else, such as "X" or
        // "intensity", becomes property.unknown.
        switch (coord)
        {
            case "x":
                ret.prop = property.x;
                break;
            case "y":
                ret.prop = property.y;
                break;
            case "z":
                ret.prop = property.z;
                break;

            case "nx":
                ret.prop = property.nx;
                break;
            case "ny":
                ret.prop = property.ny;
                break;
            case "nz":
                ret.prop = property.nz;
                break;

            case "s":
                ret.prop = property.s;
                break;
            case "t":
                ret.prop = property.t;
                break;

            case "red":
                ret.prop = property.r;
                break;
            case "green":
                ret.prop = property.g;
                break;
            case "blue":
                ret.prop = property.b;
                break;
            case "alpha":
                ret.prop = property.a;
                break;

            default:
                ret.prop = property.unknown;
                break;
        }

        // Only "float" and "uchar" are recognised. Types such as "double" or "int" become unknown,
        // so the column is counted in the row length but never parsed.
        switch (type)
        {
            case "float":
                ret.propType = propertyType.Float;
                break;
            case "uchar":
                ret.propType = propertyType.Uchar;
                break;
            default:
                ret.propType = propertyType.unknown;
                break;
        }
        return ret;
    }

    /// <summary>
    /// Describes one vertex column: which attribute it fills and how its text is parsed. Its
    /// position in the properties list gives the column index.
    /// </summary>
    public class Property
    {
        public property prop;
        public propertyType propType;
    }

    /// <summary>
    /// r, g, b and a are produced from the header names red, green, blue and alpha. unknown marks
    /// names toCoordinate does not map.
    /// </summary>
    public enum property
    {
        x,
        y,
        z,
        nx,
        ny,
        nz,
        s,
        t,
        r,
        g,
        b,
        a,
        unknown
    }

    /// <summary>
    /// Float columns feed positions, normals and UVs, and Uchar columns feed colours. The vertex
    /// loops pair them this way.
    /// </summary>
    public enum propertyType
    {
        Float,
        Uchar,
        unknown
    }
}
