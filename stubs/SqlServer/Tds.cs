// This is a stand-in for SQL Server, written for this library's tests and example.
// It is NOT a real SQL Server: a small TDS 7.4 listener whose T-SQL runs on an in-memory SQLite database.
// This file: the listener, TDS packets, login, RPC / transaction-manager requests, types and token writing.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

static class Program
{
    static int Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
        Engine.Init();
        var l = new TcpListener(IPAddress.Loopback, port);
        l.Start();
        Console.Out.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port);
        Console.Out.Flush();
        while (true)
        {
            var c = l.AcceptTcpClient();
            new Thread(() => new Conn(c).Run()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>A client connection: reads TDS messages, answers them.</summary>
class Conn
{
    static int spids = 50;
    readonly TcpClient c; readonly NetworkStream ns; int packetSize = 4096; readonly int spid = Interlocked.Increment(ref spids);
    Session s;
    public Conn(TcpClient c) { this.c = c; ns = c.GetStream(); c.NoDelay = true; }

    public void Run()
    {
        try
        {
            while (true)
            {
                int type, status; byte[] data = ReadMessage(out type, out status);
                if (data == null) break;
                if ((status & 0x18) != 0) s?.Reset();
                var o = new Tds();
                switch (type)
                {
                    case 0x12: Send(0x04, PreLogin()); continue;
                    case 0x10: Login(data, o); break;
                    case 0x01: s.Batch(data, o); break;
                    case 0x03: s.Rpc(data, o); break;
                    case 0x0E: s.TransMgr(data, o); break;
                    case 0x06: o.Done(0xFD, 0x20, 0, 0); break;
                    default: o.Error(0xAA, 50000, "Unsupported TDS packet type " + type, 20); o.Done(0xFD, 2, 0, 0); break;
                }
                Send(0x04, o.ToArray());
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally { s?.Dispose(); c.Close(); }
    }

    byte[] ReadMessage(out int type, out int status)
    {
        var ms = new MemoryStream(); type = -1; status = 0; var h = new byte[8];
        while (true)
        {
            if (!ReadFull(h, 8)) return null;
            if (type < 0) { type = h[0]; status = h[1]; }
            int len = (h[2] << 8) | h[3];
            var p = new byte[len - 8];
            if (!ReadFull(p, p.Length)) return null;
            ms.Write(p);
            if ((h[1] & 1) != 0) return ms.ToArray();
        }
    }

    bool ReadFull(byte[] b, int n)
    {
        int o = 0;
        while (o < n) { int r = ns.Read(b, o, n - o); if (r <= 0) return false; o += r; }
        return true;
    }

    void Send(byte type, byte[] data)
    {
        int max = packetSize - 8, off = 0; byte id = 1;
        do
        {
            int n = Math.Min(max, data.Length - off);
            var p = new byte[n + 8];
            p[0] = type; p[1] = (byte)(off + n >= data.Length ? 1 : 0);
            p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[4] = (byte)(spid >> 8); p[5] = (byte)spid; p[6] = id++;
            Buffer.BlockCopy(data, off, p, 8, n);
            ns.Write(p); off += n;
        } while (off < data.Length);
    }

    /// <summary>
    /// The stub answers encryption as not supported, so no TLS handshake follows and the login
    /// travels in clear; SQL Server offers encryption and encrypts at least the login packet.
    /// </summary>
    static byte[] PreLogin()
    {
        // VERSION(6) ENCRYPTION(1)=NOT_SUP INSTOPT(1) THREADID(0) MARS(1), terminator
        var opts = new (byte tok, byte[] val)[] {
            (0, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[0]), (4, new byte[] { 0 }) };
        var ms = new MemoryStream(); int off = opts.Length * 5 + 1;
        foreach (var (tok, val) in opts) { ms.WriteByte(tok); ms.WriteByte((byte)(off >> 8)); ms.WriteByte((byte)off); ms.WriteByte(0); ms.WriteByte((byte)val.Length); off += val.Length; }
        ms.WriteByte(0xFF);
        foreach (var (_, val) in opts) ms.Write(val);
        return ms.ToArray();
    }

    /// <summary>
    /// Any user name and password are accepted without checking, and a session is always created;
    /// SQL Server verifies the credentials and refuses a failed login with error 18456. The
    /// client's requested TDS version is also ignored here, and the ack always claims 7.4.
    /// </summary>
    void Login(byte[] d, Tds o)
    {
        int ps = BitConverter.ToInt32(d, 8);
        string Str(int at) { int off = BitConverter.ToUInt16(d, at), n = BitConverter.ToUInt16(d, at + 2); return Encoding.Unicode.GetString(d, off, n * 2); }
        string db = Str(68); if (db == "") db = "tdo";
        s = new Session(spid);
        o.Env(1, db, "master");
        o.Env(2, "us_english", "");
        // The collation change is sent with an empty new value, whereas SQL Server sends the five
        // collation bytes of the database's collation in this token.
        o.EnvBytes(7, TType.Coll, new byte[0]);
        o.Info(0xAB, 5701, "Changed database context to '" + db + "'.");
        // LOGINACK: interface 1, TDS 7.4, "Microsoft SQL Server", version 15.0.2000
        var w = new Tds(); w.W.Write((byte)1); w.W.Write(new byte[] { 0x74, 0, 0, 4 }); w.BVar("Microsoft SQL Server"); w.W.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        var ack = w.ToArray(); o.W.Write((byte)0xAD); o.W.Write((ushort)ack.Length); o.W.Write(ack);
        if (ps >= 512 && ps <= 32767) { o.Env(4, ps.ToString(), packetSize.ToString()); }
        o.Done(0xFD, 0, 0, 0);
        if (ps >= 512 && ps <= 32767) packetSize = ps;
    }
}

/// <summary>Token stream writer.</summary>
class Tds
{
    readonly MemoryStream ms = new MemoryStream();
    public readonly BinaryWriter W;
    public Tds() { W = new BinaryWriter(ms, Encoding.Unicode); }
    public byte[] ToArray() { W.Flush(); return ms.ToArray(); }
    public void BVar(string s) { s ??= ""; W.Write((byte)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }
    public void USVar(string s) { s ??= ""; W.Write((ushort)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }
    public void Env(byte type, string nv, string ov)
    {
        var a = Encoding.Unicode.GetBytes(nv); var b = Encoding.Unicode.GetBytes(ov);
        W.Write((byte)0xE3); W.Write((ushort)(3 + a.Length + b.Length)); W.Write(type);
        W.Write((byte)nv.Length); W.Write(a); W.Write((byte)ov.Length); W.Write(b);
    }
    public void EnvBytes(byte type, byte[] nv, byte[] ov)
    {
        W.Write((byte)0xE3); W.Write((ushort)(3 + nv.Length + ov.Length)); W.Write(type);
        W.Write((byte)nv.Length); W.Write(nv); W.Write((byte)ov.Length); W.Write(ov);
    }
    public void Done(byte tok, int status, int cmd, long count) { W.Write(tok); W.Write((ushort)status); W.Write((ushort)cmd); W.Write(count); }
    public void Info(byte tok, int number, string msg, byte cls = 0, string proc = "", int line = 1)
    {
        if (msg.Length > 4000) msg = msg.Substring(0, 4000);
        int len = 4 + 1 + 1 + 2 + msg.Length * 2 + 1 + 2 * "TDOSTANDIN".Length + 1 + proc.Length * 2 + 4;
        W.Write(tok); W.Write((ushort)len); W.Write(number); W.Write((byte)1); W.Write(cls);
        USVar(msg); BVar("TDOSTANDIN"); BVar(proc); W.Write(line);
    }
    public void Error(byte tok, int number, string msg, byte cls = 16, string proc = "") => Info(tok, number, msg, cls, proc);
    public void ReturnStatus(int v) { W.Write((byte)0x79); W.Write(v); }
    public void ReturnValue(int ordinal, string name, TType t, object v)
    {
        W.Write((byte)0xAC); W.Write((ushort)ordinal); BVar(name); W.Write((byte)1); W.Write(0); W.Write((ushort)1);
        t.WriteInfo(W); t.WriteVal(W, v);
    }
}

/// <summary>A TDS type: type byte, max length (-1 = max, PLP), precision, scale.</summary>
class TType
{
    public byte Id; public int Len; public byte Prec, Scale;
    /// <summary>The fixed-length type byte sent instead of Id for a NOT NULL column (SqlClient reads such columns without a length), or 0.</summary>
    public byte FixedId;

    /// <summary>This type as a NOT NULL result column: ints, bit, float, money and datetime go as their fixed-length types.</summary>
    public TType NotNull()
    {
        byte f = Id == 0x26 ? (Len == 1 ? (byte)0x30 : Len == 2 ? (byte)0x34 : Len == 4 ? (byte)0x38 : (byte)0x7F)
            : Id == 0x68 ? (byte)0x32 : Id == 0x6D ? (Len == 4 ? (byte)0x3B : (byte)0x3E)
            : Id == 0x6E ? (Len == 4 ? (byte)0x7A : (byte)0x3C) : Id == 0x6F ? (Len == 4 ? (byte)0x3A : (byte)0x3D) : (byte)0;
        var t = (TType)MemberwiseClone(); t.FixedId = f; return t;
    }
    public static readonly byte[] Coll = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly DateTime D1900 = new DateTime(1900, 1, 1);
    public static readonly TType Int = new TType { Id = 0x26, Len = 4 }, BigInt = new TType { Id = 0x26, Len = 8 }, Float = new TType { Id = 0x6D, Len = 8 },
        NVar = new TType { Id = 0xE7, Len = 8000 }, NMax = new TType { Id = 0xE7, Len = -1 }, VarBinMax = new TType { Id = 0xA5, Len = -1 },
        Numeric38 = new TType { Id = 0x6C, Len = 17, Prec = 38 }, DateTime = new TType { Id = 0x6F, Len = 8 }, Bit = new TType { Id = 0x68, Len = 1 },
        Guid = new TType { Id = 0x24, Len = 16 }, Money = new TType { Id = 0x6E, Len = 8 };
    bool Chars => Id == 0xE7 || Id == 0xEF || Id == 0xA7 || Id == 0xAF;
    bool Unicode => Id == 0xE7 || Id == 0xEF || Id == 0x63;
    public bool IsText => Chars || Id == 0xF1 || Id == 0x23 || Id == 0x63;
    bool Bin => Id == 0xA5 || Id == 0xAD || Id == 0x22;

    static byte DecLen(int p) => (byte)(p <= 9 ? 5 : p <= 19 ? 9 : p <= 28 ? 13 : 17);

    /// <summary>T-SQL type name ("nvarchar(50)", "decimal(10,2)", "money") to a TDS type; null if unknown.</summary>
    public static TType Parse(string decl)
    {
        if (string.IsNullOrWhiteSpace(decl)) return null;
        string d = decl.Trim().ToLowerInvariant().Replace("[", "").Replace("]", "").Replace("\"", ""), b = d; int a1 = -2, a2 = -2;
        int lp = d.IndexOf('(');
        if (lp >= 0)
        {
            b = d.Substring(0, lp).Trim();
            var args = d.Substring(lp + 1, Math.Max(0, d.LastIndexOf(')') - lp - 1)).Split(',');
            a1 = args[0].Trim() == "max" || args[0].Trim() == "-1" ? -1 : int.TryParse(args[0].Trim(), out var x) ? x : -2;
            if (args.Length > 1 && int.TryParse(args[1].Trim(), out var y)) a2 = y;
        }
        if (b.StartsWith("sys.")) b = b.Substring(4);
        int L(int def, int mul) => a1 == -1 ? -1 : (a1 == -2 ? def : a1) * mul;
        switch (b)
        {
            case "int": case "integer": return Int;
            case "bigint": return BigInt;
            case "smallint": return new TType { Id = 0x26, Len = 2 };
            case "tinyint": return new TType { Id = 0x26, Len = 1 };
            case "bit": case "boolean": return Bit;
            case "float": case "double": case "double precision": return a1 > 0 && a1 <= 24 ? new TType { Id = 0x6D, Len = 4 } : Float;
            case "real": return new TType { Id = 0x6D, Len = 4 };
            case "decimal": case "numeric": case "dec":
                { int p = a1 > 0 ? a1 : 18, s = a2 >= 0 ? a2 : 0; return new TType { Id = (byte)(b == "numeric" ? 0x6C : 0x6A), Len = DecLen(p), Prec = (byte)p, Scale = (byte)s }; }
            case "money": return Money;
            case "smallmoney": return new TType { Id = 0x6E, Len = 4 };
            case "datetime": return DateTime;
            case "smalldatetime": return new TType { Id = 0x6F, Len = 4 };
            case "date": return new TType { Id = 0x28, Len = 3 };
            case "time": return new TType { Id = 0x29, Scale = (byte)(a1 >= 0 ? a1 : 7) };
            case "datetime2": return new TType { Id = 0x2A, Scale = (byte)(a1 >= 0 ? a1 : 7) };
            case "datetimeoffset": return new TType { Id = 0x2B, Scale = (byte)(a1 >= 0 ? a1 : 7) };
            case "uniqueidentifier": return Guid;
            case "nvarchar": case "national varchar": return new TType { Id = 0xE7, Len = L(1, 2) };
            case "nchar": return new TType { Id = 0xEF, Len = L(1, 2) };
            case "varchar": return new TType { Id = 0xA7, Len = L(1, 1) };
            case "char": return new TType { Id = 0xAF, Len = L(1, 1) };
            case "text": case "clob": return new TType { Id = 0xA7, Len = -1 };
            // text and ntext become varchar(max) and nvarchar(max) here, so clients see the max
            // types in metadata rather than the legacy text types SQL Server reports.
            case "ntext": case "sysname": return b == "sysname" ? new TType { Id = 0xE7, Len = 256 } : NMax;
            case "xml": return new TType { Id = 0xF1, Len = -1 };
            case "varbinary": return new TType { Id = 0xA5, Len = L(1, 1) };
            case "binary": return new TType { Id = 0xAD, Len = L(1, 1) };
            case "image": case "blob": return VarBinMax;
            case "timestamp": case "rowversion": return new TType { Id = 0xAD, Len = 8 };
            // As a declared column or cast type, sql_variant becomes nvarchar of up to 8000 bytes,
            // so stored values come back as strings. SQL Server keeps each value's own base type.
            case "sql_variant": return NVar;
        }
        return null;
    }

    /// <summary>SQLite affinity used for a T-SQL type in DDL and CAST.</summary>
    public string Affinity()
    {
        switch (Id)
        {
            case 0x26: case 0x68: return "INTEGER";
            case 0x6D: return "REAL";
            // decimal, numeric and money are stored with SQLite REAL affinity, so values keep only
            // double precision, unlike SQL Server's exact decimal arithmetic; ToNet later rounds
            // them to the declared scale.
            case 0x6A: case 0x6C: case 0x6E: return "REAL";
            default: return Bin ? "BLOB" : "TEXT";
        }
    }

    public static TType Read(BinaryReader r)
    {
        var t = new TType { Id = r.ReadByte() };
        switch (t.Id)
        {
            case 0x30: t.Id = 0x26; t.Len = 1; break;
            case 0x34: t.Id = 0x26; t.Len = 2; break;
            case 0x38: t.Id = 0x26; t.Len = 4; break;
            case 0x7F: t.Id = 0x26; t.Len = 8; break;
            case 0x32: t.Id = 0x68; t.Len = 1; break;
            case 0x3B: t.Id = 0x6D; t.Len = 4; break;
            case 0x3E: t.Id = 0x6D; t.Len = 8; break;
            case 0x3C: t.Id = 0x6E; t.Len = 8; break;
            case 0x7A: t.Id = 0x6E; t.Len = 4; break;
            case 0x3D: t.Id = 0x6F; t.Len = 8; break;
            case 0x3A: t.Id = 0x6F; t.Len = 4; break;
            case 0x1F: t.Id = 0x26; t.Len = 4; t.Prec = 255; break; // NULLTYPE
            case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: t.Len = r.ReadByte(); break;
            case 0x6A: case 0x6C: t.Len = r.ReadByte(); t.Prec = r.ReadByte(); t.Scale = r.ReadByte(); break;
            case 0x28: t.Len = 3; break;
            case 0x29: case 0x2A: case 0x2B: t.Scale = r.ReadByte(); break;
            case 0xA5: case 0xAD: { int n = r.ReadUInt16(); t.Len = n == 0xFFFF ? -1 : n; break; }
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: { int n = r.ReadUInt16(); t.Len = n == 0xFFFF ? -1 : n; r.ReadBytes(5); break; }
            case 0xF1:
                if (r.ReadByte() != 0) { r.ReadBytes(r.ReadByte() * 2); r.ReadBytes(r.ReadByte() * 2); r.ReadBytes(r.ReadUInt16() * 2); }
                t.Len = -1; break;
            case 0x23: case 0x63: r.ReadInt32(); r.ReadBytes(5); t.Len = -1; t.Id = (byte)(t.Id == 0x63 ? 0xE7 : 0xA7); t.Prec = 1; break;
            case 0x22: r.ReadInt32(); t.Id = 0xA5; t.Len = -1; t.Prec = 1; break;
            case 0x62: r.ReadInt32(); t.Prec = 0x62; t.Id = 0xE7; t.Len = 8000; break;
            // Table-valued and CLR user-defined parameter types, and any other type not listed
            // above, raise NotSupportedException here, whereas SQL Server accepts them.
            default: throw new NotSupportedException("TDS parameter type 0x" + t.Id.ToString("X2") + " is not supported");
        }
        return t;
    }

    /// <summary>Reads an RPC parameter value of this type (Prec marks the legacy/variant encodings).</summary>
    public object ReadVal(BinaryReader r)
    {
        if (Prec == 255) { return null; }
        if (Prec == 0x62 && Id == 0xE7)
        {
            int n = r.ReadInt32(); if (n == 0) return null;
            var bt = new TType { Id = r.ReadByte() }; int pl = r.ReadByte(); var props = r.ReadBytes(pl); var data = r.ReadBytes(n - 2 - pl);
            switch (bt.Id)
            {
                case 0x30: bt.Id = 0x26; break; case 0x34: bt.Id = 0x26; break; case 0x38: bt.Id = 0x26; break; case 0x7F: bt.Id = 0x26; break;
                case 0x32: bt.Id = 0x68; break; case 0x3B: case 0x3E: bt.Id = 0x6D; break; case 0x3C: case 0x7A: bt.Id = 0x6E; break;
                case 0x3D: case 0x3A: bt.Id = 0x6F; break;
                case 0x6A: case 0x6C: bt.Prec = props[0]; bt.Scale = props[1]; break;
                case 0x29: case 0x2A: case 0x2B: bt.Scale = props[0]; break;
            }
            bt.Len = data.Length;
            return bt.Decode(data);
        }
        if (Prec == 1 && (Id == 0xE7 || Id == 0xA7 || Id == 0xA5))
        {
            int n = r.ReadInt32(); if (n == -1) return null;
            return Decode(r.ReadBytes(n));
        }
        byte[] b;
        if (Len == -1 || Id == 0xF1)
        {
            ulong total = r.ReadUInt64(); if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            for (int n; (n = r.ReadInt32()) != 0;) ms.Write(r.ReadBytes(n));
            b = ms.ToArray();
        }
        else if (Id == 0xA5 || Id == 0xAD || Chars)
        {
            int n = r.ReadUInt16(); if (n == 0xFFFF) return null; b = r.ReadBytes(n);
        }
        else
        {
            int n = r.ReadByte(); if (n == 0) return null; b = r.ReadBytes(n);
        }
        return Decode(b);
    }

    object Decode(byte[] b)
    {
        switch (Id)
        {
            case 0x26: return b.Length == 1 ? (object)b[0] : b.Length == 2 ? BitConverter.ToInt16(b) : b.Length == 4 ? BitConverter.ToInt32(b) : BitConverter.ToInt64(b);
            case 0x68: return b[0] != 0;
            case 0x6D: return b.Length == 4 ? (object)BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
            case 0x6E: return b.Length == 4 ? BitConverter.ToInt32(b) / 10000m : (((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m;
            case 0x6F:
                if (b.Length == 4) return D1900.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                return D1900.AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0));
            case 0x6A: case 0x6C:
                {
                    var mag = new BigInteger(b.AsSpan(1), isUnsigned: true);
                    decimal v = (decimal)mag / Pow10(Scale);
                    return b[0] == 1 ? v : -v;
                }
            case 0x24: return new Guid(b);
            case 0x28: return new DateTime(1, 1, 1).AddDays(b[0] | b[1] << 8 | b[2] << 16);
            case 0x29: return TimeSpan.FromTicks(TimeUnits(b, 0, b.Length));
            case 0x2A: { int tl = b.Length - 3; return new DateTime(1, 1, 1).AddDays(b[tl] | b[tl + 1] << 8 | b[tl + 2] << 16).AddTicks(TimeUnits(b, 0, tl)); }
            case 0x2B:
                {
                    int tl = b.Length - 5; var utc = new DateTime(1, 1, 1).AddDays(b[tl] | b[tl + 1] << 8 | b[tl + 2] << 16).AddTicks(TimeUnits(b, 0, tl));
                    var off = TimeSpan.FromMinutes(BitConverter.ToInt16(b, tl + 3)); return new DateTimeOffset(utc + off, off);
                }
            case 0xF1: return Encoding.Unicode.GetString(b).TrimStart('\uFEFF');
            case 0xE7: case 0xEF: case 0x63: return Encoding.Unicode.GetString(b);
            case 0xA7: case 0xAF: case 0x23: return Encoding.Latin1.GetString(b);
            case 0xA5: case 0xAD: case 0x22: return b;
        }
        throw new NotSupportedException("type 0x" + Id.ToString("X2"));
    }

    long TimeUnits(byte[] b, int off, int n)
    {
        long v = 0; for (int i = n - 1; i >= 0; i--) v = (v << 8) | b[off + i];
        for (int i = Scale; i < 7; i++) v *= 10;
        return v;
    }
    static decimal Pow10(int n) { decimal p = 1; for (int i = 0; i < n; i++) p *= 10; return p; }
    int TimeLen => Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5;

    public void WriteInfo(BinaryWriter w)
    {
        if (FixedId != 0) { w.Write(FixedId); return; }
        w.Write(Id);
        switch (Id)
        {
            case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: w.Write((byte)Len); break;
            case 0x6A: case 0x6C: w.Write((byte)Len); w.Write(Prec); w.Write(Scale); break;
            case 0x28: break;
            case 0x29: case 0x2A: case 0x2B: w.Write(Scale); break;
            case 0xA5: case 0xAD: w.Write((ushort)(Len == -1 ? 0xFFFF : Len)); break;
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: w.Write((ushort)(Len == -1 ? 0xFFFF : Len)); w.Write(Coll); break;
            case 0xF1: w.Write((byte)0); break;
        }
    }

    /// <summary>Writes a value (already a .NET value of the right kind, or null) in this type's encoding.</summary>
    public void WriteVal(BinaryWriter w, object v)
    {
        if (v is DBNull) v = null;
        bool plp = Len == -1 || Id == 0xF1;
        if (v == null)
        {
            if (plp) w.Write(ulong.MaxValue);
            else if (Id == 0xA5 || Id == 0xAD || Chars) w.Write((ushort)0xFFFF);
            else w.Write((byte)0);
            return;
        }
        byte[] b = Encode(v);
        if (FixedId != 0) w.Write(b);
        else if (plp) { w.Write((ulong)b.Length); if (b.Length > 0) { w.Write(b.Length); w.Write(b); } w.Write(0); }
        else if (Id == 0xA5 || Id == 0xAD || Chars) { w.Write((ushort)b.Length); w.Write(b); }
        else { w.Write((byte)b.Length); w.Write(b); }
    }

    byte[] Encode(object v)
    {
        var ci = CultureInfo.InvariantCulture;
        switch (Id)
        {
            case 0x26:
                {
                    long x = Convert.ToInt64(v, ci);
                    return Len == 1 ? new[] { (byte)x } : Len == 2 ? BitConverter.GetBytes((short)x) : Len == 4 ? BitConverter.GetBytes((int)x) : BitConverter.GetBytes(x);
                }
            case 0x68: return new[] { (byte)(Convert.ToBoolean(v, ci) ? 1 : 0) };
            case 0x6D: return Len == 4 ? BitConverter.GetBytes(Convert.ToSingle(v, ci)) : BitConverter.GetBytes(Convert.ToDouble(v, ci));
            case 0x6E:
                {
                    long x = (long)Math.Round(Convert.ToDecimal(v, ci) * 10000m);
                    if (Len == 4) return BitConverter.GetBytes((int)x);
                    var b = new byte[8]; BitConverter.GetBytes((int)(x >> 32)).CopyTo(b, 0); BitConverter.GetBytes((uint)x).CopyTo(b, 4); return b;
                }
            case 0x6F:
                {
                    var d = (DateTime)v; var b = new byte[Len];
                    if (Len == 4)
                    {
                        var m = d.AddSeconds(30); BitConverter.GetBytes((ushort)(m.Date - D1900).Days).CopyTo(b, 0); BitConverter.GetBytes((ushort)(m.Hour * 60 + m.Minute)).CopyTo(b, 2); return b;
                    }
                    int days = (d.Date - D1900).Days; long t = (long)Math.Round(d.TimeOfDay.Ticks / 10000.0 * 0.3);
                    if (t >= 25920000) { days++; t = 0; }
                    BitConverter.GetBytes(days).CopyTo(b, 0); BitConverter.GetBytes((uint)t).CopyTo(b, 4); return b;
                }
            case 0x6A: case 0x6C:
                {
                    decimal d = Math.Round(Convert.ToDecimal(v, ci), Scale, MidpointRounding.AwayFromZero);
                    var mag = BigInteger.Parse(Math.Abs(d).ToString("F" + Scale, ci).Replace(".", ""), ci);
                    var b = new byte[Len]; b[0] = (byte)(d >= 0 ? 1 : 0);
                    mag.ToByteArray(isUnsigned: true).AsSpan().CopyTo(b.AsSpan(1)); return b;
                }
            case 0x24: return ((Guid)v).ToByteArray();
            case 0x28: return Days3((DateTime)v);
            case 0x29: return Units(((TimeSpan)v).Ticks, TimeLen);
            case 0x2A: { var d = (DateTime)v; return Units(d.TimeOfDay.Ticks, TimeLen).Concat(Days3(d)).ToArray(); }
            case 0x2B:
                {
                    var d = (DateTimeOffset)v; var u = d.UtcDateTime;
                    return Units(u.TimeOfDay.Ticks, TimeLen).Concat(Days3(u)).Concat(BitConverter.GetBytes((short)d.Offset.TotalMinutes)).ToArray();
                }
            case 0xE7: case 0xEF: case 0xF1: case 0x63:
                {
                    var s = Convert.ToString(v, ci);
                    if (Id == 0xEF && Len > 0 && s.Length * 2 < Len) s = s.PadRight(Len / 2);
                    return Encoding.Unicode.GetBytes(s);
                }
            case 0xA7: case 0xAF: case 0x23:
                {
                    var s = Convert.ToString(v, ci);
                    if (Id == 0xAF && Len > 0 && s.Length < Len) s = s.PadRight(Len);
                    return Encoding.Latin1.GetBytes(s);
                }
            case 0xA5: case 0xAD: case 0x22:
                {
                    var b = v as byte[] ?? Encoding.Latin1.GetBytes(Convert.ToString(v, ci));
                    if (Id == 0xAD && Len > 0 && b.Length < Len) Array.Resize(ref b, Len);
                    return b;
                }
        }
        throw new NotSupportedException("type 0x" + Id.ToString("X2"));
    }

    byte[] Units(long ticks, int n)
    {
        for (int i = Scale; i < 7; i++) ticks /= 10;
        var b = new byte[n]; for (int i = 0; i < n; i++) { b[i] = (byte)ticks; ticks >>= 8; }
        return b;
    }
    static byte[] Days3(DateTime d) { int x = (d.Date - new DateTime(1, 1, 1)).Days; return new[] { (byte)x, (byte)(x >> 8), (byte)(x >> 16) }; }

    /// <summary>Converts a SQLite value (long, double, string, byte[], null) or any .NET value to the .NET value for this type.</summary>
    public object ToNet(object v)
    {
        if (v == null || v is DBNull) return null;
        var ci = CultureInfo.InvariantCulture;
        switch (Id)
        {
            case 0x26:
                {
                    long x = v is string s0 ? (long)decimal.Parse(s0, NumberStyles.Float, ci) : v is bool bb ? (bb ? 1 : 0) : v is DateTime ? 0 : (long)Math.Truncate(Convert.ToDecimal(v, ci));
                    return Len == 1 ? (object)(byte)x : Len == 2 ? (short)x : Len == 4 ? (object)(int)x : x;
                }
            case 0x68: return v is string s1 ? (s1 == "1" || s1.Equals("true", StringComparison.OrdinalIgnoreCase)) : Convert.ToDouble(v, ci) != 0;
            case 0x6D: return Len == 4 ? (object)Convert.ToSingle(v, ci) : Convert.ToDouble(v, ci);
            case 0x6E: case 0x6A: case 0x6C:
                {
                    decimal d = v is string s2 ? decimal.Parse(s2, NumberStyles.Float, ci) : v is double db ? (decimal)db : Convert.ToDecimal(v, ci);
                    return Math.Round(d, Id == 0x6E ? 4 : Scale, MidpointRounding.AwayFromZero);
                }
            case 0x6F: case 0x28: case 0x2A:
                {
                    var d = v is DateTime dt ? dt : v is DateTimeOffset dto ? dto.DateTime : v is string s3 ? System.DateTime.Parse(s3, ci) : System.DateTime.FromOADate(Convert.ToDouble(v, ci));
                    return Id == 0x28 ? d.Date : d;
                }
            case 0x29: return v is TimeSpan ts ? ts : v is DateTime dt2 ? dt2.TimeOfDay : TimeSpan.Parse(Convert.ToString(v, ci), ci);
            case 0x2B: return v is DateTimeOffset o ? o : v is DateTime dt3 ? new DateTimeOffset(dt3, TimeSpan.Zero) : DateTimeOffset.Parse(Convert.ToString(v, ci), ci);
            case 0x24: return v is Guid g ? g : v is byte[] gb && gb.Length == 16 ? new Guid(gb) : System.Guid.Parse(Convert.ToString(v, ci));
            case 0xA5: case 0xAD: return v is byte[] ? v : Encoding.Latin1.GetBytes(Convert.ToString(v, ci));
            default:
                if (v is byte[] bs) return Encoding.UTF8.GetString(bs);
                if (v is double dd) return dd.ToString("R", ci);
                if (v is DateTime d4) return d4.ToString("yyyy-MM-dd HH:mm:ss.fff", ci);
                if (v is bool b4) return b4 ? "1" : "0";
                return Convert.ToString(v, ci);
        }
    }
}
