// Stand-in for UnityEngine.Networking (UNet HLAPI): NetworkIdentity (netId, server/client/local-player/authority state, start callbacks).
using System;

namespace UnityEngine.Networking
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        [SerializeField] bool m_ServerOnly;
        [SerializeField] bool m_LocalPlayerAuthority;

        // Run-time state: never copied by Instantiate.
        [NonSerialized] NetworkSceneId m_SceneId;
        [NonSerialized] NetworkInstanceId m_NetId;
        [NonSerialized] bool m_IsServer;
        [NonSerialized] bool m_IsClient;
        [NonSerialized] bool m_HasAuthority;
        [NonSerialized] bool m_IsLocalPlayer;
        [NonSerialized] short m_PlayerId = -1;
        [NonSerialized] NetworkConnection m_ConnectionToServer;
        [NonSerialized] NetworkConnection m_ConnectionToClient;
        [NonSerialized] NetworkConnection m_ClientAuthorityOwner;

        public bool isClient { get { return m_IsClient; } }
        public bool isServer { get { return m_IsServer && NetworkServer.active; } }
        public bool hasAuthority { get { return m_HasAuthority; } }
        public NetworkInstanceId netId { get { return m_NetId; } }
        public NetworkSceneId sceneId { get { return m_SceneId; } }
        public NetworkConnection clientAuthorityOwner { get { return m_ClientAuthorityOwner; } }
        public bool isLocalPlayer { get { return m_IsLocalPlayer; } }
        public short playerControllerId { get { return m_PlayerId; } }
        public NetworkConnection connectionToServer { get { return m_ConnectionToServer; } }
        public NetworkConnection connectionToClient { get { return m_ConnectionToClient; } }

        public bool localPlayerAuthority
        {
            get { return m_LocalPlayerAuthority; }
            set { m_LocalPlayerAuthority = value; }
        }

        internal bool IsSpawned { get { return m_IsServer && !m_NetId.IsEmpty(); } }

        internal void SetSceneId(uint id)
        {
            m_SceneId = new NetworkSceneId(id);
        }

        NetworkBehaviour[] Behaviours
        {
            get { return GetComponents<NetworkBehaviour>(); }
        }

        // ---------------- authority ----------------

        public bool AssignClientAuthority(NetworkConnection conn)
        {
            if (!isServer)
            {
                Debug.LogError("AssignClientAuthority can only be call on the server for spawned objects.");
                return false;
            }
            if (conn == null)
            {
                Debug.LogError("AssignClientAuthority for " + gameObject + " owner cannot be null. Use RemoveClientAuthority() instead.");
                return false;
            }
            if (m_ClientAuthorityOwner != null && m_ClientAuthorityOwner != conn)
            {
                Debug.LogError("AssignClientAuthority for " + gameObject + " already has an owner. Use RemoveClientAuthority() first.");
                return false;
            }
            m_ClientAuthorityOwner = conn;
            conn.clientOwnedObjects.Add(m_NetId);
            // Host mode, one copy: it has authority when the owner is the host's own client.
            ForceAuthority(conn.isLocalClient);
            // Nothing is sent to the owning client here, unlike UNet, which sends that client a
            // message that it now has authority.
            return true;
        }

        public bool RemoveClientAuthority(NetworkConnection conn)
        {
            if (!isServer)
            {
                Debug.LogError("RemoveClientAuthority can only be call on the server for spawned objects.");
                return false;
            }
            if (m_ConnectionToClient != null)
            {
                Debug.LogError("RemoveClientAuthority cannot remove authority for a player object");
                return false;
            }
            if (m_ClientAuthorityOwner == null)
            {
                Debug.LogError("RemoveClientAuthority for " + gameObject + " has no clientAuthority owner.");
                return false;
            }
            if (m_ClientAuthorityOwner != conn)
            {
                Debug.LogError("RemoveClientAuthority for " + gameObject + " has different owner.");
                return false;
            }
            m_ClientAuthorityOwner.clientOwnedObjects.Remove(m_NetId);
            m_ClientAuthorityOwner = null;
            ForceAuthority(true);
            // No message tells the former owner that it lost authority, unlike UNet, which sends
            // one.
            return true;
        }

        internal void ForceAuthority(bool authority)
        {
            if (m_HasAuthority == authority)
            {
                return;
            }
            m_HasAuthority = authority;
            foreach (NetworkBehaviour comp in Behaviours)
            {
                if (authority)
                {
                    NetCallbacks.Run(comp.OnStartAuthority);
                }
                else
                {
                    NetCallbacks.Run(comp.OnStopAuthority);
                }
            }
        }

        // ---------------- spawning (called by NetworkServer) ----------------

        internal void OnStartServer(uint netId)
        {
            if (m_IsServer)
            {
                return;
            }
            m_IsServer = true;
            m_HasAuthority = !m_LocalPlayerAuthority;
            m_NetId = new NetworkInstanceId(netId);
            NetworkServer.objects[m_NetId] = this;
            foreach (NetworkBehaviour comp in Behaviours)
            {
                NetCallbacks.Run(comp.OnStartServer);
            }
            if (NetworkClient.active && NetworkServer.localClientActive)
            {
                OnStartClient();
            }
            if (m_HasAuthority)
            {
                foreach (NetworkBehaviour comp in Behaviours)
                {
                    NetCallbacks.Run(comp.OnStartAuthority);
                }
            }
        }

        internal void OnStartClient()
        {
            m_IsClient = true;
            foreach (NetworkBehaviour comp in Behaviours)
            {
                NetCallbacks.Run(comp.PreStartClient);
                NetCallbacks.Run(comp.OnStartClient);
            }
        }

        internal void SetConnectionToClient(NetworkConnection conn, short playerControllerId)
        {
            m_PlayerId = playerControllerId;
            m_ConnectionToClient = conn;
        }

        internal void SetConnectionToServer(NetworkConnection conn)
        {
            m_ConnectionToServer = conn;
        }

        // The host's own player: isLocalPlayer and hasAuthority, then OnStartLocalPlayer.
        internal void SetLocalPlayer(short localPlayerControllerId)
        {
            m_IsLocalPlayer = true;
            m_PlayerId = localPlayerControllerId;
            bool originAuthority = m_HasAuthority;
            m_HasAuthority = true;
            foreach (NetworkBehaviour comp in Behaviours)
            {
                NetCallbacks.Run(comp.OnStartLocalPlayer);
                if (!originAuthority)
                {
                    NetCallbacks.Run(comp.OnStartAuthority);
                }
            }
        }

        internal void OnNetworkDestroy()
        {
            foreach (NetworkBehaviour comp in Behaviours)
            {
                NetCallbacks.Run(comp.OnNetworkDestroy);
            }
        }

        // Back to the unspawned state (the scene id stays).
        internal void ResetState()
        {
            if (m_ClientAuthorityOwner != null)
            {
                m_ClientAuthorityOwner.clientOwnedObjects.Remove(m_NetId);
            }
            m_NetId = NetworkInstanceId.Zero;
            m_IsServer = false;
            m_IsClient = false;
            m_HasAuthority = false;
            m_IsLocalPlayer = false;
            m_PlayerId = -1;
            m_ConnectionToServer = null;
            m_ConnectionToClient = null;
            m_ClientAuthorityOwner = null;
        }

        // Finds the behaviour the hash was registered for (running the class constructors that register first).
        internal void HandleInvoke(NetworkBehaviour.InvokeType invokeType, int hash, NetworkReader reader)
        {
            NetworkBehaviour[] comps = Behaviours;
            foreach (NetworkBehaviour comp in comps)
            {
                NetworkBehaviour.EnsureClassConstructors(comp.GetType());
            }
            if (!NetworkBehaviour.HasHandler(invokeType, hash))
            {
                Debug.LogError("Found no receiver for incoming " + invokeType + " [" + hash + "] on " + gameObject + ", the server and client should have the same NetworkBehaviour instances [netId=" + netId + "].");
                return;
            }
            foreach (NetworkBehaviour comp in comps)
            {
                if (comp.InvokeHandler(invokeType, hash, reader))
                {
                    return;
                }
            }
            Debug.LogError("Found no behaviour for incoming " + invokeType + " [" + hash + "] on " + gameObject + ", the server and client should have the same NetworkBehaviour instances [netId=" + netId + "].");
        }

        void OnDestroy()
        {
            NetworkServer.OnIdentityDestroyed(this);
        }
    }

    // Runs a network callback of a script; an exception is reported as the loop reports script exceptions, and the others still run.
    static class NetCallbacks
    {
        internal static void Run(Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Engine.ReportException(e);
            }
        }
    }
}
