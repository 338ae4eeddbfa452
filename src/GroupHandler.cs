using UnityEngine;

/*
 * This Script handles all of the functionality for the dialog button that adds a group.
 */
public class GroupHandler : MonoBehaviour {

    public PopupTextEntry PopupText;
    public CollabConnection CollabUI;
    public GameObject AlignWith;
    public void OnClick()
    {
        // Setup my alignment
        if (AlignWith == null)
        {
            // With no AlignWith set, the popup is placed relative to this button itself.
            AlignWith = this.gameObject;
        }
        // Disable and turn on to reset the popup text box position
        PopupText.gameObject.SetActive(false);
        PopupText.gameObject.SetActive(true);
        PopupText.TextHandler = HandleGroupChange;
        PopupText.PopupAt(-750, -400, PopupTextEntry.AppearOnSide.left, AlignWith,
            "Enter a new Group Name:", "Group Name Here");
    }

    /// <summary>
    /// The text entered in the popup goes to CollabConnection unchanged as the new group name.
    /// </summary>
    public void HandleGroupChange(string Name)
    {
        CollabConnection.AddGroup(Name);
    }
}
