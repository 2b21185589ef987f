/*
 * Builds scripted matches from the lobby on up and checks what happens in the level: the round
 * start, movement, chat, the escape menu, spectating and each ending. ToLevel lists the lobby
 * lines, FromLobby runs them on a fresh Play, Start adds the second player coming into the level,
 * and Hosted fixes the host as Grandson with a joining granny. Most tests then wait nine seconds,
 * the time the round needs to start once both players are in. Local looks up the local player each
 * time it is read, so it always reflects the current scene.
 */
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class MatchTests
{
    const string Menu = "LobbyManager/Canvas/LobbyMenuHolder/";
    const string Lobby = "LobbyManager/Canvas/HostGameHolder/";
    const string LevelUI = "NetworkController/LevelCanvas/LevelUI/";

    // From the lobby, as the players start a match: the host's lobby, the second player joins (picked and ready),
    // the host picks a character and the level and readies up; the level loads hosted.
    internal static string[] ToLevel(int level, string hostPick, string joiner)
    {
        // Ends with "wait 3", the countdown after both players are ready, so the level scene is
        // loaded when the returned lines finish.
        return new[] { "click " + Menu + "HostPublicButton", "click " + Menu + "GameModeButtonsHolder/TwoPlayersButton",
            "join " + joiner, "click " + Lobby + "CharacterSelect/" + hostPick, "click " + Lobby + "LevelSelectText/Level" + level,
            "click " + Lobby + "ReadyUpButton", "wait 3" };
    }

    internal static Play FromLobby(int level, string hostPick, string joiner)
    {
        return new Play().Run(ToLevel(level, hostPick, joiner));
    }

    // ... and the second player comes into the level.
    internal static Play Start(int level, string hostPick, string joiner, params string[] then)
    {
        // The second "join" happens after the level has loaded, and it is the step that brings the
        // other player into the level; without it the host stays alone.
        return FromLobby(level, hostPick, joiner).Run("join " + joiner).Run(then);
    }

    // The host plays the toddler, the granny joins.
    internal static Play Hosted(int level, params string[] then)
    {
        return Start(level, "Grandson", "granny", then);
    }

    static ItemManagerScript Local { get { return GameManager.FindLocalPlayer(); } }

    // the granny's HP bar carries her Steam name, written by the host's granny or by the one who joins
    [Theory]
    [InlineData("Granny", "toddler", "Player")]
    [InlineData("Grandson", "granny", Players.SecondUserName)]
    public void RoundStartsWhenBothPlayersAreInAndTheFadeIsOver(string hostPick, string joiner, string grannysName)
    {
        // Right after both players arrive, the round has not started yet: the waiting text shows,
        // two players are listed, and the local controls are disabled.
        Play play = Start(1, hostPick, joiner);
        Assert.Contains("WaitingForPlayers: Waiting for players...", play.Screen);
        Assert.Equal(2, GameManager.playersList.Count);
        Assert.False(Local.GetComponent<MyThirdPersonUserControl>().enabled);

        play.Run("wait 9");
        Assert.True(NetworkController.hasEveryoneSpawned);
        Assert.True(Local.GetComponent<MyThirdPersonUserControl>().enabled);
        Assert.DoesNotContain("Waiting for players", play.Screen);
        // Starting from the origin, the tag search finds the granny's object, whose name forms her
        // HP bar's path on the level canvas.
        string granny = GameManager.FindClosestPlayerByTag(Vector3.zero, "Granny").name;
        Assert.Contains("LevelCanvas/" + granny + "/Bar/HealthTitleText: " + grannysName, play.Screen);
        Assert.Contains(LevelUI + "TimerHolder/Timer: 11:02am", play.Screen);
    }

    [Fact]
    public void AloneInTheLevelNobodyMoves()
    {
        // There is no second join in the level, so hasEveryoneSpawned stays false and holding W
        // for half a second leaves the player at the spawn point (-2, 0, 0).
        Play play = FromLobby(2, "Grandson", "granny").Run("wait 9", "down W", "wait 0.5", "up W");
        Assert.False(NetworkController.hasEveryoneSpawned);
        Assert.Contains("WaitingForPlayers: Waiting for players...", play.Screen);
        Assert.Equal(new Vector3(-2, 0, 0), Local.transform.position);
    }

    [Fact]
    public void MovementKeysWalkSprintCrouchAndJump()
    {
        const string Energy = "/Canvas/EnergyBarHolder/EnergyText: ";
        Play play = Start(1, "Granny", "toddler", "wait 9");
        Transform player = Local.transform;
        Vector3 start = player.position;
        play.Run("down W", "wait 1");
        // The distance walked in one second is the baseline for the sprint check below, which must
        // cover more than twice that distance.
        float walked = Vector3.Distance(start, player.position);
        Assert.True(walked > 1, "walked " + walked);

        // the granny's sprint: faster, and it spends energy that IMS gives back once she stops
        start = player.position;
        play.Run("down LeftShift", "wait 1");
        Assert.True(Vector3.Distance(start, player.position) > 2 * walked, "sprinted " + Vector3.Distance(start, player.position));
        // One second of sprinting leaves the energy at 85, and one second after stopping it reads
        // 90.
        Assert.Contains(Local.name + Energy + "85", play.Screen);
        play.Run("up LeftShift", "up W", "wait 1");
        Assert.Contains(Local.name + Energy + "90", play.Screen);

        play.Run("down C", "wait 0.2");
        // Holding C for 0.2 seconds shrinks the capsule to 0.9, compared to two decimal places;
        // releasing C before Space lets the jump give an upward velocity.
        Assert.Equal(0.9f, player.GetComponent<CapsuleCollider>().height, 2);
        play.Run("up C", "wait 0.2", "key Space");
        Assert.True(player.GetComponent<Rigidbody>().velocity.y > 0);
    }

    [Fact]
    public void TheHeadSkinPickedInTheMenuIsWornInTheLevel()
    {
        // The skin is chosen before the lobby is hosted, and the joiner is brought in by hand with
        // "join toddler" and a three-second wait instead of the round-start wait.
        Play play = new Play().Run("click " + Menu + "SkinsButton", "wait 2", "click StartMenu/SkinsCanvas/NextSkinButton",
            "click StartMenu/SkinsCanvas/BackButton").Run(ToLevel(1, "Granny", "toddler")).Run("join toddler", "wait 3");
        SkinnedMeshRenderer head = Local.transform.Find("GrannySkinnedMeshRenderer/Head").GetComponent<SkinnedMeshRenderer>();
        Assert.StartsWith("GuestMask", head.material.name);
    }

    [Fact]
    public void InGameChatLineReachesThePlayers()
    {
        Play play = Hosted(1, "wait 9", "key Return", "type LobbyManager/ChatCanvas/ChatHolder/ChatBar hello granny", "key Return");
        Assert.Contains("TextHolder/TextMiniPrefab(Clone): Player: hello granny", play.Screen);

        // Escape leaves the chat bar, and the escape menu opens
        play.Run("key Escape");
        // One Escape both clears IsTyping and opens EscapeMenuHolder.
        Assert.False(ChatManager.instance.IsTyping);
        Assert.True(GameObject.Find("NetworkController/LevelCanvas/EscapeMenu/EscapeMenuHolder"));
    }

    [Fact]
    public void EscapeMenuLocksThePlayerAndSavesItsSettings()
    {
        const string Buttons = "NetworkController/LevelCanvas/EscapeMenu/EscapeMenuHolder/ButtonHolder/";
        Play play = Hosted(1, "wait 9", "key Escape");
        Transform player = Local.transform;
        Vector3 start = player.position;
        play.Run("down W", "wait 0.5", "up W", "toggle " + Buttons + "MouseSettings/ToggleY", "slide " + Buttons + "MouseSettings/SensitivitySlider 2.5",
            "slide " + Buttons + "MasterAudioHolder/Slider 0.3", "slide " + Buttons + "MusicAudio/Slider 0.4");
        // While the escape menu is open, holding W does not move the player, and each setting is
        // saved to PlayerPrefs and also applied to the AudioListener and the music AudioSource.
        Assert.Equal(start, player.position);
        Assert.Equal(1, PlayerPrefs.GetInt("MouseY"));
        Assert.Equal(2.5f, PlayerPrefs.GetFloat("MouseSensitivity"));
        Assert.Equal(0.3f, PlayerPrefs.GetFloat("MasterVolume"));
        Assert.Equal(0.3f, AudioListener.volume);
        Assert.Equal(0.4f, PlayerPrefs.GetFloat("BackgroundMusicVolume"));
        Assert.Equal(0.4f, NetworkController.instance.GetComponent<AudioSource>().volume);

        play.Run("key Escape", "down W", "wait 0.5", "up W");
        Assert.False(GameObject.Find("NetworkController/LevelCanvas/EscapeMenu/EscapeMenuHolder"));
        Assert.NotEqual(start, player.position);

        // the camera turns with the mouse by the saved sensitivity
        RootMotion.CameraController look = Local.cam.GetComponent<RootMotion.CameraController>();
        // A mouse move of 1 along x changes look.x by rotationSensitivity times the saved 2.5;
        // with a rotationSensitivity of 2, for example, x grows by 5.
        float yaw = look.x;
        play.Run("mouse 1 0");
        Assert.Equal(yaw + look.rotationSensitivity * 2.5f, look.x, 3);
    }

    [Fact]
    public void PingIsHiddenOnTheHost()
    {
        // On the host, the ping display is hidden and LatencyScript is disabled.
        Play play = Hosted(1, "wait 9");
        Assert.False(Local.transform.Find("Canvas/PingHolder").gameObject.activeSelf);
        Assert.False(Local.GetComponent<LatencyScript>().enabled);
    }

    [Fact]
    public void DeadPlayerSpectatesTheLiveOnes()
    {
        Play play = Hosted(1, "wait 9");
        ItemManagerScript me = Local;
        ItemManagerScript granny = GameManager.FindClosestPlayerByTag(me.transform.position, "Granny");
        // isDead is set before OnPlayerKilled is called, and the frame that follows shows the
        // spectate canvas and removes the player's own canvas.
        me.PTC.isDead = true;
        me.PTC.OnPlayerKilled();
        play.Run("frames 1");
        Assert.Contains("SpectateCanvas/NextPlayerText: Press \"D\" to spectate the next player", play.Screen);
        Assert.DoesNotContain(me.name + "/Canvas/", play.Screen);

        // D moves the camera to the living granny's hip ragdoll; with her as the only player
        // alive, A leaves it on the same target.
        play.Run("key D");
        RootMotion.CameraController camera = me.cam.GetComponent<RootMotion.CameraController>();
        Assert.Equal(granny.HipRagdoll.transform, camera.target);
        play.Run("key A");
        Assert.Equal(granny.HipRagdoll.transform, camera.target);
    }

    [Theory]
    [InlineData(1, "ToddlerWon", "You killed your grandmother!")]
    [InlineData(1, "GrannyWon", "Granny won. You didn't kill her in time...")]
    [InlineData(2, "ToddlerWon", "You killed your grandmother!")]
    [InlineData(2, "GrannyWon", "Granny won. You didn't kill her in time...")]
    [InlineData(3, "ToddlerWon", "Yay! Your grandmother is dead!")]
    [InlineData(3, "GrannyWon", "Granny killed you...")]
    [InlineData(4, "ToddlerWon", "Yay! Your grandmother is dead!")]
    [InlineData(4, "RpcGrannyWonByDemon", "Granny wins!")]
    [InlineData(4, "RpcGrannyLostByDemon", "Toddler wins!")]
    [InlineData(4, "HouseBurnedDown", "Yay! You burned the house down! Toddler wins")]
    [InlineData(5, "ToddlerWon", "Yay! Your grandmother is dead!")]
    [InlineData(5, "GrannyWon", "Granny killed you...")]
    public void MatchEndsWithTheEndScreenAndGoesBackToTheMenu(int level, string ending, string toddlersText)
    {
        Play play = Hosted(level, "wait 9");
        // Only the prefix is checked, because the mission text differs from level to level.
        Assert.Contains(LevelUI + "TaskInfo/MissionText: ", play.Screen); // "Kill your grandmother.", or his first task

        // Type.GetMethod(string) looks up the public method named by the data, and Invoke with
        // null arguments requires that method to take no parameters.
        LevelManager.instance.GetType().GetMethod(ending).Invoke(LevelManager.instance, null);
        play.Run("frames 1");
        Assert.Contains(LevelUI + "EndScreen/EndText: " + toddlersText, play.Screen);

        // Four seconds after the end screen appears, the level canvas is gone; leaving through the
        // end screen's button returns to scene 0 with the host button shown and no server running.
        play.Run("wait 4");
        Assert.False(GameObject.Find("NetworkController/LevelCanvas"));
        play.Run("click LobbyManager/Canvas/EndScreen/ExitToMainMenuButton", "frames 2");
        Assert.Equal(0, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Assert.True(GameObject.Find(Menu + "HostPublicButton"));
        Assert.False(NetworkServer.active);
    }
}
