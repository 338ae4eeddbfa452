using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ColabClient;

/// <summary>
/// The connection to the collaboration server and its panel: the contact and group list, the chat window
/// and the collaboration button. Each time the asset server connects it connects as the signed-in user,
/// with the client that UseWebSocket chooses: the binary client to the server that the site's
/// "collabserver" setting names (host:port), or the chat socket of the asset server's site. The toolbar
/// sets IdleColor, the colour of the collaboration button while no message waits unread. Shares go in the
/// chat as "SHARE^" and a share handler's payload: the handlers on Shares, offered in ShareMenu; a share
/// that arrives shows in the chat as a copy of ShareMessagePrefab, which the user accepts.
/// </summary>
public class CollabConnection : MonoBehaviour
{
	public static CollabConnection Instance;
	public Color IdleColor;
	public bool UseWebSocket;
	public CollabClient Client;

	/// <summary>The asset server's address with its site, where shares are uploaded.</summary>
	public string ARDIServer;
	public GameObject ButtonIcons;
	public Image CollabButtonImage;
	public RectTransform ContactList;
	public GameObject GroupRow;
	public CollabContactUI ContactRow;
	public float RowHeight = 40;
	public TextChatSession TextChat;
	public GameObject MessagePrefab;
	public GameObject ShareMessagePrefab;
	public GameObject Shares;
	public PopupListMenu ShareMenu;
	public Image ScreenShotImage;

	public class ShareQueueItem
	{
		public IShareHandler Handler;
		public string Payload;
		public bool CloseOnAccept;
	}

	public int ChannelID;
	public bool ChannelUpdateRequired;

	static readonly Color MessageColor = new Color(1, 0.6f, 0, 1);
	bool Online;
	bool Unread;
	List<GameObject> Rows = new List<GameObject>();
	// Messages as they arrive, from the client's thread, shown in Update: each line, with its share if it is one.
	List<KeyValuePair<string, ShareQueueItem>> Arrived = new List<KeyValuePair<string, ShareQueueItem>>();
	IShareHandler[] Handlers;

	void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		Handlers = Shares.GetComponents<IShareHandler>();
	}

	void Update()
	{
		ARDIServer Server = DataCore.GetCore().GetComponent<ARDIServer>();
		if (Server.Connected != Online) {
			Online = Server.Connected;
			if (Online) {
				Connect(Server);
			} else if (Client != null) {
				Client.Disconnect();
			}
		}
		if (Client != null) {
			Client.Update();
		}
		if (ChannelUpdateRequired) {
			ChannelUpdateRequired = false;
			UpdateChannelList();
		}
		lock (Arrived) {
			foreach (KeyValuePair<string, ShareQueueItem> Line in Arrived) {
				AddLine(Line.Key, Line.Value);
				Unread = true;
			}
			Arrived.Clear();
		}
		if (TextChat.gameObject.activeInHierarchy) {
			Unread = false;
		}
		CollabButtonImage.color = Unread ? MessageColor : IdleColor;
	}

	void Connect(ARDIServer Server)
	{
		ARDIServer = Server.WebURL;
		string Address = UseWebSocket ? ARDIServer : Server.GetSetting("collabserver", string.Empty);
		if (Address == string.Empty) {
			Debug.Log("The site names no collaboration server");
			return;
		}
		if (Client == null) {
			Client = UseWebSocket ? (CollabClient)new UnityWebSocketCollabClient() : new UnityMumbleCollabClient();
			Client.Con = this;
		}
		if (!Client.Connect(Address, Server.Username, Server.Password)) {
			Debug.Log("Could not connect to the collaboration server " + Address);
		}
	}

	/// <summary>The client has been taken in by the server; may come from the client's thread.</summary>
	public void HasConnected()
	{
		Debug.Log("Connected to the collaboration server");
		ChannelUpdateRequired = true;
	}

	/// <summary>Lists each group with its users below it; our own row has no message or share icon.</summary>
	public void UpdateChannelList()
	{
		foreach (GameObject G in Rows) {
			Destroy(G);
		}
		Rows.Clear();
		List<CollabClient.User> Users = Client.Users;
		CollabClient.User Self = Users.Find(x => x.ID == Client.SessionID);
		ChannelID = Self == null ? 0 : Self.ChannelID;
		foreach (CollabClient.Channel C in Client.Channels) {
			int ID = C.ID;
			Row(GroupRow, C.Name).GetComponent<Button>().onClick.AddListener(() => JoinGroup(ID));
			foreach (CollabClient.User U in Users.FindAll(x => x.ChannelID == ID)) {
				CollabContactUI Contact = Row(ContactRow.gameObject, U.Name).GetComponent<CollabContactUI>();
				Contact.Name = U.Name;
				Contact.MessageIcon.SetActive(U != Self);
				Contact.ShareIcon.SetActive(U != Self);
			}
		}
	}

	GameObject Row(GameObject Prefab, string Label)
	{
		GameObject G = Instantiate(Prefab, ContactList);
		G.name = Label;
		G.SetActive(true);
		G.GetComponentInChildren<Text>(true).text = Label;
		((RectTransform)G.transform).anchoredPosition = new Vector2(0, -Rows.Count * RowHeight);
		Rows.Add(G);
		return G;
	}

	public string ChannelName()
	{
		CollabClient.Channel C = Client.Channels.Find(x => x.ID == ChannelID);
		return C == null ? string.Empty : C.Name;
	}

	public void JoinGroup(int ID)
	{
		Client.MoveToChannel(ID);
	}

	public static void AddGroup(string Name)
	{
		if (Instance.Client != null) {
			Instance.Client.AddRoom(Name);
		}
	}

	/// <summary>The id of the user of that name, -1 when there is none.</summary>
	public static int GetServerUserIDFromName(string Name)
	{
		CollabClient.User U = Instance.Client.Users.Find(x => x.Name == Name);
		return U == null ? -1 : U.ID;
	}

	public void SendTextMessageToGroup(string Text)
	{
		if (Client == null) {
			return;
		}
		Client.SendTextMessage(Text);
		AddLine(UserName(Client.SessionID) + ": " + Text);
	}

	/// <summary>Sends what is typed in the chat window to that user alone.</summary>
	public void MessageWith(int ID)
	{
		string Text = TextChat.Entry.text;
		Client.SendTextMessageToUser(Text, ID);
		AddLine(UserName(Client.SessionID) + " (to " + UserName(ID) + "): " + Text);
		TextChat.Entry.text = string.Empty;
	}

	/// <summary>Offers the share handlers by name; the one chosen sends its share to that user.</summary>
	public void ShareWith(int ID)
	{
		ShareMenu.Items.Clear();
		foreach (IShareHandler H in Handlers) {
			ShareMenu.Items.Add(H.ShareName());
		}
		ShareMenu.ClickHandler = (i, Code) => {
			if (i < Handlers.Length) {
				Client.SendTextMessageToUser("SHARE^" + Handlers[i].GetPayload(), ID);
				AddLine(UserName(Client.SessionID) + " (to " + UserName(ID) + "): " + Handlers[i].ShareName());
			}
		};
		ShareMenu.PopupAt(0, 0, PopupListMenu.AppearOnSide.left, ContactList.gameObject, "Share With " + UserName(ID));
	}

	/// <summary>
	/// A message from the user with that id; may come from the client's thread. A share ("SHARE^command^payload")
	/// for a handler on Shares becomes an entry labelled with the handler's action.
	/// </summary>
	public void TextMessageArrived(string Msg, int From, bool IsPrivate)
	{
		string Line = UserName(From) + (IsPrivate ? " (private)" : string.Empty) + ": " + Msg;
		string[] Share = Msg.Split(new[] { '^' }, 3);
		IShareHandler H = Share.Length == 3 && Share[0] == "SHARE" ? Array.Find(Handlers, x => x.ShareCommand == Share[1]) : null;
		ShareQueueItem Item = null;
		if (H != null) {
			Item = new ShareQueueItem { Handler = H, Payload = Share[2], CloseOnAccept = H.CloseOnAccept() };
			Line = H.ActionName(UserName(From), Share[2]);
		}
		lock (Arrived) {
			Arrived.Add(new KeyValuePair<string, ShareQueueItem>(Line, Item));
		}
	}

	string UserName(int ID)
	{
		CollabClient.User U = Client.Users.Find(x => x.ID == ID);
		return U == null ? "User " + ID : U.Name;
	}

	void AddLine(string Line, ShareQueueItem Share = null)
	{
		GameObject G = Instantiate(Share == null ? MessagePrefab : ShareMessagePrefab);
		G.GetComponent<Text>().text = Line;
		if (Share != null) {
			G.GetComponent<MessageShareData>().ShareData = Share;
		}
		TextChat.AddChatObject(G);
	}

	/// <summary>
	/// The AR overlays: the content that the marker tracker places over the camera image.
	/// </summary>
	public GameObject Overlays;

	public void DisableOverlays()
	{
		Overlays.SetActive(false);
	}

	public void EnableOverlays()
	{
		Overlays.SetActive(true);
	}
}
