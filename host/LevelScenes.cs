using UnityEngine;
using UnityEngine.Networking;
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
        Ui.EventSystem();
        GameObject ground = new GameObject("Ground");
        ground.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);
        ground.transform.position = new Vector3(0, -0.5f, 0);
        new GameObject("GameManager").AddComponent<GameManager>();
        // where NetworkController puts each new player (GetStartPosition)
        for (int i = 0; i < 2; i++)
        {
            GameObject start = new GameObject("StartPosition" + i);
            start.transform.position = new Vector3(i * 4 - 2, 0, 0);
            start.AddComponent<NetworkStartPosition>();
        }
        if (level == 1)
        {
            // behind the second start, where the granny who joins stands: a perch to drop onto her back from (StabbingScript
            // needs more than 2 m of drop to its ground layer, the default one), and a step up to it
            Block("Step", new Vector3(2, 0, -8.4f), new Vector3(1.4f, 1.1f, 3));
            Block("Perch", new Vector3(2, 0, -5.4f), new Vector3(1.4f, 2.2f, 2.5f));
        }

        // the level's manager: a scene object of the network session, with the ragdoll reset points
        GameObject root = new GameObject("Level" + level);
        Ui.Node(Ui.Node(root.transform, "ResetPositions").transform, "ResetPosition");
        root.AddComponent<NetworkIdentity>();
        LevelManager manager = null;
        switch (level)
        {
            case 1: manager = root.AddComponent<Level1Script>(); break;
            case 2: manager = root.AddComponent<Level2Script>(); break;
            case 3: manager = root.AddComponent<Level3Script>(); break;
            case 4: manager = root.AddComponent<Level4Script>(); break;
            case 5: manager = root.AddComponent<Level5Script>(); break;
        }
        LevelTasks.Build(level, manager);
        LevelItems.Build(level, root);
    }

    // a box on the ground, from its front face (at position) on along z
    static void Block(string name, Vector3 position, Vector3 size)
    {
        BoxCollider block = new GameObject(name).AddComponent<BoxCollider>();
        block.size = size;
        block.center = new Vector3(0, size.y / 2, size.z / 2);
        block.transform.position = position;
    }
}
