/*
 * Shows a text-entry popup next to a UI element and hands the typed text back. PopupAt clears the
 * field, activates the popup, and sets the "Heading" and "Placeholder" texts. It then sets the
 * pivot by side, converts the element's screen point plus (x,y) into 800x600 canvas units, and
 * applies limit adjustments before focusing the input field. Commit passes the field's text to
 * TextHandler and hides the popup. Cancel only hides it, without calling the handler.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PopupTextEntry : MonoBehaviour {
	public InputField EntryField;
	public GameObject Panel;
	public GameObject Canvas;
	public enum AppearOnSide { left=0, right=1 };
	public delegate void HandleTextEntry(string Content);
	public HandleTextEntry TextHandler;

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

	private void Clear(GameObject Base) {
		EntryField.text=string.Empty;
	}


	public void UpdateList(GameObject Base) {
		// Clear the list
		Clear(Base);
	}

	public void Commit() {
		// TextHandler must be assigned before Commit is called.
		TextHandler(EntryField.text);
		gameObject.SetActive(false);
	}

	public void Cancel() {
		gameObject.SetActive(false);
	}

	public void PopupAt(float x,float y,AppearOnSide Sid,GameObject G,string Title,string Placeholder) {
		GameObject go=gameObject;
		UpdateList(go);

		go.SetActive(true);
		GameObject ot=FindAssetNamed("Heading",go);
		Text txt=ot.GetComponent<Text>();
		txt.text=Title;

		ot=FindAssetNamed("Placeholder",go);
		txt=ot.GetComponent<Text>();
		txt.text=Placeholder;
		// Set the pivot
		RectTransform rt = G.GetComponent<RectTransform>();
		Vector2 StartPos=RectTransformUtility.WorldToScreenPoint(null,rt.position);

		RectTransform prt=Panel.GetComponent<RectTransform>();
		if (Sid==AppearOnSide.left) {
			prt.pivot=new Vector2(0,1);
		}
		else {
			prt.pivot=new Vector2(1,1);
		}
		RectTransform Crt=G.GetComponent<RectTransform>();
		Vector2 pos=Crt.localToWorldMatrix.MultiplyPoint(new Vector2(StartPos.x+x,StartPos.y+y));
		Vector2 NormPos=Canvas.GetComponent<RectTransform>().worldToLocalMatrix.MultiplyPoint(pos);
		if (NormPos.x<0) {
			NormPos.x=0;
		}
		if (NormPos.y<0) {
			NormPos.y=0;
		}
		Vector2 JPos=new Vector2(StartPos.x+x,StartPos.y+y);
		// JPos will be invalid, need correction between Canvas and Screen
		JPos.x=JPos.x * (800f/Screen.width);
		JPos.y=JPos.y * (600f/Screen.height);
		prt.anchoredPosition=JPos;

		// Check we don't flow out of the screen area...
		Vector2 Limit=new Vector2(Screen.width,Screen.height);
		float Ymod=600f/Screen.height;
		Limit.x*=800f/Screen.width;
		Limit.y*=Ymod;
		Vector2 Nsd=prt.anchoredPosition+prt.sizeDelta;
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
		Debug.Log("Original Position: "+prt.anchoredPosition+" Limit: "+Limit+" Adjusted: "+Nsd+" / "+Adj);
		prt.anchoredPosition+=Adj;
		Vector3 v3=RectTransformUtility.WorldToScreenPoint(null,new Vector3(x,y,0));
		// Selecting and activating the field lets keystrokes reach it without an extra click.
		EventSystem.current.SetSelectedGameObject(EntryField.gameObject,null);
		EntryField.ActivateInputField();
	}

}
