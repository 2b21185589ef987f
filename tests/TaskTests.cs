using UnityEngine;
using Xunit;

// The tasks and level events of a match, played from the host as the players play them.
public class TaskTests
{
    const string LevelUI = "NetworkController/LevelCanvas/LevelUI/";
    const string Mission = LevelUI + "TaskInfo/MissionText: ";
    const string Progress = LevelUI + "TaskProgress/Text: ";
    const string EndText = LevelUI + "EndScreen/EndText: ";
    const string Toddlers = "ToddlerTaskManager/ToddlerTaskObjects/";
    const string Grannys = "GrannyTaskManager/GrannyTaskObjects/";

    // walk up to a task item's spawn point and press (or hold) the interact key
    static string[] Collect(string point, float hold = 0)
    {
        return hold > 0 ? new[] { "goto " + point, "down E", "wait " + hold, "up E" } : new[] { "goto " + point, "key E" };
    }

    [Fact]
    public void ToddlerCollectsTheTaskItemsTaskAfterTaskAndWins()
    {
        Play play = MatchTests.Start(2, "Grandson", "granny", "wait 9");
        Assert.Contains(Mission + "Find your toys.", play.Screen);
        Assert.Contains(Progress + "0/2", play.Screen);
        GameObject toy = GameObject.Find(Toddlers + "TaskToys").transform.GetChild(1).gameObject;
        Assert.True(toy.transform.Find("LightBeam").gameObject.activeSelf);

        play.Run(Collect(Toddlers + "TaskToys/SpawnLocations/Point0"));
        Assert.Contains(Progress + "1/2", play.Screen);
        play.Run(Collect(Toddlers + "TaskToys/SpawnLocations/Point1")).Run("wait 1");
        Assert.Contains(Mission + "Pull the lever to open the gate.", play.Screen);
        Assert.Contains(Progress + "0/1", play.Screen);

        // the lever is held down until its bar is full; then its gate opens and the last task is done
        play.Run(Collect(Toddlers + "TaskFuseBox/SpawnLocations/Point0", 2.5f)).Run("frames 2");
        Assert.False(GameObject.Find("Gate"));
        Assert.Contains(EndText + "You killed your grandmother!", play.Screen);
    }

    [Fact]
    public void GrannyTakesHerPillsBeforeEachTaskAndWinsWhenAllAreDone()
    {
        const string Pills = "GrannyTaskManager/DementiaSpawnLocations/";
        Play play = MatchTests.Start(1, "Granny", "toddler", "wait 9");
        Assert.Contains(Mission + "I can't remember what I have to do. I need my dementia pills.", play.Screen);
        play.Run(Collect(Pills + "Point0"));
        Assert.Contains(Mission + "Put the laundry away.", play.Screen);
        play.Run(Collect(Grannys + "TaskLaundry/SpawnLocations/Point0")).Run("wait 1");
        Assert.Contains(Mission + "I can't remember", play.Screen);
        play.Run(Collect(Pills + "Point1"));
        Assert.Contains(Mission + "Water the plants.", play.Screen);

        // watering: the bar fills while the key is held, and the can's sound plays
        PlantTaskItem plant = GameObject.Find(Grannys + "TaskPlants").GetComponentInChildren<PlantTaskItem>();
        play.Run("goto " + Grannys + "TaskPlants/SpawnLocations/Point0", "down E", "wait 1");
        Assert.InRange(plant.taskProgressImage.transform.localScale.x, 0.4f, 0.6f);
        Assert.True(plant.transform.Find("AudioSource").GetComponent<AudioSource>().isPlaying);
        play.Run("wait 1.1", "up E", "frames 2");
        Assert.Contains(EndText + "Granny wins! That kid sucks ass!", play.Screen);
    }
}
