using UnityEngine;

// Scene 0 with the older Facepunch lobby (FacePunchLobbyManager) in place of LobbyManager.
public static class FacepunchMenuScene
{
    public static void Build()
    {
        MainMenuScene.Build();
    }
}
