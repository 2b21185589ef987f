/*
 * Builds the main-menu scene from code and names and nests each object so that scripts looking it
 * up by name or child path can find it. Build runs in an order where later steps use earlier
 * results. The network controller goes into the lobby manager's SceneManagerScript, and the start
 * menu and lobby manager together feed the skins screen. Buttons are wired to the component
 * methods they call. Set writes inspector fields by reflection where plain assignment cannot reach
 * them.
 */
using UnityEngine;
using UnityEngine.UI;

// Scene 0, the main menu: what its scripts look up by name, path and inspector field.
public static class MainMenuScene
{
    /// <summary>
    /// Each entry names a static property of KeyBindings and also names one row object.
    /// BuildKeyBindings reads the property by reflection, so a name that KeyBindings lacks makes
    /// GetProperty return null and the build throws.
    /// </summary>
    public static readonly string[] KeyNames =
    {
        "InteractKey", "ThrowKey", "ReloadKey", "CancelThrowKey", "AimWeaponKey", "KickGrandsonKey",
        "ForwardKey", "BackwardsKey", "LeftKey", "RightKey", "CrouchKey", "JumpKey", "SprintKey"
    };

    /// <summary>
    /// Later steps use earlier results, so these calls stay in this order. The camera's transform
    /// goes to the start menu, the network controller to the lobby manager, and the start menu and
    /// lobby manager together to the skins screen.
    /// </summary>
    public static void Build()
    {
        Camera menuCamera = Ui.Add<Camera>(null, "MenuCamera");
        // The MainCamera tag is what makes Camera.main return this camera.
        menuCamera.tag = "MainCamera";
        Ui.EventSystem();

        // MatchObjects.BuildLevelCanvas is passed as a delegate, so the match's level canvas is
        // built under the controller's root before the component is added.
        NetworkController network = BuildNetworkController(MatchObjects.BuildLevelCanvas);
        BuildSteamNetworkManager();
        StartMenuScript startMenu = BuildStartMenu(menuCamera.transform);
        BuildSkinsScreen(startMenu.transform, BuildLobbyManager(network));
        BuildKeyBindings();
        BuildCredits();
        BuildSkinEventListener();
    }

    // levelCanvas fills NetworkController's LevelCanvas (the Facepunch menu leaves it bare)
    public static NetworkController BuildNetworkController(System.Action<Transform> levelCanvas)
    {
        // Unity runs Awake inside AddComponent, so NetworkController is added only after its
        // AudioSource, level canvas and ping canvas exist. playerPrefabs is assigned after that
        // Awake has run.
        GameObject root = new GameObject("NetworkController");
        root.AddComponent<AudioSource>();
        levelCanvas(root.transform);
        Transform ping = Ui.Node(root.transform, "PingCanvas").transform;
        Ui.Label(ping, "PlayerDisconnectedHolder", "A player disconnected", false);
        NetworkController network = root.AddComponent<NetworkController>();
        network.playerPrefabs = MatchObjects.PlayerPrefabs();
        return network;
    }

    static void BuildSteamNetworkManager()
    {
        SteamNetworkManager steam = new GameObject("SteamNetworkManager").AddComponent<SteamNetworkManager>();
        // This is the template for lobby-list entries: a Button with an empty GameName label
        // child, stored as lobbyEntryPrefab.
        GameObject entry = Engine.CreatePrefab("LobbyEntry");
        entry.AddComponent<Button>();
        Ui.Label(entry.transform, "GameName", "");
        steam.lobbyEntryPrefab = entry;
    }

    static StartMenuScript BuildStartMenu(Transform menuCamera)
    {
        StartMenuScript menu = new GameObject("StartMenu").AddComponent<StartMenuScript>();
        menu.areSkinsEnable = true;
        // Both characters stand at z 3, the granny at x -1 and the toddler at x 1. The two skin
        // views below face them from z 1.5 at the same x.
        menu.StartGranny = BuildMenuCharacter(menu.transform, "GrannySkinnedMeshRenderer", "Granny", new Vector3(-1, 0, 3));
        menu.StartToddler = BuildMenuCharacter(menu.transform, "StartToddler", "Toddler", new Vector3(1, 0, 3));
        // This collider is what the thrown knife hits: a box named Hips, tagged Granny, one unit
        // up inside the granny's skeleton. Find relies on Skins.Meshes having created a child
        // named Unity_compliant_skeleton.
        BoxCollider body = Ui.Add<BoxCollider>(menu.StartGranny.Find("Unity_compliant_skeleton"), "Hips");
        body.tag = "Granny";
        body.transform.localPosition = new Vector3(0, 1, 0);

        menu.menuCamera = menuCamera;
        // The array order is the index ViewSkinsButton takes: 0 is the main view, 1 the granny and
        // 2 the toddler. These match the Back, Granny and Grandson buttons of the skins screen.
        menu.cameraPositions = new[]
        {
            MenuView(menu.transform, "MenuView", new Vector3(0, 1, -2)),
            MenuView(menu.transform, "GrannySkinsView", new Vector3(-1, 1, 1.5f)),
            MenuView(menu.transform, "ToddlerSkinsView", new Vector3(1, 1, 1.5f))
        };
        // The knife starts at y 1.5, between the main view and the characters. throwableObjects
        // must already be a list, since only Add is called on it.
        menu.throwableObjects.Add(BuildThrowable(menu.transform, "ThrowingKnife", new Vector3(0, 1.5f, -1)));
        return menu;
    }

    // A menu character, its head skins inside the skeleton (which SkinScript leaves alone).
    static Transform BuildMenuCharacter(Transform menu, string name, string tag, Vector3 position)
    {
        Transform character = Ui.Node(menu, name).transform;
        character.position = position;
        Transform skeleton = Skins.Meshes(character, tag);
        Skins.HeadSkins(Ui.Node(skeleton, "HeadSkins").transform, tag);
        return character;
    }

    static Transform MenuView(Transform menu, string name, Vector3 position)
    {
        Transform view = Ui.Node(menu, name).transform;
        view.position = position;
        return view;
    }

    // Thrown at the menu granny when a game starts (StartMenuScript.ThrowAtGranny); a knife sticks in.
    static StartMenuAudioController BuildThrowable(Transform menu, string name, Vector3 position)
    {
        GameObject go = Ui.Node(menu, name);
        go.transform.position = position;
        Rigidbody rb = go.AddComponent<Rigidbody>();
        // Kinematic and with gravity off, the knife stays where it was placed until a script moves
        // it. Its collider is long on z: 0.3 against 0.1.
        rb.isKinematic = true;
        rb.useGravity = false;
        go.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.3f);
        go.AddComponent<AudioSource>();
        Ui.Add<ParticleSystem>(go.transform, "BloodSpray");
        Ui.Node(go.transform, "Knife");
        StartMenuAudioController thrown = go.AddComponent<StartMenuAudioController>();
        thrown.impactClips = new[] { AudioClip.Create("KnifeImpact", 0.5f) };
        return thrown;
    }

    // The skins screen: the camera moves to a character, whose head skins then cycle.
    static void BuildSkinsScreen(Transform startMenu, LobbyManager lobby)
    {
        Transform skins = Ui.Node(startMenu, "SkinsCanvas").transform;
        // The numbers are cameraPositions indices. The > button passes true to SelectNewHeadSkin
        // and the < button passes false.
        Ui.Button(skins, "ViewGrannyButton", "Granny", () => lobby.ViewSkinsButton(1));
        Ui.Button(skins, "ViewToddlerButton", "Grandson", () => lobby.ViewSkinsButton(2));
        Ui.Button(skins, "PreviousSkinButton", "<", () => lobby.SelectNewHeadSkin(false));
        Ui.Button(skins, "NextSkinButton", ">", () => lobby.SelectNewHeadSkin(true));
        Ui.Button(skins, "BackButton", "Back", () => lobby.ViewSkinsButton(0));
    }

    static LobbyManager BuildLobbyManager(NetworkController network)
    {
        GameObject root = Ui.Node(null, "LobbyManager");
        Transform canvas = Ui.Node(root.transform, "Canvas").transform;
        // LobbyManager, ChatManager and SceneManagerScript share one root. The scene manager's
        // networkController is the only link from this menu to the controller built first in
        // Build.
        LobbyManager lobby = root.AddComponent<LobbyManager>();
        lobby.grannyIcon = new Sprite { name = "GrannyIcon" };
        lobby.grandsonIcon = new Sprite { name = "GrandsonIcon" };
        ChatManager chat = root.AddComponent<ChatManager>();
        SceneManagerScript sceneManager = root.AddComponent<SceneManagerScript>();
        sceneManager.networkController = network;

        Transform menu = Ui.Node(canvas, "LobbyMenuHolder").transform;
        Ui.Picture(menu, "BackgroundImage");
        Transform modes = Ui.Node(menu, "GameModeButtonsHolder", false).transform;
        // SelectPlayerAmount takes 0 for two players and 1 for eight. HostLobby takes 0 for a
        // public lobby and 1 for a friends lobby, as the labels show.
        Ui.Button(modes, "TwoPlayersButton", "2 Players", () => lobby.SelectPlayerAmount(0));
        Ui.Button(modes, "EightPlayersButton", "8 Players", () => lobby.SelectPlayerAmount(1));
        Ui.Button(menu, "HostPublicButton", "Host Public Lobby", () => lobby.HostLobby(0));
        Ui.Button(menu, "HostFriendsButton", "Host Friends Lobby", () => lobby.HostLobby(1));
        Ui.Button(menu, "FindLobbyButton", "Find Lobby", lobby.EnableJoinableLobbiesUI);
        // The menu's Skins button opens straight on the granny view, index 1.
        Ui.Button(menu, "SkinsButton", "Skins", () => lobby.ViewSkinsButton(1));
        // single-player: the toddler against the AI granny
        Transform singlePlayer = Ui.Node(menu, "SinglePlayer").transform;
        // These buttons pass scene build indices from SinglePlayerScenes, not level numbers: Level
        // 4 loads index 8.
        Ui.Button(singlePlayer, "Level1", "Single Player Level 1", () => lobby.LoadSinglePlayerLevel(SinglePlayerScenes.Level1));
        Ui.Button(singlePlayer, "Level2", "Single Player Level 2", () => lobby.LoadSinglePlayerLevel(SinglePlayerScenes.Level2));
        Ui.Button(singlePlayer, "Level4", "Single Player Level 4", () => lobby.LoadSinglePlayerLevel(SinglePlayerScenes.Level4));
        Ui.Button(menu, "ExitGameButton", "Exit Game", lobby.ExitGame);

        Transform find = Ui.Node(canvas, "FindLobbyHolder", false).transform;
        // Three nested nodes form the path ListOfAllLobbies/Viewport/Content, a scroll view's
        // hierarchy with no ScrollRect component.
        Ui.Node(Ui.Node(Ui.Node(find, "ListOfAllLobbies").transform, "Viewport").transform, "Content");
        Ui.Button(find, "RefreshButton", "Refresh", lobby.SearchForLobbies);
        Ui.Button(find, "BackButton", "Back", lobby.LeaveLobby);

        // BuildLobbyHolder must run before canvas.Find, which returns null for a holder not yet
        // built. Only the host's holder gets the GameName field.
        BuildLobbyHolder(canvas, "HostGameHolder", lobby);
        InputField gameName = Ui.Add<InputField>(canvas.Find("HostGameHolder"), "GameName");
        gameName.textComponent = Ui.Label(gameName.transform, "Text", "");
        // The edited string is dropped, and SetGameName receives the transform of the field's Text
        // child instead.
        gameName.onEndEdit.AddListener(name => lobby.SetGameName(gameName.textComponent.transform));
        BuildLobbyHolder(canvas, "JoinedLobbyHolder", lobby);

        Ui.Label(canvas, "ConnectingText", "Connecting...", false);
        Transform end = Ui.Node(canvas, "EndScreen", false).transform;
        Ui.Button(end, "ExitToMainMenuButton", "Main Menu", lobby.ExitToMainMenu);

        Transform connecting = Ui.Node(root.transform, "CanvasConnectingText").transform;
        Ui.Label(connecting, "WaitingForPlayers", "Waiting for players...", false);

        // The chat canvas holds two empty placement nodes for lobby and in-game chat, plus a
        // ChatHolder with the logs, a text template and the input bar.
        Transform chatCanvas = Ui.Node(root.transform, "ChatCanvas").transform;
        Ui.Node(chatCanvas, "InLobbyPosition");
        Ui.Node(chatCanvas, "InGamePosition");
        Transform chatHolder = Ui.Node(chatCanvas, "ChatHolder", false).transform;
        Transform logs = Ui.Picture(chatHolder, "ChatLogs").transform;
        Ui.Picture(logs, "BlackBackGround");
        Ui.Label(logs, "TextMiniPrefab", "");
        Ui.Node(logs, "TextHolder");
        // The ChatBar's end-edit listener also ignores the text and only calls
        // InputFieldOnLoseFocus.
        Ui.Add<InputField>(chatHolder, "ChatBar").onEndEdit.AddListener(text => chat.InputFieldOnLoseFocus());
        // maxChatFadeTimer is written through Set, which reaches it by reflection whatever its
        // access. The boxed 5f must match the field's type, or SetValue throws.
        Set(chat, "maxChatFadeTimer", 5f);
        return lobby;
    }

    static void BuildLobbyHolder(Transform canvas, string name, LobbyManager lobby)
    {
        Transform holder = Ui.Node(canvas, name, false).transform;
        // There are eight slots, Player0 to Player7, one per player of the largest lobby size.
        // Each slot is a label with an Icon picture.
        Text players = Ui.Label(holder, "PlayersInLobby", "");
        for (int i = 0; i < 8; i++)
        {
            Transform slot = Ui.Label(players.transform, "Player" + i, "").transform;
            Ui.Picture(slot, "Icon", false);
        }
        Transform select = Ui.Node(holder, "CharacterSelect").transform;
        // ChooseCharacter takes 0 for the grandson and 1 for the granny, the same numbering
        // Players.Join uses for roles.
        Ui.Button(select, "Grandson", "Grandson 0", () => lobby.ChooseCharacter(0));
        Ui.Button(select, "Granny", "Granny 0", () => lobby.ChooseCharacter(1));
        // The full list offers levels 1 to 5.
        LevelList(holder, "LevelSelectText", lobby, 1, 2, 3, 4, 5);
        // more than 2 players: levels 1 and 3 (UpdateChosenLevelText lights child 2 for level 3)
        LevelList(holder, ">2LevelSelectText", lobby, 1, 3);
        Ui.Button(holder, "ReadyUpButton", "Ready", lobby.ReadyUp);
        Ui.Button(holder, "InviteFriendsButton", "Invite Friends", lobby.InviteFriends);
        Ui.Button(holder, "LeaveLobbyButton", "Leave Lobby", lobby.LeaveLobby);
    }

    // UpdateChosenLevelText lights child i for level i: child 0 holds no level
    static void LevelList(Transform holder, string name, LobbyManager lobby, params int[] levels)
    {
        // The third argument is true only for LevelSelectText, so the full list and the >2 list
        // differ in it.
        Transform list = Ui.Node(holder, name, name == "LevelSelectText").transform;
        // Level0 fills child 0, so in the full list level i sits at child i (Level0 to Level5). In
        // the >2 list, Level1 is child 1 and Level3 is child 2.
        Ui.Node(Ui.Node(list, "Level0").transform, "Index", false);
        foreach (int level in levels)
        {
            // The level is turned into a string once per entry and captured by the click handler,
            // because ChooseLevel takes a string.
            string index = level.ToString();
            Transform entry = Ui.Button(list, "Level" + level, "Level " + level, () => lobby.ChooseLevel(index)).transform;
            // Each entry carries an Index label reading "<", the mark lit for the chosen level.
            Ui.Label(entry, "Index", "<", false);
        }
    }

    static void BuildKeyBindings()
    {
        GameObject root = Ui.Node(null, "KeyBindings");
        KeyboardEventSystem keyboard = root.AddComponent<KeyboardEventSystem>();
        Transform keys = Ui.Node(root.transform, "Keys").transform;
        foreach (string key in KeyNames)
        {
            // Each row is named after its key and holds a Button whose own Text shows the current
            // binding. GetValue(null) needs the property to be static, and a null value would make
            // ToString throw.
            Transform row = Ui.Node(keys, key).transform;
            GameObject buttonObject = Ui.Node(row, "Button");
            Button button = buttonObject.AddComponent<Button>();
            buttonObject.AddComponent<Text>().text = typeof(KeyBindings).GetProperty(key).GetValue(null).ToString();
            // button is declared inside the loop, so each click handler passes its own row's
            // Button to SetNewKeyBinding.
            button.onClick.AddListener(() => keyboard.SetNewKeyBinding(button));
        }
        Ui.Button(root.transform, "ResetKeyBindingsButton", "Reset", keyboard.ResetKeyBindings);
    }

    static void BuildCredits()
    {
        CreditScript credits = Ui.Add<CreditScript>(null, "Credits");
        // The store button hands a fixed store page address to CreditScript.HyperLink.
        Ui.Button(credits.transform, "StorePageButton", "Store page", () => credits.HyperLink("https://store.steampowered.com/"));
    }

    static void BuildSkinEventListener()
    {
        GameObject root = Ui.Node(null, "SkinEventListener");
        Transform popUp = Ui.Node(root.transform, "SkinPopUpCanvas", false).transform;
        Ui.Picture(popUp, "BackgroundImage");
        Ui.Label(popUp, "Text", "");
        // SkinEventListener is added after its pop-up canvas, background and text exist, since
        // Awake runs inside AddComponent.
        root.AddComponent<SkinEventListener>();
    }

    // Sets a serialized (inspector) field the way the editor would.
    public static void Set(object target, string field, object value)
    {
        // GetField on a derived type does not return a base class's private fields, so the loop
        // climbs BaseType until some class declares the field. If none does, type becomes null
        // past System.Object and GetField throws NullReferenceException.
        for (System.Type type = target.GetType(); ; type = type.BaseType) // a private field is its declaring class's
        {
            System.Reflection.FieldInfo info = type.GetField(field,
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (info != null)
            {
                // SetValue throws if value cannot be assigned to the field's type, for example a
                // boxed double for a float field.
                info.SetValue(target, value);
                return;
            }
        }
    }
}
