/*
 * Builds a scene object from string fields: a named primitive or empty object through GetShape, or
 * a polygon mesh from Points through GenerateMesh. Begin then parents or places it, names it, and
 * gives any MeshRenderer a new material tinted from Color, with an alpha-blended shader when
 * Transparent is set. When a Texture is named and the object can show it, the step asks the parent
 * script system for that resource and stays running. OnUpdate then polls the download, applies the
 * image and finishes. Cleanup destroys the created object.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;
public class scriptaddshape : ScriptStep {
	public string Shape;
	/// <summary>
	/// Polygon outline as comma-separated points, each an x and z pair split by one space, for
	/// example "0 0,4 0,4 3". It is read only when Shape is polygon.
	/// </summary>
	public string Points;
	public string Position;
	public string AttachTo;
	public string Color;
	public string Name;
	/// <summary>
	/// Height of the top ring of a polygon mesh, parsed as an invariant-culture float.
	/// </summary>
	public string Extrude = "0";
	public string Texture;
	/// <summary>
	/// Transparent, TopAndBottom and CopyRotation are flags held as strings and read through
	/// BoolActive.
	/// </summary>
	public string Transparent = "false";
	public string TopAndBottom = "true";
	public string CopyRotation = "true";
	public Vector3[] vPolygon;
	public Vector3 vPosition;
	public GameObject oAttachTo;
	public Material meshMaterial;
	public ScriptSystem2.ScriptResource TextureResource;
	/// <summary>
	/// The object this step created; OnUpdate textures it and Cleanup destroys it.
	/// </summary>
	private GameObject theObject;
	public scriptaddshape() {
		//Add code to run on creation
		
	}

	//Called when the step first runs
	public override void Begin() {
		
		Debug.Log("Begin Adding Shape");		
		if (Shape == null) {
			Finished();
			return;
		}
		// Lower-casing makes shape names case-insensitive, so "Cube" and "cube" both match here
		// and in GetShape.
		Shape = Shape.ToLower();
		//Create the shape!
		
		theObject = null;
		if ((Shape != null) && (Shape != "polygon")) {
			Debug.Log("Getting Shape Primitive");
			// GetShape returns null for an unknown name, which the null check further down skips.
			theObject = GetShape(Shape);
			if (theObject != null) {
				Debug.Log("Shape gotten "+theObject.name);
			}
		}
		else if ((Shape != null) && (Shape == "polygon")) {
			bool bTab = BoolActive(TopAndBottom);
			theObject = GenerateMesh(Points, bTab);
			if (theObject == null) {
				Debug.Log("Error generating mesh, please check Points formatting");
			}
		}
		if (theObject != null) {
			Debug.Log("Shape is legal ");
			
			theObject.AddComponent<ScriptedObject>();
			//Move shape if need be
			if (AttachTo != null) {
				// If no object matches AttachTo, the shape keeps its default placement and
				// Position is ignored.
				oAttachTo = VEAssetHierarchy.Find(AttachTo);
				if (oAttachTo != null) {
					theObject.transform.position = oAttachTo.transform.position;
					// The object is moved to the parent's world position before parenting, so a
					// later local Position is measured from the parent.
					theObject.transform.SetParent(oAttachTo.transform);
					if (BoolActive(CopyRotation)) {
						// Zero local rotation makes the shape take the parent's orientation
						// exactly.
						theObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
					}
					if (Position != null) {
						// Position needs at least three comma-separated invariant-culture numbers;
						// "0,1.5,2" gives (0,1.5,2), and fewer parts make the index throw.
						string[] Pos = Position.Split(new char[] {','});
						vPosition = new Vector3(float.Parse(Pos[0], CultureInfo.InvariantCulture), float.Parse(Pos[1], CultureInfo.InvariantCulture), float.Parse(Pos[2], CultureInfo.InvariantCulture));
						theObject.transform.localPosition = vPosition;
					}
				}
			} else {
				if (Position != null) {
					Debug.Log("Position being set");
					string[] Pos = Position.Split(new char[] {','});
					vPosition = new Vector3(float.Parse(Pos[0], CultureInfo.InvariantCulture), float.Parse(Pos[1], CultureInfo.InvariantCulture), float.Parse(Pos[2], CultureInfo.InvariantCulture));
					theObject.transform.position = vPosition; 				
				}
			}
			
			
			//Set the name, if need be
			if (Name != null) {
				Debug.Log("Setting the name ");
				theObject.name = Name;			
			}
			
			//Set the color if needbe
			string meshShader = "Standard";
			if (BoolActive(Transparent)) {
				// The particle shader's tint property is _TintColor rather than _Color, which is
				// why the color code below branches on the same flag.
				meshShader = "Particles/Alpha Blended";
				
			}
			// A new material per shape means tinting one shape never changes another.
			meshMaterial = new Material(Shader.Find(meshShader));
			if (Color != null) {
				float tA = 1;
				float tR, tG, tB;
				// Channels default to 1, so alpha stays opaque unless a fourth value is given.
				// "1,0,0,0.5" gives half-transparent red; fewer than three parts leave the
				// material untinted.
				tB = tG = tR = tA = 1;
				string[] tC = Color.Split(new char[] {','});
				if (tC.Length > 2) {
					tR = float.Parse(tC[0], CultureInfo.InvariantCulture); 
					tG = float.Parse(tC[1], CultureInfo.InvariantCulture);
					tB = float.Parse(tC[2], CultureInfo.InvariantCulture);
					if (tC.Length > 3) {
						tA = float.Parse(tC[3], CultureInfo.InvariantCulture);
					}
					if (BoolActive(Transparent)) {
						meshMaterial.SetColor("_TintColor", new Color(tR, tG, tB, tA));
					} else {
						meshMaterial.SetColor("_Color", new Color(tR, tG, tB, tA));
					}
				}
			}
			// An "empty" shape has no MeshRenderer, and so no material.
			if (theObject.GetComponent<MeshRenderer>() != null) {
				theObject.GetComponent<MeshRenderer>().material = meshMaterial;
			}
		}
		
		
		
		
		// Without a texture, or a renderer to show it on, the step ends at once; otherwise it stays
		// running and OnUpdate polls the download.
		if (Texture == null || theObject == null || theObject.GetComponent<MeshRenderer>() == null) {
			Finished();
		}
		else {
			TextureResource = Parent.GetExternalResource(Texture);
		}

	}

	public override void OnUpdate() {
		// On success the content is copied into a new texture of the same size and set as the main
		// texture of the renderer's material before the step finishes.
		if (TextureResource.State == ScriptSystem2.ScriptResource.DownloadState.success) {
			Debug.Log("Downloading Texture");
			Texture2D tmpTexture = new Texture2D(TextureResource.Content.texture.width, TextureResource.Content.texture.height);
			TextureResource.Content.LoadImageIntoTexture(tmpTexture);
			Material mTexture = theObject.GetComponent<MeshRenderer>().material;
			mTexture.SetTexture("_MainTex", tmpTexture);
			Finished();
		}
		
		// A failed download still finishes the step, leaving the shape untextured.
		if (TextureResource.State == ScriptSystem2.ScriptResource.DownloadState.failed) {
			Debug.Log("Error: Failed to load Texture "+Texture);
			Finished();
		}
	}
	public override void Cleanup() {
		if (theObject != null) {
			GameObject.Destroy(theObject);
		}
		base.Cleanup ();
	}
	//Used to get a given primative shape name
	private GameObject GetShape(string shapeName) {
		//Set shape name to lower
		shapeName = shapeName.ToLower();
		// Only cube, sphere, cylinder, capsule and empty are known; any other name returns null.
		// "empty" gives a bare GameObject with no renderer.
		switch (shapeName) {
			case "cube" :
				return GameObject.CreatePrimitive(PrimitiveType.Cube);
			case "sphere" :
				return GameObject.CreatePrimitive(PrimitiveType.Sphere);
			case "cylinder" :
				return GameObject.CreatePrimitive(PrimitiveType.Cylinder);
			case "capsule" :
				return GameObject.CreatePrimitive(PrimitiveType.Capsule);
			case "empty" :
				return new GameObject();
			default:
				return null;
		}
	}
	/// <summary>
	/// The first numPoints vertices are the outline at y=0 and the next numPoints the same outline
	/// at y=Extrude, so indices i and i+numPoints pair a bottom and a top corner. Each side wall
	/// then gets four vertices of its own so its UVs stay separate from the caps.
	/// </summary>
	public GameObject GenerateMesh(string NewPoints, bool TopAndBottom = true) {
		GameObject meshDraw = null;
		if (Points != null) {
			meshDraw = new GameObject();
			meshDraw.AddComponent<MeshRenderer>();
			MeshFilter meshFilter = meshDraw.AddComponent<MeshFilter>();
			string[] sPoints = NewPoints.Split(new char[] {','});
			
			List<Vector3> vertList = new List<Vector3>();
			List<Vector2> uvList = new List<Vector2>();
			List<Vector2> vecList = new List<Vector2>();
			for (int i = 0; i < sPoints.Length; i++) {
				// Each point is "x z" split by one space; it maps to (x,0,z) in 3D and to (x,z)
				// for the 2D triangulator.
				string[] tC = sPoints[i].Split(new char[] {' '});
				vertList.Add(new Vector3(float.Parse(tC[0], CultureInfo.InvariantCulture), 0, float.Parse(tC[1], CultureInfo.InvariantCulture)));
				vecList.Add(new Vector2(float.Parse(tC[0], CultureInfo.InvariantCulture), float.Parse(tC[1], CultureInfo.InvariantCulture)));
				// Bottom-ring UVs advance u by half a unit per point, at v=0.
				uvList.Add(new Vector2(i/2f, 0));
			}
			// The triangulator's indices refer to the first numPoints vertices, the bottom ring.
			Triangulator triang = new Triangulator(vecList.ToArray());
			
			//If we use extrude, we need to go and make some more points
			if (Extrude != null) {
				// Extrude "2" puts the top ring at y=2, with v=1 in its UVs.
				float fExtrude = float.Parse(Extrude, CultureInfo.InvariantCulture);
				for (int i = 0; i < sPoints.Length; i++) {
					string[] tC = sPoints[i].Split(' ');
					vertList.Add(new Vector3(float.Parse(tC[0], CultureInfo.InvariantCulture), fExtrude, float.Parse(tC[1], CultureInfo.InvariantCulture)));
					uvList.Add(new Vector2(i/2f, 1));
				}	
			}
			//Now we need to step through and build the triangles
			List<int> triList = new List<int>();
				
			//First stage, builds the top and bottom polygons
			int numPoints = sPoints.Length;
			// The first three outline points give the winding; at least three points are needed or
			// index 2 is out of range. A negative y marks the outline as facing down, which flips
			// the wall triangle order below.
			Vector3 vNorm = Vector3.Cross((vertList[0] - vertList[2]),(vertList[1] - vertList[2]));
			bool faceDown = false;
			if (vNorm.y < 0) {
				faceDown = true;
			}
	
			if (TopAndBottom) {
				// The cap triangles are added twice, once for the bottom ring and once offset by
				// numPoints for the top ring.
				int[] triTempList = triang.Triangulate();
				for (int i = 0; i < triTempList.Length; i++) {
					triList.Add(triTempList[i]);
				}
				for (int i = 0; i < triTempList.Length; i++) {
					triList.Add(triTempList[i]+numPoints);
				}
			}
			
			//Now second stage, extrusion.
			

			//Start by making the level join
			float uStart = 0;
			
			// Without an Extrude value the polygon is flat: the top ring lies on the bottom one.
			float uDivide = 1.0f/float.Parse(Extrude, CultureInfo.InvariantCulture);
			for (int i = 0; i < numPoints; i++) {
				int temppoint;
				// The last edge wraps from the final point back to point 0, closing the outline.
				temppoint = i+1;
				if (temppoint >= numPoints) {
					temppoint = 0;
				}
				int tri = vertList.Count;
				// The u advance is edge length over Extrude, negated: an edge of length 4 with
				// Extrude 2 moves u by -2.
				float extrudeDelta = (vertList[temppoint] - vertList[i]).magnitude * -uDivide;
				// The quad at tri..tri+3 is bottom-i, bottom-next, top-next, top-i, copied from
				// the two rings.
				vertList.Add(new Vector3(vertList[i].x, vertList[i].y, vertList[i].z));
				uvList.Add(new Vector2(uStart, 0));
				vertList.Add(new Vector3(vertList[temppoint].x, vertList[temppoint].y, vertList[temppoint].z));
				uvList.Add(new Vector2(uStart+extrudeDelta, 0));
				vertList.Add(new Vector3(vertList[temppoint+numPoints].x, vertList[temppoint+numPoints].y, vertList[temppoint+numPoints].z));
				uvList.Add(new Vector2(uStart+extrudeDelta, 1));
				vertList.Add(new Vector3(vertList[i+numPoints].x, vertList[i+numPoints].y, vertList[i+numPoints].z));
				uvList.Add(new Vector2(uStart, 1));
				uStart = uStart+extrudeDelta;
					// Each quad becomes two triangles, (tri,tri+1,tri+2) and (tri+2,tri+3,tri);
					// faceDown reverses the winding of both to match the outline's direction.
					if (faceDown) {
						triList.Add(tri);
						triList.Add(tri+2);
						triList.Add(tri+1);	
						triList.Add(tri+2);
						triList.Add(tri);
						triList.Add(tri+3);
					}
					else {						
						triList.Add(tri);
						triList.Add(tri+1);
						triList.Add(tri+2);
						triList.Add(tri+2);
						triList.Add(tri+3);
						triList.Add(tri);
					}			
			
				}
			
			
			// Reading meshFilter.mesh gives the filter its own mesh instance; bounds, tangents and
			// normals are computed from the final lists.
			meshFilter.mesh.SetVertices(vertList);
			meshFilter.mesh.SetUVs(0, uvList);
			meshFilter.mesh.SetTriangles(triList, 0);
			meshFilter.mesh.RecalculateBounds();
			meshFilter.mesh.RecalculateTangents();
			meshFilter.mesh.RecalculateNormals();
		}
		// Returns null when Points is null, which Begin reports as a formatting error.
		return meshDraw;
	}
}
