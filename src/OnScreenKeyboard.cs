/*
 * Open shows the keyboard at once, while Close defers hiding and skips it if Open ran meanwhile.
 */
using UnityEngine;

public class OnScreenKeyboard : MonoBehaviour {
	private float CloseTimer=-1;
	private float LastOpen=-1;
	private VirtualKeyboard Kb=new VirtualKeyboard();

	public void Open() {
		Debug.Log("Trying To Open On-Screen Keyboard");
		LastOpen=Time.time;
		Kb.ShowOnScreenKeyboard();
	}

	public void Close() {
		Debug.Log("Triggering Close on OSK");
		CloseTimer=Time.time-0.1f;
	}

	// Update is called once per frame
	public void Update () {
		// Close at t=10 sets CloseTimer to 9.9, so the hide runs on the first frame after t=11.0.
		if (Time.time-CloseTimer>1.1f) {
			if (LastOpen<CloseTimer) {
				Debug.Log("Trying To Hide On-Screen Keyboard");
	   		   	Kb.HideOnScreenKeyboard();
			}
			CloseTimer=-1;
		}
	}
}
