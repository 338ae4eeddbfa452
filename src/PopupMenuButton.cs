using UnityEngine;

/// <summary>
/// A row of a PopupListMenu. The menu gives each row its ID and Code; the row's click hands them back to the menu.
/// </summary>
public class PopupMenuButton : MonoBehaviour
{
	public int ID;
	public string Code;

	public void Pressed()
	{
		GetComponentInParent<PopupListMenu>().ButtonPressed(ID, Code);
	}
}
