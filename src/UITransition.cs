using UnityEngine;


/// <summary>
/// Base panel driven by the Animator bools "In" and "Out": open sets In, close clears both,
/// override sets both, and restore goes back to In only. A panel that calls OverrideUI(T) records
/// T, and each UIUpdate restores it once T is no longer open. CancelUI drops that link and marks
/// the panel closed. Subclasses can replace these visuals, and Restore can skip the visual restore.
/// </summary>
public class UITransition : MonoBehaviour
{
	Animator An;
	/// <summary>
	/// OpenByDefault is handled on the first UIUpdate call, not at load.
	/// </summary>
	bool Started = false;

	public bool OpenByDefault = false;
	public bool m_Open = false;

	UITransition OverriddenBy = null;

	void Update()
	{
		UIUpdate ();
	}

	public bool IsOpen {
		get { return m_Open; }
	}
	
	public bool IsForeground {
		get {
			// A panel that has been overridden counts as background even while open.
			if(OverriddenBy != null) {
				return false;
			} else {
				return m_Open;
			}
		}
	}

	/// <summary>
	/// Returning false skips UIRestore, but RestoreUI still clears OverriddenBy.
	/// </summary>
	protected virtual bool Restore()
	{
		return true;
	}

	protected virtual void UIIn()
	{
		An.SetBool ("In", true);
		An.SetBool ("Out", false);
	}

	protected virtual void UIClose()
	{
		An.SetBool ("In", false);
		An.SetBool ("Out", false);
	}

	protected virtual void UIOverride()
	{
		An.SetBool ("In", true);
		An.SetBool ("Out", true);
	}

	protected virtual void UIRestore()
	{
		An.SetBool ("In", true);
		An.SetBool ("Out", false);
	}

	protected void UIUpdate()
	{
		if (!Started) {
			if (OpenByDefault) {
				OpenUI ();
			}
			Started = true;
		}
		if(OverriddenBy != null) {
			if(!OverriddenBy.IsOpen) {
				Debug.Log ("Overriding UI Closed!");
				RestoreUI ();
			}
		}
	}

	public void CancelUI()
	{
		// Has an effect only on an overridden panel: it marks the panel closed and drops the
		// overriding panel, so UIUpdate never restores it.
		if (OverriddenBy != null) {
			m_Open = false;
			OverriddenBy = null;
		}
	}

	public void OpenUI()
	{
		gameObject.SetActive (true);
		// The Animator is looked up on first use here or in CloseUI.
		if (An == null) {
			An = gameObject.GetComponent<Animator> ();
		}
		UIIn ();
		m_Open = true;
	}

	public void ToggleUI()
	{
		if (m_Open) {
			CloseUI ();
		} else {
			OpenUI ();
		}
	}

	protected void CloseUI ()
	{
		if (An == null) {
			An = gameObject.GetComponent<Animator> ();
		}
		UIClose();
		m_Open = false;
	}

	protected void OverrideUI (UITransition T)
	{
		Debug.Log ("Overriding..." + gameObject.name + " With " + T.gameObject.name);
		UIOverride ();
		// T should report open by the next UIUpdate; otherwise this panel restores itself at once.
		OverriddenBy = T;
	}

	public void RestoreUI ()
	{
		if (Restore ()) {
			UIRestore ();
		}
		OverriddenBy = null;
	}

	protected virtual void TransitionComplete()
	{

	}
}
