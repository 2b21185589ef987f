/*
 * Runs a Steam lobby's menus and the handoff from lobby to networked match; one instance survives
 * scene loads through the static instance. Shared state lives in Steam lobby data ("StartGame",
 * "SelectedLevel", "name") and per-member data ("Character", "Ready", plus an alias stored under a
 * player object's name). The Update methods read that data back to redraw the host or joined UI
 * and cache counts in fields. UpdateReadyPlayersUI recounts ready members, and half a second later
 * CheckForReadyPlayers lets the host start the server. OnServerSetup then sets StartGame to "1",
 * which CheckToStartGame and the sceneLoaded handler use to load the chosen level and start host
 * or client networking. Most UI is found by child name, so renaming objects under these canvases
 * breaks the lookups.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using Steamworks;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
public class LobbyManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; any later copy destroys its GameObject.
    /// </summary>
    public static LobbyManager instance;
    /// <summary>
    /// Count of members whose "Ready" member data is "1", recomputed only by UpdateReadyPlayersUI
    /// and compared with the member count in CheckToStartGame and CheckForReadyPlayers.
    /// </summary>
    int readyPlayers = 0;
    /// <summary>
    /// Character tallies rebuilt by UpdateChosenCharactersText; CheckForReadyPlayers requires at
    /// least one of each before the host may start the server.
    /// </summary>
    int amountOfGrannies;
    int amountOfGrandsons;


    /// <summary>
    /// Parsed from the "SelectedLevel" lobby data in UpdateChosenLevelText and passed to
    /// LoadLevelAtIndex by InvokeStartGame.
    /// </summary>
    int selectedLevel;

    public Sprite grannyIcon;
    public Sprite grandsonIcon;

    /// <summary>
    /// Written by HostLobby and read by SelectPlayerAmount when the lobby is created; until
    /// HostLobby runs it holds the enum's default value.
    /// </summary>
    ELobbyType lobbyType;

    public int selectedCharacter;

    /// <summary>
    /// In the editor this flag lets the lobby start with a single ready player and no character
    /// mix.
    /// </summary>
    public bool forceLobby;
    /// <summary>
    /// Guards InvokeStartGame so the level loads once; only ResetMainMenuOnce clears it.
    /// </summary>
    public bool hasGameStarted;

    /// <summary>
    /// Each of these properties queries Steam on every access rather than caching a value.
    /// </summary>
    public CSteamID MySteamClient
    {
        get
        {
            return SteamUser.GetSteamID();
        }
    }

    public CSteamID LobbyID
    {
        get
        {
            return SteamNetworkManager.Instance.steamLobbyId;
        }
    }

    public string PlayersSteamAlias
    {
        get
        {
            return SteamFriends.GetPersonaName();
        }
    }

    /// <summary>
    /// Publishes this user's alias under the key playerID, then restarts a one-second timer for
    /// GetNameInLobbyMemberData; cancelling first makes a burst of calls produce a single refresh.
    /// </summary>
    public void SetNameInLobbyMemberData(string playerID)
    {
        SteamMatchmaking.SetLobbyMemberData(LobbyID, playerID, PlayersSteamAlias);
        CancelInvoke("GetNameInLobbyMemberData");
        Invoke("GetNameInLobbyMemberData", 1f);
    }

    public void DelayGetNameInLobbyMemberData()
    {
        CancelInvoke("GetNameInLobbyMemberData");
        Invoke("GetNameInLobbyMemberData", 1f);
    }

    /// <summary>
    /// Matches lobby members to Granny-tagged players by using each player object's name as the
    /// member-data key. For example, if a member stored their alias under "Granny1", the
    /// LevelCanvas child named "Granny1" gets that alias in its HealthTitleText. The key given to
    /// SetNameInLobbyMemberData must therefore equal the player object's name.
    /// </summary>
    public void GetNameInLobbyMemberData()
    {
        int numMembers = SteamMatchmaking.GetNumLobbyMembers(LobbyID);

        for (int i = 0; i < numMembers; i++)
        {
            CSteamID steamIDFriend = SteamMatchmaking.GetLobbyMemberByIndex(LobbyID, i);

            foreach (KeyValuePair<string, ItemManagerScript> player in GameManager.playersList)
            {
                if (player.Value.tag == "Granny")
                {
                    // An empty result means this member stored nothing under that player's name,
                    // so the member is not that player.
                    if (SteamMatchmaking.GetLobbyMemberData(LobbyID, steamIDFriend, player.Value.name) != "")
                    {
                        string alias = SteamMatchmaking.GetLobbyMemberData(LobbyID, steamIDFriend, player.Value.name);
                        Transform levelCanvas = NetworkController.instance.transform.Find("LevelCanvas");

                        for (int j = 0; j < levelCanvas.childCount; j++)
                        {
                            if (levelCanvas.GetChild(j).name == player.Value.name)
                            {
                                Transform healthTitle = levelCanvas.GetChild(j).GetChild(0).Find("HealthTitleText");
                                healthTitle.GetComponent<Text>().text = alias;
                            }
                        }
                    }
                }
            }
        }
    }

	/// <summary>
	/// Keeps the first LobbyManager alive across scene loads so the lobby state and the sceneLoaded
	/// subscription persist.
	/// </summary>
	void Awake() 
    {
		if (instance == null) 
        {
			instance = this;
		} 
        else 
        {
			Destroy(gameObject);       
        }
        
        DontDestroyOnLoad (gameObject);
	}

    void Start()
    {
        InitializeSteamCallBacks();
    }

    void InitializeSteamCallBacks()
    {
        // The handler is never removed, which is why it checks whether this component still exists
        // before doing anything.
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
    }

    /// <summary>
    /// After every scene load, if this user is still in the lobby and StartGame is "1", starts
    /// hosting or joining according to IsHost, then calls CheckIfWeDestroyedGranny.
    /// </summary>
    void SceneManager_sceneLoaded(Scene scene, LoadSceneMode mode)
    {       
        // Unity's overloaded equality makes a destroyed component compare equal to null, so a
        // leftover subscription does nothing.
        if (this != null)
        {
            if (!SteamNetworkManager.Instance.IsMemberInSteamLobby(MySteamClient))
            {
                return;
            }

            string startGame = SteamMatchmaking.GetLobbyData(LobbyID, "StartGame");
            int numMembers = SteamMatchmaking.GetNumLobbyMembers(LobbyID);

            Debug.Log("SceneManager_sceneLoaded");

            // With forceLobby in the editor this branch handles every scene load whatever the
            // member count, and it starts nothing unless StartGame is "1".
            if(forceLobby && Application.isEditor)
            {
                if(startGame == "1")
                {
                    if(SteamNetworkManager.Instance.IsHost)
                    {
                        SteamNetworkManager.Instance.StartHost();
                    }

                    else
                    {
                        SteamNetworkManager.Instance.StartClient();
                    }
                    NetworkController.instance.CheckIfWeDestroyedGranny();
                }                
            }

            else if (startGame == "1" && numMembers >= 2)
            {
                // Outside the editor forceLobby case, a match starts only with StartGame "1" and
                // at least two members; the host hosts and everyone else connects as a client.
                if (SteamNetworkManager.Instance.IsHost)
                {
                    SteamNetworkManager.Instance.StartHost();
                }

                else
                {
                    SteamNetworkManager.Instance.StartClient();
                }
                NetworkController.instance.CheckIfWeDestroyedGranny();
            }

            else if ((forceLobby && startGame == "1" && Application.isEditor))
            {
                if (SteamNetworkManager.Instance.IsHost)
                {
                    SteamNetworkManager.Instance.StartHost();
                }

                else
                {
                    SteamNetworkManager.Instance.StartClient();
                }
                NetworkController.instance.CheckIfWeDestroyedGranny();
            }
        }
        
    }

    public void ViewSkinsButton(int i)
    {
        StartMenuScript.instance.CameraLerpToPostition(i);
    }

    public void SelectNewHeadSkin(bool next)
    {
        StartMenuScript.instance.HeadSkin(next);
    }

    public void LoadSinglePlayerLevel(int index)
    {
        SceneManagerScript.instance.LoadSinglePlayerLevel(index);
    }

    /// <summary>
    /// Maps 0 to a public lobby and any other value to friends-only, stores it for
    /// SelectPlayerAmount, then shows only the game-mode buttons.
    /// </summary>
    public void HostLobby(int _lobbyType)
    {
        if(_lobbyType == 0)
        {
            lobbyType = ELobbyType.k_ELobbyTypePublic;
        }

        else
        {
            lobbyType = ELobbyType.k_ELobbyTypeFriendsOnly;
        }

        EnableGameModeSelectButtons(true);      
    }

    /// <summary>
    /// Maps 0 to a 2-player cap and any other value to 8. MAX_USERS is static, so the cap also
    /// drives the "Players n/max" text and which level list UpdateChosenLevelText uses.
    /// </summary>
    public void SelectPlayerAmount(int playerAmount)
    {
        if(playerAmount == 0)
        {
            SteamNetworkManager.MAX_USERS = 2;
        }

        else
        {
            SteamNetworkManager.MAX_USERS = 8;
        }

        DisableAllUI();

        // Leaves any current lobby before creating the new one with the type chosen in HostLobby.
        SteamNetworkManager.Instance.LeaveLobby();

        SteamNetworkManager.Instance.CreateLobby(lobbyType);
    }

    public void EnableJoinableLobbiesUI()
    {
        DisableAllUI();
        // Starts a lobby search and then shows the list panel.
        SteamNetworkManager.Instance.FindLobbies();
        transform.Find("Canvas").Find("FindLobbyHolder").gameObject.SetActive(true);
    }

    public void InviteFriends()
    {
        SteamFriends.ActivateGameOverlay("Friends");
    }

    public void JoinLobby(Transform buttonTr)
    {
        Transform content = transform.Find("Canvas")
                            .Find("FindLobbyHolder")
                            .Find("ListOfAllLobbies")
                            .Find("Viewport")
                            .Find("Content");

        // The index is the clicked button's position under Content, found by name; for example,
        // the third row passes 2. If several buttons share that name, Find returns the first.
        int lobbyIndex = content.Find(buttonTr.name).GetSiblingIndex();

        SteamNetworkManager.Instance.JoinPublicLobby(lobbyIndex);
    }

    public void LeaveLobby()
    {
        // Leaving happens in the deferred ResetMainMenuOnce, which also leaves the Steam lobby and
        // disconnects.
        ResetMainMenu();
    }

    public void SearchForLobbies()
    {
        SteamNetworkManager.Instance.FindLobbies();
    }

    public void ChooseCharacter(int character)
    {
        // UpdateChosenCharactersText reads "0" as Grandson and "1" as Granny; other values are
        // shown but not counted.
        SteamMatchmaking.SetLobbyMemberData(LobbyID, "Character", character.ToString());
    }

    public void ChooseLevel(string level)
    {
        // Only the host writes SelectedLevel; UpdateChosenLevelText parses it with Int32.Parse,
        // which throws on a non-numeric value.
        if(SteamNetworkManager.Instance.IsHost)
        {
           SteamMatchmaking.SetLobbyData(LobbyID, "SelectedLevel", level);
        }

        else
        {
            Debug.LogError("Client is not allowed to set level");
        }
    }

    public void ReadyUp()
    {
        // Flips "0" to "1" and "1" to "0"; any other value, including empty when Ready was never
        // set, leaves it unchanged.
        if(SteamMatchmaking.GetLobbyMemberData(LobbyID, SteamUser.GetSteamID(), "Ready")  == "0")
        {
            SteamMatchmaking.SetLobbyMemberData(LobbyID, "Ready", "1");
        }

        else if(SteamMatchmaking.GetLobbyMemberData(LobbyID, SteamUser.GetSteamID(), "Ready") == "1")
        {
            SteamMatchmaking.SetLobbyMemberData(LobbyID, "Ready", "0");
        }
    }

    public void SetGameName(Transform gameNameTr)
    {
        string name = gameNameTr.GetComponent<Text>().text;
        // An empty name field falls back to the host's Steam persona name.
        SteamMatchmaking.SetLobbyData(LobbyID, "name", name != "" ? name : PlayersSteamAlias);
    }

    public string GetChosenCharacter(ulong steamID)
    {
        // Wraps the raw 64-bit id so it can be used as a lobby member key.
        CSteamID friendSteamID = new CSteamID(steamID);
        return SteamMatchmaking.GetLobbyMemberData(LobbyID, friendSteamID, "Character");
    }

    public void OnServerSetup()
    {
        // The host's "StartGame" flag is what CheckToStartGame and the sceneLoaded handler wait
        // for on every machine.
        if(SteamNetworkManager.Instance.IsHost)
        {            
            SteamMatchmaking.SetLobbyData(LobbyID, "StartGame", "1");
        }
    }

    /// <summary>
    /// Starts the game either in the editor with forceLobby, StartGame "1" and at least one member,
    /// or when StartGame is "1" and readyPlayers (from the last UpdateReadyPlayersUI) is at least
    /// the member count. Both paths throw at the granny once, hide the menus, move the chat and
    /// schedule InvokeStartGame after two seconds. The cancel before scheduling collapses repeated
    /// calls into one load.
    /// </summary>
    public void CheckToStartGame()
    {
        Debug.Log("CheckToStartGame");
        string startGame = SteamMatchmaking.GetLobbyData(LobbyID, "StartGame");
        int numMembers = SteamMatchmaking.GetNumLobbyMembers(LobbyID);

        if (forceLobby && Application.isEditor && startGame == "1" && numMembers >= 1)
        {
            StartMenuScript startMenu = FindObjectOfType<StartMenuScript>();
            if (startMenu != null && !startMenu.wasThrown)
                startMenu.ThrowAtGranny();

            // The host hides the whole canvas. Clients hide each child but keep the canvas active
            // so ConnectingText can still be shown.
            if (SteamNetworkManager.Instance.IsHost)
            {
                transform.Find("Canvas").gameObject.SetActive(false);
            }
            else
            {
                Transform canvas = transform.Find("Canvas");
                for (int i = 0; i < canvas.childCount; i++)
                    canvas.GetChild(i).gameObject.SetActive(false);

                transform.Find("Canvas").Find("ConnectingText").gameObject.SetActive(true);
            }
            ChatManager.instance.MoveToInGamePosition();
            CancelInvoke("InvokeStartGame");
            Invoke("InvokeStartGame", 2f);
        }

        else if (startGame == "1" && readyPlayers >= numMembers)
        {
            StartMenuScript startMenu = FindObjectOfType<StartMenuScript>();
            if (startMenu != null && !startMenu.wasThrown)
                startMenu.ThrowAtGranny();

            if (SteamNetworkManager.Instance.IsHost)
            {
                transform.Find("Canvas").gameObject.SetActive(false);
            }
            else
            {
                Transform canvas = transform.Find("Canvas");
                for (int i = 0; i < canvas.childCount; i++)
                    canvas.GetChild(i).gameObject.SetActive(false);

                transform.Find("Canvas").Find("ConnectingText").gameObject.SetActive(true);
            }
            ChatManager.instance.MoveToInGamePosition();
            CancelInvoke("InvokeStartGame");
            Invoke("InvokeStartGame", 2f);
        }
    }

    void InvokeStartGame()
    {
        // Prevents a second load if the timer fires again before ResetMainMenuOnce clears the
        // flag.
        if (hasGameStarted == false)
        {
            SceneManagerScript.instance.LoadLevelAtIndex(selectedLevel);
            hasGameStarted = true;
        }
        
    }

    /// <summary>
    /// Clears every name row, then writes member i's name into row i, using the local persona name
    /// for this user. GetChild throws if there are more members than rows.
    /// </summary>
    public void UpdatePlayersInLobbyUI()
    {
        // The host and joined screens have parallel hierarchies, so each lookup below first picks
        // the holder by role.
        string characterGameHolder = "";

        if (SteamNetworkManager.Instance.IsHost)
        {
            characterGameHolder = "HostGameHolder";
        }
        else
        {
            characterGameHolder = "JoinedLobbyHolder";
        }

        Transform playersParent = transform.Find("Canvas").Find(characterGameHolder).Find("PlayersInLobby");

        foreach (Transform player in playersParent)
        {
            player.GetComponent<Text>().text = "";
        }

        for (int i = 0; i < SteamMatchmaking.GetNumLobbyMembers(LobbyID); i++)
        {
            
            CSteamID steamIDFriend = SteamMatchmaking.GetLobbyMemberByIndex(LobbyID, i);

            if (steamIDFriend == SteamUser.GetSteamID())
            {
                string aliasPlayer = SteamFriends.GetPersonaName();
                playersParent.GetChild(i).GetComponent<Text>().text = aliasPlayer;
            }

            else
            {
                string alias = SteamFriends.GetFriendPersonaName(steamIDFriend);
                playersParent.GetChild(i).GetComponent<Text>().text = alias;
            }            
        }
    }

    /// <summary>
    /// Rebuilds the character tallies and icons from each member's "Character" data, shows "Players
    /// n/MAX_USERS", and sets NetworkController's playerPrefabIndex for the local user (0 Grandson,
    /// 1 Granny).
    /// </summary>
    public void UpdateChosenCharactersText()
    {
        string characterGameHolder = "";

        if (SteamNetworkManager.Instance.IsHost)
            characterGameHolder = "HostGameHolder";
        else
            characterGameHolder = "JoinedLobbyHolder";

        Transform characterSelect = transform.Find("Canvas").Find(characterGameHolder).Find("CharacterSelect");


        amountOfGrandsons = 0;
        amountOfGrannies = 0;

        int numMembers = SteamMatchmaking.GetNumLobbyMembers(LobbyID);

        Text playersInLobbyText = transform.Find("Canvas").Find(characterGameHolder).Find("PlayersInLobby").GetComponent<Text>();
        playersInLobbyText.text = "Players " + numMembers + "/" + SteamNetworkManager.MAX_USERS; 

        // Turns every icon slot off first so slots of departed members go dark; the loop below
        // turns on only the first numMembers slots.
        for (int i = 0; i < playersInLobbyText.transform.childCount; i++)
        {
            playersInLobbyText.transform.GetChild(i).GetChild(0).gameObject.SetActive(false);

        }

        for (int i = 0; i < numMembers; i++)
        {
            CSteamID steamIDFriend = SteamMatchmaking.GetLobbyMemberByIndex(LobbyID, i);

            playersInLobbyText.transform.GetChild(i).GetChild(0).gameObject.SetActive(true);

            string steamIDCharacter = SteamMatchmaking.GetLobbyMemberData(LobbyID, steamIDFriend, "Character");

            //Grandson
            if (steamIDCharacter == "0")
            {
                playersInLobbyText.transform.GetChild(i).GetComponentInChildren<Image>().sprite = grandsonIcon;
                amountOfGrandsons++;


                if(steamIDFriend == SteamUser.GetSteamID())
                {
                    NetworkController.instance.playerPrefabIndex = 0;
                }
            }

            //Granny
            else if(steamIDCharacter == "1")
            {
                playersInLobbyText.transform.GetChild(i).GetComponentInChildren<Image>().sprite = grannyIcon;
                amountOfGrannies++;

                if (steamIDFriend == SteamUser.GetSteamID())
                {
                    NetworkController.instance.playerPrefabIndex = 1;
                }
            }
        }

        Text grandsonText = characterSelect.Find("Grandson").GetComponentInChildren<Text>();
        Text grannyText = characterSelect.Find("Granny").GetComponentInChildren<Text>();

        grandsonText.text = "Grandson " + amountOfGrandsons;
        grannyText.text = "Granny " + amountOfGrannies;

        // With a 2-player cap, the character both players picked turns red. For example, two
        // Grannies show a red "Granny 2" and a white "Grandson 0"; any other mix shows both labels
        // white.
        if (amountOfGrannies == 2 && SteamNetworkManager.MAX_USERS == 2)
        {
            grannyText.color = Color.red;
            grandsonText.color = Color.white;
        }

        else if (amountOfGrandsons == 2 && SteamNetworkManager.MAX_USERS == 2)
        {
            grandsonText.color = Color.red;
            grannyText.color = Color.white;
        }

        else
        {
            grandsonText.color = Color.white;
            grannyText.color = Color.white;
        }
    }

    /// <summary>
    /// Leaves the UI untouched while SelectedLevel is unset. A 2-player cap marks the child of
    /// LevelSelectText whose index equals selectedLevel; a larger cap uses the &gt;2LevelSelectText
    /// list.
    /// </summary>
    public void UpdateChosenLevelText()
    {
        string characterGameHolder = "";

        if (SteamNetworkManager.Instance.IsHost)
            characterGameHolder = "HostGameHolder";
        else
            characterGameHolder = "JoinedLobbyHolder";

        if (SteamMatchmaking.GetLobbyData(LobbyID, "SelectedLevel") == "")
            return;

        selectedLevel = Int32.Parse(SteamMatchmaking.GetLobbyData(LobbyID, "SelectedLevel"));

        string textName = "";

        if (SteamNetworkManager.MAX_USERS == 2)
        {
            textName = "LevelSelectText";
            transform.Find("Canvas").Find(characterGameHolder).Find("LevelSelectText").gameObject.SetActive(true);
            transform.Find("Canvas").Find(characterGameHolder).Find(">2LevelSelectText").gameObject.SetActive(false);

            Transform level = transform.Find("Canvas").Find(characterGameHolder).Find(textName);

            for (int i = 0; i < level.childCount; i++)
            {
                if (i == selectedLevel)
                {
                    level.GetChild(i).Find("Index").gameObject.SetActive(true);
                }
                else
                {
                    level.GetChild(i).Find("Index").gameObject.SetActive(false);
                }
            }
        }

        else if (SteamNetworkManager.MAX_USERS > 2)
        {
            textName = ">2LevelSelectText";
            Transform level = transform.Find("Canvas").Find(characterGameHolder).Find(textName);
            // The first entry's marker is switched on here, but the loop below resets every
            // marker, so the final state depends only on selectedLevel.
            level.GetChild(0).Find("Index").gameObject.SetActive(true);
            transform.Find("Canvas").Find(characterGameHolder).Find("LevelSelectText").gameObject.SetActive(false);
            transform.Find("Canvas").Find(characterGameHolder).Find(">2LevelSelectText").gameObject.SetActive(true);

            // In larger lobbies level 3 is displayed at list position 2, so selectedLevel 3 marks
            // child 2 and is then restored to 3 so the level that loads stays 3.
            int original = selectedLevel;
            if (selectedLevel == 3)
            {
                selectedLevel = 2;
            }

            for (int i = 0; i < level.childCount; i++)
            {
                if (i == selectedLevel)
                {
                    level.GetChild(i).Find("Index").gameObject.SetActive(true);
                }
                else
                {
                    level.GetChild(i).Find("Index").gameObject.SetActive(false);
                }
            }
            if (original != 0)
            {
                selectedLevel = original;
            }
        }        
    }

    

    /// <summary>
    /// Recounts members whose Ready is "1", shows "Ready n/m" and checks half a second later
    /// whether the server may start.
    /// </summary>
    public void UpdateReadyPlayersUI()
    {
        string characterGameHolder = "";

        if (SteamNetworkManager.Instance.IsHost)
            characterGameHolder = "HostGameHolder";
        else
            characterGameHolder = "JoinedLobbyHolder";

        Transform readyButton = transform.Find("Canvas").Find(characterGameHolder).Find("ReadyUpButton");
        readyPlayers = 0;

        for (int i = 0; i < SteamMatchmaking.GetNumLobbyMembers(LobbyID); i++)
        {
            CSteamID steamIDFriend = SteamMatchmaking.GetLobbyMemberByIndex(LobbyID, i);

            string steamIDReady = SteamMatchmaking.GetLobbyMemberData(LobbyID, steamIDFriend, "Ready");

            if (steamIDReady == "1")
            {
                readyPlayers++;
            }
        }

        readyButton.GetComponentInChildren<Text>().text = "Ready " + readyPlayers + "/" + SteamMatchmaking.GetNumLobbyMembers(LobbyID);

        Invoke("CheckForReadyPlayers", 0.5f);
    }  

    /// <summary>
    /// Does nothing once the server is running. Otherwise the host starts the server when, outside
    /// the editor forceLobby case, at least two members are ready, every member is ready and each
    /// character is picked at least once. For example, 3 of 3 ready with 2 Grannies and 1 Grandson
    /// starts the server; 3 Grannies do not.
    /// </summary>
    void CheckForReadyPlayers()
    {
        if (NetworkServer.active)
        {
            return;
        }

        if (Application.isEditor && readyPlayers >= 1 && forceLobby)
        {
            if (SteamNetworkManager.Instance.IsHost)
            {
                SteamNetworkManager.Instance.StartServer();
            }
        }

        else if (readyPlayers >= 2 && readyPlayers == SteamMatchmaking.GetNumLobbyMembers(LobbyID))
        {
            if(amountOfGrandsons >= 1 && amountOfGrannies >= 1)
            {
                if (SteamNetworkManager.Instance.IsHost)
                {
                    SteamNetworkManager.Instance.StartServer();
                }
            }           
        }
    }

    Text GetCorrectGrannyTextReference()
    {
        Text grannyText;

        if (SteamNetworkManager.Instance.IsHost)
        {
            grannyText = transform.Find("Canvas").Find("HostGameHolder").Find("CharacterSelect").Find("Granny").GetComponentInChildren<Text>();
        }

        else
        {
            grannyText = transform.Find("Canvas").Find("JoinedLobby").Find("CharacterSelect").Find("Granny").GetComponentInChildren<Text>();
        }

        return grannyText;
    }

    Text GetCorrectGrandsonTextReference()
    {
        Text grandsonText;

        if (SteamNetworkManager.Instance.IsHost)
        {
            grandsonText = transform.Find("Canvas").Find("HostGameHolder").Find("CharacterSelect").Find("Grandson").GetComponentInChildren<Text>();
        }

        else
        {
            grandsonText = transform.Find("Canvas").Find("JoinedLobby").Find("CharacterSelect").Find("Grandson").GetComponentInChildren<Text>();
        }

        return grandsonText;
    }

    /// <summary>
    /// Hides all menus, then shows the holder for this user's role; GetChild(0) is the same first
    /// child that DisableAllUI clears.
    /// </summary>
    public void SwitchToLobbyUI()
    {
        DisableAllUI();

        if(SteamNetworkManager.Instance.IsHost)
        {
            transform.GetChild(0).Find("HostGameHolder").gameObject.SetActive(true);
        }

        else
        {
            transform.GetChild(0).Find("JoinedLobbyHolder").gameObject.SetActive(true);
        }
    }

    public void ResetMainMenu()
    {
        // The null check covers calls after destruction. The short delay with a cancel first makes
        // a burst of calls reset only once.
        if (this != null)
        {
            CancelInvoke("ResetMainMenuOnce");
            Invoke("ResetMainMenuOnce", 0.1f);
        }
    }

    /// <summary>
    /// Leaves the Steam lobby and disconnects, clears hasGameStarted so the next match can load,
    /// and returns the UI to the lobby menu. It also parks the chat at InLobbyPosition and hides
    /// it, and disables the escape menu.
    /// </summary>
    public void ResetMainMenuOnce()
    {
        SteamMatchmaking.LeaveLobby(LobbyID);
        SteamNetworkManager.Instance.Disconnect();
        hasGameStarted = false;

        DisableAllUI();
        transform.Find("Canvas").Find("LobbyMenuHolder").gameObject.SetActive(true);
        transform.Find("CanvasConnectingText").Find("WaitingForPlayers").gameObject.SetActive(false);
        ChatManager.instance.ChatHolder.transform.position = ChatManager.instance.ChatHolder.transform.parent.Find("InLobbyPosition").transform.position;
        ChatManager.instance.ChatHolder.gameObject.SetActive(false);
        EscapeMenu.isEscapeEnabled = false;

        if (StartMenuScript.instance != null)
        {
            // Hides the skins button when the start menu reports skins as disabled.
            if (StartMenuScript.instance.areSkinsEnable == false)
            {
                transform.Find("Canvas").Find("LobbyMenuHolder").Find("SkinsButton").gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Deactivates every child of the first child, then calls EnableGameModeSelectButtons(false) to
    /// preset the lobby menu's buttons for the next time it is shown.
    /// </summary>
    public void DisableAllUI()
    {
        foreach (Transform child in transform.GetChild(0))
        {
            child.gameObject.SetActive(false);
        }

        EnableGameModeSelectButtons(false);
    }

    /// <summary>
    /// With true, GameModeButtonsHolder is the only active child of the lobby menu; with false, it
    /// is the only inactive one and ExitGameButton is forced on. The background stays visible
    /// either way.
    /// </summary>
    void EnableGameModeSelectButtons(bool value)
    {
        Transform mainMenu = transform.Find("Canvas").Find("LobbyMenuHolder");

        if (value)
        {
            foreach (Transform child in mainMenu)
            {
                if(child.name == "GameModeButtonsHolder")
                {
                    child.gameObject.SetActive(true);
                }

                else
                {
                    child.gameObject.SetActive(false);
                }
            }
        }

        else
        {
            foreach (Transform child in mainMenu)
            {
                if (child.name == "GameModeButtonsHolder")
                {
                    child.gameObject.SetActive(false);
                }

                else
                {
                    child.gameObject.SetActive(true);
                }
            }

            mainMenu.Find("ExitGameButton").gameObject.SetActive(true);
        }

        mainMenu.Find("BackgroundImage").gameObject.SetActive(true);
    }

    /// <summary>
    /// Menus disappear at once, and the end screen follows four seconds later.
    /// </summary>
    public void OnGameEnded()
    {
        DisableAllUI();
        Invoke("ShowEndScreen", 4f);
    }

    /// <summary>
    /// Swaps the in-level canvas for the EndScreen panel without reopening the lobby menu, and
    /// frees the cursor so the player can click.
    /// </summary>
    void ShowEndScreen()
    {
        NetworkController.instance.transform.Find("LevelCanvas").gameObject.SetActive(false);
        
        transform.Find("Canvas").gameObject.SetActive(true);

        transform.Find("Canvas").Find("LobbyMenuHolder").gameObject.SetActive(false);


        transform.Find("Canvas").Find("EndScreen").gameObject.SetActive(true);
        

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    public void ExitToMainMenu()
    {
        SceneManagerScript.instance.LeaveGame();

    }

    /// <summary>
    /// Queues the menu reset and shows the disconnect notice for four seconds; the cancel restarts
    /// the timer if another player leaves meanwhile.
    /// </summary>
    void EnablePlayerLeftUI()
    {
        ResetMainMenu();

        GameObject playerDisconnectedHolder = NetworkController.instance.transform
                                                .Find("PingCanvas")
                                                .Find("PlayerDisconnectedHolder").gameObject;

        playerDisconnectedHolder.gameObject.SetActive(true);

        CancelInvoke("DisablePlayerLeftUI");

        Invoke("DisablePlayerLeftUI", 4f);
    }

    void DisablePlayerLeftUI()
    {
        GameObject playerDisconnectedHolder = NetworkController.instance.transform
                                               .Find("PingCanvas")
                                               .Find("PlayerDisconnectedHolder").gameObject;

        playerDisconnectedHolder.gameObject.SetActive(false);
    }

    public void OnPlayerLoadedIn()
    {
        DisableAllUI();

        EnableWaitingForPlayersText();
    }

    public void EnableWaitingForPlayersText()
    {
        transform.Find("CanvasConnectingText").Find("WaitingForPlayers").gameObject.SetActive(true);
    }

    /// <summary>
    /// Outside the Steam lobby two spawned players are enough. Inside it, the spawned count must
    /// equal the member count; otherwise the waiting text stays up and a later call must re-check.
    /// </summary>
    public void CheckIfEveryoneHasJoined()
    {
        if(!SteamNetworkManager.Instance.IsMemberInSteamLobby(MySteamClient))
        {
            if (GameManager.playersList.Count >= 2)
            {
                EveryoneHasLoadedIn();
            }
        }

        else
        {
            if (GameManager.playersList.Count == SteamMatchmaking.GetNumLobbyMembers(LobbyID))
            {
                EveryoneHasLoadedIn();
            }

            else
            {
                transform.Find("CanvasConnectingText").Find("WaitingForPlayers").gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Hides the waiting text and asks LevelManager to enable all players.
    /// </summary>
    void EveryoneHasLoadedIn()
    {
        transform.Find("CanvasConnectingText").Find("WaitingForPlayers").gameObject.SetActive(false);

        LevelManager.instance.CmdEnablePlayers();
    }

    public void ExitGame()
    {
        // Closes the Steam API before the application quits.
        SteamAPI.Shutdown();
        Application.Quit();
    }

    /// <summary>
    /// Covers every other way the application closes, so Steam is shut down even without ExitGame.
    /// </summary>
    void OnApplicationQuit()
    {
        SteamAPI.Shutdown();
        
    }
}
