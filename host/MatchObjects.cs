using UnityEngine;

// What a match needs from the persistent NetworkController: the level canvas and the player prefabs.
public static class MatchObjects
{
    public static void BuildLevelCanvas(Transform networkController)
    {
        Ui.Node(networkController, "LevelCanvas");
    }

    public static GameObject[] PlayerPrefabs()
    {
        return new[] { Engine.CreatePrefab("Toddler"), Engine.CreatePrefab("Granny") };
    }
}
