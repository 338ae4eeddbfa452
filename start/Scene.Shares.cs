// The shares: the share handlers on the collaboration panel, which a contact's share icon offers in the action
// menu; the chat's entry for a share that arrives, with its Accept button; the chat button; and the screenshot
// button beside the group button, whose shot SendScreen on the core object takes with the toolbar and the
// collaboration icons hidden.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
    static void BuildShares(Options o)
    {
        CollabConnection collab = CollabConnection.Instance;
        GameObject toolbar = Canvas.transform.Find("Toolbar").gameObject;
        collab.Shares = Canvas.transform.Find("Collaboration").gameObject;
        collab.Shares.AddComponent<ShareURL>();
        collab.Shares.AddComponent<ShareJoinGroup>();
        collab.Shares.AddComponent<ShareSelectAsset>();
        collab.Shares.AddComponent<ShareShowAsset>();
        collab.Shares.AddComponent<ShareSendPinList>().ARC = toolbar.GetComponent<ToggleSet>();
        collab.Shares.AddComponent<ShareAddPin>();
        collab.ShareMenu = Canvas.transform.Find("ActionMenu").GetComponent<PopupListMenu>();

        MessageShareData entry = Label("ShareMessage", Prefabs, "").AddComponent<MessageShareData>();
        entry.CollabUI = collab;
        entry.TextChatUI = collab.TextChat;
        Wire(Place(Button("Accept", entry.gameObject), 300, 0), entry, "AcceptShare");
        collab.ShareMessagePrefab = entry.gameObject;

        // The chat window that an accepted share closes opens again with the chat button.
        Wire(Place(Button("ChatButton", collab.ButtonIcons), 80, 0), collab.TextChat.gameObject, "SetActive", true);
        GameObject shot = Place(Button("ScreenShotButton", collab.ButtonIcons), 40, 0);
        collab.ScreenShotImage = shot.GetComponent<Image>();
        Wire(shot, shot.AddComponent<SendScreenButton>(), "SendScreenShot");
        Core.AddComponent<SendScreen>().UIObjects = new List<GameObject> { toolbar, collab.ButtonIcons };
    }
}
