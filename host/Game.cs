using UnityEngine;
using UnityEngine.SceneManagement;

// Registers every scene the code loads and opens the main menu, as a Unity build would on start.
public static class Game
{
    public const string FacepunchArgument = "--facepunch";

    // Started with --facepunch, scene 0 holds the older lobby (FacePunchLobbyManager) in place of LobbyManager.
    public static bool UseFacepunchLobby;

    public static void Boot(string[] args)
    {
        UseFacepunchLobby = System.Array.IndexOf(args, FacepunchArgument) >= 0;
        SceneManager.RegisterScene(0, "MainMenu", UseFacepunchLobby ? (System.Action)FacepunchMenuScene.Build : MainMenuScene.Build);
        LevelScenes.RegisterAll();
        SinglePlayerScenes.RegisterAll();
        DemoScenes.RegisterAll();
        SceneManager.LoadScene(0);
        Engine.RunFrames(1);
    }
}
