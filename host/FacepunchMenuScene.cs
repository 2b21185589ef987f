using Facepunch.Steamworks;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

// Scene 0 with the older Facepunch lobby (FacePunchLobbyManager) in place of LobbyManager.
public static class FacepunchMenuScene
{
    public static void Build()
    {
        Ui.Add<Camera>(null, "MenuCamera").tag = "MainCamera";
        Ui.EventSystem();
        // Unity's part: the Facepunch plug-in's bootstrap makes the Client that FacePunchLobbyManager.Start takes.
        new GameObject("FacepunchClient").AddComponent<FacepunchClient>();

        // what FacePunchLobbyManager looks up on it (the match's level canvas content waits on LobbyManager and ChatManager)
        NetworkController network = MainMenuScene.BuildNetworkController(root => Ui.Node(root, "LevelCanvas"));

        // Only its hosting is used here (StartHost, StartClient, Disconnect): its Steamworks.NET lobby callbacks feed
        // LobbyManager, which this scene has not, so it is off and the Facepunch client runs the lobby callbacks.
        new GameObject("SteamNetworkManager").AddComponent<SteamNetworkManager>().enabled = false;

        StartMenuScript menu = new GameObject("StartMenu").AddComponent<StartMenuScript>();
        menu.StartGranny = Ui.Node(menu.transform, "GrannySkinnedMeshRenderer").transform;
        menu.StartToddler = Ui.Node(menu.transform, "StartToddler").transform;

        BuildLobbyManager(network);
    }

    static void BuildLobbyManager(NetworkController network)
    {
        GameObject root = Ui.Node(null, "FacePunchLobbyManager");
        Transform canvas = Ui.Node(root.transform, "Canvas").transform;
        FacePunchLobbyManager lobby = root.AddComponent<FacePunchLobbyManager>();
        lobby.networkController = network;

        GameObject menu = Ui.Node(canvas, "LobbyMenuHolder");
        GameObject host = BuildLobbyHolder(canvas, "HostGameHolder", lobby);
        GameObject joined = BuildLobbyHolder(canvas, "JoinedLobby", lobby);
        GameObject find = Ui.Node(canvas, "JoinGameHolder", false);
        Ui.Button(menu.transform, "CreatePublicButton", "Create Public Lobby", () => Show(host, menu, () => lobby.CreateLobby(0)));
        Ui.Button(menu.transform, "CreateFriendsButton", "Create Friends Lobby", () => Show(host, menu, () => lobby.CreateLobby(1)));
        Ui.Button(menu.transform, "FindLobbyButton", "Find Lobby", () => Show(find, menu, lobby.SearchForLobbies));

        lobby.joinableLobbiesParent = Ui.Node(find.transform, "JoinableLobbies").transform;
        Ui.Button(find.transform, "RefreshButton", "Refresh", lobby.SearchForLobbies);
        Ui.Button(find.transform, "BackButton", "Back", () => Show(menu, find, null));
        GameObject entry = Engine.CreatePrefab("JoinableGame");
        entry.AddComponent<Button>().onClick.AddPersistentListener(lobby, "JoinLobby", entry.transform);
        Ui.Label(entry.transform, "GameName", "");
        lobby.joinableGamePrefab = entry;

        InputField gameName = Ui.Add<InputField>(host.transform, "GameName");
        gameName.textComponent = Ui.Label(gameName.transform, "Text", "");
        gameName.onEndEdit.AddListener(name => lobby.SetGameName(gameName.textComponent.transform));
        Ui.Button(host.transform, "InviteFriendsButton", "Invite Friends", lobby.InviteFriends);
        Ui.Label(joined.transform, "LobbyName", "");

        Ui.Label(canvas, "ConnectingText", "Connecting...", false);
        Transform end = Ui.Node(canvas, "EndScreen", false).transform;
        Ui.Button(end, "RematchButton", "Rematch 0/2", lobby.ReturnToLobbyButtonClick);
    }

    static GameObject BuildLobbyHolder(Transform canvas, string name, FacePunchLobbyManager lobby)
    {
        GameObject holder = Ui.Node(canvas, name, false);
        Transform players = Ui.Node(holder.transform, "PlayersInLobby").transform;
        Ui.Label(players, "Player0", "");
        Ui.Label(players, "Player1", "");
        Transform select = Ui.Node(holder.transform, "CharacterSelect").transform;
        foreach (string character in new[] { "Grandson", "Granny" })
        {
            Button button = Ui.Button(select, character, character + " 0/1", null);
            button.onClick.AddListener(() => lobby.ChooseCharacter(button.transform));
        }
        // "selectedlevel" 0 (child 0) is the lobby's start value; its scene-loaded start hosts build indices 1 and 2
        Transform levels = Ui.Node(holder.transform, "LevelSelectText").transform;
        Ui.Label(Ui.Node(levels, "Level0").transform, "Index", "<", false);
        for (int level = 1; level <= 2; level++)
        {
            int index = level;
            Ui.Label(Ui.Button(levels, "Level" + level, "Level " + level, () => lobby.ChooseLevel(index)).transform, "Index", "<", false);
        }
        Ui.Button(holder.transform, "ReadyUpButton", "Ready 0/2", lobby.ReadyUp);
        // leaving, the lobby's own chat callbacks stop at once: the menu comes back through ResetLobby
        Ui.Button(holder.transform, "LeaveLobbyButton", "Leave Lobby", () => { lobby.LeaveLobby(); lobby.ResetLobby(); });
        return holder;
    }

    // What the buttons also do in the inspector: one panel on, the other off, then the lobby call.
    static void Show(GameObject on, GameObject off, UnityEngine.Events.UnityAction then)
    {
        on.SetActive(true);
        off.SetActive(false);
        if (then != null)
        {
            then();
        }
    }

    // `join toddler|granny` in the Facepunch lobby: what the second player's own FacePunchLobbyManager sends
    // on entering (OnLobbyJoined), then its character pick (ChooseCharacter) and ReadyUp.
    public static void Join(int character)
    {
        if (FacepunchStandIn.CurrentLobby == 0)
        {
            // no lobby of ours to join: the second player's game makes one (FacePunchLobbyManager.CreateLobby), for us to find
            ulong owner = FacepunchStandIn.AddUser(Players.SecondUserName);
            CSteamID lobby = new CSteamID(FacepunchStandIn.CreateLobbyAs(owner, Lobby.Type.Public, 2));
            SteamStandIn.SetLobbyDataAs(new CSteamID(owner), lobby, "name", Players.SecondUserName);
            SteamStandIn.SetLobbyDataAs(new CSteamID(owner), lobby, "selectedlevel", "0");
            SteamStandIn.SetLobbyDataAs(new CSteamID(owner), lobby, "LobbyOwnersName", Players.SecondUserName);
            SteamStandIn.SetLobbyMemberDataAs(new CSteamID(owner), lobby, "userName", Players.SecondUserName);
            return;
        }
        ulong user = FacepunchStandIn.JoinCurrentLobby(Players.SecondUserName);
        FacepunchStandIn.SendChatMessageAs(user, "newPlayerJoined");
        FacepunchStandIn.SetMemberDataAs(user, "userName", Players.SecondUserName);
        FacepunchStandIn.SendChatMessageAs(user, character == 1 ? "Granny" : "Grandson");
        FacepunchStandIn.SendChatMessageAs(user, "ready");
    }
}

// The Facepunch.Steamworks bootstrap (Unity's part, not in src): makes the Client once and runs its callbacks every frame.
public class FacepunchClient : MonoBehaviour
{
    // Steam's test app; the game's own id is not in the code
    const uint AppId = 480;

    void Awake()
    {
        if (Client.Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        new Client(AppId);
        DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        Client.Instance.Update();
    }
}
