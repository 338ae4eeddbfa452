using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Resets the toggle to "Video Feeds" before the object is deactivated.
/// </summary>
public class CameraControl : UITransition {
	public ToggleSet Toggle;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// Closes this UI element
	/// </summary>
	public void ForceCloseUI() {
		Toggle.ToggleTo ("Video Feeds");
		gameObject.SetActive (false);
		m_Open = false; // Skips the animation and just closes the menu
	}
}
