// The asset server stand-in's chat, one for each site at /s/<site>/ws, as ARDIChatWebSocket speaks it: JSON
// requests in (login, message, channel, addchannel), XML out (loginresponse, message, channels). A site's
// chat has the root "General" (id 0), a channel under it for each <channel name="..."/> of its site.xml,
// and those that users add. Whoever logs in gets the next user id; messages go to the sender's channel,
// the sender too, or with a user id to that user alone; each change sends every user the channel tree.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

public static partial class AssetServer
{
    class ChatMember { public int Id; public string Name; public int Channel; public WebSocket Socket; }

    class ChatRoom
    {
        public List<(int Id, string Name)> Channels;
        public List<ChatMember> Members = new();
        public int NextUser = 1;
    }

    static readonly ConcurrentDictionary<string, ChatRoom> Rooms = new();

    static void MapChat(WebApplication app)
    {
        app.UseWebSockets();
        app.Map("/s/{site}/ws", Chat);
    }

    static async Task Chat(HttpContext context, string site)
    {
        XElement doc = Site(site);
        if (doc == null || !context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = 404;
            return;
        }
        ChatRoom room = Rooms.GetOrAdd(site, _ => new ChatRoom { Channels = doc.Elements("channel").Select((c, i) => (i + 1, (string)c.Attribute("name"))).ToList() });
        WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
        ChatMember me = null;
        byte[] buffer = new byte[4096];
        try
        {
            while (true)
            {
                var request = new MemoryStream();
                WebSocketReceiveResult r;
                do
                {
                    r = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close) return;
                    request.Write(buffer, 0, r.Count);
                } while (!r.EndOfMessage);
                JsonElement q = JsonDocument.Parse(request.ToArray()).RootElement;
                lock (room)
                    switch (q.GetProperty("request").GetString())
                    {
                        case "login":
                            me = new ChatMember { Id = room.NextUser++, Name = q.GetProperty("name").GetString(), Socket = socket };
                            room.Members.Add(me);
                            Send(me, new XElement("loginresponse", new XElement("user", me.Id), new XElement("session", me.Id)));
                            SendTree(room);
                            break;
                        case "message":
                            bool toUser = q.TryGetProperty("user", out JsonElement user);
                            var message = new XElement("message", new XElement("fromid", me.Id), new XElement("fromname", me.Name),
                                new XElement("content", q.GetProperty("content").GetString()), new XElement("private", toUser ? 1 : 0));
                            foreach (ChatMember m in room.Members.Where(m => toUser ? m.Id == user.GetInt32() : m.Channel == me.Channel))
                                Send(m, message);
                            break;
                        case "channel":
                            int channel = q.GetProperty("channel").GetInt32();
                            if (channel == 0 || room.Channels.Any(c => c.Id == channel))
                            {
                                me.Channel = channel;
                                SendTree(room);
                            }
                            break;
                        case "addchannel":
                            room.Channels.Add((room.Channels.Count + 1, q.GetProperty("channel").GetString()));
                            SendTree(room);
                            break;
                    }
            }
        }
        catch (WebSocketException) { }
        finally
        {
            if (me != null)
                lock (room)
                {
                    room.Members.Remove(me);
                    SendTree(room);
                }
        }
    }

    // The users in the root at the top, then each channel holding its users.
    static void SendTree(ChatRoom room)
    {
        XElement[] Users(int channel) => room.Members.Where(m => m.Channel == channel)
            .Select(m => new XElement("u", new XAttribute("type", "user"), new XAttribute("name", m.Name), new XAttribute("id", m.Id))).ToArray();
        var tree = new XElement("channels", Users(0), room.Channels.Select(c =>
            new XElement("c", new XAttribute("type", "channel"), new XAttribute("name", c.Name), new XAttribute("id", c.Id), Users(c.Id))));
        foreach (ChatMember m in room.Members) Send(m, tree);
    }

    static void Send(ChatMember to, XElement message)
    {
        try
        {
            to.Socket.SendAsync(Encoding.UTF8.GetBytes(message.ToString(SaveOptions.DisableFormatting)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }
        catch (AggregateException) { } // a user who is gone; their own connection removes them
    }
}
