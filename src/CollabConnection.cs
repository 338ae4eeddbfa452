using UnityEngine;

/// <summary>
/// The connection to the collaboration server. So far only what the toolbar sets: the colour of the idle
/// collaboration buttons, which follows the toolbar's tint against the camera image.
/// </summary>
public class CollabConnection : MonoBehaviour
{
	public static CollabConnection Instance;
	public Color IdleColor;

	/// <summary>
	/// The AR overlays: the content that the marker tracker places over the camera image.
	/// </summary>
	public GameObject Overlays;

	public void DisableOverlays()
	{
		Overlays.SetActive(false);
	}

	public void EnableOverlays()
	{
		Overlays.SetActive(true);
	}
}
