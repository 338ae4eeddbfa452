using UnityEngine;
public class scriptenableculling : ScriptStep {
	public scriptenableculling() {
		//Add code to run on creation
	}
	public override void Begin() {
		base.Begin();
		// Switches the marker back to automatic culling; there is no Cleanup, so it is not undone.
		ScriptAddonAttach.AutoCulling(Parent.MarkerID);
		Finished();
	}
}
