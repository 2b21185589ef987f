// Stand-in for UnityEngine.Networking (UNet HLAPI): NetworkInstanceId, NetworkSceneId, MessageBase and the stock messages, MsgType, NetworkCRC.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    [System.Serializable]
    public struct NetworkInstanceId
    {
        readonly uint m_Value;

        public NetworkInstanceId(uint value)
        {
            m_Value = value;
        }

        public uint Value { get { return m_Value; } }

        public bool IsEmpty()
        {
            return m_Value == 0;
        }

        public static NetworkInstanceId Invalid = new NetworkInstanceId(uint.MaxValue);
        internal static readonly NetworkInstanceId Zero = new NetworkInstanceId(0);

        public override int GetHashCode() { return (int)m_Value; }
        public override bool Equals(object obj) { return obj is NetworkInstanceId && this == (NetworkInstanceId)obj; }
        public static bool operator ==(NetworkInstanceId c1, NetworkInstanceId c2) { return c1.m_Value == c2.m_Value; }
        public static bool operator !=(NetworkInstanceId c1, NetworkInstanceId c2) { return c1.m_Value != c2.m_Value; }

        // As UNet: just the number.
        public override string ToString() { return m_Value.ToString(); }
    }

    [System.Serializable]
    public struct NetworkSceneId
    {
        readonly uint m_Value;

        public NetworkSceneId(uint value)
        {
            m_Value = value;
        }

        public uint Value { get { return m_Value; } }
        public bool IsEmpty() { return m_Value == 0; }

        public override int GetHashCode() { return (int)m_Value; }
        public override bool Equals(object obj) { return obj is NetworkSceneId && this == (NetworkSceneId)obj; }
        public static bool operator ==(NetworkSceneId c1, NetworkSceneId c2) { return c1.m_Value == c2.m_Value; }
        public static bool operator !=(NetworkSceneId c1, NetworkSceneId c2) { return c1.m_Value != c2.m_Value; }
        public override string ToString() { return m_Value.ToString(); }
    }

    public abstract class MessageBase
    {
        public virtual void Deserialize(NetworkReader reader) { }
        public virtual void Serialize(NetworkWriter writer) { }
    }

    /// <summary>
    /// UNet's MsgType defines many more message ids (ObjectSpawn, Rpc, NotReady, RemovePlayer and
    /// others). Only these seven are declared in this stub, and they carry UNet's values.
    /// </summary>
    public class MsgType
    {
        public const short Owner = 4;
        public const short Command = 5;
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Error = 34;
        public const short Ready = 35;
        public const short AddPlayer = 37;
    }

    // The script CRC table UNet checks on connect; here only a record of the registered behaviours.
    public class NetworkCRC
    {
        static readonly Dictionary<string, int> s_Scripts = new Dictionary<string, int>();

        public Dictionary<string, int> scripts { get { return s_Scripts; } }

        public static void RegisterBehaviour(string name, int channel)
        {
            s_Scripts[name] = channel;
        }
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    // Written as a 4-byte int, so that OnServerAddPlayer's reader.ReadInt32() gives the value back.
    public class IntegerMessage : MessageBase
    {
        public int value;

        public IntegerMessage() { }
        public IntegerMessage(int v) { value = v; }

        public override void Deserialize(NetworkReader reader) { value = reader.ReadInt32(); }
        public override void Serialize(NetworkWriter writer) { writer.Write(value); }
    }
}
