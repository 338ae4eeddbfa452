/*
 * Animates an attachable found by Target through keyframed position, rotation and scale offsets.
 * Begin parses each frame string into time-sorted Keyframe lists and seeds each channel's start
 * value from the attachable. OnUpdate measures time since Begin and, per channel, interpolates
 * from the last reached value toward the current keyframe, advancing once the fraction reaches 1.
 * The step finishes when all three channels have passed their last keyframe. Position and scale
 * targets are multiplied by ScriptAddonAttach.WorldScale; rotation targets are used as given.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;
public class scriptanimate : ScriptStep {
	/// <summary>
	/// Frames are space-separated, each "time,x,y,z" with time in seconds from Begin, for example
	/// "1,0,0,0 3,0,2,0".
	/// </summary>
	public string PositionFrames=string.Empty;
	public string ScaleFrames = string.Empty;
	public string RotationFrames=string.Empty;
	public string Target=string.Empty;
	/// <summary>
	/// CompareTo orders frames by TimeOffset so List.Sort sorts them by time; the sort is unstable,
	/// so frames with equal times have no guaranteed order.
	/// </summary>
	private class Keyframe : System.IComparable<Keyframe> {
		public float TimeOffset;
		public Vector3 Value;
		public enum KeyframeType {
			position,rotation,scale
		}
		public Keyframe() {
		}
		public int CompareTo(Keyframe other) {
			return TimeOffset.CompareTo(other.TimeOffset);
		}
	}
	private List<Keyframe> PosFrames = new List<Keyframe>();
	private List<Keyframe> ScFrames = new List<Keyframe>();
	private List<Keyframe> RotFrames = new List<Keyframe>();
	private float StartTime;
	private float TotalTimePos;
	private float TotalTimeScale;
	private float TotalTimeRot;
	private int CurrentFramePos;
	private int CurrentFrameRot;
	private int CurrentFrameScale;
	private Vector3 CurrentPos = Vector3.zero;
	private Vector3 CurrentRot = Vector3.zero;
	private Vector3 CurrentScale = Vector3.zero;
	/// <summary>
	/// LastOffset* holds the time of the last reached keyframe and Current* the value there;
	/// together they mark where each channel's current segment starts.
	/// </summary>
	private float LastOffsetPos;
	private float LastOffsetRot;
	private float LastOffsetScale;
	private ScriptAddonAttach.Attachable AttachObject;
	private float ElapsedTime;
	private float TimeLeft;
	private float PosPerc;
	private float RotPerc;
	private float ScalePerc;
	private float PosElapsed;
	private float RotElapsed;
	private float ScaleElapsed;
	private void ParseFrames(Keyframe.KeyframeType type, string S) {
		string[] Parts = S.Split(' ');
	
		//For each key frame;
		foreach (string sPart in Parts) {
			// Empty parts, such as those left by repeated spaces, are skipped.
			if (sPart == string.Empty || sPart == null) {
				continue;
			}
			string[] kFrames = sPart.Split(',');
			Keyframe kFrame = new Keyframe();
			kFrame.TimeOffset = float.Parse(kFrames[0], CultureInfo.InvariantCulture);
			// A part with fewer than four comma values throws here.
			kFrame.Value = new Vector3(float.Parse(kFrames[1], CultureInfo.InvariantCulture), float.Parse(kFrames[2], CultureInfo.InvariantCulture), float.Parse(kFrames[3], CultureInfo.InvariantCulture));
			switch (type) {
			case Keyframe.KeyframeType.position :
				//Add and sort the position keyframes
				PosFrames.Add(kFrame);
				// Re-sorting after every add lets frames be written in any order.
				PosFrames.Sort();
				break;
			case Keyframe.KeyframeType.scale:
				ScFrames.Add(kFrame);
				ScFrames.Sort();
				break;
			case Keyframe.KeyframeType.rotation:
				RotFrames.Add(kFrame);
				RotFrames.Sort();
				break;
			}
		}
	}
	private float GetTotalTime(List<Keyframe> keyframes) {
		if (keyframes.Count > 0) {
			// A channel's length is the time of its last frame after sorting, or zero when it has
			// none.
			return keyframes[keyframes.Count-1].TimeOffset;
		}
		return 0;
	}
	//Called when the step first runs
	public override void Begin() {
		base.Begin();
		//Get the target object
		if (Target == string.Empty) {
			Finished();
			return;
		}
		AttachObject = ScriptAddonAttach.GetAttachableByName(Target);
		if (AttachObject == null) {
			Debug.LogError("Error: Could not find Object: "+Target);
			Finished();
			return;
		}
		
		if (RotationFrames != string.Empty) {
			//This is where parsing and ordering should be done (so uses less CPU)
			ParseFrames(Keyframe.KeyframeType.rotation, RotationFrames);
			TotalTimeRot = GetTotalTime(RotFrames);
			// Each channel starts from the attachable's present values, so the first segment runs
			// from where the object is to the first keyframe.
			CurrentRot = AttachObject.RotationOffset;
		}
		if (ScaleFrames != string.Empty) {
			//This is where parsing and ordering should be done (so uses less CPU)
			ParseFrames(Keyframe.KeyframeType.scale, ScaleFrames);
			TotalTimePos = GetTotalTime(ScFrames);
			// The attachable's scale offset when it has one, else the object's own scale.
			CurrentScale = AttachObject.ScaleOffset != Vector3.zero ? AttachObject.ScaleOffset : AttachObject.Object.transform.localScale;
		}
		if (PositionFrames != string.Empty) {
			//This is where parsing and ordering should be done (so uses less CPU)
			ParseFrames(Keyframe.KeyframeType.position, PositionFrames);
			TotalTimePos = GetTotalTime(PosFrames);
			CurrentPos = AttachObject.Offset;
		}
		
		
		// OnUpdate measures ElapsedTime from this moment.
		StartTime = Time.time;
	}

	public override void OnUpdate() {
		ElapsedTime = Time.time - StartTime;
		//This section will be where we actually do all the animations 
		//Do the position
		if ((PosFrames.Count > 0) && (CurrentFramePos < PosFrames.Count)) {
			PosElapsed = ElapsedTime - LastOffsetPos;
			//Percentage between the two
			TimeLeft = PosFrames[CurrentFramePos].TimeOffset - LastOffsetPos;
			
			// Fraction of the segment: time since the last reached frame over the segment length.
			// With the last frame at 1s, the next at 3s and 2s elapsed, this gives
			// (2-1)/(3-1)=0.5.
			PosPerc = PosElapsed / TimeLeft;
			// Lerp clamps the fraction to 0..1, so an overshooting update lands exactly on the
			// target; at most one keyframe is passed per update.
			AttachObject.Offset = Vector3.Lerp(CurrentPos, PosFrames[CurrentFramePos].Value * ScriptAddonAttach.WorldScale, PosPerc);
			if (PosPerc >= 1.0f) {
				CurrentPos = PosFrames[CurrentFramePos].Value * ScriptAddonAttach.WorldScale;
				LastOffsetPos = PosFrames[CurrentFramePos].TimeOffset;
				CurrentFramePos++;
			}
		}
		//Do the rotation
		if ((RotFrames.Count > 0) && (CurrentFrameRot < RotFrames.Count)) {
			RotElapsed = ElapsedTime - LastOffsetRot;
			//Percentage between the two
			TimeLeft = RotFrames[CurrentFrameRot].TimeOffset - LastOffsetRot;
			
			RotPerc = RotElapsed / TimeLeft;
			// Vector3.Slerp treats the Euler values as a vector with direction and length rather
			// than as separate angles.
			AttachObject.RotationOffset = Vector3.Slerp(CurrentRot, RotFrames[CurrentFrameRot].Value, RotPerc);
			if (RotPerc >= 1.0f) {
				CurrentRot = RotFrames[CurrentFrameRot].Value;
				LastOffsetRot = RotFrames[CurrentFrameRot].TimeOffset;
				CurrentFrameRot++;
			}
		}
		
		//Do the scale
		if ((ScFrames.Count > 0) && (CurrentFrameScale < ScFrames.Count)) {
			ScaleElapsed = ElapsedTime - LastOffsetScale;
			//Percentage between the two
			TimeLeft = ScFrames[CurrentFrameScale].TimeOffset - LastOffsetScale;
			
			ScalePerc = ScaleElapsed / TimeLeft;
			AttachObject.ScaleOffset = Vector3.Lerp(CurrentScale, ScFrames[CurrentFrameScale].Value * ScriptAddonAttach.WorldScale, ScalePerc);
			if (ScalePerc >= 1.0f) {
				CurrentScale = ScFrames[CurrentFrameScale].Value * ScriptAddonAttach.WorldScale;
				LastOffsetScale = ScFrames[CurrentFrameScale].TimeOffset;
				CurrentFrameScale++;
			}
		}
		//Mark finished
		if ((CurrentFramePos >= PosFrames.Count) && (CurrentFrameRot >= RotFrames.Count) && (CurrentFrameScale >= ScFrames.Count)) {
			Finished();
		}
		
		base.OnUpdate();
	}
}
