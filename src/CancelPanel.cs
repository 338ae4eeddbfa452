/*
 * Passes the assigned attachable to ScriptAddonAttach.StopScript and hides the panel; with none
 * assigned, CancelScript does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class CancelPanel : MonoBehaviour {

	public Text Dialogue;
	public Text ButtonText;

	public ScriptAddonAttach.Attachable LostItem = null;

	public void CancelScript(){
		if(LostItem != null){
			ScriptAddonAttach.StopScript(LostItem);
			this.gameObject.SetActive(false);
		}
	}



}
