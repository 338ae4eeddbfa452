/*
 * Keeps a label object placed relative to a tracked target and shown or hidden along with it.
 * Initialize must run after TrackTarget is set: it moves the label onto the target, adds an
 * Identity if none is assigned, takes the target's first child MeshRenderer as the reference, and
 * records the text's starting rotation. Update then mirrors the reference renderer's enabled state
 * onto the label's own renderers and canvases, hides its parts beyond VisibilityRange from the
 * main camera, and either follows the target by LocalOffset or records the current LocalOffset.
 */
using UnityEngine;
using UnityEngine.UI;

public class EffectHandler : MonoBehaviour {
	public GameObject TrackTarget;
	public Vector3 LocalOffset;
	public Vector3 Offset;
	public bool TrackOffset=true;
	public bool TrackAngle=true;
	public bool TrackCamera=true;
	private Vector3 Angle;
	public Vector3 SavedAngle;
	public Vector3 LocalAngle;
	public Vector3 LocalScale;
	public Vector3 SavedScale;
	public Text Text;
	public Vector3 TextRotate=Vector3.zero;
	public Identity ID;
	public string Name;
	private Vector3 BaseTextRotation;
	public GameObject Background;
	public GameObject Foreground;
	public GameObject TextObject;
	public float VisibilityRange=100;
	// Use this for initialization
	void Start () {
	
	}

	public void Initialize() {
		if (TrackTarget==null) {
			return;
		}
		// Only an empty Name is replaced by the target's name; a null Name is kept.
		if (Name==string.Empty) {
			Name=TrackTarget.name;
		}
		transform.position=TrackTarget.transform.position;
		if (ID==null) {
			ID=gameObject.AddComponent<Identity>();
			ID.Name=Name;
			ID.ARDIID=-2;
		}
		MeshRenderer [] Mrs=TrackTarget.GetComponentsInChildren<MeshRenderer>();
		if (Mrs.Length>0) {
			RefRenderer=Mrs[0];
		}
		if (Text!=null) {
			BaseTextRotation=Text.rectTransform.localRotation.eulerAngles;
		}
		if (Text==null) {
			Text=gameObject.GetComponentInChildren<Text>();
		}
		if (Text!=null) {
			BaseTextRotation=Text.rectTransform.localRotation.eulerAngles;
		}
		// Angle is the heading of Offset, e.g. Offset (1,0,0) gives Euler (0,90,0) and Offset
		// (0,0,1) gives (0,0,0).
		Angle=Quaternion.LookRotation(Offset.normalized,Vector3.up).eulerAngles;
	}

	private MeshRenderer RefRenderer;
	private bool WasEnabled=true;
	// Update is called once per frame
	void Update () {
		// This runs before the TrackTarget check, and WasEnabled makes the children update only
		// when the reference renderer changes state.
		if (RefRenderer!=null) {
			if (!RefRenderer.enabled) {
				if (WasEnabled) {
					Canvas [] Cs=gameObject.GetComponentsInChildren<Canvas>();
					Renderer [] Rs=gameObject.GetComponentsInChildren<Renderer>();
					foreach (Renderer R in Rs) {
						R.enabled=false;
					}
					foreach (Canvas C in Cs) {
						C.enabled=false;
					}
					WasEnabled=false;
				}
			}
			else {
				if (!WasEnabled) {
					Canvas [] Cs=gameObject.GetComponentsInChildren<Canvas>();
					Renderer [] Rs=gameObject.GetComponentsInChildren<Renderer>();
					foreach (Renderer R in Rs) {
						R.enabled=true;
					}
					foreach (Canvas C in Cs) {
						C.enabled=true;
					}
					WasEnabled=true;
				}
			}
		}
		if (TrackTarget==null) {
			return;
		}
		if (Vector3.Distance(transform.position,Camera.main.transform.position)>VisibilityRange) {
			if (Background!=null) {
				Background.SetActive(false);
			}
			if (Foreground!=null) {
				Foreground.SetActive(false);
			}
			if (TextObject!=null) {
				TextObject.SetActive(false);
			}
		}
		else {
			if (Background!=null) {
				Background.SetActive(true);
			}
			if (Foreground!=null) {
				Foreground.SetActive(true);
			}
			if (TextObject!=null) {
				TextObject.SetActive(true);
			}
		}
		if (TrackOffset) {
			transform.position=TrackTarget.transform.position+LocalOffset;
		}
		else {
			// With offset tracking off, the label can be moved freely, and the new offset is kept
			// for when tracking resumes.
			LocalOffset=transform.position-TrackTarget.transform.position;
		}
		if (TrackAngle) {
			if (TrackCamera) {
			}
			else {
				gameObject.transform.rotation=Quaternion.Euler(Angle);
				gameObject.transform.Rotate(LocalAngle);
			}
			if (Text!=null) {
				RectTransform T=Text.rectTransform;
				Vector3 TextAngle=BaseTextRotation;
				// The text's z roll is set against the label's roll, e.g. LocalAngle.z 30 gives
				// the text -30, while its base x and y are kept.
				TextAngle.z=(-LocalAngle.z);
				T.localRotation=Quaternion.Euler(TextAngle);
			}
		}

	}
}
