/*
 * Drives the Facepunch lobby UI started with --facepunch, either by hosting through HostLobby or
 * by finding lobbies that OthersLobby set up as if another user's game had made them. Buttons are
 * clicked and text fields typed by their scene path, and what the UI shows is read back from
 * play.Screen as "path: text" lines. Lobby state is then read through Client.Instance.Lobby and
 * FacepunchStandIn.CurrentLobby. The rematch tests call OnGameEnded directly, and use
 * SendChatMessageAs and LeaveLobbyAs to play the other member's part.
 */
using Facepunch.Steamworks;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The older lobby (FacePunchLobbyManager), started with --facepunch.
public class FacepunchLobbyTests
{
    /// <summary>
    /// UI paths are built from these prefixes, so a renamed holder in the lobby canvas needs
    /// changing only here.
    /// </summary>
    const string Canvas = "FacePunchLobbyManager/Canvas/";
    const string Host = Canvas + "HostGameHolder/";

    static Play HostLobby()
    {
        // Clicks Create Public and then lets two frames run so the host screen is up before the
        // caller adds commands.
        return new Play("--facepunch").Run("click " + Canvas + "LobbyMenuHolder/CreatePublicButton", "frames 2");
    }

    [Fact]
    public void HostedLobbyWithItsNameStartsTheChosenLevelWhenBothAreReady()
    {
        // A second member, Grandkid, joins one frame before the host picks Grandson and level 2
        // and readies up.
        Play play = HostLobby().Run("type " + Host + "GameName Granny Night", "join granny", "frames 1",
            "click " + Host + "CharacterSelect/Grandson", "click " + Host + "LevelSelectText/Level2",
            "click " + Host + "ReadyUpButton");

        Assert.Equal("Granny Night", Client.Instance.Lobby.Name);
        Assert.Contains(Host + "PlayersInLobby/Player1: Grandkid", play.Screen);
        Assert.Contains(Host + "LevelSelectText/Level2/Index: <", play.Screen);
        // Ready 2/2 means both members count as ready.
        Assert.Contains(Host + "ReadyUpButton/Text: Ready 2/2", play.Screen);

        // The match starts 2.5 later: scene 2 is active, the host runs the server, one local
        // player exists, and prefab index 0 is chosen.
        play.Run("wait 2.5");
        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
        Assert.True(NetworkServer.active);
        Assert.Single(ClientScene.localPlayers);
        Assert.Equal(0, NetworkController.instance.playerPrefabIndex);
        // Once the game is under way the startgame lobby flag is back to "false".
        Assert.Equal("false", Client.Instance.Lobby.CurrentLobbyData.GetData("startgame"));
    }

    [Fact]
    public void TwoOfAKindTurnsThatCharactersTextRed()
    {
        Play play = HostLobby().Run("join granny", "frames 1", "click " + Host + "CharacterSelect/Granny", "frames 2");

        // Both members picked Granny, so the count reads 2 against a limit of 1 and that text
        // turns red while the others stay white.
        Assert.Contains(Host + "CharacterSelect/Granny/Text: Granny 2/1", play.Screen);
        Assert.Equal(Color.red, Shell.Find<Text>(Host + "CharacterSelect/Granny/Text").color);
        Assert.Equal(Color.white, Shell.Find<Text>(Host + "CharacterSelect/Grandson/Text").color);
    }

    // A lobby made by another user's game (FacePunchLobbyManager.OnLobbyCreated).
    static ulong OthersLobby(string owner, int maxMembers)
    {
        // A new user creates the lobby; name, LobbyOwnersName and selectedlevel are then written
        // as that user, in the way the owning game would.
        ulong user = FacepunchStandIn.AddUser(owner);
        ulong lobby = FacepunchStandIn.CreateLobbyAs(user, Lobby.Type.Public, maxMembers);
        SteamStandIn.SetLobbyDataAs(new CSteamID(user), new CSteamID(lobby), "name", owner + "'s game");
        SteamStandIn.SetLobbyDataAs(new CSteamID(user), new CSteamID(lobby), "LobbyOwnersName", owner);
        SteamStandIn.SetLobbyDataAs(new CSteamID(user), new CSteamID(lobby), "selectedlevel", "0");
        return lobby;
    }

    [Fact]
    public void JoiningAListedLobbyEntersThatLobby()
    {
        Play play = new Play("--facepunch");
        // two players already: Steam lists it (it has room), the lobby list leaves it out
        FacepunchStandIn.JoinLobbyAs(FacepunchStandIn.AddUser("Guest"), OthersLobby("Anna", 4));
        // Bert's lobby and Cleo's lobby have room for 2 and no members other than their owners.
        OthersLobby("Bert", 2);
        ulong cleo = OthersLobby("Cleo", 2);
        play.Run("click " + Canvas + "LobbyMenuHolder/FindLobbyButton", "frames 2");
        Assert.DoesNotContain("Anna's game", play.Screen);
        // Cleo's game is listed under the entry named Lobby 1.
        Assert.Contains(Canvas + "JoinGameHolder/JoinableLobbies/Lobby 1/GameName: Cleo's game", play.Screen);

        play.Run("click " + Canvas + "JoinGameHolder/JoinableLobbies/Lobby 1", "frames 2");

        Assert.Equal(cleo, FacepunchStandIn.CurrentLobby);
        // The joined screen's title is built from LobbyOwnersName, which gives Cleo's lobby.
        Assert.Contains(Canvas + "JoinedLobby/LobbyName: Cleo's lobby", play.Screen);
    }

    [Fact]
    public void RematchAgreedByBothMakesTheOwnerANewLobby()
    {
        Play play = HostLobby().Run("join granny", "frames 1");
        // The lobby id is kept so the new lobby made for the rematch can be told apart from it.
        ulong before = FacepunchStandIn.CurrentLobby;
        FacePunchLobbyManager.instance.OnGameEnded();
        // The rematch button is clicked only after 4.1 of waiting; the host's own vote alone shows
        // Rematch 1/2.
        play.Run("wait 4.1", "click " + Canvas + "EndScreen/RematchButton", "frames 2");
        Assert.Contains(Canvas + "EndScreen/RematchButton/Text: Rematch 1/2", play.Screen);

        // The second member's "Rematch" chat message is the other vote that completes the
        // agreement.
        FacepunchStandIn.SendChatMessageAs(Client.Instance.Lobby.GetMemberIDs()[1], "Rematch");
        play.Run("frames 3");

        // The host must now own a different lobby that holds only itself, so Grandkid is no longer
        // listed.
        Assert.NotEqual(before, FacepunchStandIn.CurrentLobby);
        Assert.True(Client.Instance.Lobby.IsOwner);
        Assert.Contains(Host + "PlayersInLobby/Player0: Player", play.Screen);
        Assert.DoesNotContain("Grandkid", play.Screen);
    }

    [Fact]
    public void RematchAgreedByBothTakesTheOtherPlayerToTheOwnersNewLobby()
    {
        Play play = new Play("--facepunch");
        OthersLobby("Bert", 2);
        OthersLobby("Cleo", 2);
        play.Run("click " + Canvas + "LobbyMenuHolder/FindLobbyButton", "frames 2",
            "click " + Canvas + "JoinGameHolder/JoinableLobbies/Lobby 1", "frames 2");
        // Cleo is the owner of the joined lobby; before is that lobby's id, kept for leaving it
        // later.
        ulong cleo = Client.Instance.Lobby.Owner, before = FacepunchStandIn.CurrentLobby;
        FacePunchLobbyManager.instance.OnGameEnded();
        play.Run("wait 4.1", "click " + Canvas + "EndScreen/RematchButton", "frames 2");
        // Cleo's chat message adds her vote after the local player has voted.
        FacepunchStandIn.SendChatMessageAs(cleo, "Rematch");
        play.Run("frames 1");

        // Cleo's game leaves the old lobby too and makes the new one (ReturnToLobby)
        FacepunchStandIn.LeaveLobbyAs(cleo, before);
        // Cleo's new lobby has room for two and carries her name in LobbyOwnersName, which the
        // joining client reads.
        ulong again = FacepunchStandIn.CreateLobbyAs(cleo, Lobby.Type.Public, 2);
        SteamStandIn.SetLobbyDataAs(new CSteamID(cleo), new CSteamID(again), "LobbyOwnersName", "Cleo");
        // The 3-second wait gives the local client time to follow the owner into the new lobby.
        play.Run("wait 3");

        Assert.Equal(again, FacepunchStandIn.CurrentLobby);
        Assert.Contains(Canvas + "JoinedLobby/LobbyName: Cleo's lobby", play.Screen);
    }
}
