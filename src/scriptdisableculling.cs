/*
 * Switches the parent's marker to manual culling when the step begins, and back to automatic
 * culling on cleanup.
 */
using UnityEngine;
public class scriptdisableculling : ScriptStep {
	public scriptdisableculling() {
		//Add code to run on creation
	}
	public override void Begin() {
		base.Begin();
		ScriptAddonAttach.ManualCulling(Parent.MarkerID);
		Finished();
	}
	public override void Cleanup() {
		ScriptAddonAttach.AutoCulling(Parent.MarkerID);
		base.Cleanup ();
	}
}
