/*
 * A script step that removes the ScriptAddonAttach attachable named Target, logs whether one was
 * found, and then finishes.
 */
using UnityEngine;

public class scriptremove : ScriptStep {

    public string Target;

    public override void Begin()
    {
		ScriptAddonAttach.Attachable Found = ScriptAddonAttach.GetAttachableByName(Target);
		if(Found != null){
			Debug.Log(Target + " successfully removed");
			ScriptAddonAttach.Remove(Found);
		}else{
			Debug.Log("Failed to remove: " + Target);
		}
		Finished();
    }
}
