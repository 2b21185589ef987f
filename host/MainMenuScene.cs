using UnityEngine;
using UnityEngine.UI;

// Scene 0, the main menu: what its scripts look up by name, path and inspector field.
public static class MainMenuScene
{
    public static readonly string[] KeyNames =
    {
        "InteractKey", "ThrowKey", "ReloadKey", "CancelThrowKey", "AimWeaponKey", "KickGrandsonKey",
        "ForwardKey", "BackwardsKey", "LeftKey", "RightKey", "CrouchKey", "JumpKey", "SprintKey"
    };

    public static void Build()
    {
        Camera menuCamera = Ui.Add<Camera>(null, "MenuCamera");
        menuCamera.tag = "MainCamera";

        NetworkController network = BuildNetworkController();
        BuildSteamNetworkManager();
        BuildStartMenu(menuCamera.transform);
        BuildLobbyManager(network);
        BuildKeyBindings();
        BuildCredits();
        BuildSkinEventListener();
    }

    static NetworkController BuildNetworkController()
    {
        GameObject root = new GameObject("NetworkController");
        root.AddComponent<AudioSource>();
        MatchObjects.BuildLevelCanvas(root.transform);
        Transform ping = Ui.Node(root.transform, "PingCanvas").transform;
        Ui.Label(ping, "PlayerDisconnectedHolder", "A player disconnected", false);
        NetworkController network = root.AddComponent<NetworkController>();
        network.playerPrefabs = MatchObjects.PlayerPrefabs();
        return network;
    }

    static void BuildSteamNetworkManager()
    {
        SteamNetworkManager steam = new GameObject("SteamNetworkManager").AddComponent<SteamNetworkManager>();
        GameObject entry = Engine.CreatePrefab("LobbyEntry");
        entry.AddComponent<Button>();
        Ui.Label(entry.transform, "GameName", "");
        steam.lobbyEntryPrefab = entry;
    }

    static void BuildStartMenu(Transform menuCamera)
    {
        StartMenuScript menu = new GameObject("StartMenu").AddComponent<StartMenuScript>();
        menu.StartGranny = Ui.Node(menu.transform, "GrannySkinnedMeshRenderer").transform;
        menu.StartToddler = Ui.Node(menu.transform, "StartToddler").transform;
        menu.menuCamera = menuCamera;
        menu.cameraPositions = new[] { Ui.Node(menu.transform, "MenuView").transform, Ui.Node(menu.transform, "SkinsView").transform };
    }

    static void BuildLobbyManager(NetworkController network)
    {
        GameObject root = Ui.Node(null, "LobbyManager");
        Transform canvas = Ui.Node(root.transform, "Canvas").transform;
        LobbyManager lobby = root.AddComponent<LobbyManager>();
        ChatManager chat = root.AddComponent<ChatManager>();
        SceneManagerScript sceneManager = root.AddComponent<SceneManagerScript>();
        sceneManager.networkController = network;

        Transform menu = Ui.Node(canvas, "LobbyMenuHolder").transform;
        Ui.Picture(menu, "BackgroundImage");
        Transform modes = Ui.Node(menu, "GameModeButtonsHolder", false).transform;
        Ui.Button(modes, "TwoPlayersButton", "2 Players", () => lobby.SelectPlayerAmount(0));
        Ui.Button(modes, "EightPlayersButton", "8 Players", () => lobby.SelectPlayerAmount(1));
        Ui.Button(menu, "HostPublicButton", "Host Public Lobby", () => lobby.HostLobby(0));
        Ui.Button(menu, "HostFriendsButton", "Host Friends Lobby", () => lobby.HostLobby(1));
        Ui.Button(menu, "FindLobbyButton", "Find Lobby", lobby.EnableJoinableLobbiesUI);
        Ui.Button(menu, "SkinsButton", "Skins", () => lobby.ViewSkinsButton(1));
        Ui.Button(menu, "ExitGameButton", "Exit Game", lobby.ExitGame);

        Transform find = Ui.Node(canvas, "FindLobbyHolder", false).transform;
        Ui.Node(Ui.Node(Ui.Node(find, "ListOfAllLobbies").transform, "Viewport").transform, "Content");
        Ui.Button(find, "RefreshButton", "Refresh", lobby.SearchForLobbies);
        Ui.Button(find, "BackButton", "Back", lobby.LeaveLobby);

        BuildLobbyHolder(canvas, "HostGameHolder", lobby);
        BuildLobbyHolder(canvas, "JoinedLobbyHolder", lobby);

        Ui.Label(canvas, "ConnectingText", "Connecting...", false);
        Transform end = Ui.Node(canvas, "EndScreen", false).transform;
        Ui.Button(end, "ExitToMainMenuButton", "Main Menu", lobby.ExitToMainMenu);

        Transform connecting = Ui.Node(root.transform, "CanvasConnectingText").transform;
        Ui.Label(connecting, "WaitingForPlayers", "Waiting for players...", false);

        Transform chatCanvas = Ui.Node(root.transform, "ChatCanvas").transform;
        Ui.Node(chatCanvas, "InLobbyPosition");
        Ui.Node(chatCanvas, "InGamePosition");
        Transform chatHolder = Ui.Node(chatCanvas, "ChatHolder", false).transform;
        Transform logs = Ui.Picture(chatHolder, "ChatLogs").transform;
        Ui.Picture(logs, "BlackBackGround");
        Ui.Label(logs, "TextMiniPrefab", "");
        Ui.Node(logs, "TextHolder");
        Ui.Add<InputField>(chatHolder, "ChatBar");
        Set(chat, "maxChatFadeTimer", 5f);
    }

    static void BuildLobbyHolder(Transform canvas, string name, LobbyManager lobby)
    {
        Transform holder = Ui.Node(canvas, name, false).transform;
        Text players = Ui.Label(holder, "PlayersInLobby", "");
        for (int i = 0; i < 8; i++)
        {
            Transform slot = Ui.Label(players.transform, "Player" + i, "").transform;
            Ui.Picture(slot, "Icon", false);
        }
        Transform select = Ui.Node(holder, "CharacterSelect").transform;
        Ui.Button(select, "Grandson", "Grandson 0", () => lobby.ChooseCharacter(0));
        Ui.Button(select, "Granny", "Granny 0", () => lobby.ChooseCharacter(1));
        LevelList(holder, "LevelSelectText", lobby, 1, 2, 3, 4, 5);
        LevelList(holder, ">2LevelSelectText", lobby, 1, 2, 3);
        Ui.Button(holder, "ReadyUpButton", "Ready", lobby.ReadyUp);
        Ui.Button(holder, "InviteFriendsButton", "Invite Friends", lobby.InviteFriends);
        Ui.Button(holder, "LeaveLobbyButton", "Leave Lobby", lobby.LeaveLobby);
    }

    static void LevelList(Transform holder, string name, LobbyManager lobby, params int[] levels)
    {
        Transform list = Ui.Node(holder, name, name == "LevelSelectText").transform;
        Ui.Node(Ui.Node(list, "Level0").transform, "Index", false);
        foreach (int level in levels)
        {
            string index = level.ToString();
            Transform entry = Ui.Button(list, "Level" + level, "Level " + level, () => lobby.ChooseLevel(index)).transform;
            Ui.Node(entry, "Index", false);
        }
    }

    static void BuildKeyBindings()
    {
        GameObject root = Ui.Node(null, "KeyBindings");
        KeyboardEventSystem keyboard = root.AddComponent<KeyboardEventSystem>();
        Transform keys = Ui.Node(root.transform, "Keys").transform;
        foreach (string key in KeyNames)
        {
            Transform row = Ui.Node(keys, key).transform;
            GameObject buttonObject = Ui.Node(row, "Button");
            Button button = buttonObject.AddComponent<Button>();
            buttonObject.AddComponent<Text>().text = typeof(KeyBindings).GetProperty(key).GetValue(null).ToString();
            button.onClick.AddListener(() => keyboard.SetNewKeyBinding(button));
        }
        Ui.Button(root.transform, "ResetKeyBindingsButton", "Reset", keyboard.ResetKeyBindings);
    }

    static void BuildCredits()
    {
        CreditScript credits = Ui.Add<CreditScript>(null, "Credits");
        Ui.Button(credits.transform, "StorePageButton", "Store page", () => credits.HyperLink("https://store.steampowered.com/"));
    }

    static void BuildSkinEventListener()
    {
        GameObject root = Ui.Node(null, "SkinEventListener");
        Transform popUp = Ui.Node(root.transform, "SkinPopUpCanvas", false).transform;
        Ui.Picture(popUp, "BackgroundImage");
        Ui.Label(popUp, "Text", "");
        root.AddComponent<SkinEventListener>();
    }

    // Sets a serialized (inspector) field the way the editor would.
    public static void Set(object target, string field, object value)
    {
        System.Reflection.FieldInfo info = target.GetType().GetField(field,
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
        info.SetValue(target, value);
    }
}
