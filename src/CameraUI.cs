/*
 * Lets the user pick a camera from a scrolling list and shows that camera's feed in VideoPanel.
 * Update builds the list once, as soon as CameraSystem.instance has at least one camera. It clones
 * ButtonToClone once per camera name and adds a final Cancel button, and every button calls
 * ActivateCamera. While a feed is not playing, Update shows the feed's status text in
 * StatusDisplay.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CameraUI : MonoBehaviour
{
	
	public GameObject ButtonToClone;
	public GameObject Scroller;
	public RawImage VideoPanel;
	public Text CameraName;

	bool Loaded = false;
	public ToggleSet Toggle;

	CameraSystemTexture Playback;
	public Text StatusDisplay;

	// Use this for initialization
	void Start ()
	{
	}

	/// <summary>
	/// Any earlier feed is stopped and its component destroyed before a new one is added, so this
	/// script keeps at most one CameraSystemTexture on the panel. "Cancel" instead toggles back to
	/// "Video Feeds" and hides the parent object.
	/// </summary>
	public void ActivateCamera(string s) {
		if (s == "Cancel") {
			if (Playback != null) {
				Playback.Feed.Stop ();
				Destroy (Playback);
			}
			Toggle.ToggleTo ("Video Feeds");
			transform.parent.gameObject.SetActive (false);
		} else {
			Debug.Log ("Activating Web Camera Feed - " + s);
			if (Playback != null) {
				Playback.Feed.Stop ();
				Destroy (Playback);
			}

			Playback = VideoPanel.gameObject.AddComponent<CameraSystemTexture> ();
			Playback.Feed = CameraSystem.instance.GetFeed (s);

			if (CameraName != null)
				CameraName.text = s;
		}
	}

	// Update is called once per frame
	void Update ()
	{
		if (Playback != null && StatusDisplay != null) {
			if (Playback.Playing) {
				StatusDisplay.gameObject.SetActive (false);
			} else {
				StatusDisplay.text = Playback.Feed.GetStatus ();
				StatusDisplay.gameObject.SetActive (true);
			}
		}

		if (Loaded == false && CameraSystem.instance != null && CameraSystem.instance.Cameras.Count > 0 && ButtonToClone) {
			ButtonToClone.SetActive (false);
			RectTransform R = ButtonToClone.GetComponent<RectTransform> ();
			float CurY = R.anchoredPosition.y;
			foreach (string SF in CameraSystem.instance.Cameras) {
				GameObject B = Instantiate (ButtonToClone);
				B.SetActive (true);
				B.transform.SetParent (ButtonToClone.transform.parent, false);
				RectTransform BRT = B.GetComponent<RectTransform> ();
				BRT.anchoredPosition = new Vector2 (R.anchoredPosition.x, CurY);

				Text BT = B.GetComponentInChildren<Text> ();
				BT.text = SF;

				// Copying the name into a fresh local on each iteration gives every click listener
				// its own camera name instead of one shared loop variable.
				string tempSF = SF;

				Button BU = B.GetComponent<Button> ();
				BU.onClick.AddListener (() => {
					ActivateCamera (tempSF);
				});

				CurY -= 35;
			}

			GameObject BY = Instantiate (ButtonToClone);
			BY.SetActive (true);
			BY.transform.SetParent (ButtonToClone.transform.parent, false);
			RectTransform BYRT = BY.GetComponent<RectTransform> ();
			BYRT.anchoredPosition = new Vector2 (R.anchoredPosition.x, CurY);

			Text BYT = BY.GetComponentInChildren<Text> ();
			BYT.text = "Cancel";

			Button BUU = BY.GetComponent<Button> ();
			BUU.onClick.AddListener (() => {
				ActivateCamera ("Cancel");
			});

			CurY -= 40;

			// Adjust the Scrolling area for all of our buttons
			RectTransform BRY = ButtonToClone.transform.parent.gameObject.GetComponent<RectTransform> ();
			// Each camera button sits 35 units below the one before it, and CurY drops 40 more
			// after Cancel. With the template at y 0 and three cameras, the buttons sit at 0, -35
			// and -70, Cancel sits at -105, CurY ends at -145 and the content height becomes 155.
			BRY.sizeDelta = new Vector2(BRY.sizeDelta.x, -CurY + 10);

			Loaded = true;
		}
	}
}


public class CameraUIButton : MonoBehaviour
{
	public CameraUI UI;
	public string Command;

	public void Activate ()
	{
		UI.ActivateCamera (Command);
	}
}
