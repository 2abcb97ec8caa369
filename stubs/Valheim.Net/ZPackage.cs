// Stand-in for Valheim's ZPackage (global namespace): a growable binary buffer that RPCs and
// network messages are written into and read back from, in the same order.
using System.IO;
using System.Text;
using UnityEngine;

public class ZPackage
{
    private readonly MemoryStream m_stream = new MemoryStream();
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream, Encoding.UTF8, true);
        m_reader = new BinaryReader(m_stream, Encoding.UTF8, true);
    }

    public ZPackage(byte[] data) : this()
    {
        m_writer.Write(data);
        m_stream.Position = 0;
    }

    public void Write(int data) { m_writer.Write(data); }
    public void Write(long data) { m_writer.Write(data); }
    public void Write(float data) { m_writer.Write(data); }
    public void Write(double data) { m_writer.Write(data); }
    public void Write(bool data) { m_writer.Write(data); }
    /// <summary>
    /// A null string is written as an empty one in this stub, where the game's package would throw
    /// on null.
    /// </summary>
    public void Write(string data) { m_writer.Write(data ?? ""); }

    public void Write(byte[] data)
    {
        m_writer.Write(data.Length);
        m_writer.Write(data);
    }

    public void Write(Vector3 v)
    {
        m_writer.Write(v.x);
        m_writer.Write(v.y);
        m_writer.Write(v.z);
    }

    public void Write(Quaternion q)
    {
        m_writer.Write(q.x);
        m_writer.Write(q.y);
        m_writer.Write(q.z);
        m_writer.Write(q.w);
    }

    public void Write(ZDOID id)
    {
        m_writer.Write(id.UserID);
        m_writer.Write(id.ID);
    }

    public void Write(ZPackage pkg)
    {
        Write(pkg.GetArray());
    }

    public int ReadInt() { return m_reader.ReadInt32(); }
    public long ReadLong() { return m_reader.ReadInt64(); }
    public float ReadSingle() { return m_reader.ReadSingle(); }
    public double ReadDouble() { return m_reader.ReadDouble(); }
    public bool ReadBool() { return m_reader.ReadBoolean(); }
    public string ReadString() { return m_reader.ReadString(); }

    public byte[] ReadByteArray()
    {
        int count = m_reader.ReadInt32();
        return m_reader.ReadBytes(count);
    }

    public Vector3 ReadVector3()
    {
        float x = m_reader.ReadSingle();
        float y = m_reader.ReadSingle();
        float z = m_reader.ReadSingle();
        return new Vector3(x, y, z);
    }

    public Quaternion ReadQuaternion()
    {
        float x = m_reader.ReadSingle();
        float y = m_reader.ReadSingle();
        float z = m_reader.ReadSingle();
        float w = m_reader.ReadSingle();
        return new Quaternion(x, y, z, w);
    }

    public ZDOID ReadZDOID()
    {
        long user = m_reader.ReadInt64();
        uint id = m_reader.ReadUInt32();
        return new ZDOID(user, id);
    }

    public ZPackage ReadPackage()
    {
        return new ZPackage(ReadByteArray());
    }

    public byte[] GetArray()
    {
        m_writer.Flush();
        return m_stream.ToArray();
    }

    public void SetPos(int pos) { m_stream.Position = pos; }
}

/// <summary>Writes RPC arguments into a package and reads them back by their declared type.</summary>
internal static class ZRpcArgs
{
    internal static void Write(ZPackage pkg, object value)
    {
        switch (value)
        {
            case int i: pkg.Write(i); break;
            case long l: pkg.Write(l); break;
            case float f: pkg.Write(f); break;
            case double d: pkg.Write(d); break;
            case bool b: pkg.Write(b); break;
            case string s: pkg.Write(s); break;
            case Vector3 v: pkg.Write(v); break;
            case Quaternion q: pkg.Write(q); break;
            case ZDOID id: pkg.Write(id); break;
            case ZPackage p: pkg.Write(p); break;
            case byte[] bytes: pkg.Write(bytes); break;
            case null: throw new System.ArgumentNullException(nameof(value), "RPC argument is null");
            default: throw new System.NotSupportedException("RPC argument type " + value.GetType().Name + " cannot be sent");
        }
    }

    internal static T Read<T>(ZPackage pkg)
    {
        System.Type t = typeof(T);
        object value;
        if (t == typeof(int)) value = pkg.ReadInt();
        else if (t == typeof(long)) value = pkg.ReadLong();
        else if (t == typeof(float)) value = pkg.ReadSingle();
        else if (t == typeof(double)) value = pkg.ReadDouble();
        else if (t == typeof(bool)) value = pkg.ReadBool();
        else if (t == typeof(string)) value = pkg.ReadString();
        else if (t == typeof(Vector3)) value = pkg.ReadVector3();
        else if (t == typeof(Quaternion)) value = pkg.ReadQuaternion();
        else if (t == typeof(ZDOID)) value = pkg.ReadZDOID();
        else if (t == typeof(ZPackage)) value = pkg.ReadPackage();
        else if (t == typeof(byte[])) value = pkg.ReadByteArray();
        else throw new System.NotSupportedException("RPC parameter type " + t.Name + " cannot be read");
        return (T)value;
    }

    /// <summary>A stable (process-independent) string hash, as the game uses for RPC and prefab names.</summary>
    internal static int StableHash(string text)
    {
        unchecked
        {
            int hash1 = 5381;
            int hash2 = hash1;
            for (int i = 0; i < text.Length && text[i] != '\0'; i += 2)
            {
                hash1 = ((hash1 << 5) + hash1) ^ text[i];
                if (i == text.Length - 1 || text[i + 1] == '\0') break;
                hash2 = ((hash2 << 5) + hash2) ^ text[i + 1];
            }
            return hash1 + hash2 * 1566083941;
        }
    }
}
