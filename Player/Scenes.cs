using UnityEngine.SceneManagement;

/// <summary>The game's scenes, each registered with the code that builds it.</summary>
internal static class Scenes
{
    internal static void Register()
    {
        SceneManager.RegisterScene(Program.MenuScene, MenuScene.Build);
        SceneManager.RegisterScene("Game", GameScene.Build);
        SceneManager.RegisterScene("OrdersDemo", OrdersDemoScene.Build);
    }
}
