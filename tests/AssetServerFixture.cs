using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>The asset server stand-in, run on a free port with its sites written to a temp data folder.</summary>
public sealed class AssetServerFixture : IDisposable
{
    public readonly string Data = Path.Combine(Path.GetTempPath(), "arclient-asset-" + Guid.NewGuid().ToString("N"));
    public readonly string Host;
    readonly Process server;
    Process port80;

    public AssetServerFixture()
    {
        Site("plant", "North Plant", "<setting name='version'>0.9.8</setting><service name='videofeed'/><user name='operator' password='secret'/>");
        Site("office", "Head Office", "<setting name='version'>0.9.7</setting><setting name='license_error'>Too many clients</setting>");
        Site("old", "Old Works", "<setting name='version'>0.9.5</setting>");
        int port = FreePort();
        Host = "127.0.0.1:" + port;
        server = Start("asset", port, Data);
    }

    /// <summary>A second stand-in with the same data on port 80: the client fetches map images from the bare host.</summary>
    public void AlsoOnPort80()
    {
        if (port80 != null) return;
        TcpListener free = new TcpListener(IPAddress.Loopback, 80);
        free.Start();   // fails when port 80 is taken
        free.Stop();
        port80 = Start("asset", 80, Data);
    }

    /// <summary>Starts a stand-in server of that kind and waits until it listens.</summary>
    public static Process Start(string kind, int port, string data)
    {
        // The tests run from tests/bin/<configuration>/net48; the server is built to stubs/server/bin/<configuration>/net10.0.
        string dir = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory).TrimEnd(Path.DirectorySeparatorChar);
        string dll = Path.GetFullPath(Path.Combine(dir, "../../../../stubs/server/bin", Path.GetFileName(Path.GetDirectoryName(dir)), "net10.0/Server.dll"));
        string dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet";
        Process server = Process.Start(new ProcessStartInfo(dotnet, "\"" + dll + "\" " + kind + " --port " + port + " --data \"" + data + "\"") { UseShellExecute = false });
        for (Stopwatch clock = Stopwatch.StartNew(); ; Thread.Sleep(50))
        {
            try
            {
                using (new TcpClient("127.0.0.1", port)) return server;
            }
            catch (SocketException)
            {
                if (clock.Elapsed.TotalSeconds > 30 || server.HasExited) throw new InvalidOperationException("the " + kind + " server did not start: " + dll);
            }
        }
    }

    void Site(string folder, string name, string content)
    {
        Directory.CreateDirectory(Path.Combine(Data, folder));
        File.WriteAllText(Path.Combine(Data, folder, "site.xml"), "<site name='" + name + "'>" + content + "</site>");
    }

    /// <summary>A port that nothing listens on.</summary>
    public static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public void Dispose()
    {
        foreach (Process p in new[] { server, port80 })
        {
            if (p == null) continue;
            p.Kill();
            p.WaitForExit();
        }
        Directory.Delete(Data, true);
    }
}
