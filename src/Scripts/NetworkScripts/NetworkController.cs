using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

// The game's NetworkManager (NetworkManager.singleton). It lives for the whole session (DontDestroyOnLoad)
// and holds the level UI (child LevelCanvas), the ping/disconnect UI (child PingCanvas) and the music AudioSource.
// Each player's character comes from playerPrefabs[index]: 0 toddler (grandson), 1 granny.
public class NetworkController : NetworkManager
{
    /// <summary>
    /// Kept alongside NetworkManager.singleton; Awake sets both to the first copy, and every later
    /// copy destroys itself.
    /// </summary>
    public static NetworkController instance;

    // Set when the level has seen every player join (LevelManager.RpcEnablePlayers); players may move after that.
    public static bool hasEveryoneSpawned;

    public bool isTesting;

    [Header("Players")]
    public GameObject[] playerPrefabs;

    // The local player's pick (LobbyManager.UpdateChosenCharactersText, FacePunchLobbyManager.ChooseCharacter): 0 toddler, 1 granny.
    public int playerPrefabIndex;

    // What LevelCanvas and PingCanvas looked like at start, for ResetNetworkController.
    struct CanvasState
    {
        public Transform tr;
        public string name;
        public bool active;
    }
    List<CanvasState> canvasStates = new List<CanvasState>();

    void Awake()
    {
        // NetworkManager's own Awake is hidden by this one: keep its singleton here.
        if (instance != null && instance != this)
        {
            // Return at once so a duplicate neither takes over the singleton nor saves canvas
            // states of its own.
            Destroy(gameObject);
            return;
        }

        instance = this;
        singleton = this;
        DontDestroyOnLoad(gameObject);

        // Saved before anything in a match changes the UI, so RestoreCanvasState brings back the
        // starting look.
        SaveCanvasState("LevelCanvas");
        SaveCanvasState("PingCanvas");
    }

    void OnDestroy()
    {
        // Only the live copy clears the static; a destroyed duplicate must leave it pointing at
        // the survivor.
        if (instance == this)
        {
            instance = null;
        }
    }

    #region Players
    public override void OnStartClient(NetworkClient client)
    {
        // a new match: nobody may move until everyone is in
        hasEveryoneSpawned = false;
    }

    public override void OnClientConnect(NetworkConnection conn)
    {
        // Ready is sent only once per connection; a second call while already ready is skipped.
        if (!ClientScene.ready)
        {
            ClientScene.Ready(conn);
        }

        // The chosen prefab index travels as the extra message and is read back in
        // OnServerAddPlayer; controller id 0 gives one player per connection.
        ClientScene.AddPlayer(conn, 0, new IntegerMessage(playerPrefabIndex));
    }

    public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader)
    {
        // With no extra message the player gets prefab 0 (toddler).
        int index = 0;

        if (extraMessageReader != null)
        {
            index = extraMessageReader.ReadMessage<IntegerMessage>().value;
        }

        // A bad index is logged and no player is added, so that connection stays without a
        // character.
        if (playerPrefabs == null || index < 0 || index >= playerPrefabs.Length || playerPrefabs[index] == null)
        {
            Debug.LogError("NetworkController has no player prefab for index " + index);
            return;
        }

        GameObject prefab = playerPrefabs[index];
        Transform startPos = GetStartPosition();
        GameObject player;

        if (startPos != null)
        {
            player = Instantiate(prefab, startPos.position, startPos.rotation);
        }
        else
        {
            // GetStartPosition gives null when no start position is registered; the prefab's own
            // placement is used instead.
            player = Instantiate(prefab, prefab.transform.position, prefab.transform.rotation);
        }

        NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
    }
    #endregion

    // The spawners instantiate on the server and hand the object here to exist on every client.
    public void SpawnObjectForSpawnManager(GameObject go)
    {
        NetworkServer.Spawn(go);
    }

    // The main menu's granny (StartMenuScript with its characters) must not stay in a match.
    // After a new scene is loaded it is gone already; when the match runs in the menu's scene it is removed here.
    public void CheckIfWeDestroyedGranny()
    {
        StartMenuScript startMenu = FindObjectOfType<StartMenuScript>();

        if (startMenu == null)
        {
            return;
        }

        if (startMenu.StartGranny != null)
        {
            Destroy(startMenu.StartGranny.gameObject);
        }

        if (startMenu.StartToddler != null)
        {
            Destroy(startMenu.StartToddler.gameObject);
        }

        Destroy(startMenu.gameObject);
    }

    // Leaving a match for the main menu (SceneManagerScript.LeaveGame): stop the network session,
    // forget the match's players and objects, stop the level music and put the level UI back as it was.
    public void ResetNetworkController()
    {
        hasEveryoneSpawned = false;

        // StopHost stops both server and client; it is skipped when no session is running.
        if (isNetworkActive || NetworkServer.active || NetworkClient.active)
        {
            StopHost();
        }

        AudioSource music = GetComponent<AudioSource>();
        if (music != null)
        {
            music.Stop();
        }

        GameManager.ResetGameManager();

        RestoreCanvasState();
    }

    void SaveCanvasState(string canvasName)
    {
        Transform canvas = transform.Find(canvasName);

        if (canvas == null)
        {
            return;
        }

        foreach (Transform tr in canvas.GetComponentsInChildren<Transform>(true))
        {
            // Includes the canvas itself and inactive children, so their on/off state is restored
            // too.
            canvasStates.Add(new CanvasState { tr = tr, name = tr.name, active = tr.gameObject.activeSelf });
        }
    }

    void RestoreCanvasState()
    {
        foreach (CanvasState state in canvasStates)
        {
            // Unity's null check: children destroyed since Awake are skipped.
            if (state.tr == null)
            {
                continue;
            }

            state.tr.name = state.name;
            state.tr.gameObject.SetActive(state.active);
        }
    }
}
