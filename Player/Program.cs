using UnityEngine;

/// <summary>
/// The start: does the host's part. It registers the game's scenes (built in code, as a scene file
/// would hold them), loads the first one and runs the frame loop with commands typed on standard input.
/// </summary>
internal static class Program
{
    internal const string MenuScene = "alsavio_menu_test";

    private static int Main(string[] args)
    {
        Scenes.Register();
        Engine.Start(args.Length > 0 ? args[0] : MenuScene);
        CommandRunner.Run(System.Console.In);
        return 0;
    }
}
