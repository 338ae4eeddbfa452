using System.Collections.Generic;
using UnityEngine;
public class scriptcullingbox : ScriptStep {
	private ScriptAddonAttach.Attachable AttachObject;
	//Dimensions of the box in X,X,X,X,Z format, Z is for height
	public string Dimensions = "-10,10,10,-10,20";
	public string Marker = string.Empty;
	public scriptcullingbox() {
		//Add code to run on creation
	}
	public override void Begin() {
		base.Begin();
		//Work out scale, center and position of cube
		float sX, sZ, sY;
		
		GameObject testCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
		testCube.name = "TESTCUBE";
		// Nothing uses the test cube, so it goes at once rather than staying at the origin.
		Object.Destroy(testCube);
		string[] Dims = Dimensions.Split(new char[] {','});
		Vector2 v1 = ParseVector2(Dims[0]+","+Dims[1]);
		Vector2 v2 = ParseVector2(Dims[2]+","+Dims[3]);
		sZ = ParseFloat(Dims[4],string.Empty,null,string.Empty);
		sX = v2.x - v1.x;
		// Width is corner2.x - corner1.x and depth corner1.y - corner2.y; the defaults give 20 by
		// 20 with height 20.
		sY = v1.y - v2.y;
		//Resultant bounds
		Bounds bResult = new Bounds(v1, Vector3.zero);
		bResult.Encapsulate(new Vector3(v2.x, v2.y, sZ));
		Debug.LogError("Bounds: "+bResult+" Scale Offset = "+(10.0f + 10*ScriptAddonAttach.WorldScale));
		//Make the box!
		
		GameObject cullBox = GameObject.CreatePrimitive(PrimitiveType.Cube);
		// Size is scaled by WorldScale/12.5, while the centre below uses WorldScale alone.
		cullBox.transform.localScale = new Vector3(sX, sY, sZ)*(ScriptAddonAttach.WorldScale/12.5f);
		Renderer cullRenderer = cullBox.GetComponent<Renderer>();
		//Apply material
		cullRenderer.sharedMaterial = ScriptAddonAttach.Instance.CullingMaterial;
		
		Vector3 vCenter = bResult.center*ScriptAddonAttach.WorldScale;
		
		//Start the culling
		AttachObject = new ScriptAddonAttach.Attachable();
		AttachObject.MarkerID = Parent.MarkerID;
		AttachObject.Object = cullBox;
		AttachObject.Offset = vCenter;
		AttachObject.RotationOffset = Vector3.zero;
		AttachObject.LockRotationToTag = true;
		AttachObject.ScriptSystem = Parent;
		AttachObject.Name = "CullingBox";
		
		ScriptAddonAttach.Attach(AttachObject);
		// Attaching the box switches the marker to manual culling; Cleanup removes it and restores
		// automatic culling.
		ScriptAddonAttach.ManualCulling(Parent.MarkerID);
		Finished();
	}
	public override void Cleanup() {
		ScriptAddonAttach.Remove(AttachObject);
		ScriptAddonAttach.AutoCulling(Parent.MarkerID);
		base.Cleanup ();
	}
}
