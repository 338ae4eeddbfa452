/*
 * Keeps the controller's Track flag, this button's sprite and the stored TwistModeEnabled
 * preference in step. Start loads the preference, which defaults to 0, and ToggleGloveMode flips
 * all three together.
 */
using UnityEngine;
using UnityEngine.UI;

public class GloveToggle : MonoBehaviour {

	public GloveController Ctrl;
	public Sprite NotTracking;
	public Sprite Tracking;

	// Use this for initialization
	void Start () {
		

		int TwistMode = PlayerPrefs.GetInt("TwistModeEnabled", 0);
		
		// Only a stored value of exactly 1 enables tracking; any other value disables it.
		if (TwistMode == 1)
		{
			Ctrl.Track = true;
		} else {
			
			Ctrl.Track = false;
		}
		
		if (Ctrl.Track)
		{
			Image I = gameObject.GetComponent<Image>();
			I.sprite = Tracking;
		} else
		{
			Image I = gameObject.GetComponent<Image>();
			I.sprite = NotTracking;
		}
	}

	public void ToggleGloveMode()
	{
		// Toggle Status
		if (Ctrl.Track)
		{
			Ctrl.Track = false;
			Image I = gameObject.GetComponent<Image>();
			I.sprite = NotTracking;
			PlayerPrefs.SetInt ("TwistModeEnabled", 0);
		} else {
			Ctrl.Track = true;
			Image I = gameObject.GetComponent<Image>();
			I.sprite = Tracking;
			PlayerPrefs.SetInt ("TwistModeEnabled", 1);
		}

	}
}
