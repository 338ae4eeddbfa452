using UnityEngine;

/// <summary>
/// Attached to the camera feed panel object.
/// </summary>
public class CameraFeedPanel : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
