using UnityEngine;
using UnityEngine.SceneManagement;

// Registers every scene the code loads and opens the main menu, as a Unity build would on start.
public static class Game
{
    public static bool UseFacepunchLobby;

    public static void Boot(string[] args)
    {
        UseFacepunchLobby = System.Array.IndexOf(args, "--facepunch") >= 0;
        SceneManager.RegisterScene(0, "MainMenu", MainMenuScene.Build);
        SceneManager.LoadScene(0);
        Engine.RunFrames(1);
    }
}
