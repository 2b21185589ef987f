// Stand-in for UnityEngine.Networking (UNet HLAPI): NetworkManager (host mode in one process; a joining player is a connection of its own) and NetworkStartPosition.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;

        static readonly List<Transform> s_StartPositions = new List<Transform>();
        static int s_StartPositionIndex;

        public GameObject playerPrefab;
        public bool autoCreatePlayer = true;
        public bool dontDestroyOnLoad = true;
        public string networkAddress = "localhost";
        public int networkPort = 7777;

        [System.NonSerialized] public NetworkClient client;
        [System.NonSerialized] public bool isNetworkActive;

        static NetworkManager()
        {
            NetReset.Ensure();
        }

        void Awake()
        {
            InitializeSingleton();
        }

        void InitializeSingleton()
        {
            if (singleton != null && singleton == this)
            {
                return;
            }
            if (dontDestroyOnLoad)
            {
                if (singleton != null)
                {
                    // UNet keeps the first one and destroys the duplicate.
                    Destroy(gameObject);
                    return;
                }
                singleton = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                singleton = this;
            }
        }

        void EnsureSingleton()
        {
            if (singleton == null)
            {
                singleton = this;
            }
        }

        // ---------------- start and stop ----------------

        public virtual NetworkClient StartHost()
        {
            EnsureSingleton();
            if (NetworkServer.active && client != null)
            {
                return client;
            }
            NetworkServer.Activate();
            NetworkClient.SetActive(true);
            NetworkConnection conn = NetworkServer.AddLocalConnection();
            isNetworkActive = true;
            NetworkServer.SpawnObjects();
            client = new NetworkClient(conn);
            OnStartHost();
            OnStartServer();
            OnStartClient(client);
            OnServerConnect(conn);
            OnClientConnect(conn);
            return client;
        }

        public virtual bool StartServer()
        {
            EnsureSingleton();
            if (NetworkServer.active)
            {
                return true;
            }
            // No socket is opened, and networkAddress and networkPort are not used. UNet's
            // StartServer listens on networkPort unless dontListen is set.
            NetworkServer.Activate();
            isNetworkActive = true;
            NetworkServer.SpawnObjects();
            OnStartServer();
            return true;
        }

        // There is no remote server in this process: the client starts and stays unconnected.
        public virtual NetworkClient StartClient()
        {
            EnsureSingleton();
            isNetworkActive = true;
            client = new NetworkClient();
            client.Connect(networkAddress, networkPort);
            OnStartClient(client);
            return client;
        }

        public virtual void StopHost()
        {
            OnStopHost();
            StopServer();
            StopClient();
        }

        public void StopServer()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            OnStopServer();
            NetworkServer.Shutdown();
            isNetworkActive = false;
        }

        public void StopClient()
        {
            OnStopClient();
            if (client != null)
            {
                client.Disconnect();
                client.Shutdown();
                client = null;
            }
            NetworkClient.SetActive(false);
            ClientScene.DestroyAllClientObjects();
            ClientScene.HandleClientDisconnect();
            isNetworkActive = false;
        }

        /// <summary>Stand-in for a second player joining (the host's `join`): a new connection (connectionId 1, 2, ...),
        /// OnServerConnect, then OnServerAddPlayer(conn, 0, reader over extraMessage). Its player has isLocalPlayer false.</summary>
        public NetworkConnection ConnectRemoteClient(MessageBase extraMessage)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("ConnectRemoteClient: the server is not active.");
                return null;
            }
            NetworkConnection conn = NetworkServer.AddRemoteConnection();
            conn.isReady = true;
            OnServerConnect(conn);
            NetworkReader reader = null;
            if (extraMessage != null)
            {
                NetworkWriter writer = new NetworkWriter();
                extraMessage.Serialize(writer);
                reader = new NetworkReader(writer.ToArray());
            }
            OnServerAddPlayer(conn, 0, reader);
            return conn;
        }

        // ---------------- start positions ----------------

        public static void RegisterStartPosition(Transform start)
        {
            s_StartPositions.Add(start);
        }

        public static void UnRegisterStartPosition(Transform start)
        {
            s_StartPositions.Remove(start);
        }

        internal static void ResetStartPositions()
        {
            s_StartPositions.Clear();
            s_StartPositionIndex = 0;
        }

        // Round robin over the registered NetworkStartPositions, null when there are none.
        public Transform GetStartPosition()
        {
            s_StartPositions.RemoveAll(t => t == null);
            if (s_StartPositions.Count == 0)
            {
                return null;
            }
            if (s_StartPositionIndex >= s_StartPositions.Count)
            {
                s_StartPositionIndex = 0;
            }
            // There is no playerSpawnMethod setting here, so the order is always round robin. UNet
            // can also pick a random registered start position.
            return s_StartPositions[s_StartPositionIndex++];
        }

        // ---------------- server callbacks ----------------

        public virtual void OnServerConnect(NetworkConnection conn) { }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            NetworkServer.DestroyPlayersForConnection(conn);
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader)
        {
            OnServerAddPlayer(conn, playerControllerId);
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
        {
            if (playerPrefab == null)
            {
                Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object.");
                return;
            }
            if (playerPrefab.GetComponent<NetworkIdentity>() == null)
            {
                Debug.LogError("The PlayerPrefab does not have a NetworkIdentity. Please add a NetworkIdentity to the player prefab.");
                return;
            }
            PlayerController existing;
            if (conn.GetPlayerController(playerControllerId, out existing) && existing.gameObject != null)
            {
                Debug.LogError("There is already a player at that playerControllerId for this connections.");
                return;
            }
            Transform startPos = GetStartPosition();
            GameObject player = startPos != null
                ? Instantiate(playerPrefab, startPos.position, startPos.rotation)
                : Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
            NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
        }

        public virtual void OnStartHost() { }
        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStopHost() { }

        // ---------------- client callbacks ----------------

        public virtual void OnStartClient(NetworkClient client) { }
        public virtual void OnStopClient() { }

        public virtual void OnClientConnect(NetworkConnection conn)
        {
            if (!ClientScene.ready)
            {
                ClientScene.Ready(conn);
            }
            if (autoCreatePlayer)
            {
                ClientScene.AddPlayer(conn, 0);
            }
        }
    }

    // Registers its transform as a place where NetworkManager puts new players.
    public class NetworkStartPosition : MonoBehaviour
    {
        void Awake()
        {
            NetworkManager.RegisterStartPosition(transform);
        }

        void OnDestroy()
        {
            NetworkManager.UnRegisterStartPosition(transform);
        }
    }
}
