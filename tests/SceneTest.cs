using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Builds the start's scene in a fresh folder, runs frames and captures the log.</summary>
public abstract class SceneTest : IDisposable
{
    protected readonly string Dir = Path.Combine(Path.GetTempPath(), "arclient-test-" + Guid.NewGuid().ToString("N"));
    protected readonly StringWriter Log = new StringWriter();
    readonly TextWriter console = Console.Out;

    // Mono keeps the registry's machine keys, which the scene's webcam choice reads, in this folder during tests.
    static SceneTest() { Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "arclient-test-registry")); }

    protected SceneTest()
    {
        Console.SetOut(Log);
        Build();
    }

    protected Options Build(params string[] args)
    {
        Options o = Options.Parse(args);
        o.DataPath = Path.Combine(Dir, "data");
        o.AssetsPath = Path.Combine(Dir, "assets");
        Scene.Build(o);
        Frames(1);
        return o;
    }

    protected static void Frames(int n, float dt = 1 / 30f)
    {
        for (int i = 0; i < n; i++) Engine.Step(dt);
    }

    /// <summary>Runs frames until done, for work that finishes on another thread (downloads, servers).</summary>
    protected static void Until(Func<bool> done)
    {
        for (var clock = System.Diagnostics.Stopwatch.StartNew(); !done(); System.Threading.Thread.Sleep(5))
        {
            Assert.True(clock.Elapsed.TotalSeconds < 20, "timed out");
            Frames(1);
        }
    }

    protected static GameObject At(string path) { return Commands.Find(path); }

    protected static T At<T>(string path) { return Commands.Find(path).GetComponent<T>(); }

    protected static void Run(string command) { Commands.Run(command); }

    public void Dispose()
    {
        Console.SetOut(console);
        Engine.Reset();
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
