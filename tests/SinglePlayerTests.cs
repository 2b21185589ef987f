using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SinglePlayerTests
{
    const string Menu = "LobbyManager/Canvas/LobbyMenuHolder/SinglePlayer/";
    const string LevelUI = "Level/LevelCanvas/LevelUI/";
    const string Toddler = "Player 0";

    // The menu's single-player button, then the 2 s of the throw at the menu granny: the level is loaded.
    static Play Start(string level, params string[] then)
    {
        return new Play().Run("click " + Menu + level, "wait 2.1").Run(then);
    }

    static SPIMS Player(string tag)
    {
        return SPGameManager.FindPlayerWithTag(tag).GetComponent<SPIMS>();
    }

    [Theory]
    [InlineData("Level1", 6, "Kill your grandmother.", "11:00am")]
    [InlineData("Level2", 7, "I cut the power, Now's the time to strike. Kill your grandmother.", "11:00am")]
    [InlineData("Level4", 8, "Granny is baking cookies.", "10:00pm")]
    public void TheMenuButtonThrowsAtGrannyThenTheLevelFadesInAndTheToddlerWalks(string button, int index, string mission, string clock)
    {
        Play play = new Play().Run("click " + Menu + button, "wait 1");
        Assert.True(StartMenuScript.instance.wasThrown);
        play.Run("wait 1.1", "wait 1.5");
        Assert.Equal(index, SceneManager.GetActiveScene().buildIndex);
        Assert.True(NetworkController.instance == null && LobbyManager.instance == null);
        Assert.Contains(LevelUI + "TaskInfo/MissionText: " + mission, play.Screen);
        Assert.Contains(LevelUI + "TimerHolder/Timer: " + clock, play.Screen);
        Assert.DoesNotContain(Toddler + "/Canvas", play.Screen);

        // the fade is over: the toddler's own screen
        play.Run("wait 6");
        Assert.Contains(Toddler + "/Canvas/CurrentKeysText: Keys: 0", play.Screen);
        Assert.Contains("Level/LevelCanvas/HealthBarHolder/HealthText: 250", play.Screen);
        Vector3 start = Player("Toddler").transform.position;
        play.Run("down W", "wait 1", "up W");
        Assert.True(Vector3.Distance(start, Player("Toddler").transform.position) > 2);
    }
}
