/*
 * Shows a yes/no confirmation popup placed next to a UI element. PopupAt activates the popup, sets
 * the "Heading" text, pivots the panel by side, and converts the element's screen position plus
 * (x,y) into 800x600 canvas units before nudging the panel back inside the screen. Commit and
 * Cancel pass yes or no to ClickHandler and then hide the popup, so ClickHandler must be set
 * before either is used.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PopupConfirm : MonoBehaviour {
	public GameObject Panel;
	public GameObject Canvas;
	public enum AppearOnSide { left=0, right=1 };
	public enum Result { yes=0, no=1 };
	public delegate void HandleConfirmResponse(Result Res);
	public HandleConfirmResponse ClickHandler;

	/// <summary>
	/// Depth-first search that checks the parent itself first and returns the first object with
	/// that exact name, or null.
	/// </summary>
	public static GameObject FindAssetNamed(string Name,GameObject Parent) {
		if (Parent.name==Name) {
			return Parent;
		}
		for (int i=0;i<Parent.transform.childCount;i++) {
			GameObject opt=FindAssetNamed(Name,Parent.transform.GetChild(i).gameObject);
			if (opt!=null) {
				return opt;
			}
		}
		return null;
	}



	private void UpdateList(GameObject Base) {
	}



	public void Commit() {
		ClickHandler(Result.yes);
		gameObject.SetActive(false);
	}

	public void Cancel() {
		ClickHandler(Result.no);
		gameObject.SetActive(false);
	}

	public void PopupAt(float x,float y,AppearOnSide Sid,GameObject G,string Title) {
		GameObject go=gameObject;
		UpdateList(go);
		go.SetActive(true);
		GameObject ot=FindAssetNamed("Heading",go);
		Text txt=ot.GetComponent<Text>();
		txt.text=Title;
		// Set the pivot
		RectTransform prt=Panel.GetComponent<RectTransform>();
		if (Sid==AppearOnSide.left) {
			prt.pivot=new Vector2(0,1);
		}
		else {
			prt.pivot=new Vector2(1,1);
		}

		RectTransform rt=G.GetComponent<RectTransform>();
		Vector2 StartPos=RectTransformUtility.WorldToScreenPoint(null,rt.position);
		Vector2 JPos=new Vector2(StartPos.x+x,StartPos.y+y);
		// JPos will be invalid, need correction between Canvas and Screen
		JPos.x=JPos.x * (800f/Screen.width);
		JPos.y=JPos.y * (600f/Screen.height);
		prt.anchoredPosition=JPos;

		// Check we don't flow out of the screen area...
		Vector2 Limit=new Vector2(Screen.width,Screen.height);
		// The limits take the same canvas units as JPos.
		float Ymod=600f/Screen.height;
		Limit.x*=800f/Screen.width;
		Limit.y*=Ymod;
		Vector2 Nsd=-prt.anchoredPosition+prt.sizeDelta;
		Vector2 Adj=Vector2.zero;
		if (Mathf.Abs(Nsd.x)>Limit.x) {
			Adj.x+=(Nsd.x-Limit.x);
		}
		if (Mathf.Abs(Nsd.y)>Limit.y) {
			Adj.y+=(Nsd.y-Limit.y);
		}
		// If the panel's top is lower than its own height, it is pushed up by the shortfall, e.g.
		// y 100 and height 150 gives +50.
		if (prt.anchoredPosition.y<prt.sizeDelta.y) {
			Adj.y-=(prt.anchoredPosition.y-prt.sizeDelta.y);
		}
		prt.anchoredPosition+=Adj;
	}

}
