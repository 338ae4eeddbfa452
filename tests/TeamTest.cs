/*
 * Gives each test its own site folder on the shared asset server, with a site.xml that points to a
 * collaboration server on a free local port. Tests can then start that server and connect more
 * users, either over the binary protocol or over a websocket path through the asset server. Each
 * such peer records every text message it hears. Pump calls Update on all peers while waiting for
 * a condition. Dispose disconnects every peer and the scene's own client, then stops the server
 * before the base cleanup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ColabClient;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Users working together against the stand-ins: for each test a site of its own on the shared asset server,
/// naming a collaboration server of its own, and other users as clients in the test.
/// </summary>
public abstract class TeamTest : SceneTest, IClassFixture<AssetServerFixture>, IDisposable
{
    protected readonly AssetServerFixture asset;
    /// <summary>
    /// A new Guid's first eight hex digits give each test instance its own site name.
    /// </summary>
    protected readonly string site = "team" + Guid.NewGuid().ToString("N").Substring(0, 8);
    protected readonly int collabPort = AssetServerFixture.FreePort();
    protected Process collab;
    readonly List<CollabClient> peers = new List<CollabClient>();

    protected TeamTest(AssetServerFixture asset)
    {
        this.asset = asset;
        Site(collabPort);
    }

    /// <summary>
    /// Rewrites site.xml so the site names the given port as its collaboration server; the
    /// constructor calls this with collabPort.
    /// </summary>
    protected void Site(int port)
    {
        Directory.CreateDirectory(Path.Combine(asset.Data, site));
        File.WriteAllText(Path.Combine(asset.Data, site, "site.xml"), "<site name='Team'><setting name='collabserver'>127.0.0.1:" + port + "</setting>" +
            "<user name='operator' password='secret'/><user name='engineer' password='wrench'/><channel name='Maintenance'/></site>");
    }

    /// <summary>Starts the site's collaboration server, with the group Maintenance.</summary>
    protected void StartCollabServer()
    {
        Directory.CreateDirectory(Path.Combine(Dir, "collab"));
        File.WriteAllText(Path.Combine(Dir, "collab", "channels.txt"), "Maintenance\n");
        collab = AssetServerFixture.Start("collab", collabPort, Path.Combine(Dir, "collab"));
    }

    public new void Dispose()
    {
        // The scene's own client is added when one exists, and nulls are dropped so Disconnect is
        // never called on null.
        foreach (CollabClient c in peers.Append(CollabConnection.Instance == null ? null : CollabConnection.Instance.Client).Where(c => c != null)) c.Disconnect();
        if (collab != null)
        {
            if (!collab.HasExited) collab.Kill();
            // Waiting after Kill ensures the process has ended before the base cleanup runs.
            collab.WaitForExit();
        }
        base.Dispose();
    }

    interface IPeer { List<string> Heard { get; } }

    class BinaryPeer : BinaryCollabClient, IPeer
    {
        public List<string> Heard { get; } = new List<string>();
        /// <summary>
        /// The lock matches the one in Heard(peer), which copies the list under the same lock.
        /// </summary>
        public override void NewTextMessage(string Msg, uint From, bool IsPrivate) { lock (Heard) Heard.Add(Msg + (IsPrivate ? " (private)" : "")); }
    }

    class WebSocketPeer : WebSocketCollabClient, IPeer
    {
        public List<string> Heard { get; } = new List<string>();
        public override void NewTextMessage(string Msg, uint From, bool IsPrivate) { lock (Heard) Heard.Add(Msg + (IsPrivate ? " (private)" : "")); }
        public override IncomingVoice CreateIVoice() { return null; }
        public override void NewSpeexData(byte[] buffer, int offset, ulong Sequence) { }
    }

    /// <summary>Another user, connected and taken in by the server.</summary>
    protected CollabClient Peer(string kind, string user)
    {
        CollabClient peer = kind == "binary" ? (CollabClient)new BinaryPeer() : new WebSocketPeer();
        peers.Add(peer);
        // Binary peers go straight to the collab port; websocket peers go through the asset
        // server's /s/site path. Both use an empty password.
        peer.Connect(kind == "binary" ? "127.0.0.1:" + collabPort : asset.Host + "/s/" + site, user, "");
        // A nonzero SessionID is taken to mean the server has accepted the peer.
        Pump(() => peer.SessionID != 0);
        return peer;
    }

    /// <summary>What another user has heard, with " (private)" after what came to it alone.</summary>
    protected static string[] Heard(CollabClient peer)
    {
        // This cast throws for any client not created by Peer.
        List<string> heard = ((IPeer)peer).Heard;
        lock (heard) return heard.ToArray();
    }

    protected void Pump(Func<bool> done)
    {
        Until(() => { peers.ForEach(p => p.Update()); return done(); });
    }

    protected static CollabConnection Collab { get { return CollabConnection.Instance; } }

    protected static string[] ChatLines()
    {
        return Collab.TextChat.ChatObjects.Select(g => g.GetComponent<Text>().text).ToArray();
    }
}
