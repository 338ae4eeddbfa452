using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using UnityEngine;
using WebSocket4Net;
using SuperSocket.ClientEngine;

public class ARDIChatWebSocket
{
    WebSocket m_Socket;

    public string ServerName;

    public bool Connect(string ServerName)
    {
        // Close shuts any previous socket first. Its later Closed or Error events are then
        // ignored, because the handlers compare sender with the new m_Socket.
        Close();
        m_Socket = new WebSocket("ws://" + ServerName + "/ws");

        m_Socket.Opened += Socket_Opened;
        m_Socket.Closed += Socket_Closed;
        m_Socket.Error += Socket_Error;
        m_Socket.MessageReceived += Socket_MessageReceived;

        // WebSocket4Net counts this keep-alive ping interval in seconds.
        m_Socket.AutoSendPingInterval = 10;

        m_Socket.Open();

        // The open is asynchronous, so true means only that it has started; the outcome arrives
        // later through onConnected or onDisconnected.
        return true;
    }

    /// <summary>
    /// Set only when a login response carries a non-negative user ID, so an open socket on its own
    /// does not count as connected.
    /// </summary>
    bool m_ConnectedStatus = false;
    /// <summary>
    /// Set while parsing a channels message, to the group whose users include this client's user
    /// ID; a rebuild leaves it unchanged if the ID is not found.
    /// </summary>
    ChatGroup m_CurrentGroup = null;

    public ChatGroup Channel
    {
        get
        {
            return m_CurrentGroup;
        }
    }

    public bool Connected
    {
        get
        {
            if (m_Socket == null)
            {
                return false;
            }
            return m_ConnectedStatus;
        }
    }


    private EventHandler m_Connected;

    public event EventHandler onConnected
    {
        add
        {
            m_Connected += value;
        }
        remove
        {
            m_Connected -= value;
        }
    }

    private EventHandler m_GroupsUpdated;

    public event EventHandler onGroupsUpdated
    {
        add
        {
            m_GroupsUpdated += value;
        }
        remove
        {
            m_GroupsUpdated -= value;
        }
    }
    public delegate void IncomingChatMessageEvent(object sender, ChatMessageArgs Arg);
    private IncomingChatMessageEvent m_IncomingMessage;

    public event IncomingChatMessageEvent onIncomingMessage
    {
        add
        {
            m_IncomingMessage += value;
        }
        remove
        {
            m_IncomingMessage -= value;
        }
    }

    private IncomingChatMessageEvent m_SelfMessage;

    public event IncomingChatMessageEvent onSelfMessage
    {
        add
        {
            m_SelfMessage += value;
        }
        remove
        {
            m_SelfMessage -= value;
        }
    }

    public class ChatMessageArgs
    {
        public int FromID;
        public string FromName;
        public bool Private;
        public string Content;

        public ChatMessageArgs(string Msg, int ID, string Name, string Pri)
        {
            Content = Msg;
            FromID = ID;
            FromName = Name;
            // Private is true only when the private element's text is exactly "1"; empty or any
            // other text gives false.
            Private = false;

            if (Pri == "1")
            {
                Private = true;
            }
        }

    }

    public class ShareMessageArgs
    {
        public int FromID;
        public string FromName;
        public bool Private;
        public string Name;
        public string Payload;
        public bool FromSelf;
        public ShareMessageArgs(string Nm, string Msg, int ID, string From, string Pri)
        {
            Name = Nm;
            Payload = Msg;
            FromID = ID;
            FromName = From;
            Private = false;

            if (Pri == "1")
            {
                Private = true;
            }
        }


    }

    public delegate void IncomingShareMessageEvent(object sender, ShareMessageArgs Arg);
    private IncomingShareMessageEvent m_IncomingShare;

    public event IncomingShareMessageEvent onIncomingShare
    {
        add
        {
            m_IncomingShare += value;
        }
        remove
        {
            m_IncomingShare -= value;
        }
    }

    private EventHandler m_Disconnected;

    public event EventHandler onDisconnected
    {
        add
        {
            m_Disconnected += value;
        }
        remove
        {
            m_Disconnected -= value;
        }
    }


    public string Username = "Temp";
    /// <summary>
    /// Both stay -1 until a login response supplies them.
    /// </summary>
    private int m_SessionID = -1;
    private int m_UserID = -1;

    public int SessionID
    {
        get
        {
            return m_SessionID;
        }
    }

    public int UserID
    {
        get
        {
            return m_UserID;
        }
    }

    private void Socket_Error(object sender, ErrorEventArgs e)
    {
        // A socket that Connect has replaced is no longer ours.
        if (sender != m_Socket)
        {
            return;
        }

        // onDisconnected runs before the flag and socket are cleared, so its handlers still see
        // the previous Connected value.
        if (m_Disconnected != null)
        {
            m_Disconnected(this, new EventArgs());
        }

        m_ConnectedStatus = false;
        // Once the socket is dropped, the Send methods do nothing until Connect is called again.
        m_Socket = null;
    }

    void Socket_MessageReceived(object sender, MessageReceivedEventArgs e)
    {
        XmlDocument Doc = new XmlDocument();
        // With no resolver, the parser fetches no external DTDs or entities.
        Doc.XmlResolver = null;

        try
        {
            // A parse failure, a missing attribute or a bad number throws into the empty catch
            // below, which drops the message and keeps whatever state was set before the throw.
            Doc.LoadXml(e.Message);
            XmlNode Msg = Doc.DocumentElement;

            if (Msg.Name == "loginresponse")
            {
                //login response

                foreach (XmlNode N in Msg.ChildNodes)
                {
                    if (N.Name == "user")
                    {
                        m_UserID = int.Parse(N.InnerText);
                    }

                    if (N.Name == "session")
                    {
                        m_SessionID = int.Parse(N.InnerText);
                    }
                }

                // Login counts as accepted only when a user element gave an ID of 0 or more; a
                // session ID alone is not enough.
                if (m_UserID >= 0)
                {
                    m_ConnectedStatus = true;
                    if (m_Connected != null)
                    {
                        m_Connected(this, new EventArgs());
                    }
                }

            }

            if (Msg.Name == "message")
            {
                //it's a message


                int FromID = 0;
                string FromName = string.Empty;
                string Content = string.Empty;
                string Pri = string.Empty;

                foreach (XmlNode N in Msg.ChildNodes)
                {
                    if (N.Name == "fromname")
                    {
                        FromName = N.InnerText;
                    }

                    if (N.Name == "fromid")
                    {
                        FromID = int.Parse(N.InnerText);
                    }

                    if (N.Name == "content")
                    {
                        Content = N.InnerText;
                    }

                    if (N.Name == "private")
                    {
                        Pri = N.InnerText;
                    }
                }

                
                // Content with any caret never reaches the chat events. Only content that starts
                // with SHARE^ raises onIncomingShare, whoever sent it.
                if (Content.IndexOf('^') != -1)
                {
                    // The name runs up to the next caret and the payload is the rest, e.g.
                    // "SHARE^pose^1,2,3" gives name "pose" and payload "1,2,3". Without a second
                    // caret, Substring throws and the catch drops the message.
                    if (Content.Length > 6 && Content.Substring(0, 6) == "SHARE^")
                    {
                        string Rest = Content.Substring(6);
                        int CaretPos = Rest.IndexOf('^');

                        string Nm = Rest.Substring(0, CaretPos);
                        Content = Rest.Substring(CaretPos + 1);

                        if (m_IncomingShare != null)
                        {
                            m_IncomingShare(this, new ShareMessageArgs(Nm, Content, FromID, FromName, Pri));
                        }
                    }

                } else
                {
                    // A message that carries this client's own user ID goes to onSelfMessage
                    // instead of onIncomingMessage.
                    if (m_UserID != FromID)
                    {
                        if (m_IncomingMessage != null)
                        {
                            m_IncomingMessage(this, new ChatMessageArgs(Content, FromID, FromName, Pri));
                        }
                    }
                    else
                    {
                        if (m_SelfMessage != null)
                        {
                            m_SelfMessage(this, new ChatMessageArgs(Content, FromID, FromName, Pri));
                        }
                    }
                }
             
            }

            if (Msg.Name == "channels")
            {
                // Each channels message rebuilds the whole tree, and groups and users from earlier
                // messages are dropped from these lists.
                Groups.Clear();
                Users.Clear();
                General = null;

                //it's a channels message

                ChatGroup G = new ChatGroup();
                G.Name = "General";
                G.ID = 0;
                G.Parent = null;
                General = G;
                Groups.Add(G);

                foreach (XmlNode N in Msg.ChildNodes)
                {
                    ParseChannel(N, G);
                }

                if (m_GroupsUpdated != null)
                {
                    m_GroupsUpdated(this, new EventArgs());
                }
            }

        }
        catch
        {

        }
    }

    /// <summary>
    /// Adds one node and its descendants, depth first. A type attribute of "channel" makes a group
    /// under Parent, and its child nodes are parsed beneath it. Any other type makes a user in
    /// Parent. Every group and user is also appended to the flat Groups and Users lists.
    /// </summary>
    void ParseChannel(XmlNode N, ChatGroup Parent)
    {
        if (N.Attributes["type"].Value == "channel")
        {
            //its a group

            ChatGroup G = new ChatGroup();
            G.Name = N.Attributes["name"].Value;
            G.ID = int.Parse(N.Attributes["id"].Value);
            G.Parent = Parent;
            Parent.Children.Add(G);

          
            Groups.Add(G);

            foreach (XmlNode N2 in N.ChildNodes)
            {
                ParseChannel(N2, G);
            }

        }
        else
        {
            //its a user
            ChatUser U = new ChatUser();
            U.Name = N.Attributes["name"].Value;
            U.ID = int.Parse(N.Attributes["id"].Value);
            U.Group = Parent;

            // Finding this client's own user ID in a group is how the current channel becomes
            // known.
            if (U.ID == m_UserID)
            {
                m_CurrentGroup = Parent; 
            }

            Parent.Users.Add(U);
            Users.Add(U);
        }

    }

    public class ChatUser
    {
        public string Name;
        public int ID;
        public ChatGroup Group;
    }

    public class ChatGroup
    {
        public string Name;
        public int ID;
        public ChatGroup Parent;

        public List<ChatGroup> Children = new List<ChatGroup>();
        public List<ChatUser> Users = new List<ChatUser>();
    }

    public List<ChatGroup> Groups = new List<ChatGroup>();
    public List<ChatUser> Users = new List<ChatUser>();
    public ChatGroup General;

    private void Socket_Closed(object sender, EventArgs e)
    {
        // A socket that Connect has replaced is no longer ours.
        if (sender != m_Socket)
        {
            return;
        }
        if (m_Disconnected != null)
        {
            m_Disconnected(this, new EventArgs());
        }

        m_ConnectedStatus = false;
        m_Socket = null;
    }

    /// <summary>
    /// The login is sent as soon as the socket opens, so Username must be set before Connect for
    /// that name to be used.
    /// </summary>
    private void Socket_Opened(object sender, EventArgs e)
    {
        //send our login

        m_Socket.Send("{ \"request\": \"login\", \"name\": \"" + EscapeJson(Username) + "\", \"format\": \"xml\" }");
    }

    public void SendMessageToChannel(string S)
    {
        // The local copy keeps the null check and the Send on the same socket, even if a Closed or
        // Error handler clears m_Socket in between.
        WebSocket Socket = m_Socket;
        if (Socket != null)
        {
            Socket.Send("{ \"request\": \"message\", \"content\": \"" + EscapeJson(S) + "\" }");
        }
    }

    public void SendMessageToUser(string S, int ID)
    {
        WebSocket Socket = m_Socket;
        if (Socket != null)
        {
            Socket.Send("{ \"request\": \"message\", \"content\": \"" + EscapeJson(S) + "\", \"user\": " + ID + " }");
        }
    }

    public void ChangeChannel(int ID)
    {
        WebSocket Socket = m_Socket;
        if (Socket != null)
        {
            Socket.Send("{ \"request\": \"channel\", \"channel\": " + ID + " }");
        }
    }

    public void AddChannel(string Name)
    {
        WebSocket Socket = m_Socket;
        if (Socket != null)
        {
            Socket.Send("{ \"request\": \"addchannel\", \"channel\": \"" + EscapeJson(Name) + "\" }");
        }
    }

    private static string EscapeJson(string S)
    {
        if (string.IsNullOrEmpty(S))
        {
            return string.Empty;
        }

        StringBuilder SB = new StringBuilder(S.Length);
        foreach (char C in S)
        {
            switch (C)
            {
                case '\\': SB.Append("\\\\"); break;
                case '"': SB.Append("\\\""); break;
                case '\n': SB.Append("\\n"); break;
                case '\r': SB.Append("\\r"); break;
                case '\t': SB.Append("\\t"); break;
                default:
                    if (C < ' ')
                    {
                        SB.Append("\\u").Append(((int)C).ToString("x4"));
                    }
                    else
                    {
                        SB.Append(C);
                    }
                    break;
            }
        }
        return SB.ToString();
    }


    /// <summary>
    /// Close leaves m_Socket set; the handler for that socket's Closed event clears it. Exceptions
    /// from closing are ignored, and the flag is cleared even when there is no socket.
    /// </summary>
    public void Close()
    {
        if (m_Socket != null)
        {
            try
            {
                m_Socket.Close();
            }
            catch
            {
            }
        }
        m_ConnectedStatus = false;
    }
}
