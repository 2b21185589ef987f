using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Steamworks;

// The Steam side of multiplayer: creates, finds, joins and leaves Steam lobbies, carries the lobby chat,
// and turns the Steam lobby callbacks into LobbyManager/ChatManager updates. It starts and stops the
// UNet session through NetworkController (NetworkManager.singleton). Lives for the whole session.
public class SteamNetworkManager : MonoBehaviour
{
    public static SteamNetworkManager Instance;

    // The size of the lobby: set by LobbyManager before CreateLobby, taken from the lobby when joining one.
    public static int MAX_USERS = 2;

    public CSteamID steamLobbyId;

    // One entry of the "find lobby" list (FindLobbyHolder/ListOfAllLobbies/Viewport/Content): a Button with a Text.
    public GameObject lobbyEntryPrefab;

    List<CSteamID> foundLobbies = new List<CSteamID>();

    Callback<LobbyEnter_t> lobbyEntered;
    Callback<LobbyDataUpdate_t> lobbyDataUpdated;
    Callback<LobbyChatUpdate_t> lobbyChatUpdated;
    Callback<LobbyChatMsg_t> lobbyChatMessage;
    Callback<GameLobbyJoinRequested_t> gameLobbyJoinRequested;
    CallResult<LobbyCreated_t> lobbyCreated;
    CallResult<LobbyMatchList_t> lobbyMatchList;

    const int maxChatMessageLength = 4096;

    // The owner of the lobby hosts the match.
    public bool IsHost
    {
        get
        {
            if (steamLobbyId == CSteamID.Nil)
            {
                return false;
            }
            return SteamMatchmaking.GetLobbyOwner(steamLobbyId) == SteamUser.GetSteamID();
        }
    }

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        if (!SteamAPI.Init())
        {
            Debug.LogError("SteamAPI.Init() failed: is Steam running?");
            return;
        }

        lobbyEntered = Callback<LobbyEnter_t>.Create(OnLobbyEntered);
        lobbyDataUpdated = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataUpdated);
        lobbyChatUpdated = Callback<LobbyChatUpdate_t>.Create(OnLobbyChatUpdated);
        lobbyChatMessage = Callback<LobbyChatMsg_t>.Create(OnLobbyChatMessage);
        gameLobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(OnGameLobbyJoinRequested);
        lobbyCreated = CallResult<LobbyCreated_t>.Create(OnLobbyCreated);
        lobbyMatchList = CallResult<LobbyMatchList_t>.Create(OnLobbyMatchList);
    }

    void Update()
    {
        if (Instance != this)
        {
            return;
        }

        SteamAPI.RunCallbacks();
    }

    void OnDestroy()
    {
        if (Instance != this)
        {
            return;
        }

        Instance = null;

        if (lobbyEntered != null)
        {
            lobbyEntered.Dispose();
            lobbyDataUpdated.Dispose();
            lobbyChatUpdated.Dispose();
            lobbyChatMessage.Dispose();
            gameLobbyJoinRequested.Dispose();
            lobbyCreated.Dispose();
            lobbyMatchList.Dispose();
        }
    }

    #region Lobby
    public void CreateLobby(ELobbyType lobbyType)
    {
        SteamAPICall_t call = SteamMatchmaking.CreateLobby(lobbyType, MAX_USERS);
        lobbyCreated.Set(call);
    }

    public void FindLobbies()
    {
        SteamAPICall_t call = SteamMatchmaking.RequestLobbyList();
        lobbyMatchList.Set(call);
    }

    public void JoinPublicLobby(int index)
    {
        if (index < 0 || index >= foundLobbies.Count)
        {
            Debug.LogError("There is no lobby number " + index + " in the list");
            return;
        }

        LeaveLobby();
        SteamMatchmaking.JoinLobby(foundLobbies[index]);
    }

    public void LeaveLobby()
    {
        if (steamLobbyId != CSteamID.Nil)
        {
            SteamMatchmaking.LeaveLobby(steamLobbyId);
            steamLobbyId = CSteamID.Nil;
        }
    }

    public bool IsMemberInSteamLobby(CSteamID steamUser)
    {
        if (steamLobbyId == CSteamID.Nil)
        {
            return false;
        }

        int numMembers = SteamMatchmaking.GetNumLobbyMembers(steamLobbyId);

        for (int i = 0; i < numMembers; i++)
        {
            if (SteamMatchmaking.GetLobbyMemberByIndex(steamLobbyId, i) == steamUser)
            {
                return true;
            }
        }
        return false;
    }

    public void SendChatMessage(string message)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(message);
        SteamMatchmaking.SendLobbyChatMsg(steamLobbyId, bytes, bytes.Length);
    }
    #endregion

    #region UNet session
    // The lobby owner opens the match's server once everyone is ready (LobbyManager.CheckForReadyPlayers);
    // LobbyManager.OnServerSetup then tells the lobby to start (StartGame = 1).
    public void StartServer()
    {
        if (!IsHost)
        {
            Debug.LogError("Only the lobby owner can start the server");
            return;
        }

        NetworkManager.singleton.StartServer();
        LobbyManager.instance.OnServerSetup();
    }

    // In the chosen level: the lobby owner hosts (server and its own client, its player spawned) ...
    public void StartHost()
    {
        NetworkManager.singleton.StartHost();
    }

    // ... and the other members start as clients of the owner.
    public void StartClient()
    {
        NetworkManager.singleton.StartClient();
    }

    // Stops whatever UNet runs (host, server or client) and leaves the Steam lobby.
    public void Disconnect()
    {
        NetworkManager manager = NetworkManager.singleton;

        if (manager != null)
        {
            if (NetworkServer.active && NetworkClient.active)
            {
                manager.StopHost();
            }
            else if (NetworkServer.active)
            {
                manager.StopServer();
            }
            else if (NetworkClient.active)
            {
                manager.StopClient();
            }
        }

        LeaveLobby();
    }
    #endregion

    #region Steam callbacks
    void OnLobbyCreated(LobbyCreated_t result, bool ioFailure)
    {
        if (ioFailure || result.m_eResult != EResult.k_EResultOK)
        {
            Debug.LogError("Could not create the Steam lobby: " + result.m_eResult);
            LobbyManager.instance.ResetMainMenu();
            return;
        }

        steamLobbyId = new CSteamID(result.m_ulSteamIDLobby);

        // the name shown in the other players' lobby lists
        SteamMatchmaking.SetLobbyData(steamLobbyId, "name", SteamFriends.GetPersonaName());
    }

    // Also comes for the lobby's creator, after OnLobbyCreated.
    void OnLobbyEntered(LobbyEnter_t entered)
    {
        if (entered.m_EChatRoomEnterResponse != (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
        {
            Debug.LogError("Could not join the Steam lobby: " + (EChatRoomEnterResponse)entered.m_EChatRoomEnterResponse);
            return;
        }

        steamLobbyId = new CSteamID(entered.m_ulSteamIDLobby);
        MAX_USERS = SteamMatchmaking.GetLobbyMemberLimit(steamLobbyId);

        // LobbyManager.ReadyUp toggles "Ready" between "0" and "1", so it starts at "0"
        SteamMatchmaking.SetLobbyMemberData(steamLobbyId, "Ready", "0");

        LobbyManager.instance.SwitchToLobbyUI();
        UpdateLobbyUI();
        ChatManager.instance.MoveToLobbyPosition();
    }

    void OnLobbyDataUpdated(LobbyDataUpdate_t update)
    {
        if (update.m_ulSteamIDLobby != steamLobbyId.m_SteamID)
        {
            return;
        }

        UpdateLobbyUI();

        // lobby data (not a member's) changed: the owner may have started the game (LobbyManager.OnServerSetup)
        if (update.m_ulSteamIDMember == update.m_ulSteamIDLobby)
        {
            if (SteamMatchmaking.GetLobbyData(steamLobbyId, "StartGame") == "1")
            {
                LobbyManager.instance.CheckToStartGame();
            }
        }
    }

    // a member entered or left
    void OnLobbyChatUpdated(LobbyChatUpdate_t update)
    {
        if (update.m_ulSteamIDLobby != steamLobbyId.m_SteamID)
        {
            return;
        }

        UpdateLobbyUI();
    }

    void OnLobbyChatMessage(LobbyChatMsg_t message)
    {
        if (message.m_ulSteamIDLobby != steamLobbyId.m_SteamID)
        {
            return;
        }

        byte[] data = new byte[maxChatMessageLength];
        CSteamID sender;
        EChatEntryType entryType;
        int length = SteamMatchmaking.GetLobbyChatEntry(steamLobbyId, (int)message.m_iChatID, out sender, data, data.Length, out entryType);

        if (entryType != EChatEntryType.k_EChatEntryTypeChatMsg)
        {
            return;
        }

        string text = Encoding.UTF8.GetString(data, 0, length).TrimEnd('\0');
        string senderName;

        if (sender == SteamUser.GetSteamID())
        {
            senderName = SteamFriends.GetPersonaName();
        }
        else
        {
            senderName = SteamFriends.GetFriendPersonaName(sender);
        }

        ChatManager.instance.ReceiveText(senderName, text);
    }

    void OnLobbyMatchList(LobbyMatchList_t list, bool ioFailure)
    {
        foundLobbies.Clear();

        Transform content = LobbyManager.instance.transform.Find("Canvas")
                            .Find("FindLobbyHolder")
                            .Find("ListOfAllLobbies")
                            .Find("Viewport")
                            .Find("Content");

        // clear the old list now, so that the new entries' sibling indices are the lobby indices
        List<Transform> oldEntries = new List<Transform>();
        foreach (Transform child in content)
        {
            oldEntries.Add(child);
        }
        foreach (Transform child in oldEntries)
        {
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        if (ioFailure)
        {
            return;
        }

        for (int i = 0; i < list.m_nLobbiesMatching; i++)
        {
            CSteamID lobby = SteamMatchmaking.GetLobbyByIndex(i);
            foundLobbies.Add(lobby);

            GameObject entry = Instantiate(lobbyEntryPrefab, content);
            // LobbyManager.JoinLobby finds the entry by name: each one needs its own
            entry.name = "Lobby " + i;
            entry.SetActive(true);

            string lobbyName = SteamMatchmaking.GetLobbyData(lobby, "name");
            if (lobbyName == "")
            {
                lobbyName = "Lobby " + (i + 1);
            }
            entry.GetComponentInChildren<Text>(true).text = lobbyName;

            Transform entryTr = entry.transform;
            entry.GetComponent<Button>().onClick.AddListener(() => LobbyManager.instance.JoinLobby(entryTr));
        }
    }

    // A friend's invite accepted in the Steam overlay.
    void OnGameLobbyJoinRequested(GameLobbyJoinRequested_t request)
    {
        LeaveLobby();
        SteamMatchmaking.JoinLobby(request.m_steamIDLobby);
    }
    #endregion

    void UpdateLobbyUI()
    {
        // the lobby screen is in the main menu only; in a level the lobby's data still changes (the HP bar names)
        if (StartMenuScript.instance == null)
        {
            return;
        }

        LobbyManager lobbyManager = LobbyManager.instance;

        lobbyManager.UpdatePlayersInLobbyUI();
        lobbyManager.UpdateChosenCharactersText();
        lobbyManager.UpdateChosenLevelText();
        lobbyManager.UpdateReadyPlayersUI();
    }
}
