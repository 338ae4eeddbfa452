/*
 * Parses Wavefront OBJ text into lists of vertices, normals, UVs and triangles, plus named objects
 * and anchor points. LoadFile reads a whole file and hands it to LoadFromText, which feeds each
 * trimmed line to ProcessLine. Because lines are handled one at a time, parsing state (ObjectName,
 * ObjectFaces, Smoothing) carries from line to line, and face indices refer to data read earlier.
 * Faces keep the file's 1-based indices, and ParseFB turns negative indices into absolute ones. An
 * object made of a single triangle becomes an Anchor when the next object starts, and its triangle
 * is removed.
 */
using System.Collections.Generic;
using System.IO;
using System;
using System.Linq;
using System.Globalization;
using UnityEngine;

public class OBJFile{

	/// <summary>
	/// Positions in file order; a face index n refers to Verticies[n-1].
	/// </summary>
	public List<Vertex> Verticies = new List<Vertex>();
	public List<Vertex> Normals = new List<Vertex>();
	public List<UV> UVs = new List<UV>();
	public List<Face> Faces = new List<Face>();

	/// <summary>
	/// One entry per "o" line, recording where its vertices and triangles begin; a "Base" entry is
	/// added first if a vertex comes before any "o" line.
	/// </summary>
	public List<ObjObj> Objects = new List<ObjObj>();

	public List<Anchor> Anchors = new List<Anchor>();
	/// <summary>
	/// A marker point made from an object holding exactly one triangle: its centroid, a size and,
	/// if the face had one, a normal.
	/// </summary>
	public class Anchor{
		public string Name;
		public Vertex Direction;
		public Vertex Position;
		/// <summary>
		/// Set to the longer of the triangle's a-b and b-c edges.
		/// </summary>
		public float Radius = 1;
	}

	public OBJFile(){
		
	}
	public static OBJFile Load(string Filename){
		OBJFile OBJ = new OBJFile();
		OBJ.LoadFile(Filename);
		return OBJ;
	}

	public void LoadFile(string F){
		string Data = string.Empty;
		// The whole file is read before parsing starts; an unreadable path throws from
		// File.OpenText.
		TextReader Tr = File.OpenText(F);
		Data = Tr.ReadToEnd();
		Tr.Close();
		LoadFromText(Data);
	}

	public void LoadFromText(string Txt){
		// Splitting on '\n' alone leaves a trailing '\r' on CRLF lines, which the Trim in the loop
		// removes.
		string[] Lines = Txt.Split(new char[]{'\n'});
		foreach(string S in Lines){
			ProcessLine(S.Trim());
		}
		// No "o" line follows the last named object, so one is read here to end it; the empty object
		// that it starts is dropped.
		if(ObjectName != string.Empty){
			ProcessLine("o");
			Objects.RemoveAt(Objects.Count - 1);
		}
	}

	public void InvertYAxis(){
		// Finds the lowest and highest y so the vertices can be mirrored about their midpoint;
		// with no vertices, the second loop does nothing.
		float Lowy = 99999.0f;
		float Highy = -99999.0f;
		foreach(Vertex V in Verticies){
			if(V.y < Lowy){
				Lowy = V.y;
			}
			if(V.y > Highy){
				Highy = V.y;
			}
		}
		// For example, y values from -2 to 6 give MidY 2, so the span keeps its place but is
		// flipped.
		float MidY = (Highy + Lowy) / 2.0f;
		for(int i=0;i<Verticies.Count;i++){
			// Each y becomes 2*MidY - y, e.g. with MidY 2 a y of 4 becomes 0 and 0 becomes 4.
			Verticies[i].y = 2.0f * MidY - Verticies[i].y;
		}
	}
	bool Smoothing = true;
	/// <summary>
	/// The name of the object being read, joined from the words of its "o" line; LoadFromText
	/// checks it to close the last object.
	/// </summary>
	private string ObjectName = string.Empty;
	/// <summary>
	/// Counts the triangles added since the current "o" line; a count of exactly one marks the
	/// object as an anchor.
	/// </summary>
	int ObjectFaces = 0;
	/// <summary>
	/// Set once any "fc" line gives a colour other than 255,255,255.
	/// </summary>
	public bool UsesColours = false;
	/// <summary>
	/// Acts on one trimmed line by its first token; unknown tokens match no check and are ignored.
	/// Missing tokens after "s", "v", "vt" or "vn" throw IndexOutOfRangeException, because only the
	/// "fc" branch is wrapped in try.
	/// </summary>
	void ProcessLine(string S){
		if(S.Length > 0){
			if(S[0] == '#'){return;}
		}
		// Empty parts from doubled spaces are dropped, so the token positions stay the same.
		string[] Parts = S.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
		if(Parts.Length == 0){return;}

		if(Parts[0] == "s"){
			if(Parts[1] == "on"){Smoothing = true;}else{Smoothing = false;}
		}

		if(Parts[0] == "o"){
			// An object whose only content is one triangle is kept as an Anchor instead of
			// geometry; its vertices stay in Verticies.
			if(ObjectFaces == 1){
				Face F = Faces[Faces.Count - 1];
				// Indices are 1-based. The radius is the longer of edges a-b and b-c, so edges of
				// 2 and 3 give 3.
				float Dist1 = (Verticies[F.a-1].ToVec3() - Verticies[F.b-1].ToVec3()).magnitude;
				float Dist2 = (Verticies[F.b-1].ToVec3() - Verticies[F.c-1].ToVec3()).magnitude;
				float Dist = Mathf.Max(Dist1,Dist2);
				// The position is the centroid, the mean of the three corners in file axes,
				// without the y/z swap that ToVec3 makes.
				float xp = (Verticies[F.a-1].x + Verticies[F.b-1].x + Verticies[F.c-1].x) / 3.0f;
				float yp = (Verticies[F.a-1].y + Verticies[F.b-1].y + Verticies[F.c-1].y) / 3.0f;
				float zp = (Verticies[F.a-1].z + Verticies[F.b-1].z + Verticies[F.c-1].z) / 3.0f;
				Anchor A = new Anchor();
				A.Name = ObjectName;
				A.Radius = Dist;
				// Uses the normal of corner a only; a face written without normals leaves Direction unset.
				if(F.anm > 0){A.Direction = Normals[F.anm-1];}
				A.Position = new Vertex();
				A.Position.x = xp;
				A.Position.y = yp;
				A.Position.z = zp;
				Anchors.Add(A);
				// Removes the triangle so that only the anchor remains; ObjectFaces is reset
				// below.
				Faces.RemoveAt(Faces.Count - 1);
			}
			ObjectName = string.Empty;
			// The name joins the remaining tokens with single spaces, so "o my part" gives "my
			// part"; a bare "o" gives an empty name.
			for(int i=1;i<Parts.Length;i++){
				if(i > 1){
					ObjectName += " ";
				}
				ObjectName +=Parts[i];
			}
			ObjectFaces = 0;
			// ID is the object's position in the list. StartingVert and StartingTri are the counts
			// so far, which are the 0-based indices of the object's first vertex and first
			// triangle.
			Objects.Add(new ObjObj(ObjectName,Objects.Count,Verticies.Count,Faces.Count));
		}

		if(Parts[0] == "v"){
			// Vertices that come before any "o" line belong to a default object named Base.
			if(Objects.Count == 0){
				Objects.Add(new ObjObj("Base",0));
			}
			Vertex V = new Vertex();
			// TryParse leaves 0 on unreadable text instead of throwing; InvariantCulture keeps '.'
			// as the decimal point in every locale.
			float.TryParse(Parts[1],NumberStyles.Float,CultureInfo.InvariantCulture,out V.x);
			float.TryParse(Parts[2],NumberStyles.Float,CultureInfo.InvariantCulture,out V.y);
			float.TryParse(Parts[3],NumberStyles.Float,CultureInfo.InvariantCulture,out V.z);
			Verticies.Add(V);
		}
		if(Parts[0] == "vt"){
			UV U = new UV();
			float.TryParse(Parts[1],NumberStyles.Float,CultureInfo.InvariantCulture,out U.u);
			float.TryParse(Parts[2],NumberStyles.Float,CultureInfo.InvariantCulture,out U.v);
			// The third texture coordinate is optional and stays 0 when absent.
			if(Parts.Length >= 4){
				float.TryParse(Parts[3],NumberStyles.Float,CultureInfo.InvariantCulture,out U.w);
			}
			UVs.Add(U);
		}
		if(Parts[0] == "vn"){
			Vertex N = new Vertex();
			float.TryParse(Parts[1],NumberStyles.Float,CultureInfo.InvariantCulture,out N.x);
			float.TryParse(Parts[2],NumberStyles.Float,CultureInfo.InvariantCulture,out N.y);
			float.TryParse(Parts[3],NumberStyles.Float,CultureInfo.InvariantCulture,out N.z);
			Normals.Add(N);
		}
		// Quads and larger polygons become a fan of triangles from their first corner.
		if(Parts[0] == "f"){
			// A face with n corners gives n-2 triangles (1, k-1, k). For example, "f 1 2 3 4"
			// gives (1,2,3) and (1,3,4); fewer than three corners give none.
			for(int k=3;k<Parts.Length;k++){
				Face F = new Face();
				ObjectFaces++;
				FaceBits FB = ParseFB(Parts[1]);
				F.a = FB.vindex;
				F.auv = FB.uvindex;
				F.anm = FB.nmindex;
				FB = ParseFB(Parts[k-1]);
				F.b = FB.vindex;
				F.buv = FB.uvindex;
				F.bnm = FB.nmindex;
				FB = ParseFB(Parts[k]);
				F.c = FB.vindex;
				F.cuv = FB.uvindex;
				F.cnm = FB.nmindex;
				F.Smooth = true;
				// Ties the triangle to the most recently added object.
				F.ObjectID = Objects.Count - 1;
				Faces.Add(F);
			}
		}
		// An "fc" line gives a 1-based triangle index, counted after fanning, and an RGB colour; a
		// bad number or index is swallowed by the empty catch and the line is ignored.
		try{
			if(Parts[0] == "fc"){
				int findex = int.Parse(Parts[1]);
				int cr = int.Parse(Parts[2]); int cg = int.Parse(Parts[3]); int cb = int.Parse(Parts[4]);
				Faces[findex - 1].cr = cr;
				Faces[findex - 1].cg = cg;
				Faces[findex - 1].cb = cb;
				// White (a sum of 765) is the default, so only other colours mark the file as
				// coloured.
				if((cr + cg + cb) != 255*3){
					UsesColours = true;
				}
			}
		}catch{}
	}
	/// <summary>
	/// Splits a corner such as "7/2/5", "7//5" or "7" into vertex, UV and normal indices; an empty
	/// or missing part leaves 0, meaning none.
	/// </summary>
	FaceBits ParseFB(string S){
		FaceBits FB = new FaceBits();
		string[] Parts = S.Split(new char[]{'/'});
		int.TryParse(Parts[0],out FB.vindex);
		if(Parts.Length > 1){
			int.TryParse(Parts[1],out FB.uvindex);
		}
		if(Parts.Length > 2){
			int.TryParse(Parts[2],out FB.nmindex);
		}
		// Negative indices count back from what has been read so far: with 10 vertices, -1 becomes
		// 10 and -3 becomes 8.
		if(FB.vindex < 0){
			FB.vindex = Verticies.Count + FB.vindex + 1;
		}
		if(FB.uvindex < 0){
			FB.uvindex = UVs.Count + FB.uvindex + 1;
		}
		if(FB.nmindex < 0){
			FB.nmindex = Normals.Count + FB.nmindex + 1;
		}
		return FB;
	}
	public class Vertex{
		public float x;
		public float y;
		public float z;

		public Vector3 ToVec3(){
			// Swaps y and z, so file (1,2,3) becomes Vector3 (1,3,2).
			return new Vector3(x,z,y);
		}
	}
	public class UV{
		public float u;
		public float v;
		public float w;
		/// <summary>
		/// The Vector2 is converted implicitly to a Vector3 with z set to 0.
		/// </summary>
		public Vector3 ToVec2(){
			return new Vector2(u,v);
		}
	}
	class FaceBits{
		public int vindex;
		public int uvindex;
		public int nmindex;
	}
	public class ObjObj{
		public string Name;
		public int ID;
		public int StartingVert;
		public int StartingTri;
		/// <summary>
		/// Used for the default Base object, whose start indices stay 0.
		/// </summary>
		public ObjObj(string N,int I){
			this.Name = N;
			this.ID = I;
		}
		public ObjObj(string N,int I,int sv,int st){
			this.Name = N;
			this.ID = I;
			this.StartingVert = sv;
			this.StartingTri = st;
		}
	}
	public class Face{
		public int a;
		public int auv;
		public int anm;
		public int b;
		public int buv;
		public int bnm;
		public int c;
		public int cuv;
		public int cnm;

		/// <summary>
		/// Index into Objects of the object this triangle belongs to.
		/// </summary>
		public int ObjectID;

		public Vector3 FaceNormal;

		/// <summary>
		/// The colour defaults to white until an "fc" line sets it.
		/// </summary>
		public int cr = 255;
		public int cg = 255;
		public int cb = 255;

		public bool Smooth = true;
		/// <summary>
		/// Cross product of edges a-&gt;b and a-&gt;c in swapped axes; it is not normalized, so its
		/// length is twice the triangle's area.
		/// </summary>
		public void CalculateFaceNormal(OBJFile F){
			// a, b and c are 1-based, as everywhere else.
			Vector3 Vert0 = F.Verticies[a-1].ToVec3();
			Vector3 Vert1 = F.Verticies[b-1].ToVec3();
			Vector3 Vert2 = F.Verticies[c-1].ToVec3();
			Vector3 Va = Vert1 - Vert0;
			Vector3 Vb = Vert2 - Vert0;
			FaceNormal = Vector3.Cross(Va,Vb);
		}
	}
}
