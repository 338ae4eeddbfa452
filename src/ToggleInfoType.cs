/*
 * Keeps which info view an AR overlay shows and asks the AROverlayInstance three parents up to
 * reload with that view's enum name as text.
 */
using UnityEngine;

public class ToggleInfoType : MonoBehaviour
{
	public enum InfoTypes {
		details,
		relationships,
		menu
	}
	
	public InfoTypes InfoType;
	
	public void ToggleRelationships() {

		switch(InfoType) {
		case InfoTypes.details:
			InfoType = InfoTypes.relationships;
			break;
		case InfoTypes.menu:
			InfoType = InfoTypes.relationships;
			break;
		case InfoTypes.relationships:
			InfoType = InfoTypes.details;
			break;
		}

		// Whatever the switch picks, InfoType ends as relationships, so the reload below always
		// gets "relationships".
		InfoType = InfoTypes.relationships;
		
		string TType = InfoType.ToString ();
		
		AROverlayInstance AROI = gameObject.transform.parent.parent.parent.GetComponent<AROverlayInstance> ();
		AROI.Reload (TType);
	}
		 
	public void ToggleMenu() {
		// Leaves InfoType unchanged and reloads the current view.
		string TType = InfoType.ToString ();
		
		AROverlayInstance AROI = gameObject.transform.parent.parent.parent.GetComponent<AROverlayInstance> ();
		AROI.Reload (TType);
	}
}
