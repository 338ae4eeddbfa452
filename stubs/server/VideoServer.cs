// Stand-in for the video management server ("vms"). On one port it answers the camera list over HTTP
// (GET /systeminfo.xml) and speaks the image-server protocol (XML method calls, each ending in a blank line:
// connect, live, stop). Each subfolder of the data folder is a camera whose JPEG files play in turn, in name
// order; users.txt holds "user:password" lines that both Basic authentication and connect are checked against.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;

public static class VideoServer
{
    const int FrameMilliseconds = 200;

    public static int Run(int port, string data)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("vms: listening on 127.0.0.1:" + port + ", cameras from " + data);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            Task.Run(() => Serve(client, port, data));
        }
    }

    static void Serve(TcpClient client, int port, string data)
    {
        using (client)
        {
            NetworkStream stream = client.GetStream();
            try
            {
                string first = ReadMessage(stream);
                if (first == null) return;
                if (first.StartsWith("GET ")) AnswerHttp(stream, first, port, data);
                else ImageSession(stream, first, data);
            }
            catch (Exception e) when (e is IOException || e is XmlException)
            {
                Console.WriteLine("vms: " + e.Message);
            }
        }
    }

    // One request or method call: the text up to the blank line that ends it; null once the peer has closed.
    static string ReadMessage(Stream s)
    {
        var text = new StringBuilder();
        while (!text.ToString().EndsWith("\r\n\r\n"))
        {
            int b = s.ReadByte();
            if (b < 0) return null;
            text.Append((char)b);
        }
        return text.ToString(0, text.Length - 4);
    }

    static void AnswerHttp(Stream s, string request, int port, string data)
    {
        string[] lines = request.Split("\r\n");
        string status = "200 OK", body = "";
        if (lines[0].Split(' ')[1] != "/systeminfo.xml") status = "404 Not Found";
        else if (!lines.Any(l => l.StartsWith("Authorization: Basic ", StringComparison.OrdinalIgnoreCase) && Allowed(Latin1(l.Substring(21)), data)))
            status = "401 Unauthorized";
        else body = new XDeclaration("1.0", "utf-8", null) + new XElement("systeminfo", new XElement("cameras", Cameras(data).Select(d =>
            new XElement("camera", new XAttribute("cameraid", Path.GetFileName(d)), new XElement("guid", CameraGuid(d)),
                new XElement("hostname", "127.0.0.1"), new XElement("port", port))))).ToString(SaveOptions.DisableFormatting);
        Console.WriteLine("vms: " + lines[0] + " " + status);
        byte[] content = Encoding.UTF8.GetBytes(body);
        string head = "HTTP/1.1 " + status + "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + content.Length
            + (status.StartsWith("401") ? "\r\nWWW-Authenticate: Basic realm=\"vms\"" : "") + "\r\nConnection: close\r\n\r\n";
        s.Write(Encoding.ASCII.GetBytes(head));
        s.Write(content);
    }

    static string Latin1(string base64) { return Encoding.Latin1.GetString(Convert.FromBase64String(base64.Trim())); }

    static bool Allowed(string userColonPassword, string data)
    {
        string users = Path.Combine(data, "users.txt");
        return File.Exists(users) && File.ReadLines(users).Any(l => l.Trim() == userColonPassword);
    }

    static IEnumerable<string> Cameras(string data) { return Directory.GetDirectories(data).OrderBy(d => d, StringComparer.Ordinal); }

    static string CameraGuid(string folder) { return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(Path.GetFileName(folder)))).ToString(); }

    // The method calls of one image-server connection; after "live" the camera's frames stream until "stop".
    static void ImageSession(NetworkStream s, string call, string data)
    {
        string camera = null;
        CancellationTokenSource live = null;
        for (; call != null; call = ReadMessage(s))
        {
            var doc = new XmlDocument();
            doc.LoadXml(call);
            Func<string, string> field = name => doc.GetElementsByTagName(name).Cast<XmlNode>().Select(n => n.InnerText).FirstOrDefault();
            string method = field("methodname"), id = field("requestid");
            if (method == "connect")
            {
                string folder = Cameras(data).FirstOrDefault(d => CameraGuid(d) == field("cameraid"));
                string reason = folder == null ? "Unknown camera" : Allowed(field("username") + ":" + field("password"), data) ? "Success" : "Invalid user or password";
                camera = reason == "Success" ? folder : null;
                Console.WriteLine("vms: connect " + (folder == null ? field("cameraid") : Path.GetFileName(folder)) + " as " + field("username") + ": " + reason);
                Reply(s, id, method, "<connected>" + (camera != null ? "yes" : "no") + "</connected><errorreason>" + reason + "</errorreason>");
            }
            else if (method == "live" && camera != null && live == null)
            {
                live = new CancellationTokenSource();
                string folder = camera;
                CancellationToken token = live.Token;
                Task.Run(() => Play(s, folder, id, token));
            }
            else if (method == "stop")
            {
                live?.Cancel();
                live = null;
                Reply(s, id, method, "");
            }
        }
        live?.Cancel();
    }

    static void Reply(Stream s, string id, string method, string content)
    {
        Send(s, Encoding.ASCII.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?><methodresponse><requestid>" + id + "</requestid><methodname>"
            + method + "</methodname>" + content + "</methodresponse>\r\n\r\n"));
    }

    static void Send(Stream s, params byte[][] parts)
    {
        lock (s)
            foreach (byte[] p in parts) s.Write(p);
    }

    // Each frame: an ImageResponse header, the JPEG bytes, and the blank line that follows them.
    static async Task Play(Stream s, string folder, string id, CancellationToken stop)
    {
        string[] files = Directory.GetFiles(folder, "*.jpg").OrderBy(f => f, StringComparer.Ordinal).ToArray();
        try
        {
            for (int i = 0; files.Length > 0 && !stop.IsCancellationRequested; i = (i + 1) % files.Length)
            {
                byte[] jpeg = File.ReadAllBytes(files[i]);
                string head = "ImageResponse\r\nRequestId: " + id + "\r\nCurrent: " + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                    + "\r\nContent-length: " + jpeg.Length + "\r\nContent-type: image/jpeg\r\n\r\n";
                Send(s, Encoding.ASCII.GetBytes(head), jpeg, Encoding.ASCII.GetBytes("\r\n\r\n"));
                await Task.Delay(FrameMilliseconds, stop);
            }
        }
        catch (Exception e) when (e is IOException || e is OperationCanceledException || e is ObjectDisposedException) { }
    }
}
