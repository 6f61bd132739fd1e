// Stand-in for SQL Server (no registry serves it for Linux): the TDS side of a small listener that
// speaks enough of the protocol for System.Data.SqlClient and hands every statement on to PostgreSQL.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

/// <summary>Reads client messages and writes server messages as TDS packets.</summary>
sealed class TdsStream
{
    public const int PacketSize = 4096;
    readonly NetworkStream stream;
    public TdsStream(NetworkStream s) { stream = s; }

    /// <summary>One whole client message (all packets up to end-of-message); null when the client left.</summary>
    public (byte type, byte[] data)? ReadMessage()
    {
        var body = new MemoryStream();
        byte type = 0;
        var header = new byte[8];
        while (true)
        {
            if (!ReadExactly(header)) return null;
            type = header[0];
            int length = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
            var part = new byte[length - 8];
            if (!ReadExactly(part)) return null;
            body.Write(part);
            if ((header[1] & 0x01) != 0) return (type, body.ToArray());
        }
    }

    bool ReadExactly(byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = stream.Read(buffer, read, buffer.Length - read);
            if (n <= 0) return false;
            read += n;
        }
        return true;
    }

    public void WriteMessage(byte type, byte[] data)
    {
        int offset = 0;
        byte id = 1;
        do
        {
            int chunk = Math.Min(PacketSize - 8, data.Length - offset);
            bool last = offset + chunk >= data.Length;
            var packet = new byte[chunk + 8];
            packet[0] = type;
            packet[1] = (byte)(last ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
            packet[6] = id++;
            Array.Copy(data, offset, packet, 8, chunk);
            stream.Write(packet);
            offset += chunk;
        } while (offset < data.Length);
        stream.Flush();
    }
}

/// <summary>Builds the token stream of one server reply.</summary>
sealed class TokenWriter
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly MemoryStream buffer = new();
    readonly BinaryWriter w;
    public TokenWriter() { w = new BinaryWriter(buffer, Encoding.Unicode); }
    public byte[] ToArray() => buffer.ToArray();

    void BVarChar(string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
    void UsVarChar(string s) { w.Write((ushort)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    public void EnvChange(byte kind, string newValue, string oldValue)
    {
        var n = Encoding.Unicode.GetBytes(newValue);
        var o = Encoding.Unicode.GetBytes(oldValue);
        w.Write((byte)0xE3);
        w.Write((ushort)(3 + n.Length + o.Length));
        w.Write(kind);
        w.Write((byte)newValue.Length); w.Write(n);
        w.Write((byte)oldValue.Length); w.Write(o);
    }

    public void CollationChange()
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(3 + Collation.Length));
        w.Write((byte)7);
        w.Write((byte)Collation.Length); w.Write(Collation);
        w.Write((byte)0);
    }

    public void LoginAck()
    {
        const string name = "SQL Server";
        w.Write((byte)0xAD);
        w.Write((ushort)(1 + 4 + 1 + name.Length * 2 + 4));
        w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        BVarChar(name);
        w.Write(new byte[] { 11, 0, 0, 0 });
    }

    /// <summary>
    /// Every error is sent with one fixed number unless a caller passes another, and with fixed
    /// state, class and line. No server or procedure name is sent. SQL Server gives each error its
    /// own number and source.
    /// </summary>
    public void Error(string message, int number = 50000)
    {
        var body = new MemoryStream();
        var b = new BinaryWriter(body, Encoding.Unicode);
        b.Write(number); b.Write((byte)1); b.Write((byte)16);
        b.Write((ushort)message.Length); b.Write(Encoding.Unicode.GetBytes(message));
        b.Write((byte)0); b.Write((byte)0);
        b.Write(1);
        w.Write((byte)0xAA);
        w.Write((ushort)body.Length);
        w.Write(body.ToArray());
    }

    public void Done(ushort status, long rows, byte token = 0xFD)
    {
        w.Write(token);
        w.Write(status);
        w.Write((ushort)0xC1);
        w.Write(rows);
    }

    public void ColumnMetadata(IReadOnlyList<Column> columns)
    {
        w.Write((byte)0x81);
        w.Write((ushort)columns.Count);
        foreach (var c in columns)
        {
            w.Write(0); // user type
            // Every column is flagged nullable, whatever the PostgreSQL column allows. SQL Server
            // reports each column's actual nullability.
            w.Write((ushort)0x0009); // nullable, updatable unknown
            // Text and binary columns are always described as max-length NVARCHAR and VARBINARY,
            // and decimals always with precision 38. SQL Server reports the declared length and
            // precision of each column.
            switch (c.Kind)
            {
                case ColumnKind.Int: w.Write((byte)0x26); w.Write((byte)c.Size); break;
                case ColumnKind.Decimal: w.Write((byte)0x6A); w.Write((byte)17); w.Write((byte)38); w.Write((byte)c.Scale); break;
                case ColumnKind.Float: w.Write((byte)0x6D); w.Write((byte)8); break;
                case ColumnKind.DateTime: w.Write((byte)0x6F); w.Write((byte)8); break;
                case ColumnKind.Bit: w.Write((byte)0x68); w.Write((byte)1); break;
                case ColumnKind.Binary: w.Write((byte)0xA5); w.Write((ushort)0xFFFF); break;
                default: w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); break;
            }
            BVarChar(c.Name);
        }
    }

    public void Row(IReadOnlyList<Column> columns, object[] values)
    {
        w.Write((byte)0xD1);
        for (int i = 0; i < columns.Count; i++)
        {
            var c = columns[i];
            var v = values[i];
            if (v == null || v is DBNull)
            {
                if (c.Kind is ColumnKind.Text or ColumnKind.Binary) w.Write(ulong.MaxValue);
                else w.Write((byte)0);
                continue;
            }
            switch (c.Kind)
            {
                case ColumnKind.Int:
                    w.Write((byte)c.Size);
                    if (c.Size == 8) w.Write(Convert.ToInt64(v)); else w.Write(Convert.ToInt32(v));
                    break;
                case ColumnKind.Decimal: WriteDecimal(Convert.ToDecimal(v), c.Scale); break;
                case ColumnKind.Float: w.Write((byte)8); w.Write(Convert.ToDouble(v)); break;
                case ColumnKind.DateTime:
                    var d = (DateTime)v;
                    var baseDate = new DateTime(1900, 1, 1);
                    w.Write((byte)8);
                    w.Write((int)(d.Date - baseDate).TotalDays);
                    w.Write((uint)Math.Round((d - d.Date).TotalMilliseconds * 0.3));
                    break;
                case ColumnKind.Bit: w.Write((byte)1); w.Write((byte)((bool)v ? 1 : 0)); break;
                case ColumnKind.Binary: Plp((byte[])v); break;
                default: Plp(Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture))); break;
            }
        }
    }

    void Plp(byte[] data)
    {
        w.Write((ulong)data.Length);
        if (data.Length > 0) { w.Write(data.Length); w.Write(data); }
        w.Write(0);
    }

    void WriteDecimal(decimal value, int scale)
    {
        value = Math.Round(value, scale);
        var magnitude = System.Numerics.BigInteger.Abs(new System.Numerics.BigInteger(value * Pow10(scale)));
        var bytes = new byte[16];
        magnitude.TryWriteBytes(bytes, out _, isUnsigned: true);
        w.Write((byte)17);
        w.Write((byte)(value < 0 ? 0 : 1));
        w.Write(bytes);
    }

    static decimal Pow10(int n) { decimal r = 1; for (int i = 0; i < n; i++) r *= 10; return r; }
}

enum ColumnKind { Int, Decimal, Float, DateTime, Bit, Binary, Text }

sealed record Column(string Name, ColumnKind Kind, int Size, int Scale);

/// <summary>Reads the values of an incoming message (LOGIN7, SQL batch, RPC).</summary>
sealed class TdsReader
{
    readonly byte[] data;
    public int Position;
    public TdsReader(byte[] d, int position = 0) { data = d; Position = position; }
    public bool AtEnd => Position >= data.Length;
    public byte Byte() => data[Position++];
    public ushort UShort() { var v = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(Position)); Position += 2; return v; }
    public int Int() { var v = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(Position)); Position += 4; return v; }
    public uint UInt() => (uint)Int();
    public long Long() { var v = BinaryPrimitives.ReadInt64LittleEndian(data.AsSpan(Position)); Position += 8; return v; }
    public byte[] Bytes(int n) { var v = data.AsSpan(Position, n).ToArray(); Position += n; return v; }
    public string Unicode(int chars) { var s = Encoding.Unicode.GetString(data, Position, chars * 2); Position += chars * 2; return s; }

    public void SkipAllHeaders()
    {
        int total = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(Position));
        if (total >= 4 && total <= data.Length - Position) Position += total;
    }

    /// <summary>One RPC parameter: its name and its value as .NET object (DBNull for NULL).</summary>
    public (string name, object value) Parameter()
    {
        string name = Unicode(Byte());
        Byte(); // status flags
        byte type = Byte();
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24: // INTN BITN FLTN DATETIMEN MONEYN GUID
            {
                Byte();
                int len = Byte();
                if (len == 0) return (name, DBNull.Value);
                var r = new TdsReader(Bytes(len));
                object v = type switch
                {
                    0x26 => len switch { 1 => (object)(int)r.Byte(), 2 => (int)(short)r.UShort(), 4 => r.Int(), _ => r.Long() },
                    0x68 => r.Byte() != 0,
                    0x6D => len == 4 ? BitConverter.ToSingle(r.Bytes(4)) : BitConverter.ToDouble(r.Bytes(8)),
                    0x6F => len == 4 ? new DateTime(1900, 1, 1).AddDays(r.UShort()).AddMinutes(r.UShort())
                                     : new DateTime(1900, 1, 1).AddDays(r.Int()).AddMilliseconds(Math.Round(r.UInt() / 0.3)),
                    0x6E => len == 4 ? r.Int() / 10000m : (((long)r.Int() << 32) | r.UInt()) / 10000m,
                    _ => new Guid(r.Bytes(16)),
                };
                return (name, v);
            }
            case 0x6A: case 0x6C: // DECIMALN NUMERICN
            {
                Byte(); Byte(); int scale = Byte();
                int len = Byte();
                if (len == 0) return (name, DBNull.Value);
                bool positive = Byte() == 1;
                var magnitude = new System.Numerics.BigInteger(Bytes(len - 1), isUnsigned: true);
                decimal v = (decimal)magnitude;
                for (int i = 0; i < scale; i++) v /= 10;
                return (name, positive ? v : -v);
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD: // (N)VARCHAR (N)CHAR VARBINARY BINARY
            {
                int max = UShort();
                bool unicode = type is 0xE7 or 0xEF;
                bool binary = type is 0xA5 or 0xAD;
                // The five collation bytes are skipped, and non-Unicode text is always decoded as
                // Latin-1 below. SQL Server decodes such text with the code page of the sent
                // collation.
                if (!binary) Bytes(5);
                byte[] raw;
                if (max == 0xFFFF)
                {
                    long total = Long();
                    if (total == -1) return (name, DBNull.Value);
                    var ms = new MemoryStream();
                    for (int chunk = Int(); chunk != 0; chunk = Int()) ms.Write(Bytes(chunk));
                    raw = ms.ToArray();
                }
                else
                {
                    int len = UShort();
                    if (len == 0xFFFF) return (name, DBNull.Value);
                    raw = Bytes(len);
                }
                if (binary) return (name, raw);
                return (name, unicode ? Encoding.Unicode.GetString(raw) : Encoding.Latin1.GetString(raw));
            }
            case 0x63: case 0x23: // NTEXT TEXT
            {
                Int(); Bytes(5);
                int len = Int();
                if (len == -1) return (name, DBNull.Value);
                var raw = Bytes(len);
                return (name, type == 0x63 ? Encoding.Unicode.GetString(raw) : Encoding.Latin1.GetString(raw));
            }
            default:
                // Types not listed above, such as date, time, datetime2 and table-valued
                // parameters, are refused here, though SQL Server accepts them. The exception is
                // raised inside Run, which turns it into an error reply to the client.
                throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
        }
    }
}
