// Stand-in for UnityEngine.Networking (UNet HLAPI): NetworkWriter and NetworkReader, UNet's byte layout (little-endian, packed uints, UTF-8 strings).
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        const int k_MaxStringLength = 1024 * 32;
        static readonly UTF8Encoding s_Encoding = new UTF8Encoding();

        byte[] m_Buffer;
        int m_Pos;

        public NetworkWriter()
        {
            m_Buffer = new byte[64];
        }

        public NetworkWriter(byte[] buffer)
        {
            m_Buffer = buffer ?? new byte[64];
        }

        public short Position { get { return (short)m_Pos; } }

        public byte[] ToArray()
        {
            byte[] copy = new byte[m_Pos];
            Array.Copy(m_Buffer, copy, m_Pos);
            return copy;
        }

        internal int Length { get { return m_Pos; } }

        public void SeekZero()
        {
            m_Pos = 0;
        }

        public void FinishMessage()
        {
            int size = Math.Max(0, m_Pos - 4);
            if (m_Pos < 2)
            {
                return;
            }
            m_Buffer[0] = (byte)(size & 0xff);
            m_Buffer[1] = (byte)((size >> 8) & 0xff);
        }

        void Grow(int count)
        {
            int need = m_Pos + count;
            if (need <= m_Buffer.Length)
            {
                return;
            }
            int len = Math.Max(m_Buffer.Length * 2, need);
            Array.Resize(ref m_Buffer, len);
        }

        public void Write(byte value)
        {
            Grow(1);
            m_Buffer[m_Pos++] = value;
        }

        void WriteLittle(ulong value, int bytes)
        {
            Grow(bytes);
            for (int i = 0; i < bytes; i++)
            {
                m_Buffer[m_Pos++] = (byte)((value >> (8 * i)) & 0xff);
            }
        }

        public void Write(sbyte value) { Write((byte)value); }
        public void Write(char value) { Write((byte)value); }
        public void Write(bool value) { Write((byte)(value ? 1 : 0)); }
        public void Write(short value) { WriteLittle((ushort)value, 2); }
        public void Write(ushort value) { WriteLittle(value, 2); }
        public void Write(int value) { WriteLittle((uint)value, 4); }
        public void Write(uint value) { WriteLittle(value, 4); }
        public void Write(long value) { WriteLittle((ulong)value, 8); }
        public void Write(ulong value) { WriteLittle(value, 8); }

        public void Write(float value)
        {
            WriteLittle((uint)BitConverter.SingleToInt32Bits(value), 4);
        }

        public void Write(double value)
        {
            WriteLittle((ulong)BitConverter.DoubleToInt64Bits(value), 8);
        }

        public void Write(decimal value)
        {
            int[] bits = decimal.GetBits(value);
            foreach (int b in bits)
            {
                Write(b);
            }
        }

        // UNet: a ushort byte count then the UTF-8 bytes; null is written as an empty string.
        public void Write(string value)
        {
            if (value == null)
            {
                Write((ushort)0);
                return;
            }
            byte[] bytes = s_Encoding.GetBytes(value);
            if (bytes.Length >= k_MaxStringLength)
            {
                throw new IndexOutOfRangeException("Serialize(string) too long: " + value.Length);
            }
            Write((ushort)bytes.Length);
            Write(bytes, bytes.Length);
        }

        public void Write(byte[] buffer, int count)
        {
            Write(buffer, 0, count);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            Grow(count);
            Array.Copy(buffer, offset, m_Buffer, m_Pos, count);
            m_Pos += count;
        }

        // UNet's packed encoding: 1 byte up to 240, 2 up to 2287, 3 up to 67823, 4 up to 2^24-1, else 5.
        public void WritePackedUInt32(uint value)
        {
            if (value <= 240)
            {
                Write((byte)value);
                return;
            }
            if (value <= 2287)
            {
                Write((byte)((value - 240) / 256 + 241));
                Write((byte)((value - 240) % 256));
                return;
            }
            if (value <= 67823)
            {
                Write((byte)249);
                Write((byte)((value - 2288) / 256));
                Write((byte)((value - 2288) % 256));
                return;
            }
            if (value <= 16777215)
            {
                Write((byte)250);
                Write((byte)(value & 0xFF));
                Write((byte)((value >> 8) & 0xFF));
                Write((byte)((value >> 16) & 0xFF));
                return;
            }
            Write((byte)251);
            Write((byte)(value & 0xFF));
            Write((byte)((value >> 8) & 0xFF));
            Write((byte)((value >> 16) & 0xFF));
            Write((byte)((value >> 24) & 0xFF));
        }

        public void Write(Vector2 value) { Write(value.x); Write(value.y); }
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        public void Write(Vector4 value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
        public void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
        public void Write(Color value) { Write(value.r); Write(value.g); Write(value.b); Write(value.a); }

        public void Write(NetworkInstanceId value) { WritePackedUInt32(value.Value); }
        public void Write(NetworkSceneId value) { WritePackedUInt32(value.Value); }

        public void Write(NetworkIdentity value)
        {
            if (value == null)
            {
                WritePackedUInt32(0);
                return;
            }
            Write(value.netId);
        }

        public void Write(Transform value)
        {
            Write(value == null ? null : value.gameObject);
        }

        // By the netId of its NetworkIdentity, 0 for null or an object without one.
        public void Write(GameObject value)
        {
            if (value == null)
            {
                WritePackedUInt32(0);
                return;
            }
            NetworkIdentity uv = value.GetComponent<NetworkIdentity>();
            if (uv != null)
            {
                Write(uv.netId);
            }
            else
            {
                Debug.LogWarning("NetworkWriter " + value + " has no NetworkIdentity");
                WritePackedUInt32(0);
            }
        }

        public void Write(MessageBase msg)
        {
            msg.Serialize(this);
        }
    }

    /// <summary>
    /// UNet's NetworkReader has a read for each of NetworkWriter's writes. This stub lacks several
    /// of them, among them ReadUInt32, ReadInt64, ReadDouble, ReadDecimal, ReadVector2,
    /// ReadQuaternion, ReadColor, ReadSceneId and ReadTransform. Those values can be written here
    /// but no method reads them back.
    /// </summary>
    public class NetworkReader
    {
        const int k_MaxStringLength = 1024 * 32;
        static readonly UTF8Encoding s_Encoding = new UTF8Encoding();

        readonly byte[] m_Buffer;
        int m_Pos;

        public NetworkReader()
        {
            m_Buffer = new byte[0];
        }

        public NetworkReader(NetworkWriter writer)
        {
            m_Buffer = writer.ToArray();
        }

        public NetworkReader(byte[] buffer)
        {
            m_Buffer = buffer ?? new byte[0];
        }

        public uint Position { get { return (uint)m_Pos; } }
        public int Length { get { return m_Buffer.Length; } }

        public void SeekZero()
        {
            m_Pos = 0;
        }

        public byte ReadByte()
        {
            if (m_Pos >= m_Buffer.Length)
            {
                throw new IndexOutOfRangeException("NetworkReader:ReadByte out of range:" + ToString());
            }
            return m_Buffer[m_Pos++];
        }

        ulong ReadLittle(int bytes)
        {
            if (m_Pos + bytes > m_Buffer.Length)
            {
                throw new IndexOutOfRangeException("NetworkReader:Read out of range:" + ToString());
            }
            ulong value = 0;
            for (int i = 0; i < bytes; i++)
            {
                value |= (ulong)m_Buffer[m_Pos++] << (8 * i);
            }
            return value;
        }
        public bool ReadBoolean() { return ReadByte() == 1; }
        public short ReadInt16() { return (short)ReadLittle(2); }
        public ushort ReadUInt16() { return (ushort)ReadLittle(2); }
        public int ReadInt32() { return (int)ReadLittle(4); }
        public float ReadSingle() { return BitConverter.Int32BitsToSingle((int)ReadLittle(4)); }

        public string ReadString()
        {
            ushort numBytes = ReadUInt16();
            if (numBytes == 0)
            {
                return "";
            }
            if (numBytes >= k_MaxStringLength)
            {
                throw new IndexOutOfRangeException("ReadString() too long: " + numBytes);
            }
            byte[] bytes = ReadBytes(numBytes);
            return s_Encoding.GetString(bytes);
        }

        public byte[] ReadBytes(int count)
        {
            if (count < 0 || m_Pos + count > m_Buffer.Length)
            {
                throw new IndexOutOfRangeException("NetworkReader:ReadBytes out of range: (" + count + ") " + ToString());
            }
            byte[] value = new byte[count];
            Array.Copy(m_Buffer, m_Pos, value, 0, count);
            m_Pos += count;
            return value;
        }

        public uint ReadPackedUInt32()
        {
            byte a0 = ReadByte();
            if (a0 < 241)
            {
                return a0;
            }
            byte a1 = ReadByte();
            if (a0 <= 248)
            {
                return (uint)(240 + 256 * (a0 - 241) + a1);
            }
            byte a2 = ReadByte();
            if (a0 == 249)
            {
                return (uint)(2288 + 256 * a1 + a2);
            }
            byte a3 = ReadByte();
            if (a0 == 250)
            {
                return a1 + ((uint)a2 << 8) + ((uint)a3 << 16);
            }
            byte a4 = ReadByte();
            if (a0 >= 251)
            {
                return a1 + ((uint)a2 << 8) + ((uint)a3 << 16) + ((uint)a4 << 24);
            }
            throw new IndexOutOfRangeException("ReadPackedUInt32() failure: " + a0);
        }
        public Vector3 ReadVector3() { return new Vector3(ReadSingle(), ReadSingle(), ReadSingle()); }

        public NetworkInstanceId ReadNetworkId() { return new NetworkInstanceId(ReadPackedUInt32()); }

        // Looks the netId up among the spawned objects (host mode: the host's copy is the only copy).
        public GameObject ReadGameObject()
        {
            NetworkInstanceId netId = ReadNetworkId();
            if (netId.IsEmpty())
            {
                return null;
            }
            // Unlike UNet, which calls ClientScene.FindLocalObject when no server is active, this
            // stub always looks the netId up through NetworkServer.
            GameObject go = NetworkServer.FindLocalObject(netId);
            if (go == null)
            {
                Debug.LogWarning("ReadGameObject netId:" + netId + "go: null");
            }
            return go;
        }

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            TMsg msg = new TMsg();
            msg.Deserialize(this);
            return msg;
        }

        public override string ToString()
        {
            return "NetBuf sz:" + m_Buffer.Length + " pos:" + m_Pos;
        }
    }
}
