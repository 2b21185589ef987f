// Stand-in for UnityEngine.Networking (UNet HLAPI): NetworkClient and ClientScene (the host's local client; players added through the server in the same process).
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        static bool s_IsActive;
        static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();

        NetworkConnection m_Connection;
        int m_Rtt;

        public string serverIp = "";
        public int serverPort;

        static NetworkClient()
        {
            NetReset.Ensure();
        }

        public NetworkClient()
        {
            s_Clients.Add(this);
        }

        internal NetworkClient(NetworkConnection conn) : this()
        {
            m_Connection = conn;
        }

        public static bool active { get { return s_IsActive; } }

        public NetworkConnection connection { get { return m_Connection; } }
        public bool isConnected { get { return m_Connection != null && m_Connection.isConnected; } }

        // Round-trip time in milliseconds: 0 for the host's own client unless set.
        public int GetRTT()
        {
            return m_Rtt;
        }

        internal static void SetActive(bool state)
        {
            s_IsActive = state;
        }

        // There is no remote server in this process: the client stays unconnected.
        public void Connect(string serverIp, int serverPort)
        {
            this.serverIp = serverIp;
            this.serverPort = serverPort;
            SetActive(true);
        }

        public virtual void Disconnect()
        {
            // Only the connection's flags change: unlike UNet's Disconnect, ClientScene keeps its
            // ready connection and local players, and the connection stays attached to this
            // client.
            if (m_Connection != null)
            {
                m_Connection.m_Connected = false;
                m_Connection.isReady = false;
            }
        }

        public void Shutdown()
        {
            s_Clients.Remove(this);
            if (s_Clients.Count == 0)
            {
                SetActive(false);
            }
        }

        internal static void ResetAll()
        {
            s_Clients.Clear();
            s_IsActive = false;
        }
    }

    public class ClientScene
    {
        static readonly List<PlayerController> s_LocalPlayers = new List<PlayerController>();
        static NetworkConnection s_ReadyConnection;
        static bool s_IsReady;

        static ClientScene()
        {
            NetReset.Ensure();
        }

        public static List<PlayerController> localPlayers { get { return s_LocalPlayers; } }
        public static bool ready { get { return s_IsReady; } }
        public static NetworkConnection readyConnection { get { return s_ReadyConnection; } }

        // Host mode: the client's objects are the server's.
        public static Dictionary<NetworkInstanceId, NetworkIdentity> objects { get { return NetworkServer.objects; } }

        public static bool Ready(NetworkConnection conn)
        {
            if (s_IsReady)
            {
                Debug.LogError("A connection has already been set as ready. There can only be one.");
                return false;
            }
            if (conn == null)
            {
                Debug.LogError("Ready() called with invalid connection object: conn=null");
                return false;
            }
            s_ReadyConnection = conn;
            s_IsReady = true;
            conn.isReady = true;
            return true;
        }

        public static bool AddPlayer(short playerControllerId)
        {
            return AddPlayer(null, playerControllerId, null);
        }

        public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId)
        {
            return AddPlayer(readyConn, playerControllerId, null);
        }

        // Reaches the server in the same process: NetworkManager.OnServerAddPlayer(conn, id, reader over extraMessage or null).
        public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId, MessageBase extraMessage)
        {
            if (playerControllerId < 0)
            {
                Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " is negative");
                return false;
            }
            if (playerControllerId > PlayerController.MaxPlayersPerClient)
            {
                Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " is too high, max is " + PlayerController.MaxPlayersPerClient);
                return false;
            }
            if (readyConn != null)
            {
                s_IsReady = true;
                s_ReadyConnection = readyConn;
                readyConn.isReady = true;
            }
            if (!s_IsReady || s_ReadyConnection == null)
            {
                Debug.LogError("Must call AddPlayer() with a connection the first time to become ready.");
                return false;
            }
            foreach (PlayerController pc in s_LocalPlayers)
            {
                if (pc.IsValid && pc.playerControllerId == playerControllerId && pc.gameObject != null)
                {
                    Debug.LogWarning("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " already in use.");
                    return false;
                }
            }
            NetworkReader reader = null;
            if (extraMessage != null)
            {
                NetworkWriter writer = new NetworkWriter();
                extraMessage.Serialize(writer);
                reader = new NetworkReader(writer.ToArray());
            }
            // With no active server or no NetworkManager in this process, nothing receives the
            // request, yet true is still returned; UNet sends an AddPlayer message to the server
            // rather than calling it directly.
            if (NetworkServer.active && NetworkManager.singleton != null)
            {
                NetworkManager.singleton.OnServerAddPlayer(s_ReadyConnection, playerControllerId, reader);
            }
            return true;
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            return NetworkServer.FindLocalObject(netId);
        }

        internal static void InternalAddPlayer(PlayerController pc)
        {
            s_LocalPlayers.RemoveAll(p => p.playerControllerId == pc.playerControllerId);
            s_LocalPlayers.Add(pc);
        }

        public static void DestroyAllClientObjects()
        {
            NetworkServer.ResetObjects();
            s_LocalPlayers.Clear();
        }

        internal static void HandleClientDisconnect()
        {
            s_IsReady = false;
            s_ReadyConnection = null;
            s_LocalPlayers.Clear();
        }

        internal static void ResetAll()
        {
            s_LocalPlayers.Clear();
            s_ReadyConnection = null;
            s_IsReady = false;
        }
    }
}
