/*
 * A script step that destroys the first beacon whose LightShaft marks the object named Target,
 * then finishes; a missing target or beacon changes nothing.
 */
using UnityEngine;

public class scriptremovebeacon : ScriptStep {

    public string Target;

	public override void Begin()
	{
		GameObject TargetObj = VEAssetHierarchy.Find(Target, null);
		if(TargetObj != null){
		LightShaft[] Allshafts = GameObject.FindObjectsOfType<LightShaft>();
			Debug.Log("Removing bacon from object - " + TargetObj.name);
			foreach(LightShaft L in Allshafts){
				Debug.Log("Attempting to remove bacon");
				if(L.TargetObject == TargetObj){
					Debug.Log("Destroying this piece of bacon");
						GameObject.Destroy(L.gameObject);
					break;
				}
			}
		}
		Finished();
	}
}
