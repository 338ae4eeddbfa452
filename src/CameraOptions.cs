using UnityEngine;


/// <summary>
/// Starts hidden while making the Closer object visible.
/// </summary>
public class CameraOptions : MonoBehaviour {

	public ARController ARC;
	public GameObject Closer;

	// Use this for initialization
	void Start ()
	{
		// Runs on the first activation, so the panel closes itself on first show.
		gameObject.SetActive(false);
		if (Closer!=null) Closer.SetActive(true);
	}
	
	public void ShowCameraInfo()
	{

	}

}
