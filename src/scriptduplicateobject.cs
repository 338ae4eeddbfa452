/*
 * A script step that clones a named object, tags the copy as scripted, then places and names it.
 * If AttachTo is found, the copy takes that object's position and rotation, and Position is
 * applied afterwards. Without AttachTo, Position sets the world position; if AttachTo is given but
 * not found, the copy keeps the original's transform. A missing target ends the step with no copy.
 */
using UnityEngine;

public class scriptduplicateobject : ScriptStep {

    public string Target;
    public string Position;
    public string Name;
    public string AttachTo;

	public override void Begin()
    {
        if(Target != null)
        {
			GameObject TheTargetObject = VEAssetHierarchy.Find (Target, null);
			if(TheTargetObject == null){
				Finished();
				return;
			}
            GameObject newObject = GameObject.Instantiate(TheTargetObject);

            newObject.AddComponent<ScriptedObject>();
            if(AttachTo != null)
            {
				GameObject ParentAttachTO = VEAssetHierarchy.Find (AttachTo, null);
                if(ParentAttachTO != null)
                {
                    newObject.transform.position = ParentAttachTO.transform.position;
                    newObject.transform.rotation = ParentAttachTO.transform.rotation;
                    if(Position != null)
                    {
                        // The copy has no parent, so localPosition sets its world position and
                        // replaces the position copied above; the copied rotation stays.
                        newObject.transform.localPosition = ScriptStepUtils.ParsePosition(Position);
                    }
                }
            }
            else
            {
                if(Position != null)
                {
                    newObject.transform.position = ScriptStepUtils.ParsePosition(Position);
                }
            }

            if(Name != null)
            {
                newObject.transform.name = Name;
            }
        }
        else
        {
            Debug.Log("Error: No object of name: " + Target + " found in current scene.");
        }
        Finished();
    }
}
