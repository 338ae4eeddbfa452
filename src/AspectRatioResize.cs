using UnityEngine;

public class AspectRatioResize : MonoBehaviour {
	public GameObject TargetPanel;
	private RectTransform RT;
	// Use this for initialization
	void Start () {
		// Caches the panel's RectTransform, so TargetPanel must be set before Start.
		RT=TargetPanel.GetComponent<RectTransform>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
