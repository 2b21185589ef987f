/*
 * Drives the main menu's Steam lobby with scripted input lines run through Play, then checks the
 * screen text, the lobby data read from SteamMatchmaking, and the network and scene state. Most
 * tests start from HostWith, which hosts a public two-player lobby before running the test's own
 * lines. Printed captures what the game writes to the console during a run. Lobby data is always
 * read from SteamStandIn.CurrentLobby, so each assertion concerns the lobby most recently hosted
 * or joined.
 */
using System;
using System.IO;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The main menu's Steam lobby (LobbyManager, SteamNetworkManager, StartMenuScript), played as the player does.
public class LobbyTests
{
    /// <summary>
    /// Path prefixes for GameObjects under the lobby canvas. Menu, Lobby and Joined end in a slash
    /// so a child name can be appended; ChatBar is a full path on its own.
    /// </summary>
    const string Menu = "LobbyManager/Canvas/LobbyMenuHolder/";
    const string Lobby = "LobbyManager/Canvas/HostGameHolder/";
    const string Joined = "LobbyManager/Canvas/JoinedLobbyHolder/";
    const string ChatBar = "LobbyManager/ChatCanvas/ChatHolder/ChatBar";
    /// <summary>
    /// Clicks Host Public, picks the two-player mode, and then lets two frames pass so the hosted
    /// lobby's UI exists before any later line targets it.
    /// </summary>
    static readonly string[] HostTwoPlayerLobby =
    {
        "click " + Menu + "HostPublicButton", "click " + Menu + "GameModeButtonsHolder/TwoPlayersButton", "frames 2"
    };

    /// <summary>
    /// Runs the hosting lines first and the caller's lines after them on the same Play; with no
    /// lines it returns the freshly hosted lobby.
    /// </summary>
    static Play HostWith(params string[] lines)
    {
        return new Play().Run(HostTwoPlayerLobby).Run(lines);
    }

    // what the game prints to the console (Debug, the Steam overlay, OpenURL) while the lines run
    static string Printed(Play play, params string[] lines)
    {
        // Console.Out is restored in the finally block so that a run which throws does not leave
        // later tests writing into this StringWriter.
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        try
        {
            play.Run(lines);
        }
        finally
        {
            Console.SetOut(console);
        }
        // Holds only the text written while these lines ran, not anything the Play printed
        // earlier.
        return printed.ToString();
    }

    /// <summary>
    /// Index 0 is the lobby's first member; once "join" has run, index 1 is the second player.
    /// </summary>
    static CSteamID Member(int index)
    {
        return SteamMatchmaking.GetLobbyMemberByIndex(SteamStandIn.CurrentLobby, index);
    }

    [Fact]
    public void HostingALobbyShowsThisPlayerInIt()
    {
        Play play = HostWith();

        // The count reads 1/2 because the two-player mode caps the lobby at two, and only the host
        // is in it.
        Assert.Contains(Lobby + "PlayersInLobby: Players 1/2", play.Screen);
        Assert.Contains(Lobby + "PlayersInLobby/Player0: Player", play.Screen);
        Assert.Equal(SteamUser.GetSteamID(), SteamMatchmaking.GetLobbyOwner(SteamStandIn.CurrentLobby));
    }

    [Fact]
    public void ASecondPlayerWhoJoinsIsListed()
    {
        Play play = HostWith("join granny");

        Assert.Contains(Lobby + "PlayersInLobby: Players 2/2", play.Screen);
        Assert.Contains(Lobby + "PlayersInLobby/Player1: " + Players.SecondUserName, play.Screen);
    }

    [Fact]
    public void AFoundLobbyIsJoinedFromTheList()
    {
        // No lobby is hosted here; the "join granny" line comes before the search so the find list
        // has an entry, "Lobby 0", named after the second user.
        Play play = new Play().Run("join granny", "click " + Menu + "FindLobbyButton", "frames 1");
        string entry = "LobbyManager/Canvas/FindLobbyHolder/ListOfAllLobbies/Viewport/Content/Lobby 0";
        Assert.Contains(entry + "/GameName: " + Players.SecondUserName, play.Screen);

        play.Run("click " + entry, "frames 2");

        // After joining, the other player is listed first as Player0 and this player second, and
        // both appear under JoinedLobbyHolder rather than HostGameHolder.
        Assert.Contains(Joined + "PlayersInLobby/Player0: " + Players.SecondUserName, play.Screen);
        Assert.Contains(Joined + "PlayersInLobby/Player1: Player", play.Screen);
    }

    [Fact]
    public void TheGameNameTypedNamesTheListedLobbyOrLeavesTheHostsName()
    {
        Play play = HostWith("type " + Lobby + "GameName Granny Night");
        Assert.Equal("Granny Night", SteamMatchmaking.GetLobbyData(SteamStandIn.CurrentLobby, "name"));

        // Typing with no text empties the field, and the lobby's "name" falls back to "Player",
        // this host's own name.
        play.Run("type " + Lobby + "GameName");

        Assert.Equal("Player", SteamMatchmaking.GetLobbyData(SteamStandIn.CurrentLobby, "name"));
    }

    [Fact]
    public void InvitingOpensTheOverlayAndLeavingGoesBackToTheMenu()
    {
        Play play = HostWith();

        Assert.Contains("Steam overlay: Friends", Printed(play, "click " + Lobby + "InviteFriendsButton"));
        // The half-second wait gives the leave time to finish before the menu is checked and
        // CurrentLobby is expected to be Nil.
        play.Run("click " + Lobby + "LeaveLobbyButton", "wait 0.5");

        Assert.Contains(Menu + "HostPublicButton/Text: Host Public Lobby", play.Screen);
        Assert.DoesNotContain(Lobby, play.Screen);
        Assert.Equal(CSteamID.Nil, SteamStandIn.CurrentLobby);
    }

    [Fact]
    public void PickingACharacterCountsItAndChoosesThePlayerPrefab()
    {
        // The joining toddler accounts for the Grandson count and the host's click for the Granny
        // count; choosing Granny puts index 1 into playerPrefabIndex.
        Play play = HostWith("join toddler", "click " + Lobby + "CharacterSelect/Granny", "frames 1");

        Assert.Contains(Lobby + "CharacterSelect/Grandson/Text: Grandson 1", play.Screen);
        Assert.Contains(Lobby + "CharacterSelect/Granny/Text: Granny 1", play.Screen);
        Assert.Same(LobbyManager.instance.grannyIcon, GameObject.Find(Lobby + "PlayersInLobby/Player0/Icon").GetComponent<Image>().sprite);
        Assert.Equal(1, NetworkController.instance.playerPrefabIndex);
    }

    [Fact]
    public void PickingALevelMovesTheHighlight()
    {
        // Clicking Level1 and then Level3 leaves the "<" marker only on Level3, and the lobby data
        // "SelectedLevel" holds "3" as a string.
        Play play = HostWith("click " + Lobby + "LevelSelectText/Level1", "click " + Lobby + "LevelSelectText/Level3", "frames 1");

        Assert.Contains(Lobby + "LevelSelectText/Level3/Index: <", play.Screen);
        Assert.DoesNotContain("Level1/Index", play.Screen);
        Assert.Equal("3", SteamMatchmaking.GetLobbyData(SteamStandIn.CurrentLobby, "SelectedLevel"));
    }

    [Fact]
    public void LobbyChatShowsTheLinesOfBothPlayers()
    {
        // The first Return opens the chat bar, and the second sends the typed line.
        Play play = HostWith("join granny", "key Return", "type " + ChatBar + " hi granny", "key Return");
        // Injects a chat message as though the second member sent it; the following frame is
        // needed before it shows on screen.
        SteamStandIn.SendLobbyChatMsgAs(Member(1), SteamStandIn.CurrentLobby, "hi kid");
        play.Run("frames 1");

        Assert.Contains("TextMiniPrefab(Clone): Player: hi granny", play.Screen);
        Assert.Contains("TextMiniPrefab(Clone): " + Players.SecondUserName + ": hi kid", play.Screen);
    }

    [Fact]
    public void WhenBothAreReadyTheChosenLevelLoadsHostedWithThePickedCharacter()
    {
        // The joiner arrives picked and ready, so the host's ready click gives 2/2 with a Grandson
        // and a Granny and Level2 selected.
        Play play = HostWith("join granny", "click " + Lobby + "CharacterSelect/Grandson", "click " + Lobby + "LevelSelectText/Level2",
            "click " + Lobby + "ReadyUpButton", "frames 1");
        Assert.Contains(Lobby + "ReadyUpButton/Text: Ready 2/2", play.Screen);

        // After half of the three-second countdown, ThrowingKnife is expected under a "Hips"
        // object; after the full three seconds the level scene is active and hosted.
        play.Run("wait 1.5");
        Assert.Equal("Hips", GameObject.Find("ThrowingKnife").transform.parent.name);

        play.Run("wait 1.5");

        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
        Assert.True(NetworkServer.active);
        // the game renames its players ("Player <netId>"); the prefab's tag tells which one it is a clone of
        Assert.Equal(NetworkController.instance.playerPrefabs[0].tag, ClientScene.localPlayers[0].gameObject.tag);
    }

    [Fact]
    public void TheSkinsScreenCyclesTheHeadSkinAndSavesIt()
    {
        // The two-second wait comes before the Next click; afterwards the camera is expected
        // within 0.1 of GrannySkinsView, and the head skin index 1 is both saved and worn.
        Play play = new Play().Run("click " + Menu + "SkinsButton", "wait 2", "click StartMenu/SkinsCanvas/NextSkinButton");

        Assert.Equal(1, PlayerPrefs.GetInt("GrannyHeadSkin"));
        Assert.StartsWith("GuestMask", GameObject.Find("StartMenu/GrannySkinnedMeshRenderer/Head").GetComponent<SkinnedMeshRenderer>().material.name);
        Assert.True(Vector3.Distance(Camera.main.transform.position, GameObject.Find("StartMenu/GrannySkinsView").transform.position) < 0.1f);
    }

    [Fact]
    public void CreditsOpenTheLinkAndExitEndsTheGame()
    {
        Play play = new Play();

        Assert.Contains("OpenURL: https://store.steampowered.com/", Printed(play, "click Credits/StorePageButton"));
        play.Run("click " + Menu + "ExitGameButton");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void TwoOfAKindInATwoPlayerLobbyTurnRed()
    {
        // With both players on Granny in a two-player lobby, the Granny count turns red while
        // Grandson stays white.
        HostWith("join granny", "click " + Lobby + "CharacterSelect/Granny", "frames 1");

        Assert.Equal(Color.red, GameObject.Find(Lobby + "CharacterSelect/Granny/Text").GetComponent<Text>().color);
        Assert.Equal(Color.white, GameObject.Find(Lobby + "CharacterSelect/Grandson/Text").GetComponent<Text>().color);
    }

    [Fact]
    public void AClientCannotPickTheLevel()
    {
        // This player joins the second user's lobby as a client, so the level click below must be
        // refused.
        Play play = new Play().Run("join granny", "click " + Menu + "FindLobbyButton", "frames 1", "click LobbyManager/Canvas/FindLobbyHolder/ListOfAllLobbies/Viewport/Content/Lobby 0", "frames 2");

        Assert.Contains("Client is not allowed to set level", Printed(play, "click " + Joined + "LevelSelectText/Level2", "frames 1"));
        // An empty string shows that the client's click never wrote "SelectedLevel".
        Assert.Equal("", SteamMatchmaking.GetLobbyData(SteamStandIn.CurrentLobby, "SelectedLevel"));
    }

    [Fact]
    public void ReadyUpTogglesAndTwoGranniesDoNotStart()
    {
        // The two ready clicks cancel each other, so only the already ready joiner counts, giving
        // 1/2.
        Play play = HostWith("join granny", "click " + Lobby + "CharacterSelect/Granny", "click " + Lobby + "ReadyUpButton",
            "click " + Lobby + "ReadyUpButton", "frames 1");
        Assert.Contains(Lobby + "ReadyUpButton/Text: Ready 1/2", play.Screen);

        // A third click makes 2/2, but with two Grannies the game neither starts a server nor
        // leaves scene 0, even after three seconds.
        play.Run("click " + Lobby + "ReadyUpButton", "wait 3");

        Assert.Contains(Lobby + "ReadyUpButton/Text: Ready 2/2", play.Screen);
        Assert.False(NetworkServer.active);
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
    }
}
