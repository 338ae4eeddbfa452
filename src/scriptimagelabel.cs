/*
 * Shows a downloaded image on a quad attached to a marker. Begin resolves the marker id and reuses
 * an attachable with the same Name or creates a new quad. It sets the offset, rotation and scale
 * from Rect or Offset, Facing and Scale, all scaled by ScriptAddonAttach.WorldScale, and keeps the
 * renderer hidden. OnUpdate waits for the image download, then gives the quad its own copy of the
 * texture material with the image and tint, and shows it. Cleanup removes the attachable.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;
public class scriptimagelabel : ScriptStep {
	//Information for Target tag
	public string Image=string.Empty;
	public string Name="Image";
	public string Target= string.Empty;
	public string Colour = string.Empty;
	//X,y,z format in world space; x,y,z format in local space (diameter);
	public string Facing = "90,0,0";
	public string Scale = "1,1";
	/// <summary>
	/// Two corners as "x1,y1,x2,y2"; the midpoint becomes the offset and the extents the scale.
	/// When Rect is empty, Offset and Scale are used instead.
	/// </summary>
	public string Rect = "10,10,-10,-10";
	public string Stays = "false";
	public string Offset="90,0,0";
	private bool FinishedLoading = false;
	private ScriptSystem2.ScriptResource TextureResource;
	private GameObject Panel;
	private GameObject ImageObject;
	private ScriptAddonAttach.Attachable Attachment;
	private Vector3 OffsetAngle = Vector3.zero;
	private Color TintColour = Color.white;
	public scriptimagelabel() {
	}
	//Called when the step first runs
	public override void Begin() {
		base.Begin();
		// Being persistent keeps OnUpdate from finishing the step once the image is shown.
		State = StepStyle.persistent;		
		string sTargetTag = string.Empty;
		GameObject goImageObject = null;
		if (Target != null && Target.Contains("!")) {
			try {
				// Drops the first character, so "!12" becomes "12", which is later parsed as the
				// marker id; a non-numeric rest makes int.Parse throw.
				sTargetTag = Target.Remove(0, 1);
			}
			catch {
				Debug.LogError("Error: "+Target+" is not a valid MarkerID");
			}			
		}
		if (Target == null || Target == string.Empty) {
			// With no Target, the parent's marker is used unless it is -1.
			if (Parent.MarkerID != -1) {
				sTargetTag = Parent.MarkerID.ToString();
			}
		}
		
		bool Existing = false;
		ScriptAddonAttach.Attachable ExistAttachment = null;
		// Reusing an attachable with the same Name means running the step again updates that label
		// in place instead of adding a second quad.
		foreach (ScriptAddonAttach.Attachable Atch in ScriptAddonAttach.Instance.Attachables) {
			if (Atch.Name == Name) {
				goImageObject = Atch.Object;
				Existing = true;
				ExistAttachment = Atch;
				break;
			}
		}
		if (Image != null) {
			TextureResource = Parent.GetExternalResource(Image);
		}

		string[] Pos;
		Vector3 relPos = Vector3.one;
		Vector2 V1 = Vector2.one;
		Vector2 V2 = Vector2.one;
		Vector2 Mid = Vector2.one;
		if (Rect != string.Empty) {
			Pos = Rect.Split(new char[] {','});
			V1 = new Vector2(float.Parse(Pos[0], CultureInfo.InvariantCulture),float.Parse(Pos[1], CultureInfo.InvariantCulture));
			V2 = new Vector2(float.Parse(Pos[2], CultureInfo.InvariantCulture),float.Parse(Pos[3], CultureInfo.InvariantCulture));
			// Rect "10,10,-10,-10" gives midpoint (0,0) and a size of 20 by 20, which becomes 0.2
			// by 0.2 times WorldScale after the division by 100 below.
			Mid = (V1 + V2)/2.0f;
			relPos = new Vector3(Mid.x, Mid.y, 0);
		}
		else {
			Pos = Offset.Split(new char[] {','});
			relPos = new Vector3(float.Parse(Pos[0], CultureInfo.InvariantCulture), float.Parse(Pos[1], CultureInfo.InvariantCulture), float.Parse(Pos[2], CultureInfo.InvariantCulture));
		}
		if (!Existing) {
			ExistAttachment = new ScriptAddonAttach.Attachable();
			ExistAttachment.Name = Name;
			goImageObject = GameObject.CreatePrimitive(PrimitiveType.Quad);
		}
		relPos = relPos * ScriptAddonAttach.WorldScale;
		ExistAttachment.Object = goImageObject;
		ExistAttachment.Offset = relPos;
		
		if (sTargetTag != string.Empty) {
			ExistAttachment.MarkerID = int.Parse(sTargetTag);	
		}
		Pos = Facing.Split(new char[] {','});
		//We're going to generally be facing -z
		goImageObject.transform.rotation = Quaternion.identity;
		OffsetAngle = new Vector3(float.Parse(Pos[0], CultureInfo.InvariantCulture),float.Parse(Pos[1], CultureInfo.InvariantCulture),float.Parse(Pos[2], CultureInfo.InvariantCulture));
		// Adding 180 to y turns the quad around, so Facing "90,0,0" becomes Euler (90,180,0).
		OffsetAngle.y+=180;
		goImageObject.transform.localRotation = Quaternion.Euler(OffsetAngle);
		goImageObject.SetActive(true);
		Vector2 vScale = Vector2.one;
		if (Rect == string.Empty) {
			try{
				vScale = ParseVector2(Scale);
			}
			catch {
			}
		}
		else {
			vScale = new Vector2(Mathf.Abs(V2.x-V1.x),Mathf.Abs(V2.y-V1.y));
		}
		
		// Sizes are read as hundredths of a unit before world scaling.
		vScale = vScale/100 * ScriptAddonAttach.WorldScale;
		Vector3 vScale3 = Vector3.one;
		//Flips it - makes it relative to the attachable
		vScale3.x = vScale.x;
		// Only x and y come from the computed size; z stays 1.
		vScale3.y = vScale.y;
		goImageObject.transform.localScale = vScale3;
		
		ExistAttachment.RotationOffset = OffsetAngle;
		
		ExistAttachment.LockRotationToTag = true;
		ExistAttachment.ScriptSystem = Parent;
		// Only new attachables are registered, because reused ones are already attached.
		if (!Existing) {
			ScriptAddonAttach.Attach(ExistAttachment);
		}
		ImageObject = goImageObject;
		Attachment = ExistAttachment;
		
		if (Colour != string.Empty) {
			try {
				Pos = Colour.Split(new char[] {','});
				TintColour = new Color(float.Parse(Pos[0], CultureInfo.InvariantCulture),float.Parse(Pos[1], CultureInfo.InvariantCulture),float.Parse(Pos[2], CultureInfo.InvariantCulture));
			}
			catch {
			}
		}
		
		//Hide it while we load
		Renderer ImageRender = ImageObject.GetComponent<Renderer>();
		// A zero-alpha tint plus a disabled renderer keep the quad invisible until the texture
		// arrives.
		ImageRender.sharedMaterial.SetColor("_TintColor", new Color(1,1,1,0));
		
		ImageRender.enabled = false;
	}
	public override void OnUpdate() {
		// Once the texture has been applied, later updates do nothing.
		if (FinishedLoading == true) {
			return;
		}
		base.OnUpdate();
		if (TextureResource.State == ScriptSystem2.ScriptResource.DownloadState.success && Image != null) {
			//Apply the resource into the slot
			Texture2D tmpTexture = new Texture2D(TextureResource.Content.texture.width, TextureResource.Content.texture.height);
			tmpTexture.wrapMode = TextureWrapMode.Clamp;
			TextureResource.Content.LoadImageIntoTexture(tmpTexture);

			if (ImageObject == null) {
				Finished();
				return;
			}
			Renderer oRender = ImageObject.GetComponent<Renderer>();
			if (oRender == null) {
				Finished();
				return;
			}
			// A new copy of the shared texture material lets each label hold its own texture and
			// tint.
			oRender.sharedMaterial = GameObject.Instantiate(ScriptAddonAttach.Instance.TextureMaterial);
			Material oMat = ImageObject.GetComponent<Renderer>().sharedMaterial;
			oMat.SetTexture("_MainTex", tmpTexture);
			oMat.SetColor("_TintColor", TintColour);
			oRender.enabled = true;
			FinishedLoading = true;

			if (State != StepStyle.persistent) {
				Finished();
			}
		}
	}
	public override void Cleanup() {
		base.Cleanup();
		if (Attachment != null) {
			ScriptAddonAttach.Remove(Attachment);
		}
	}
}
/// <summary>
/// Each frame this object is placed at ToFollow's position plus Offset. When Rotation is set, it
/// also takes Euler(ROffset) times ToFollow's rotation. Apply runs the same update at once, without
/// waiting for the next frame.
/// </summary>
public class FollowPosition : MonoBehaviour {
	public Transform ToFollow;
	public bool Rotation = false;
	public Vector3 Offset = Vector3.zero;
	public Vector3 ROffset = Vector3.zero;
	// Use this for initialization
	private void Start () {
	}
	public void Apply() {
		Update();
	}
	// Update is called once per frame
	private void Update () {
		// With nothing to follow, the object stays where it is.
		if (ToFollow == null) {
			return;
		}
		transform.position = ToFollow.position + Offset;
		if (Rotation) {
			transform.rotation = Quaternion.Euler(ROffset)*ToFollow.rotation;
		}
	}
}
