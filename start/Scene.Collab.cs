// The collaboration part: the connection on the core object, the toolbar's collaboration button, and the
// collaboration panel with the contact and group list, the group button and the chat window.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
    static void BuildCollab(Options o)
    {
        CollabConnection collab = Core.AddComponent<CollabConnection>();
        collab.UseWebSocket = o.Collab == "websocket";
        collab.IdleColor = new Color(0, 0, 0, 0.5f);

        GameObject panel = Panel("Collaboration", Canvas);
        panel.SetActive(false);
        panel.AddComponent<Animator>();
        GameObject button = Place(Button("CollabButton", Canvas.transform.Find("Toolbar").gameObject), 330, 0);
        Wire(button, panel.AddComponent<UITransition>(), "ToggleUI");
        collab.CollabButtonImage = button.GetComponent<Image>();
        collab.ContactList = (RectTransform)List(panel).transform;

        // The rows: a group, which joins it when clicked, and a contact with its message and share icons.
        collab.GroupRow = Row("GroupRow", Prefabs);
        collab.ContactRow = Panel("ContactRow", Prefabs).AddComponent<CollabContactUI>();
        collab.ContactRow.Collab = collab;
        Label("Label", collab.ContactRow.gameObject, "");
        collab.ContactRow.MessageIcon = Place(Button("MessageIcon", collab.ContactRow.gameObject), 100, 0);
        Wire(collab.ContactRow.MessageIcon, collab.ContactRow, "MessageUser");
        collab.ContactRow.ShareIcon = Place(Button("ShareIcon", collab.ContactRow.gameObject), 140, 0);
        Wire(collab.ContactRow.ShareIcon, collab.ContactRow, "ShareWithUser");

        collab.ButtonIcons = Panel("Icons", panel);
        GameObject group = Button("GroupButton", collab.ButtonIcons);
        GroupHandler handler = group.AddComponent<GroupHandler>();
        handler.PopupText = Canvas.transform.Find("TextEntryPopup").GetComponent<PopupTextEntry>();
        handler.CollabUI = collab;
        Wire(group, handler, "OnClick");

        TextChatSession chat = collab.TextChat = Panel("Chat", panel).AddComponent<TextChatSession>();
        chat.Content = (RectTransform)Panel("Lines", chat.gameObject).transform;
        chat.Entry = Field("Entry", chat.gameObject, -300).GetComponent<InputField>();
        Wire(Place(Button("Send", chat.gameObject), 200, -300), chat, "Send");
        collab.MessagePrefab = Label("Message", Prefabs, "");
    }
}
