// Test helper: starts the game through Play's own start (WispScene and the first frame) with a save file
// of its own and an empty server, runs Play's commands and collects what they print.
using System;
using System.IO;
using PlayFab;
using UnityEngine;
using Ez.DataManager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Game : IDisposable
{
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;
    readonly string prefs = Path.Combine(Path.GetTempPath(), "wisp-test-" + Guid.NewGuid() + ".json");

    public Game(int seed = 1)
    {
        PlayerPrefs.FilePath = prefs;
        PlayFabServerStandIn.Reset();
        UnityEngine.Random.InitState(seed);
        Engine.Errors.Clear();
        Console.SetOut(output);
        Program.Start();
    }

    public static EzDataManager Data => EzDataManager.Instance;
    public static GameManager Manager => GameManager.Instance;
    public string Output => output.ToString();

    /// <summary>Runs Play's commands and returns what they printed.</summary>
    public string Run(params string[] commands)
    {
        int start = output.GetStringBuilder().Length;
        foreach (var command in commands) Program.Run(command);
        return output.ToString().Substring(start);
    }

    public static T Find<T>(string name) => Engine.Find(name).GetComponent<T>();

    public void Dispose()
    {
        Engine.Quit();
        Console.SetOut(console);
        File.Delete(prefs);
    }
}
