// Stand-in for UnityEngine.Networking (UNet HLAPI): NetworkBehaviour (weaver plumbing: command/rpc delegates, SyncVar dirty bits) and NetworkTransform.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Networking
{
    [RequireComponent(typeof(NetworkIdentity))]
    public class NetworkBehaviour : MonoBehaviour
    {
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

        internal enum InvokeType { Command, ClientRpc }

        sealed class Invoker
        {
            public InvokeType invokeType;
            public Type invokeClass;
            public CmdDelegate invokeFunction;
        }

        // Filled by the static constructors of the (decompiled, post-weaver) subclasses; keyed by the method hash.
        static readonly Dictionary<int, Invoker> s_CmdHandlerDelegates = new Dictionary<int, Invoker>();
        static readonly HashSet<Type> s_ClassesInitialised = new HashSet<Type>();

        [NonSerialized] uint m_SyncVarDirtyBits;
        [NonSerialized] float m_LastSendTime;
        [NonSerialized] bool m_SyncVarGuard;
        [NonSerialized] NetworkIdentity m_MyView;

        NetworkIdentity myView
        {
            get
            {
                if (m_MyView == null)
                {
                    m_MyView = GetComponent<NetworkIdentity>();
                }
                return m_MyView;
            }
        }

        public bool localPlayerAuthority { get { NetworkIdentity v = myView; return v != null && v.localPlayerAuthority; } }
        public bool isServer { get { NetworkIdentity v = myView; return v != null && v.isServer; } }
        public bool isClient { get { NetworkIdentity v = myView; return v != null && v.isClient; } }
        public bool isLocalPlayer { get { NetworkIdentity v = myView; return v != null && v.isLocalPlayer; } }
        public bool hasAuthority { get { NetworkIdentity v = myView; return v != null && v.hasAuthority; } }
        public NetworkInstanceId netId { get { NetworkIdentity v = myView; return v == null ? NetworkInstanceId.Zero : v.netId; } }
        public NetworkConnection connectionToServer { get { NetworkIdentity v = myView; return v == null ? null : v.connectionToServer; } }
        public NetworkConnection connectionToClient { get { NetworkIdentity v = myView; return v == null ? null : v.connectionToClient; } }
        public short playerControllerId { get { NetworkIdentity v = myView; return v == null ? (short)-1 : v.playerControllerId; } }

        protected uint syncVarDirtyBits { get { return m_SyncVarDirtyBits; } }

        protected bool syncVarHookGuard
        {
            get { return m_SyncVarGuard; }
            set { m_SyncVarGuard = value; }
        }

        // ---------------- sending (the CallCmd*/CallRpc* code writes the message, these deliver it) ----------------

        protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
        {
            if (!isLocalPlayer && !hasAuthority)
            {
                Debug.LogWarning("Trying to send command for object without authority.");
                return;
            }
            if (!NetworkClient.active || ClientScene.readyConnection == null)
            {
                Debug.LogError("Send command attempted with no client running [client=" + connectionToServer + "].");
                return;
            }
            // channelId and cmdName are ignored: the finished bytes never reach a transport and go
            // straight to Deliver in this process, where UNet sends them through
            // ClientScene.readyConnection.
            writer.FinishMessage();
            if (!NetworkServer.active)
            {
                // A client without a server in this process: nobody receives it.
                return;
            }
            Deliver(writer.ToArray(), InvokeType.Command, myView);
        }

        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
        {
            if (!isServer)
            {
                Debug.LogWarning("ClientRpc call on un-spawned object");
                return;
            }
            writer.FinishMessage();
            // A server with no client in this process sends the ClientRpc nowhere, and channelId
            // is ignored; UNet sends it to every ready observer of the object.
            if (NetworkClient.active)
            {
                // Host mode: the host's local client holds the only copy.
                ToLocalClient(writer.ToArray(), myView);
            }
        }

        protected void SendTargetRPCInternal(NetworkConnection conn, NetworkWriter writer, int channelId, string rpcName)
        {
            if (!isServer)
            {
                Debug.LogWarning("TargetRpc call on un-spawned object");
                return;
            }
            writer.FinishMessage();
            // Only the host's own client runs here; a remote connection's client is not simulated.
            if (conn != null && conn.isLocalClient && NetworkClient.active)
            {
                ToLocalClient(writer.ToArray(), myView);
            }
        }

        // The host's local client reads what the server sent it in its own update, after the scripts' Update (or at once
        // outside a frame), as UNet's local client does: the caller's code goes on before the ClientRpc runs.
        static readonly Queue<KeyValuePair<byte[], NetworkIdentity>> s_ToLocalClient = new Queue<KeyValuePair<byte[], NetworkIdentity>>();
        static bool s_LocalClientHooked;

        static void ToLocalClient(byte[] bytes, NetworkIdentity sender)
        {
            if (!Engine.InFrame)
            {
                Deliver(bytes, InvokeType.ClientRpc, sender);
                return;
            }
            if (!s_LocalClientHooked)
            {
                s_LocalClientHooked = true;
                Engine.AfterUpdate += dt => UpdateLocalClient();
                Engine.OnReset += () => s_ToLocalClient.Clear();
            }
            s_ToLocalClient.Enqueue(new KeyValuePair<byte[], NetworkIdentity>(bytes, sender));
        }

        static void UpdateLocalClient()
        {
            while (s_ToLocalClient.Count > 0)
            {
                KeyValuePair<byte[], NetworkIdentity> message = s_ToLocalClient.Dequeue();
                if (NetworkClient.active)
                {
                    Deliver(message.Key, InvokeType.ClientRpc, message.Value);
                }
            }
        }

        // Reads the header the writer wrote (size, message type, packed hash, netId) and hands the rest of the
        // reader to the delegate registered for that hash, on the NetworkBehaviour of the object with that netId.
        internal static void Deliver(byte[] bytes, InvokeType invokeType, NetworkIdentity sender)
        {
            NetworkReader reader = new NetworkReader(bytes);
            reader.ReadUInt16();
            reader.ReadInt16();
            int hash = (int)reader.ReadPackedUInt32();
            NetworkInstanceId id = reader.ReadNetworkId();
            NetworkIdentity target;
            if (!NetworkServer.objects.TryGetValue(id, out target) || target == null)
            {
                target = sender != null && sender.netId == id ? sender : null;
            }
            if (target == null)
            {
                Debug.LogWarning("Did not find target for " + invokeType + " message for " + id);
                return;
            }
            target.HandleInvoke(invokeType, hash, reader);
        }

        internal static void EnsureClassConstructors(Type type)
        {
            for (Type t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
            {
                if (s_ClassesInitialised.Add(t))
                {
                    RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                }
            }
        }

        internal bool InvokeHandler(InvokeType invokeType, int hash, NetworkReader reader)
        {
            Invoker inv;
            if (!s_CmdHandlerDelegates.TryGetValue(hash, out inv) || inv.invokeType != invokeType)
            {
                return false;
            }
            if (GetType() != inv.invokeClass && !GetType().IsSubclassOf(inv.invokeClass))
            {
                return false;
            }
            // Delivered outside the caller's code in UNet: an exception is reported, not thrown back at the sender.
            try
            {
                inv.invokeFunction(this, reader);
            }
            catch (Exception e)
            {
                Engine.ReportException(e);
            }
            return true;
        }

        internal static bool HasHandler(InvokeType invokeType, int hash)
        {
            Invoker inv;
            return s_CmdHandlerDelegates.TryGetValue(hash, out inv) && inv.invokeType == invokeType;
        }

        protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
        {
            Register(InvokeType.Command, invokeClass, cmdHash, func);
        }

        protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
        {
            Register(InvokeType.ClientRpc, invokeClass, cmdHash, func);
        }

        static void Register(InvokeType invokeType, Type invokeClass, int cmdHash, CmdDelegate func)
        {
            if (s_CmdHandlerDelegates.ContainsKey(cmdHash))
            {
                return;
            }
            s_CmdHandlerDelegates[cmdHash] = new Invoker { invokeType = invokeType, invokeClass = invokeClass, invokeFunction = func };
        }

        // ---------------- SyncVars ----------------

        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            if (!EqualityComparer<T>.Default.Equals(value, fieldValue))
            {
                SetDirtyBit(dirtyBit);
                fieldValue = value;
            }
        }

        public void SetDirtyBit(uint dirtyBit)
        {
            // Bits only accumulate: this class has no step that sends dirty SyncVars or clears the
            // bits, while UNet's server sends them each send interval and then clears them.
            m_SyncVarDirtyBits |= dirtyBit;
        }

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            if (!initialState)
            {
                writer.WritePackedUInt32(0);
            }
            return false;
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (!initialState)
            {
                reader.ReadPackedUInt32();
            }
        }

        // ---------------- callbacks ----------------

        public virtual void PreStartClient() { }
        public virtual void OnNetworkDestroy() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnStopAuthority() { }
        public virtual float GetNetworkSendInterval() { return 0.1f; }
    }

    // Syncs a transform over the network in UNet; here a plain component the scripts enable and disable.
    public class NetworkTransform : NetworkBehaviour
    {
        public float sendInterval = 0.1f;

        public override float GetNetworkSendInterval() { return sendInterval; }
    }
}
