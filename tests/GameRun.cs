using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One run of the Player in this process: a fresh engine, its own persistent data folder, the
/// Player's scenes, and the same typed commands a user gives. Printed lines are captured.
/// </summary>
internal sealed class GameRun : IDisposable
{
    private readonly StringWriter _output = new();
    private readonly TextWriter _console = Console.Out;
    private readonly bool _ownsData;
    internal readonly string DataPath;

    internal GameRun(string scene = Program.MenuScene, string dataPath = null)
    {
        _ownsData = dataPath == null;
        DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "rover-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataPath);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
        Console.SetOut(_output);
        Engine.Reset();
        Scenes.Register();
        Engine.Start(scene);
    }

    /// <summary>Runs the commands and returns what they printed.</summary>
    internal string Do(params string[] commands)
    {
        int start = _output.GetStringBuilder().Length;
        foreach (var command in commands) CommandRunner.Execute(command);
        return _output.GetStringBuilder().ToString(start, _output.GetStringBuilder().Length - start);
    }

    internal string Printed => _output.ToString();

    internal T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>();

    /// <summary>A station (or home) of the Game scene by its key, e.g. "1.3".</summary>
    internal static Transform Station(string key) => UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None)
        .First(t => t.name.StartsWith(key + " "));

    public void Dispose()
    {
        Console.SetOut(_console);
        Engine.Reset();
        if (_ownsData) Directory.Delete(DataPath, true);
    }
}
