using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Toolbar of buttons, each tied to a UITransition panel. ToggleTo opens or closes the named panel
/// and closes every other one; Escape closes the first open panel. A "Video Feeds" button is taken
/// out of Toggles while no cameras exist, and LateUpdate puts it back when cameras appear. Every
/// MaxInterval seconds LateUpdate samples the AR video texture and sets ContrastColor to the
/// inverse of its average brightness. Between samples CurrentColor moves toward ContrastColor by
/// 0.1 per frame and is applied to all button icons, the Options image and the collaboration idle
/// color.
/// </summary>
public class ToggleSet : MonoBehaviour
{
	[Serializable]
	public class ToggleButton {
		public UITransition UIElement;
		public string Name;
		public Image Img;
		public Image Panel;
	}

	public List<ToggleButton> Toggles;
	public ARController ARSource;

	/// <summary>
	/// Starts as half-transparent black; later only r, g and b change, so alpha stays 0.5.
	/// </summary>
	Color ContrastColor = new Color(0,0,0,0.5f);
	Color CurrentColor;

	public float MaxInterval = 10.0f;
	/// <summary>
	/// Counts seconds down to the next brightness sample, then resets to MaxInterval.
	/// </summary>
	float UpdateTextureTime = 10.0f;

	public Image Options;

	void Start()
	{
		UpdateTextureTime = MaxInterval;
		CurrentColor = ContrastColor;

		// Remove the video button if there's no source, and cache it if its there
		ToggleButton VideoButton = Toggles.Find (x => x.Name == "Video Feeds");
		if (VideoButton != null) {
			CameraSystem CS = DataCore.GetCore ().GetComponent<CameraSystem>();
			if(CS.Cameras.Count == 0)
			{
				VideoButton.Img.enabled = false;
				VideoButton.Panel.enabled = false;
				Toggles.Remove(VideoButton);
			}

			// Kept even after removal, so LateUpdate can add it back.
			VideoFeedButton = VideoButton;
		}
	}

	/// <summary>
	/// Null when Toggles has no entry named "Video Feeds".
	/// </summary>
	ToggleButton VideoFeedButton;

	// Returns T/F depending on if we're closing anything
	public bool Escape()
	{
		// Returns true after closing one panel; only the first open panel is closed per call.
		foreach(ToggleButton UIB in Toggles) {
			if(UIB != null && UIB.UIElement != null) {
				if(UIB.UIElement.IsOpen) {
					UIB.UIElement.ToggleUI ();
					UIB.Img.color = ContrastColor;
					return true;
				}
			}
		}
		return false;
	}

	public void ToggleTo(string S)
	{
		foreach(ToggleButton UIB in Toggles) {
			if(UIB.UIElement != null) {
				if(S == UIB.Name) {
					// The named panel opens if closed and closes if open, and every other open
					// panel is closed, so at most one panel stays open.
					if(!UIB.UIElement.IsOpen) {
						UIB.UIElement.OpenUI ();
					} else {
						UIB.UIElement.ToggleUI ();
					}
				} else {
					if(UIB.UIElement.IsOpen) { UIB.UIElement.ToggleUI (); }
				}
			} 

			if(UIB.Img != null) {
				UIB.Img.color = ContrastColor;
			}
		}
	}

	void LateUpdate()
	{
		if (VideoFeedButton != null) {
			CameraSystem CS = DataCore.GetCore ().GetComponent<CameraSystem> ();
			if (CS.enabled && CS.Cameras.Count > 0) {
				// Img.enabled records whether the button is currently in Toggles, so it is added
				// or removed once per change instead of every frame.
				if (!VideoFeedButton.Img.enabled) {
					VideoFeedButton.Img.enabled = true;
					Toggles.Add (VideoFeedButton);
				}
			} else if (!CS.enabled || CS.Cameras.Count <= 0) {
				if (VideoFeedButton.Img.enabled) {
					VideoFeedButton.Img.enabled = false;
					Toggles.Remove (VideoFeedButton);
				}
			} 
		}


		if (ARSource != null) {
			GameObject G = ARSource.GetVideoObject ();
			if (G != null) {
				UpdateTextureTime -= Time.deltaTime;
				if (UpdateTextureTime <= 0) {
					Texture2D T = ARSource.GetTexture ();
					if (T != null) {
						Color ColorAtCenter = T.GetPixel (T.width / 2, T.height / 2);
						Color[] Colors = T.GetPixels ();

						float AverageBrightness = 0;
						int count = 0;
						foreach (Color C in Colors) {
							AverageBrightness += (C.r + C.g + C.b) / 3.0f;
							count++;
						}

						// If every pixel is (0.2,0.2,0.2), the average is 0.2 and the contrast
						// value is 0.8, giving light icons over dark video.
						AverageBrightness = AverageBrightness / count;
						AverageBrightness = 1 - AverageBrightness;
						ContrastColor.r = AverageBrightness;
						ContrastColor.g = AverageBrightness;
						ContrastColor.b = AverageBrightness;

					} else {
						Debug.Log ("Texture returned was null");
					}
					UpdateTextureTime = MaxInterval;
				} else {
					// Only r is compared, because r, g and b always hold the same value. Moving
					// from 0.5 toward 0.75 gives 0.6, 0.7, then 0.8, which overshoots and is
					// clamped to 0.75.
					if (CurrentColor.r < ContrastColor.r) {
						CurrentColor.r += 0.1f;
						CurrentColor.g += 0.1f;
						CurrentColor.b += 0.1f;

						if (CurrentColor.r > ContrastColor.r) {
							CurrentColor = ContrastColor;
						}
					} else if (CurrentColor.r > ContrastColor.r) {
						CurrentColor.r -= 0.1f;
						CurrentColor.g -= 0.1f;
						CurrentColor.b -= 0.1f;

						if (CurrentColor.r < ContrastColor.r) {
							CurrentColor = ContrastColor;
						}
					}
					foreach (ToggleButton TB in Toggles) {
						TB.Img.color = CurrentColor;
					}
					Options.color = CurrentColor;
					if (CollabConnection.Instance != null) {
						CollabConnection.Instance.IdleColor = CurrentColor;
					}
				}
			} else {
				Debug.Log("G is NULL");
			}
		}
	}

}
