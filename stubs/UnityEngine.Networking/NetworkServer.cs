// Stand-in for UnityEngine.Networking (UNet HLAPI): NetworkServer (host mode in one process), NetworkConnection, PlayerController.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class PlayerController
    {
        public const int MaxPlayersPerClient = 32;

        public short playerControllerId = -1;
        public NetworkIdentity unetView;
        public GameObject gameObject;

        public PlayerController() { }

        public PlayerController(GameObject go, short playerControllerId)
        {
            gameObject = go;
            unetView = go == null ? null : go.GetComponent<NetworkIdentity>();
            this.playerControllerId = playerControllerId;
        }

        public bool IsValid { get { return playerControllerId != -1; } }

        public override string ToString()
        {
            return string.Format("ID={0} NetworkIdentity NetID={1} Player={2}", playerControllerId,
                unetView != null ? unetView.netId.ToString() : "null", gameObject != null ? gameObject.name : "null");
        }
    }

    public class NetworkConnection
    {
        readonly List<PlayerController> m_PlayerControllers = new List<PlayerController>();
        readonly HashSet<NetworkInstanceId> m_ClientOwnedObjects = new HashSet<NetworkInstanceId>();

        public int hostId = -1;
        public int connectionId = -1;
        public bool isReady;
        public string address;

        internal bool m_Connected;
        internal bool isLocalClient;

        public NetworkConnection() { }

        internal NetworkConnection(int connectionId, string address, bool local)
        {
            this.connectionId = connectionId;
            this.address = address;
            isLocalClient = local;
            hostId = local ? -1 : 0;
            m_Connected = true;
        }

        public List<PlayerController> playerControllers { get { return m_PlayerControllers; } }
        public HashSet<NetworkInstanceId> clientOwnedObjects { get { return m_ClientOwnedObjects; } }
        public bool isConnected { get { return m_Connected; } }

        public bool GetPlayerController(short playerControllerId, out PlayerController playerController)
        {
            playerController = null;
            foreach (PlayerController pc in m_PlayerControllers)
            {
                if (pc.IsValid && pc.playerControllerId == playerControllerId)
                {
                    playerController = pc;
                    return true;
                }
            }
            return false;
        }

        internal void SetPlayerController(PlayerController player)
        {
            while (player.playerControllerId >= m_PlayerControllers.Count)
            {
                m_PlayerControllers.Add(new PlayerController());
            }
            m_PlayerControllers[player.playerControllerId] = player;
        }

        // A remote connection leaves the server (OnServerDisconnect); the host's own connection stops the host's client.
        public void Disconnect()
        {
            if (!m_Connected)
            {
                return;
            }
            if (isLocalClient)
            {
                if (NetworkManager.singleton != null)
                {
                    NetworkManager.singleton.StopClient();
                }
                m_Connected = false;
                return;
            }
            NetworkServer.DisconnectRemote(this);
        }

        public virtual bool Send(short msgType, MessageBase msg)
        {
            // Always returns whether the connection is still open, without using msgType or msg;
            // nothing is sent. UNet serializes the message and sends it to the peer.
            return m_Connected;
        }

        public override string ToString()
        {
            // The channel count here is the fixed number 2, whereas UNet reports how many channels
            // the connection was set up with.
            return string.Format("hostId: {0} connectionId: {1} isReady: {2} channel count: {3}", hostId, connectionId, isReady, 2);
        }
    }

    public sealed class NetworkServer
    {
        static bool s_Active;
        static bool s_LocalClientActive;
        static uint s_NextNetId = 1;
        static uint s_NextSceneId = 1;
        static readonly List<NetworkConnection> s_Connections = new List<NetworkConnection>();
        static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        static NetworkConnection s_LocalConnection;

        static NetworkServer()
        {
            NetReset.Ensure();
        }

        public static bool active { get { return s_Active; } }
        public static bool localClientActive { get { return s_LocalClientActive; } }
        /// <summary>
        /// This stub only stores the value and clears it on reset; Listen and StartServer never
        /// read it. In UNet the flag stops the server from opening a network socket.
        /// </summary>
        public static bool dontListen { get; set; }

        // Indexed by connectionId: 0 is the host's own client, remote clients from 1.
        public static List<NetworkConnection> connections { get { return s_Connections; } }
        public static Dictionary<NetworkInstanceId, NetworkIdentity> objects { get { return s_Objects; } }
        internal static NetworkConnection localConnection { get { return s_LocalConnection; } }

        public static bool Listen(int serverPort)
        {
            // The port is ignored and no socket is opened; this only activates the server state.
            // UNet listens on the given port.
            Activate();
            return true;
        }

        internal static void Activate()
        {
            s_Active = true;
            if (s_Connections.Count == 0)
            {
                s_Connections.Add(null);
            }
        }

        // The host's own client: connection 0.
        internal static NetworkConnection AddLocalConnection()
        {
            Activate();
            s_LocalConnection = new NetworkConnection(0, "localClient", true);
            s_Connections[0] = s_LocalConnection;
            s_LocalClientActive = true;
            return s_LocalConnection;
        }

        internal static NetworkConnection AddRemoteConnection()
        {
            Activate();
            NetworkConnection conn = new NetworkConnection(s_Connections.Count, "remote:" + s_Connections.Count, false);
            s_Connections.Add(conn);
            return conn;
        }

        internal static void DisconnectRemote(NetworkConnection conn)
        {
            conn.m_Connected = false;
            int i = s_Connections.IndexOf(conn);
            if (i >= 0)
            {
                s_Connections[i] = null;
            }
            if (NetworkManager.singleton != null)
            {
                NetworkManager.singleton.OnServerDisconnect(conn);
            }
            else
            {
                DestroyPlayersForConnection(conn);
            }
        }

        public static void Shutdown()
        {
            if (!s_Active)
            {
                return;
            }
            s_Active = false;
            s_LocalClientActive = false;
            foreach (NetworkConnection conn in s_Connections)
            {
                if (conn != null)
                {
                    conn.m_Connected = false;
                    conn.isReady = false;
                }
            }
            s_Connections.Clear();
            s_LocalConnection = null;
            if (!NetworkClient.active)
            {
                ResetObjects();
            }
        }

        // After the host stops: spawned objects are destroyed, scene objects go back to unspawned.
        internal static void ResetObjects()
        {
            foreach (NetworkIdentity uv in new List<NetworkIdentity>(s_Objects.Values))
            {
                if (uv == null)
                {
                    continue;
                }
                bool sceneObject = !uv.sceneId.IsEmpty();
                uv.OnNetworkDestroy();
                uv.ResetState();
                if (!sceneObject)
                {
                    Object.Destroy(uv.gameObject);
                }
            }
            s_Objects.Clear();
        }

        internal static void OnIdentityDestroyed(NetworkIdentity uv)
        {
            NetworkIdentity found;
            if (!uv.netId.IsEmpty() && s_Objects.TryGetValue(uv.netId, out found) && ReferenceEquals(found, uv))
            {
                s_Objects.Remove(uv.netId);
            }
            if (uv.clientAuthorityOwner != null)
            {
                uv.clientAuthorityOwner.clientOwnedObjects.Remove(uv.netId);
            }
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            NetworkIdentity uv;
            if (s_Objects.TryGetValue(netId, out uv) && uv != null)
            {
                return uv.gameObject;
            }
            return null;
        }

        // ---------------- spawning ----------------

        public static void Spawn(GameObject obj)
        {
            if (obj == null)
            {
                Debug.LogError("NetworkServer.Spawn: the object is null.");
                return;
            }
            if (!obj.scene.IsValid())
            {
                Debug.LogError("GameObject " + obj.name + " is a prefab, it can't be spawned. This will cause errors in builds.");
                return;
            }
            if (!s_Active)
            {
                Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
                return;
            }
            NetworkIdentity uv = obj.GetComponent<NetworkIdentity>();
            if (uv == null)
            {
                Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj);
                return;
            }
            if (uv.IsSpawned)
            {
                return;
            }
            // This only assigns the next netId and runs the server-side start; no spawn message
            // goes to any connection. UNet also sends the object to each ready client.
            uv.OnStartServer(s_NextNetId++);
        }

        public static bool SpawnWithClientAuthority(GameObject obj, GameObject player)
        {
            NetworkIdentity uv = player == null ? null : player.GetComponent<NetworkIdentity>();
            if (uv == null || uv.connectionToClient == null)
            {
                Debug.LogError("SpawnWithClientAuthority player object has no NetworkIdentity or no connectionToClient");
                return false;
            }
            return SpawnWithClientAuthority(obj, uv.connectionToClient);
        }

        public static bool SpawnWithClientAuthority(GameObject obj, NetworkConnection conn)
        {
            if (conn == null || !conn.isReady)
            {
                Debug.LogError("SpawnWithClientAuthority NetworkConnection is not ready!");
                return false;
            }
            Spawn(obj);
            NetworkIdentity uv = obj == null ? null : obj.GetComponent<NetworkIdentity>();
            if (uv == null || !uv.isServer)
            {
                return false;
            }
            return uv.AssignClientAuthority(conn);
        }

        // Every NetworkIdentity loaded in the scenes (inactive ones too, prefab assets not) that is not spawned yet,
        // and every scene object spawned before, is activated and spawned, with server authority, as UNet does.
        public static bool SpawnObjects()
        {
            if (!s_Active)
            {
                return true;
            }
            List<NetworkIdentity> sceneObjects = new List<NetworkIdentity>();
            foreach (NetworkIdentity uv in Object.FindObjectsOfType<NetworkIdentity>(true))
            {
                if (!uv.sceneId.IsEmpty() || !uv.IsSpawned)
                {
                    if (uv.sceneId.IsEmpty())
                    {
                        uv.SetSceneId(s_NextSceneId++);
                    }
                    sceneObjects.Add(uv);
                }
            }
            foreach (NetworkIdentity uv in sceneObjects)
            {
                if (uv != null)
                {
                    uv.gameObject.SetActive(true);
                }
            }
            foreach (NetworkIdentity uv in sceneObjects)
            {
                if (uv == null)
                {
                    continue;
                }
                Spawn(uv.gameObject);
                if (uv.clientAuthorityOwner == null)
                {
                    uv.ForceAuthority(true);
                }
            }
            return true;
        }

        public static void Destroy(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }
            NetworkIdentity uv = obj.GetComponent<NetworkIdentity>();
            if (uv != null)
            {
                UnSpawnIdentity(uv);
            }
            // No destroy message goes to the clients here, unlike UNet, which tells every
            // observing client to remove the object.
            Object.Destroy(obj);
        }

        static void UnSpawnIdentity(NetworkIdentity uv)
        {
            if (!uv.netId.IsEmpty())
            {
                s_Objects.Remove(uv.netId);
            }
            if (NetworkClient.active && s_LocalClientActive && uv.isClient)
            {
                uv.OnNetworkDestroy();
            }
            uv.ResetState();
        }

        // ---------------- players ----------------

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            NetworkIdentity uv = player == null ? null : player.GetComponent<NetworkIdentity>();
            if (uv == null)
            {
                Debug.LogError("AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player);
                return false;
            }
            if (conn == null)
            {
                Debug.LogError("AddPlayer: the connection is null.");
                return false;
            }
            PlayerController existing;
            if (conn.GetPlayerController(playerControllerId, out existing) && existing.gameObject != null)
            {
                Debug.LogError("AddPlayer: player object already exists for playerControllerId of " + playerControllerId);
                return false;
            }
            PlayerController pc = new PlayerController(player, playerControllerId);
            conn.SetPlayerController(pc);
            conn.isReady = true;
            uv.SetConnectionToClient(conn, playerControllerId);
            if (conn.isLocalClient)
            {
                uv.SetConnectionToServer(conn);
                ClientScene.InternalAddPlayer(pc);
            }
            Spawn(player);
            if (!uv.IsSpawned)
            {
                return false;
            }
            if (conn.isLocalClient)
            {
                uv.SetLocalPlayer(playerControllerId);
            }
            else
            {
                // The remote client owns its player; the host's copy has no authority over it.
                uv.ForceAuthority(false);
            }
            return true;
        }

        public static void DestroyPlayersForConnection(NetworkConnection conn)
        {
            foreach (PlayerController pc in conn.playerControllers)
            {
                if (pc.IsValid && pc.gameObject != null)
                {
                    Destroy(pc.gameObject);
                }
            }
            conn.playerControllers.Clear();
            foreach (NetworkInstanceId id in new List<NetworkInstanceId>(conn.clientOwnedObjects))
            {
                GameObject owned = FindLocalObject(id);
                if (owned != null)
                {
                    Destroy(owned);
                }
            }
            conn.clientOwnedObjects.Clear();
        }

        internal static void ResetAll()
        {
            s_Active = false;
            s_LocalClientActive = false;
            s_NextNetId = 1;
            s_NextSceneId = 1;
            s_Connections.Clear();
            s_Objects.Clear();
            s_LocalConnection = null;
            dontListen = false;
        }
    }

    // Clears the static network state when Engine.Reset runs (between tests).
    static class NetReset
    {
        static NetReset()
        {
            Engine.OnReset += ResetAll;
        }

        internal static void Ensure() { }

        static void ResetAll()
        {
            NetworkServer.ResetAll();
            NetworkClient.ResetAll();
            ClientScene.ResetAll();
            NetworkManager.singleton = null;
            NetworkManager.ResetStartPositions();
        }
    }
}
