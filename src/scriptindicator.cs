/*
 * A persistent script step that shows a text indicator through ScriptAddonAttach. Begin takes the
 * marker ID from a Target prefixed with "!", or else from the parent's MarkerID. It reuses an
 * attachable whose Name matches, or loads a prefab chosen by Style from Resources. It then applies
 * the offset, facing, scale, text, foreground colour and optional camera lock. OnUpdate turns the
 * label toward the locked camera, and Cleanup removes the attachment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;


public class scriptindicator : ScriptStep {
	private ScriptAddonAttach.Attachable Attachment;
	public string Target=string.Empty;
	public string Text="HERE";
	public string Offset="1,0,0";
	public string Facing="-1,0,0";
	public string Scale="1";
	public string Style="Large 2D";
	public string Colour="0,1,0";
	public string LockToCamera="1";
	public string Name=string.Empty;
	private Camera LockCam; // Lock line to this camera
	private GameObject ActiveLabel;
	private Vector3 OffsetAngle=Vector3.zero;


	public override void Begin() {
		base.Begin();
		State=StepStyle.persistent;
		// Work out a Marker ID if present...
		GameObject An=null;
		string MarkerIS=string.Empty;

		if (Target!=null && Target.Contains("!")) {
			try {
				// Drops the first character, e.g. "!5" gives "5".
				MarkerIS=Target.Remove(0,1);
			}
			catch {
				Debug.LogError("Error: "+Target+" is not a valid MarkerID");
			}
		}
		if (Target==null || Target==string.Empty) {
			// An empty Target uses the parent's marker unless that is -1.
			if (Parent.MarkerID!=-1) {
				MarkerIS=Parent.MarkerID.ToString();
			}
		}


		bool Existing=false;
		// An unnamed indicator is named AtName, e.g. "-3" on marker 3, so a later unnamed one does
		// not match it below.
		string AtName=Name+"-"+MarkerIS;
		ScriptAddonAttach.Attachable ExistingAttach=null;
		foreach (ScriptAddonAttach.Attachable At in ScriptAddonAttach.Instance.Attachables) {
			if (At.Name==Name) {
				An=At.Object;
				Existing=true;
				ExistingAttach=At;
				break;
			}
		}
		// Position offset by vector
		string [] spl=Offset.Split(',');
		// Offset needs three comma-separated numbers with '.' decimals; a parse failure here is
		// not caught.
		Vector3 cvec=new Vector3(float.Parse(spl[0], CultureInfo.InvariantCulture),float.Parse(spl[1], CultureInfo.InvariantCulture),float.Parse(spl[2], CultureInfo.InvariantCulture));
		if (!Existing) {
			// Need to create/clone from prefab and see if we can attach
			ExistingAttach=new ScriptAddonAttach.Attachable();
			// Determine which prefab to draw from
			string Base="LargeIndicator";
			// "Small Top 2D" becomes "smalltop2d"; any unmatched style keeps LargeIndicator.
			switch (Style.ToLower().Replace(" ",string.Empty)) {
			case "smalltop2d":
				Base="SmallIndicatorTop";
				break;
			case "smallmid2d":
				Base="SmallIndicatorMid";
				break;
			case "speechmid":
				Base="BubbleIndicatorBottom";
				break;
			}
			ExistingAttach.Name=(Name==string.Empty)?AtName:Name;
			GameObject tAn=(GameObject)Resources.Load("ScriptSystem/Indicators/2D/"+Base);
			if (tAn==null) {
				Debug.LogError("Indicator object not found - please check your Resources folder");
				Finished();
				return;
			}
			An=GameObject.Instantiate(tAn);
		}
		cvec*=ScriptAddonAttach.WorldScale;
		ExistingAttach.Object=An;
		ExistingAttach.Offset=cvec;
		if (MarkerIS!=string.Empty) {
			// MarkerIS must be an integer here, or int.Parse throws.
			ExistingAttach.MarkerID=int.Parse(MarkerIS);
		}
		// Facing offset by angle
		spl=Facing.Split(',');
		An.transform.rotation=Quaternion.identity;
		OffsetAngle=new Vector3(float.Parse(spl[0], CultureInfo.InvariantCulture),float.Parse(spl[1], CultureInfo.InvariantCulture),float.Parse(spl[2], CultureInfo.InvariantCulture));
		An.transform.localRotation=Quaternion.Euler(OffsetAngle);
		An.SetActive(true);
		float sci=1;
		try {
			// A Scale that fails to parse leaves the size at 1.
			sci=float.Parse(Scale, CultureInfo.InvariantCulture);
		}
		catch {
			// 1
		}
		ExistingAttach.ScriptSystem=Parent;
		if (!Existing) {
			// Only new attachables are registered; a reused one is already in the list.
			ScriptAddonAttach.Attach(ExistingAttach);
		}
		An.transform.localScale=sci*Vector3.one;
		Text txt=An.GetComponentInChildren<Text>();
		txt.text=Text;
		State=StepStyle.persistent;
		ActiveLabel=An;
		// Text color
		try {
			spl=Colour.Split(',');
			// A malformed Colour falls back to white.
			cvec=new Vector3(float.Parse(spl[0], CultureInfo.InvariantCulture),float.Parse(spl[1], CultureInfo.InvariantCulture),float.Parse(spl[2], CultureInfo.InvariantCulture));
		}
		catch {
			cvec=Vector3.one;
		}

		Image [] im=An.GetComponentsInChildren<Image>();
		foreach (Image img in im) {
			// Only images named "Foreground" are tinted.
			if (img.gameObject.name=="Foreground") {
				img.color=new Color(cvec.x,cvec.y,cvec.z);
			}
		}
		switch (LockToCamera.ToLower()) {
		case "1":
		case "y":
		case "yes":
		case "true":
			LockCam=Camera.main;
			break;
		default:
			LockCam=null;
			break;
		}
		Attachment=ExistingAttach;
		// Applies the camera facing at once rather than waiting for the next update.
		OnUpdate();
	}

	// Update is called once per frame
	public override void OnUpdate() {
		if (LockCam!=null && ActiveLabel!=null) {
			ActiveLabel.transform.LookAt(LockCam.transform,LockCam.transform.up);
			// Z axis orientation fix
			ActiveLabel.transform.Rotate(0,180,0,Space.Self);
			ActiveLabel.transform.Rotate(OffsetAngle,Space.Self);
		}
	}

	public override void Cleanup() {
		base.Cleanup();
		// Remove
		if (Attachment!=null) {
			// Unregisters the indicator; clearing ActiveLabel stops OnUpdate from turning it.
			ScriptAddonAttach.Remove(Attachment);
		}
		if (ActiveLabel!=null) {
			ActiveLabel=null;
		}
	}
}
