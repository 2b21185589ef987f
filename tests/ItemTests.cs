using System.Linq;
using UnityEngine;
using Xunit;

// The items and the house in a match, played from the host as the players play them.
public class ItemTests
{
    const string Spawns = "SpawnManager/";

    static ItemManagerScript Local { get { return GameManager.FindLocalPlayer(); } }

    static ItemManagerScript Other(string role)
    {
        return GameManager.FindClosestPlayerByTag(Vector3.zero, role);
    }

    // the host plays the granny, or the grandson, against one who joined, once everyone is in
    static Play Granny(int level, params string[] then)
    {
        return MatchTests.Start(level, "Granny", "toddler", "wait 9").Run(then);
    }

    static Play Grandson(int level, params string[] then)
    {
        return MatchTests.Start(level, "Grandson", "granny", "wait 9").Run(then);
    }

    // walk up to what lies at a spawn point and press the interact key
    static string[] Take(string point)
    {
        return new[] { "goto " + Spawns + point, "key E" };
    }

    static Transform Held { get { return Local.equippedItem == null ? null : Local.equippedItem.Tr; } }

    [Fact]
    public void LevelStartSpawnsTheHouseAsItsSpawnManagerSays()
    {
        Granny(1);
        Assert.Equal(7, GameManager.itemsList.Values.Count(i => i.Tr.GetComponent<BigThrowableObject>() != null));
        Assert.Equal(2, GameManager.taskObjects.Values.Count(o => o.tag == "Key"));
        Assert.Single(GameManager.consumablesList);
        Assert.IsType<SteelToes>(GameManager.optionalItemsList.Values.Single().GetComponent<BuffItem>());
        Assert.Single(GameManager.windowList);
        Assert.False(GameObject.Find(Spawns + "KeySpawnLocations/Point0/Marker"));

        // the house door at the narrow spawn point is locked; the chests hold their loot until opened
        DoorScript locked = GameManager.doorObjectList[1].GetComponent<DoorScript>();
        Assert.True(locked.isLocked);
        Assert.Equal(GameObject.Find(Spawns + "DoorSpawnLocations/Point1").transform.position, locked.transform.position);
        Assert.False(GameManager.doorObjectList[0].GetComponent<DoorScript>().isLocked);
    }

    [Fact]
    public void PlayerPicksUpAnItemSwapsItAndTheFirstFallsToTheFloor()
    {
        Play play = Grandson(1, "goto " + Spawns + "RocksSpawnLocations/Point0", "frames 1");
        Assert.Contains(Local.name + "/Canvas/InteractText: Press E to interact", play.Screen);
        play.Run("key E", "wait 0.5");
        Transform first = Held;
        Assert.Same(Local.throwingHand, first.parent);
        Assert.False(first.Find("LightBeam").gameObject.activeSelf);

        play.Run(Take("RocksSpawnLocations/Point1")).Run("wait 1");
        Assert.Same(Local.throwingHand, Held.parent);
        Assert.NotSame(first, Held);
        Assert.Null(first.parent);
        Assert.InRange(first.position.y, 0, 0.2f);
    }
}
