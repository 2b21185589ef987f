using UnityEngine;
using UnityEngine.SceneManagement;

// The multiplayer levels, at the build indices that LobbyManager.ChooseLevel passes (1 to 5).
public static class LevelScenes
{
    public static void RegisterAll()
    {
        for (int i = 1; i <= 5; i++)
        {
            int level = i;
            SceneManager.RegisterScene(level, "Level" + level, () => Build(level));
        }
    }

    static void Build(int level)
    {
        new GameObject("Level" + level);
    }
}
