/*
 * Builds and shows a scrolling pop-up menu from Items. UpdateList destroys earlier clones, hides
 * the "StyleButton" template, appends a cancel entry if needed, and clones the template once per
 * item. Each item is split on SplitChar into a label and an optional code, which are stored on the
 * clone's PopupMenuButton with its index. PopupAt positions the panel beside a UI element, and
 * ButtonPressed hides the menu and passes the chosen index and code to ClickHandler.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PopupListMenu : MonoBehaviour {
	public GameObject ListItem;
	public GameObject Panel;
	public GameObject Canvas;
	private Button CancelButton;
	public List<string> Items=new List<string>();
	public enum AppearOnSide { left=0, right=1 };
	public delegate void HandleClick(int i,string Code);
	public HandleClick ClickHandler;
	private Vector3 OriginalPosition = Vector3.zero;
	public GameObject ScrollBar;

	void Start() {
		OriginalPosition = transform.localPosition;
	}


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

	/// <summary>
	/// Deletes every sibling of ListItem except ListItem itself; Unity's Destroy takes effect after
	/// the frame, so index-based iteration still visits each child.
	/// </summary>
	private void Clear(GameObject Base) {
		// Find the list base...
		Transform T=ListItem.transform.parent;
		for (int i=0;i<T.childCount;i++) {
			GameObject GO=T.GetChild(i).gameObject;
			if (GO==ListItem) {
				continue;
			}
			Destroy(GO);
		}
	}


	public void UpdateList(GameObject Base,char SplitChar='#') {
		// Clear the list
		float height = 0;

		Clear(Base);
		GameObject LI=FindAssetNamed("StyleButton",Base);
		LI.SetActive(false);
		if (Items.Count==0) {
			Debug.LogError("Popup Cancelled - No Content!");
			return;
		}
		// An item such as "Cancel#c" already counts, so nothing is appended.
		if (!Items[Items.Count-1].ToLower().Contains("cancel")) {
			Items.Add("!CANCEL!");
		}

		for (int i=0;i<Items.Count;i++) {
			GameObject opt=Instantiate(LI);
			opt.transform.SetParent(LI.transform.parent,false);
			RectTransform rt=opt.GetComponent<RectTransform>();
			// Each clone sits 28 units below the template per index, e.g. item 3 is shifted down
			// by 84.
			rt.anchoredPosition=rt.anchoredPosition+new Vector2(0,-28*i);
			opt.SetActive(true);
			string [] SpSplit=Items[i].Split(SplitChar);

			Button but=opt.GetComponent<Button>();
			// The marker is renamed to "Cancel" inside Items, so a later UpdateList sees "cancel"
			// in the last item and does not append a second one.
			if (Items.Count>1 && Items[i].Contains("!CANCEL!")) {
				but.gameObject.name="Cancel";
				Items[i]="Cancel";
				CancelButton=but;
			}
			PopupMenuButton pmb=opt.GetComponent<PopupMenuButton>();
			pmb.ID=i;
			pmb.Code=string.Empty;
			if (SpSplit.Length>1) {
				pmb.Code=SpSplit[1];
			}
			GameObject TO=FindAssetNamed("Name",opt);
			Text txt=TO.GetComponent<Text>();
			txt.text=SpSplit[0];
		}


		// Resize the Panel
		height=5+Items.Count*29;
		float ph=height;
		if (height>200) {
			ph=200;
		}
		RectTransform rt1=Panel.GetComponent<RectTransform>();
		rt1.sizeDelta=new Vector2(222,ph+35);
		rt1=FindAssetNamed("Content",Base).GetComponent<RectTransform>();
		rt1.sizeDelta=new Vector2(rt1.sizeDelta.x,height);
		rt1=ScrollBar.GetComponent<RectTransform>();
		rt1.sizeDelta=new Vector2(rt1.sizeDelta.x,ph+35);
		Scrollbar sb=ScrollBar.GetComponent<Scrollbar>();
		sb.value=1;	
	}

	public void ButtonPressed(int Index,string Code) {
		// An item with no code reports its own text, e.g. "Cancel".
		if (Code==string.Empty) {
			Code=Items[Index];
		}
		// The menu is hidden before the handler runs; a handler exception is logged and not
		// rethrown.
		gameObject.SetActive(false);
		try {
			ClickHandler(Index,Code);
		}
		catch (System.Exception ge) {
			Debug.LogError("Exception In List Handler: "+ge.Message+" / "+ge.StackTrace);
		}
	}

	public void PopupAt(float x,float y,AppearOnSide Sid,GameObject G,string Title,char SplitChar='#') {
		GameObject go=gameObject;
		UpdateList(go,SplitChar);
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
		// Try a parent reset technique...
		Transform T=Panel.transform.parent;
		// The panel is placed at (-x,y) relative to G, then moved back to its old parent with its
		// world position kept.
		Panel.transform.SetParent(G.transform,false);
		prt.anchoredPosition=new Vector2(-x,y);
		Panel.transform.SetParent(T,true);
        Panel.transform.localScale = Vector3.one;

        // Check we don't flow out of the screen area...
        Vector2 Limit=new Vector2(Screen.width,Screen.height);
		// Both limits are scaled by the width ratio alone.
		float Ymod=800f/Screen.width;
		Limit*=Ymod;
		Vector2 Nsd=-prt.anchoredPosition+prt.sizeDelta;
		Vector2 Adj=Vector2.zero;
		if (Mathf.Abs(Nsd.x)>Limit.x) {
			Adj.x+=(Nsd.x-Limit.x);
		}
		if (Mathf.Abs(Nsd.y)>Limit.y) {
			Adj.y+=(Nsd.y-Limit.y);
		}
		prt.anchoredPosition+=Adj;
		// The list is rebuilt a second time; the renamed cancel entry keeps it from being added
		// twice.
		UpdateList(go,SplitChar);
		go.SetActive(true);
	}

	/// <summary>
	/// Places the panel at G's screen point converted into the first child's local space, with y
	/// doubled.
	/// </summary>
	public void PopupAtOld(float x,float y,AppearOnSide Sid,GameObject G,string Title) {
		GameObject go=gameObject;
		UpdateList(go,'#');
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
		RectTransform orig=G.transform.parent.gameObject.GetComponent<RectTransform>();
		Vector2 lp;
		Vector2 StartPos=RectTransformUtility.WorldToScreenPoint(null,rt.transform.position);
		RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.GetChild(0).GetComponent<RectTransform>(),StartPos,null,out lp);
		prt.anchoredPosition=new Vector2(-lp.x,lp.y*2);
	}

}
