// This is a stand-in for SQL Server, written for this library's tests and example.
// It is NOT a real SQL Server: T-SQL statements are lexed, translated to SQLite SQL as far as the
// library needs, and really executed on one shared in-memory SQLite database (one session per connection).
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Xml;
using Microsoft.Data.Sqlite;

enum K { Word, Quoted, Str, NStr, Num, Var, Sys, Op, LP, RP, Comma, Semi, Dot, Raw }

class T
{
    public K K; public string S;
    public T(K k, string s) { K = k; S = s; }
    public bool Is(string w) => K == K.Word && string.Equals(S, w, StringComparison.OrdinalIgnoreCase);
    public bool IsName => K == K.Word || K == K.Quoted;
    public string U => S.ToUpperInvariant();
}

class Col { public string Name; public TType T; public bool Identity, Pk, NotNull; }
class Table { public string Name; public List<Col> Cols = new List<Col>(); }
class Func { public string Name; public List<(string name, TType t)> Params = new(); public TType Returns; public bool IsTable; public List<T> Body; }
class PDef { public string Name; public TType T; public List<T> Default; public bool Output; }
class Proc { public string Name; public List<PDef> Params = new List<PDef>(); public List<T> Body; }
class V { public TType T; public object Val; }
class RpcParam { public string Name; public byte Status; public TType T; public object Val; }
class RCol { public string Name; public TType T; public bool Nullable = true, Identity, Key, Updatable; public string BaseTable, BaseCol; }
class Item { public string Alias; public TType Hint; public bool ColRef; }
class Ctx { public Dictionary<string, V> Vars = new(StringComparer.OrdinalIgnoreCase); public bool Returned, Break; public int Status; }

class SqlErr : Exception
{
    public int Number; public byte Class;
    public SqlErr(int n, string m, byte cls = 16) : base(m) { Number = n; Class = cls; }
}

static class Engine
{
    public const string Cs = "Data Source=tdo;Mode=Memory;Cache=Shared";
    static SqliteConnection keep;
    /// <summary>
    /// Objects are keyed case-insensitively by their last name part only, so dbo.X and sales.X are
    /// one entry here, while SQL Server keeps them apart by schema.
    /// </summary>
    public static readonly ConcurrentDictionary<string, Table> Tables = new(StringComparer.OrdinalIgnoreCase);
    public static readonly ConcurrentDictionary<string, Func> Funcs = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Procedures and functions live only in these dictionaries, so creating or dropping one is not
    /// undone by a ROLLBACK, as it would be in SQL Server.
    /// </summary>
    public static readonly ConcurrentDictionary<string, Proc> Procs = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Unlike a SQL Server database, this shared-cache in-memory SQLite database keeps nothing on
    /// disk and vanishes when its last connection closes, which is why one connection is held open
    /// here.
    /// </summary>
    public static void Init() { keep = new SqliteConnection(Cs); keep.Open(); }

    public static List<T> Lex(string s)
    {
        var r = new List<T>(); int i = 0, n = s.Length;
        static bool Id(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#';
        string Q(char close)
        {
            var sb = new StringBuilder(); i++;
            while (i < n)
            {
                if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                sb.Append(s[i++]);
            }
            return sb.ToString();
        }
        while (i < n)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? n : e + 2; continue; }
            if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; r.Add(new T(K.NStr, Q('\''))); continue; }
            if (c == '\'') { r.Add(new T(K.Str, Q('\''))); continue; }
            if (c == '[') { r.Add(new T(K.Quoted, Q(']'))); continue; }
            if (c == '"') { r.Add(new T(K.Quoted, Q('"'))); continue; }
            int st = i;
            if (c == '@')
            {
                i++; bool sys = i < n && s[i] == '@'; if (sys) i++;
                while (i < n && Id(s[i])) i++;
                r.Add(new T(sys ? K.Sys : K.Var, s.Substring(st, i - st))); continue;
            }
            if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
            {
                i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++;
                var h = s.Substring(st + 2, i - st - 2); if (h.Length % 2 == 1) h = "0" + h;
                r.Add(new T(K.Raw, "X'" + h + "'")); continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < n && (s[i] == 'e' || s[i] == 'E')) { i++; if (i < n && (s[i] == '+' || s[i] == '-')) i++; while (i < n && char.IsDigit(s[i])) i++; }
                r.Add(new T(K.Num, s.Substring(st, i - st))); continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '#')
            {
                while (i < n && Id(s[i])) i++;
                var w = s.Substring(st, i - st); r.Add(new T(w[0] == '#' ? K.Quoted : K.Word, w)); continue;
            }
            i++;
            switch (c)
            {
                case '(': r.Add(new T(K.LP, "(")); continue;
                case ')': r.Add(new T(K.RP, ")")); continue;
                case ',': r.Add(new T(K.Comma, ",")); continue;
                case ';': r.Add(new T(K.Semi, ";")); continue;
                case '.': r.Add(new T(K.Dot, ".")); continue;
            }
            if (i < n && ("<=,>=,<>,!=,!<,!>,+=,-=,*=,/=,||".Contains(c.ToString() + s[i]) && (c.ToString() + s[i]).Length == 2 &&
                new[] { "<=", ">=", "<>", "!=", "!<", "!>", "+=", "-=", "*=", "/=", "||" }.Contains(c.ToString() + s[i])))
            { r.Add(new T(K.Op, c.ToString() + s[i])); i++; continue; }
            r.Add(new T(K.Op, c.ToString()));
        }
        return r;
    }

    public static string Join(IEnumerable<T> ts)
    {
        var sb = new StringBuilder(); T p = null;
        foreach (var t in ts)
        {
            string x = t.K switch
            {
                K.Quoted => "\"" + t.S.Replace("\"", "\"\"") + "\"",
                K.Str or K.NStr => "'" + t.S.Replace("'", "''") + "'",
                K.Op when t.S == "!<" => ">=",
                K.Op when t.S == "!>" => "<=",
                _ => t.S
            };
            if (p != null && !(t.K == K.Dot || p.K == K.Dot || t.K == K.Comma || t.K == K.RP || p.K == K.LP || (t.K == K.LP && p.K == K.Word))) sb.Append(' ');
            sb.Append(x); p = t;
        }
        return sb.ToString();
    }

    /// <summary>Type text as written: words spaced, everything else glued ("decimal(10,2)").</summary>
    public static string TypeText(List<T> s, int a, int b)
    {
        var sb = new StringBuilder();
        for (int i = a; i < b; i++) { if (i > a && s[i].IsName && s[i - 1].IsName) sb.Append(' '); sb.Append(s[i].S); }
        return sb.ToString();
    }

    public static int Match(List<T> s, int lp)
    {
        int d = 0;
        for (int i = lp; i < s.Count; i++) { if (s[i].K == K.LP) d++; else if (s[i].K == K.RP && --d == 0) return i; }
        throw new SqlErr(102, "Incorrect syntax: missing ')'.");
    }

    /// <summary>Ranges [a,b) split by commas at paren depth 0.</summary>
    public static List<List<T>> Split(List<T> s, int a, int b)
    {
        var r = new List<List<T>>(); int d = 0, st = a;
        for (int i = a; i < b; i++)
        {
            if (s[i].K == K.LP) d++; else if (s[i].K == K.RP) d--;
            else if (s[i].K == K.Comma && d == 0) { r.Add(s.GetRange(st, i - st)); st = i + 1; }
        }
        if (b > st) r.Add(s.GetRange(st, b - st));
        return r;
    }

    public static int IndexTop(List<T> s, int a, int b, string w)
    {
        int d = 0;
        for (int i = a; i < b; i++) { if (s[i].K == K.LP) d++; else if (s[i].K == K.RP) d--; else if (d == 0 && s[i].Is(w)) return i; }
        return -1;
    }

    /// <summary>Reads a (multi-part) object name at i; returns its last part, sets i after it.</summary>
    public static string Name(List<T> s, ref int i)
    {
        string n = s[i].S; i++;
        while (i + 1 < s.Count && s[i].K == K.Dot) { if (s[i + 1].K == K.Dot) { i++; continue; } n = s[i + 1].S; i += 2; }
        return n;
    }

    public static string LastPart(string name)
    {
        var ts = Lex(name); int i = 0; return ts.Count == 0 ? name : Name(ts, ref i);
    }

    public static object ToSqlite(object v)
    {
        var ci = CultureInfo.InvariantCulture;
        switch (v)
        {
            case null: case DBNull: return DBNull.Value;
            case bool b: return b ? 1L : 0L;
            case byte or sbyte or short or ushort or int or uint or long: return Convert.ToInt64(v);
            // decimal and money values become doubles, so digits past about 15 significant places
            // are lost, while SQL Server stores them exactly.
            case decimal or float or double: return Convert.ToDouble(v, ci);
            // DateTime keeps only milliseconds here; SQL Server's datetime2 keeps 100-nanosecond
            // precision.
            case DateTime d: return d.ToString("yyyy-MM-dd HH:mm:ss.fff", ci);
            case DateTimeOffset o: return o.ToString("yyyy-MM-dd HH:mm:ss.fffffff zzz", ci);
            case TimeSpan ts: return ts.ToString("c", ci);
            case Guid g: return g.ToString().ToUpperInvariant();
            case string or byte[]: return v;
            default: return Convert.ToString(v, ci);
        }
    }

    public static DateTime Dt(object v) => v is string s ? DateTime.Parse(s, CultureInfo.InvariantCulture) : v is DateTime d ? d : DateTime.FromOADate(Convert.ToDouble(v));
}

/// <summary>One client session: its own SQLite connection, variables, SET options and transaction state.</summary>
class Session : IDisposable
{
    readonly SqliteConnection db; readonly int spid;
    Tds o; bool inProc, nocount, fmtonly, browse, errored;
    int tranCount; long txDesc, rowcount; static long txSeq;
    readonly List<string> savepoints = new List<string>();
    readonly Dictionary<int, string> prepared = new Dictionary<int, string>(); int prepSeq;
    const string NowLocal = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')", NowUtc = "strftime('%Y-%m-%d %H:%M:%f','now')";
    static readonly HashSet<string> StartKw = new(StringComparer.OrdinalIgnoreCase) {
        "SELECT","INSERT","UPDATE","DELETE","DECLARE","SET","RETURN","PRINT","RAISERROR","THROW","IF","ELSE","BEGIN","END","EXEC","EXECUTE",
        "CREATE","DROP","ALTER","WHILE","COMMIT","ROLLBACK","SAVE","TRUNCATE","USE","MERGE","BREAK","CONTINUE","GO" };
    static readonly HashSet<string> NotAlias = new(StringComparer.OrdinalIgnoreCase) {
        "WHERE","INNER","LEFT","RIGHT","FULL","CROSS","JOIN","ON","ORDER","GROUP","UNION","OUTER","FOR","HAVING","OPTION","WITH","EXCEPT","INTERSECT","END","NULL" };

    public Session(int spid)
    {
        this.spid = spid;
        db = new SqliteConnection(Engine.Cs); db.Open();
        Raw("PRAGMA foreign_keys = ON");
        var ci = CultureInfo.InvariantCulture;
        db.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant(), false);
        db.CreateFunction<string, long?, string>("tleft", (a, n) => a == null || n == null ? null : a.Substring(0, (int)Math.Clamp(n.Value, 0, a.Length)));
        db.CreateFunction<string, long?, string>("tright", (a, n) => a == null || n == null ? null : a.Substring(a.Length - (int)Math.Clamp(n.Value, 0, a.Length)));
        db.CreateFunction<string, string, long>("charindex", (f, a) => f == null || a == null ? 0 : a.IndexOf(f, StringComparison.OrdinalIgnoreCase) + 1);
        db.CreateFunction<object, long?>("tlen", v => v == null || v is DBNull ? null : Convert.ToString(v, ci).TrimEnd(' ').Length);
        // DATALENGTH here counts every string at 2 bytes per character and every other non-binary
        // value at 8, while SQL Server gives 1 byte per varchar character and the real storage
        // size, such as 4 for an int.
        db.CreateFunction<object, long?>("datalength", v => v switch { null or DBNull => null, byte[] b => b.Length, string s => s.Length * 2, _ => 8 });
        db.CreateFunction<object, long?>("year", v => v == null || v is DBNull ? null : Engine.Dt(v).Year);
        db.CreateFunction<object, long?>("month", v => v == null || v is DBNull ? null : Engine.Dt(v).Month);
        db.CreateFunction<object, long?>("day", v => v == null || v is DBNull ? null : Engine.Dt(v).Day);
        db.CreateFunction<string, long, object, string>("tdateadd", (p, n, v) => v == null || v is DBNull ? null : DateAdd(p, n, Engine.Dt(v)).ToString("yyyy-MM-dd HH:mm:ss.fff", ci));
        db.CreateFunction<string, object, object, long?>("tdatediff", (p, a, b) => a == null || b == null || a is DBNull || b is DBNull ? null : DateDiff(p, Engine.Dt(a), Engine.Dt(b)));
        db.CreateFunction<string, object, long?>("tdatepart", (p, v) => v == null || v is DBNull ? null : DatePart(p, Engine.Dt(v)));
        db.CreateFunction<string, object, string>("tdatename", (p, v) => v == null || v is DBNull ? null : p.ToLowerInvariant() is "month" or "mm" or "m" ? Engine.Dt(v).ToString("MMMM", ci) : p.ToLowerInvariant() is "weekday" or "dw" ? Engine.Dt(v).DayOfWeek.ToString() : DatePart(p, Engine.Dt(v)).ToString());
    }

    static string Part(string p) => p.ToLowerInvariant() switch
    {
        "yy" or "yyyy" or "year" => "y", "qq" or "q" or "quarter" => "q", "mm" or "m" or "month" => "M", "dy" or "y" or "dayofyear" => "dy",
        "dd" or "d" or "day" => "d", "wk" or "ww" or "week" => "w", "dw" or "weekday" => "dw", "hh" or "hour" => "h", "mi" or "n" or "minute" => "mi",
        "ss" or "s" or "second" => "s", "ms" or "millisecond" => "ms", _ => throw new SqlErr(155, "'" + p + "' is not a recognized datepart option.")
    };
    static DateTime DateAdd(string p, long n, DateTime d) => Part(p) switch
    {
        "y" => d.AddYears((int)n), "q" => d.AddMonths((int)n * 3), "M" => d.AddMonths((int)n), "w" => d.AddDays(n * 7), "h" => d.AddHours(n),
        "mi" => d.AddMinutes(n), "s" => d.AddSeconds(n), "ms" => d.AddMilliseconds(n), _ => d.AddDays(n)
    };
    static long DateDiff(string p, DateTime a, DateTime b) => Part(p) switch
    {
        "y" => b.Year - a.Year, "q" => (b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3, "M" => (b.Year - a.Year) * 12 + b.Month - a.Month,
        "w" => (b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).Days / 7, "h" => b.Ticks / TimeSpan.TicksPerHour - a.Ticks / TimeSpan.TicksPerHour,
        "mi" => b.Ticks / TimeSpan.TicksPerMinute - a.Ticks / TimeSpan.TicksPerMinute, "s" => b.Ticks / TimeSpan.TicksPerSecond - a.Ticks / TimeSpan.TicksPerSecond,
        "ms" => b.Ticks / TimeSpan.TicksPerMillisecond - a.Ticks / TimeSpan.TicksPerMillisecond, _ => (b.Date - a.Date).Days
    };
    /// <summary>
    /// Week and weekday numbers always take Sunday as the first day, SQL Server's us_english
    /// default, and ignore SET DATEFIRST.
    /// </summary>
    static long DatePart(string p, DateTime d) => Part(p) switch
    {
        "y" => d.Year, "q" => (d.Month - 1) / 3 + 1, "M" => d.Month, "dy" => d.DayOfYear, "w" => (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1,
        "dw" => (int)d.DayOfWeek + 1, "h" => d.Hour, "mi" => d.Minute, "s" => d.Second, "ms" => d.Millisecond, _ => d.Day
    };

    public void Dispose() { try { if (tranCount > 0) Raw("ROLLBACK"); } catch { } db.Dispose(); }

    /// <summary>
    /// Only the open transaction and the NOCOUNT, FMTONLY and NO_BROWSETABLE flags are reset; SQL
    /// Server's connection reset also drops the session's temp tables and restores its other SET
    /// options.
    /// </summary>
    public void Reset()
    {
        try { if (tranCount > 0) Raw("ROLLBACK"); } catch { }
        tranCount = 0; nocount = fmtonly = browse = false; savepoints.Clear();
    }

    void Raw(string sql) { using var c = db.CreateCommand(); c.CommandText = sql; c.ExecuteNonQuery(); }

    static int HeadersLen(byte[] d)
    {
        if (d.Length < 4) return 0;
        uint tl = BitConverter.ToUInt32(d, 0);
        return tl >= 4 && tl <= d.Length ? (int)tl : 0;
    }

    bool Guard(Action a)
    {
        // Any error ends the rest of the batch or call here, while SQL Server goes on with the
        // next statements after most statement-level errors, such as a key violation.
        try { a(); return errored; }
        catch (SqlErr e) { o.Error(0xAA, e.Number, e.Message, e.Class); }
        catch (SqliteException e) { o.Error(0xAA, ErrNum(e.Message), ErrText(e.Message)); }
        catch (Exception e) { o.Error(0xAA, 50000, e.Message); }
        return true;
    }
    static string ErrText(string m)
    {
        var x = System.Text.RegularExpressions.Regex.Match(m, @"^SQLite Error \d+: '(.*)'\.?$", System.Text.RegularExpressions.RegexOptions.Singleline);
        return x.Success ? x.Groups[1].Value : m;
    }
    static int ErrNum(string m) =>
        m.Contains("no such table") ? 208 : m.Contains("no such column") ? 207 : m.Contains("UNIQUE constraint") ? 2627 :
        m.Contains("NOT NULL constraint") ? 515 : m.Contains("FOREIGN KEY") || m.Contains("CHECK constraint") ? 547 : m.Contains("syntax error") ? 102 : 50000;

    // ---------------------------------------------------------------- requests

    public void Batch(byte[] d, Tds o)
    {
        this.o = o; inProc = false; errored = false;
        int p = HeadersLen(d);
        string sql = Encoding.Unicode.GetString(d, p, d.Length - p);
        bool err = Guard(() => Run(sql, new Ctx()));
        o.Done(0xFD, err ? 2 : 0, 0, 0);
    }

    public void Rpc(byte[] d, Tds o)
    {
        this.o = o;
        var r = new BinaryReader(new MemoryStream(d)); r.BaseStream.Position = HeadersLen(d);
        while (r.BaseStream.Position < d.Length)
        {
            int nl = r.ReadUInt16(); string name = null; int id = 0;
            if (nl == 0xFFFF) id = r.ReadUInt16(); else name = Encoding.Unicode.GetString(r.ReadBytes(nl * 2));
            r.ReadUInt16();
            var ps = new List<RpcParam>();
            while (r.BaseStream.Position < d.Length)
            {
                byte b = d[r.BaseStream.Position];
                if (b == 0x80 || b == 0xFF || b == 0xFE) { r.ReadByte(); break; }
                var p = new RpcParam { Name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)), Status = r.ReadByte() };
                p.T = TType.Read(r); p.Val = p.T.ReadVal(r); ps.Add(p);
            }
            CallRpc(name, id, ps, r.BaseStream.Position < d.Length);
        }
    }

    void CallRpc(string name, int id, List<RpcParam> ps, bool more)
    {
        inProc = true; errored = false; var ctx = new Ctx();
        string n = name == null ? "" : Engine.LastPart(name);
        object handle = null;
        void Args(int from) { for (int i = from; i < ps.Count; i++) ctx.Vars[ps[i].Name] = new V { T = ps[i].T, Val = ps[i].Val }; }
        bool err = Guard(() =>
        {
            if (id == 10 || n.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)) { Args(2); Run(Convert.ToString(ps[0].Val), ctx); }
            else if (id == 13 || id == 11 || n.Equals("sp_prepexec", StringComparison.OrdinalIgnoreCase) || n.Equals("sp_prepare", StringComparison.OrdinalIgnoreCase))
            {
                int h = ++prepSeq; prepared[h] = Convert.ToString(ps[2].Val); handle = h;
                if (id == 13 || n.Equals("sp_prepexec", StringComparison.OrdinalIgnoreCase)) { Args(3); Run(prepared[h], ctx); }
            }
            else if (id == 12 || n.Equals("sp_execute", StringComparison.OrdinalIgnoreCase)) { Args(1); Run(prepared[Convert.ToInt32(ps[0].Val)], ctx); }
            else if (id == 15 || n.Equals("sp_unprepare", StringComparison.OrdinalIgnoreCase)) { }
            else
            {
                if (!Engine.Procs.TryGetValue(n, out var proc)) throw new SqlErr(2812, "Could not find stored procedure '" + name + "'.");
                ctx = RunProc(proc, ps.Select(p => (p.Name, (object)p.Val)).ToList());
            }
        });
        o.ReturnStatus(ctx.Status);
        for (int k = 0; k < ps.Count; k++)
        {
            var p = ps[k];
            if ((p.Status & 1) == 0) continue;
            object v = handle != null && k == 0 ? handle : ctx.Vars.TryGetValue(p.Name, out var x) ? x.Val : p.Val;
            object nv; try { nv = p.T.ToNet(Engine.ToSqlite(v)); } catch { nv = null; }
            o.ReturnValue(k, p.Name, p.T, nv);
        }
        o.Done(0xFE, (err ? 2 : 0) | (more ? 1 : 0), 0, 0);
        inProc = false;
    }

    Ctx RunProc(Proc p, List<(string name, object val)> args)
    {
        var ctx = new Ctx();
        foreach (var pd in p.Params) ctx.Vars[pd.Name] = new V { T = pd.T, Val = pd.Default != null ? pd.T.ToNet(Eval(pd.Default, ctx)) : null };
        var given = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < args.Count; i++)
        {
            string nm = string.IsNullOrEmpty(args[i].name) ? (i < p.Params.Count ? p.Params[i].Name : "?") : args[i].name;
            if (!ctx.Vars.TryGetValue(nm, out var v)) throw new SqlErr(8145, nm + " is not a parameter for procedure " + p.Name + ".");
            v.Val = v.T.ToNet(Engine.ToSqlite(args[i].val)); given.Add(nm);
        }
        foreach (var pd in p.Params)
            if (pd.Default == null && !given.Contains(pd.Name))
                throw new SqlErr(201, "Procedure or function '" + p.Name + "' expects parameter '" + pd.Name + "', which was not supplied.");
        Exec(p.Body, 0, p.Body.Count, ctx);
        return ctx;
    }

    public void TransMgr(byte[] d, Tds o)
    {
        this.o = o; errored = false;
        var r = new BinaryReader(new MemoryStream(d)); r.BaseStream.Position = HeadersLen(d);
        int type = r.ReadUInt16();
        string BName() => Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte())); // SqlClient sends the length in bytes
        bool err = Guard(() =>
        {
            switch (type)
            {
                case 5: r.ReadByte(); BName(); if (tranCount > 0) throw new SqlErr(50000, "A transaction is already active."); BeginTran(); break;
                case 7: BName(); if (tranCount > 0) tranCount = 1; CommitTran(); if (r.BaseStream.Position < d.Length && r.ReadByte() != 0) BeginTran(); break;
                case 8:
                    {
                        var nm = BName(); bool beg = r.BaseStream.Position < d.Length && r.ReadByte() != 0;
                        RollbackTran(nm); if (beg) BeginTran(); break;
                    }
                case 9: SaveTran(BName()); break;
                default: throw new SqlErr(50000, "Transaction manager request " + type + " is not supported.");
            }
        });
        o.Done(0xFD, err ? 2 : 0, 0, 0);
    }

    void BeginTran()
    {
        if (tranCount++ > 0) return;
        Raw("BEGIN"); savepoints.Clear();
        txDesc = Interlocked.Increment(ref txSeq);
        o.EnvBytes(8, BitConverter.GetBytes(txDesc), new byte[0]);
    }
    void CommitTran()
    {
        if (tranCount == 0) throw new SqlErr(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (--tranCount > 0) return;
        Raw("COMMIT"); o.EnvBytes(9, new byte[0], BitConverter.GetBytes(txDesc));
    }
    void RollbackTran(string name)
    {
        if (tranCount == 0) throw new SqlErr(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (!string.IsNullOrEmpty(name) && savepoints.Contains(name, StringComparer.OrdinalIgnoreCase)) { Raw("ROLLBACK TO \"" + name + "\""); return; }
        Raw("ROLLBACK"); tranCount = 0; o.EnvBytes(10, new byte[0], BitConverter.GetBytes(txDesc));
    }
    void SaveTran(string name)
    {
        if (tranCount == 0) throw new SqlErr(628, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
        Raw("SAVEPOINT \"" + name + "\""); savepoints.Add(name);
    }

    // ---------------------------------------------------------------- statement flow

    void Run(string sql, Ctx ctx) { var t = Engine.Lex(sql); Exec(t, 0, t.Count, ctx); }

    void Exec(List<T> t, int a, int b, Ctx ctx)
    {
        int i = a;
        while (i < b && !ctx.Returned && !ctx.Break)
        {
            if (t[i].K == K.Semi) { i++; continue; }
            if ((t[i].Is("CREATE") || t[i].Is("ALTER")) && i + 1 < b)
            {
                int k = i + 1; if (t[k].Is("OR") && k + 2 < b) k += 2;
                if (t[k].Is("VIEW") || t[k].Is("PROC") || t[k].Is("PROCEDURE") || t[k].Is("FUNCTION") || t[k].Is("TRIGGER")) { CreateObject(t, k, b, !t[i].Is("CREATE") || k > i + 1); return; }
            }
            if (t[i].Is("IF") || t[i].Is("WHILE"))
            {
                int ce = CondEnd(t, i + 1, b), e1 = Extent(t, ce, b);
                var cond = t.GetRange(i + 1, ce - i - 1);
                if (t[i].Is("WHILE"))
                {
                    for (int guard = 0; Truth(cond, ctx) && !ctx.Returned; guard++)
                    {
                        // This cap of about 100000 iterations exists only here; SQL Server loops
                        // until the condition is false.
                        if (guard > 100000) throw new SqlErr(50000, "WHILE loop limit reached.");
                        Exec(t, ce, e1, ctx); if (ctx.Break) { ctx.Break = false; break; }
                    }
                    i = e1; continue;
                }
                int j = e1; while (j < b && t[j].K == K.Semi) j++;
                bool hasElse = j < b && t[j].Is("ELSE"); int e2 = hasElse ? Extent(t, j + 1, b) : e1;
                if (Truth(cond, ctx)) Exec(t, ce, e1, ctx); else if (hasElse) Exec(t, j + 1, e2, ctx);
                i = e2; continue;
            }
            if (IsBlock(t, i)) { int e = MatchEnd(t, i, b); Exec(t, i + 1, e, ctx); i = e + 1; continue; }
            int end = SimpleEnd(t, i, b);
            Simple(t.GetRange(i, end - i), ctx);
            i = end;
        }
    }

    static bool IsBlock(List<T> t, int i) => t[i].Is("BEGIN") && !(i + 1 < t.Count && (t[i + 1].Is("TRAN") || t[i + 1].Is("TRANSACTION") || t[i + 1].Is("DISTRIBUTED")));

    static int MatchEnd(List<T> t, int i, int b)
    {
        int d = 0, cs = 0;
        for (int j = i; j < b; j++)
        {
            if (IsBlock(t, j)) d++;
            else if (t[j].Is("CASE")) cs++;
            else if (t[j].Is("END")) { if (cs > 0) cs--; else if (--d == 0) return j; }
        }
        throw new SqlErr(102, "Incorrect syntax: BEGIN without END.");
    }

    int Extent(List<T> t, int i, int b)
    {
        while (i < b && t[i].K == K.Semi) i++;
        if (i >= b) return b;
        if (IsBlock(t, i)) return MatchEnd(t, i, b) + 1;
        if (t[i].Is("IF") || t[i].Is("WHILE"))
        {
            int e1 = Extent(t, CondEnd(t, i + 1, b), b);
            if (t[i].Is("WHILE")) return e1;
            int j = e1; while (j < b && t[j].K == K.Semi) j++;
            return j < b && t[j].Is("ELSE") ? Extent(t, j + 1, b) : e1;
        }
        return SimpleEnd(t, i, b);
    }

    static int CondEnd(List<T> t, int i, int b)
    {
        int d = 0;
        for (int j = i; j < b; j++)
        {
            if (t[j].K == K.LP) d++; else if (t[j].K == K.RP) d--;
            else if (d == 0 && j > i && t[j].K == K.Word && StartKw.Contains(t[j].S)) return j;
        }
        return b;
    }

    static int SimpleEnd(List<T> t, int i, int b)
    {
        string first = t[i].U; int d = 0, cs = 0;
        for (int j = i + 1; j < b; j++)
        {
            var k = t[j];
            if (k.K == K.LP) { d++; continue; }
            if (k.K == K.RP) { d--; continue; }
            if (d > 0) continue;
            if (k.K == K.Semi) return j;
            if (k.Is("CASE")) { cs++; continue; }
            if (k.Is("END") && cs > 0) { cs--; continue; }
            if (cs > 0 || k.K != K.Word || !StartKw.Contains(k.S)) continue;
            var p = t[j - 1]; string u = k.U;
            if (p.Is("ON") || p.Is("TABLE") || p.Is("VIEW") || p.Is("PROCEDURE") || p.Is("PROC") || p.Is("FUNCTION") || p.Is("INDEX")) continue;
            if (u == "SELECT" && (first == "INSERT" || first == "WITH" || p.Is("UNION") || p.Is("ALL") || p.Is("EXCEPT") || p.Is("INTERSECT"))) continue;
            if (u == "SET" && (first == "UPDATE" || p.Is("DELETE") || p.Is("UPDATE"))) continue;
            if ((u == "EXEC" || u == "EXECUTE") && first == "INSERT") continue;
            return j;
        }
        return b;
    }

    bool Truth(List<T> cond, Ctx ctx)
    {
        var e = new List<T> { new T(K.Word, "CASE"), new T(K.Word, "WHEN") }; e.AddRange(cond);
        e.AddRange(new[] { new T(K.Word, "THEN"), new T(K.Num, "1"), new T(K.Word, "ELSE"), new T(K.Num, "0"), new T(K.Word, "END") });
        return Convert.ToInt64(Eval(e, ctx)) != 0;
    }

    object Eval(List<T> expr, Ctx ctx)
    {
        var tr = new List<T> { new T(K.Word, "SELECT") }; tr.AddRange(Tr(expr, ctx));
        using var c = Cmd(tr, ctx);
        var v = c.ExecuteScalar();
        return v is DBNull ? null : v;
    }

    SqliteCommand Cmd(List<T> tr, Ctx ctx)
    {
        var c = db.CreateCommand(); c.CommandText = Engine.Join(tr); c.CommandTimeout = 30;
        foreach (var t in tr)
            if (t.K == K.Var && !c.Parameters.Contains(t.S))
            {
                if (!ctx.Vars.TryGetValue(t.S, out var v)) throw new SqlErr(137, "Must declare the scalar variable \"" + t.S + "\".", 15);
                c.Parameters.AddWithValue(t.S, Engine.ToSqlite(v.Val));
            }
        return c;
    }

    void Done(int cmd, long count, bool hasCount) => o.Done((byte)(inProc ? 0xFF : 0xFD), 1 | (hasCount && !nocount ? 0x10 : 0), cmd, count);

    // ---------------------------------------------------------------- simple statements

    void Simple(List<T> s, Ctx ctx)
    {
        string w = s[0].K == K.Word ? s[0].U : "";
        switch (w)
        {
            case "GO": case "USE": case "END": case "ELSE": case "CONTINUE": return;
            case "BREAK": ctx.Break = true; return;
            case "DECLARE": Declare(s, ctx); return;
            case "SET": SetStmt(s, ctx); return;
            case "PRINT": o.Info(0xAB, 0, Convert.ToString(Eval(s.GetRange(1, s.Count - 1), ctx), CultureInfo.InvariantCulture) ?? ""); return;
            case "RAISERROR": RaiseError(s, ctx); return;
            case "THROW":
                {
                    var a = Engine.Split(s, 1, s.Count);
                    if (a.Count < 3) throw new SqlErr(50000, "THROW without arguments is not supported here.");
                    throw new SqlErr(Convert.ToInt32(Eval(a[0], ctx)), Convert.ToString(Eval(a[1], ctx)));
                }
            case "RETURN":
                if (s.Count > 1) ctx.Status = Convert.ToInt32(Eval(s.GetRange(1, s.Count - 1), ctx));
                ctx.Returned = true; return;
            case "BEGIN": BeginTran(); return;
            case "COMMIT": CommitTran(); return;
            case "ROLLBACK": RollbackTran(s.Count > 2 ? s[2].S : s.Count == 2 && !s[1].Is("TRAN") && !s[1].Is("TRANSACTION") && !s[1].Is("WORK") ? s[1].S : null); return;
            case "SAVE": SaveTran(s[s.Count - 1].S); return;
            case "EXEC": case "EXECUTE": ExecProc(s, ctx); return;
            case "CREATE":
                if (s.Count > 1 && s[1].Is("TABLE")) { CreateTable(s); return; }
                if (fmtonly) return;
                var ix = s.Where(t => !t.Is("CLUSTERED") && !t.Is("NONCLUSTERED")).ToList();
                int inc = Engine.IndexTop(ix, 0, ix.Count, "INCLUDE"); if (inc > 0) ix.RemoveRange(inc, Engine.Match(ix, inc + 1) - inc + 1);
                int wi = Engine.IndexTop(ix, 0, ix.Count, "WITH"); if (wi > 0) ix.RemoveRange(wi, ix.Count - wi);
                NonQuery(ix, ctx, 0); return;
            case "ALTER": AlterTable(s, ctx); return;
            case "DROP": Drop(s); return;
            // DELETE FROM keeps an AUTOINCREMENT identity key counting past the old highest value,
            // while SQL Server's TRUNCATE TABLE resets the identity to its seed.
            case "TRUNCATE": { int i = 2; var n = Engine.Name(s, ref i); NonQuery(new List<T> { new T(K.Word, "DELETE"), new T(K.Word, "FROM"), new T(K.Quoted, n) }, ctx, 0); return; }
            case "SELECT":
                if (AssignSelect(s, ctx)) return;
                break;
        }
        Query(s, ctx);
    }

    void NonQuery(List<T> s, Ctx ctx, int cmd)
    {
        using var c = Cmd(Tr(s, ctx), ctx);
        int n = c.ExecuteNonQuery(); rowcount = Math.Max(n, 0);
        Done(cmd, rowcount, cmd != 0);
    }

    void Declare(List<T> s, Ctx ctx)
    {
        foreach (var part in Engine.Split(s, 1, s.Count))
        {
            int i = 1; if (part.Count > 1 && part[1].Is("AS")) i = 2;
            if (i < part.Count && part[i].Is("TABLE")) throw new SqlErr(50000, "Table variables are not supported by this stand-in.");
            int eq = part.FindIndex(t => t.K == K.Op && t.S == "=");
            var ty = TType.Parse(Engine.TypeText(part, i, eq < 0 ? part.Count : eq)) ?? TType.NVar;
            var v = new V { T = ty }; ctx.Vars[part[0].S] = v;
            if (eq > 0) v.Val = ty.ToNet(Eval(part.GetRange(eq + 1, part.Count - eq - 1), ctx));
        }
    }

    void Assign(Ctx ctx, string name, object raw)
    {
        if (!ctx.Vars.TryGetValue(name, out var v)) throw new SqlErr(137, "Must declare the scalar variable \"" + name + "\".", 15);
        v.Val = v.T.ToNet(raw);
    }

    void SetStmt(List<T> s, Ctx ctx)
    {
        if (s.Count > 2 && s[1].K == K.Var)
        {
            var e = s.GetRange(3, s.Count - 3);
            if (s[2].S.Length == 2 && s[2].S[1] == '=')
            {
                var x = new List<T> { s[1], new T(K.Op, s[2].S.Substring(0, 1)), new T(K.LP, "(") }; x.AddRange(e); x.Add(new T(K.RP, ")")); e = x;
            }
            Assign(ctx, s[1].S, Eval(e, ctx)); return;
        }
        if (s.Count < 3) return;
        bool on = s[s.Count - 1].Is("ON");
        for (int i = 1; i < s.Count - 1; i++)
        {
            // Only NOCOUNT, FMTONLY and NO_BROWSETABLE take effect. Other SET statements, such as
            // SET ANSI_NULLS ON or SET TRANSACTION ISOLATION LEVEL, are accepted and ignored,
            // while SQL Server applies them.
            if (s[i].Is("NOCOUNT")) nocount = on;
            else if (s[i].Is("FMTONLY")) fmtonly = on;
            else if (s[i].Is("NO_BROWSETABLE")) browse = on;
        }
    }

    void RaiseError(List<T> s, Ctx ctx)
    {
        int lp = 1, rp = Engine.Match(s, lp);
        var a = Engine.Split(s, lp + 1, rp).Select(x => Eval(x, ctx)).ToList();
        string msg = Convert.ToString(a[0], CultureInfo.InvariantCulture) ?? "";
        int sev = a.Count > 1 ? Convert.ToInt32(a[1]) : 16, k = 3;
        // Placeholders are filled with plain ToString text, ignoring width, precision and flags,
        // and the state argument is skipped. The message number is always 50000 and a numeric
        // first argument is printed as text, while SQL Server formats printf-style and looks
        // numbers up in sys.messages.
        msg = System.Text.RegularExpressions.Regex.Replace(msg, @"%[-+ 0#]*\d*(?:\.\d+)?[disuxXoc]", m => k < a.Count ? Convert.ToString(a[k++], CultureInfo.InvariantCulture) : "(null)");
        if (sev <= 10) o.Info(0xAB, 50000, msg, (byte)sev);
        else { o.Error(0xAA, 50000, msg, (byte)Math.Min(sev, 25)); errored = true; }
    }

    void ExecProc(List<T> s, Ctx ctx)
    {
        int i = 1; string rc = null;
        if (i + 1 < s.Count && s[i].K == K.Var && s[i + 1].S == "=") { rc = s[i].S; i += 2; }
        string name = Engine.Name(s, ref i);
        if (!Engine.Procs.TryGetValue(name, out var p)) throw new SqlErr(2812, "Could not find stored procedure '" + name + "'.");
        var args = new List<(string, object)>(); var outs = new List<(string pn, string var)>();
        foreach (var a in Engine.Split(s, i, s.Count))
        {
            var x = a; string pn = null;
            if (x.Count > 2 && x[0].K == K.Var && x[1].S == "=") { pn = x[0].S; x = x.GetRange(2, x.Count - 2); }
            if (x.Count > 1 && (x[^1].Is("OUTPUT") || x[^1].Is("OUT"))) { x = x.GetRange(0, x.Count - 1); outs.Add((pn ?? p.Params[args.Count].Name, x[0].S)); }
            args.Add((pn ?? (args.Count < p.Params.Count ? p.Params[args.Count].Name : "?"), x.Count == 1 && x[0].Is("DEFAULT") ? null : Eval(x, ctx)));
        }
        bool was = inProc; inProc = true;
        Ctx c;
        try { c = RunProc(p, args); } finally { inProc = was; }
        foreach (var (pn, var) in outs) Assign(ctx, var, Engine.ToSqlite(c.Vars[pn].Val));
        if (rc != null) Assign(ctx, rc, (long)c.Status);
        o.ReturnStatus(c.Status);
        o.Done(0xFE, 1, 0, 0);
    }

    /// <summary>SELECT @a = expr, ... [FROM ...]: assigns the values of the last row.</summary>
    bool AssignSelect(List<T> s, Ctx ctx)
    {
        if (s.Count < 3 || s[1].K != K.Var || s[2].S != "=") return false;
        int end = ListEnd(s, 1);
        var items = Engine.Split(s, 1, end);
        var q = new List<T> { s[0] }; var names = new List<string>();
        foreach (var it in items)
        {
            if (q.Count > 1) q.Add(new T(K.Comma, ","));
            names.Add(it[0].S); q.AddRange(it.GetRange(2, it.Count - 2));
        }
        q.AddRange(s.GetRange(end, s.Count - end));
        using var c = Cmd(Tr(q, ctx), ctx); using var r = c.ExecuteReader();
        int n = 0;
        while (r.Read()) { n++; for (int i = 0; i < names.Count; i++) Assign(ctx, names[i], r.IsDBNull(i) ? null : r.GetValue(i)); }
        rowcount = n;
        return true;
    }

    static int ListEnd(List<T> s, int i)
    {
        int d = 0;
        for (int j = i; j < s.Count; j++)
        {
            if (s[j].K == K.LP) d++; else if (s[j].K == K.RP) d--;
            else if (d == 0 && (s[j].K == K.Semi || s[j].K == K.Word && "FROM INTO WHERE GROUP ORDER UNION EXCEPT INTERSECT FOR HAVING OPTION".Split(' ').Contains(s[j].U))) return j;
        }
        return s.Count;
    }

    // ---------------------------------------------------------------- queries and results

    void Query(List<T> s, Ctx ctx)
    {
        string first = s[0].K == K.Word ? s[0].U : "";
        List<T> xml = null;
        int fx = Engine.IndexTop(s, 0, s.Count, "FOR");
        if (fx > 0 && fx + 1 < s.Count && s[fx + 1].Is("XML")) { xml = s.GetRange(fx + 2, s.Count - fx - 2); s = s.GetRange(0, fx); }
        bool isSelect = first == "SELECT" || first == "WITH" || first == "VALUES";
        int cmd = first == "INSERT" ? 0xC3 : first == "UPDATE" ? 0xC5 : first == "DELETE" ? 0xC4 : first == "SELECT" ? 0xC1 : 0;
        // With FMTONLY ON, statements other than SELECT, WITH and VALUES are skipped. A SELECT
        // still runs and its rows are read and then not sent, while SQL Server returns the
        // metadata without executing the query.
        if (fmtonly && !isSelect) return;
        var items = first == "SELECT" ? Items(s, ctx) : null;
        using var c = Cmd(Tr(s, ctx), ctx);
        using var r = c.ExecuteReader();
        if (r.FieldCount == 0) { rowcount = Math.Max(r.RecordsAffected, 0); Done(cmd, rowcount, cmd != 0); return; }
        int fc = r.FieldCount;
        var schema = r.GetSchemaTable();
        var rows = new List<object[]>();
        while (r.Read()) { var a = new object[fc]; for (int i = 0; i < fc; i++) a[i] = r.IsDBNull(i) ? null : r.GetValue(i); rows.Add(a); }
        rowcount = rows.Count;
        var cols = new List<RCol>();
        for (int i = 0; i < fc; i++)
        {
            var rc = new RCol { Name = r.GetName(i) };
            string bt = schema.Rows[i]["BaseTableName"] as string, bc = schema.Rows[i]["BaseColumnName"] as string;
            Col col = null; Table tb = null;
            if (bt != null && bc != null && Engine.Tables.TryGetValue(bt, out tb)) col = tb.Cols.FirstOrDefault(x => x.Name.Equals(bc, StringComparison.OrdinalIgnoreCase));
            var it = items != null && i < items.Count ? items[i] : null;
            if (col != null)
            {
                rc.T = col.T; rc.Nullable = !col.NotNull; rc.Identity = col.Identity; rc.Key = col.Pk; rc.Updatable = !col.Identity;
                rc.BaseTable = tb.Name; rc.BaseCol = col.Name;
            }
            else
            {
                // Expression columns without a hint are typed from their values. Any text gives
                // nvarchar, a real gives float, and otherwise int or bigint is used. So a decimal
                // expression comes back as float and an empty result as int, while SQL Server
                // derives the type from the expression.
                rc.T = it?.Hint ?? Infer(rows, i);
                if (it != null && it.Alias == null && !it.ColRef) rc.Name = "";
            }
            if (!rc.Nullable) rc.T = rc.T.NotNull();
            cols.Add(rc);
        }
        if (xml != null) { XmlResult(s, xml, cols, rows); Done(0xC1, 1, true); return; }
        // convert before writing so a conversion error leaves no half-written result
        var vals = rows.Select(row => row.Select((v, i) => cols[i].T.ToNet(v)).ToArray()).ToList();
        ColMeta(cols);
        if (!fmtonly) foreach (var row in vals) { o.W.Write((byte)0xD1); for (int i = 0; i < fc; i++) cols[i].T.WriteVal(o.W, row[i]); }
        Done(0xC1, fmtonly ? 0 : rows.Count, !fmtonly);
    }

    void ColMeta(List<RCol> cols)
    {
        var w = o.W;
        w.Write((byte)0x81); w.Write((ushort)cols.Count);
        foreach (var c in cols)
        {
            w.Write(0); w.Write((ushort)((c.Nullable ? 1 : 0) | (c.Updatable ? 8 : 0) | (c.Identity ? 0x10 : 0)));
            c.T.WriteInfo(w); o.BVar(c.Name);
        }
        if (!browse) return;
        var tabs = cols.Where(c => c.BaseTable != null).Select(c => c.BaseTable).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        var t = new Tds();
        foreach (var n in tabs) { t.W.Write((byte)2); t.USVar("dbo"); t.USVar(n); }
        var b = t.ToArray(); w.Write((byte)0xA4); w.Write((ushort)b.Length); w.Write(b);
        t = new Tds();
        for (int i = 0; i < cols.Count; i++)
        {
            var c = cols[i]; int tn = c.BaseTable == null ? 0 : tabs.FindIndex(x => x.Equals(c.BaseTable, StringComparison.OrdinalIgnoreCase)) + 1;
            bool diff = c.BaseCol != null && c.BaseCol != c.Name;
            t.W.Write((byte)(i + 1)); t.W.Write((byte)tn); t.W.Write((byte)((c.Key ? 8 : 0) | (tn == 0 ? 4 : 0) | (diff ? 0x20 : 0)));
            if (diff) t.BVar(c.BaseCol);
        }
        b = t.ToArray(); w.Write((byte)0xA5); w.Write((ushort)b.Length); w.Write(b);
    }

    static TType Infer(List<object[]> rows, int i)
    {
        bool isInt = false, isReal = false, isText = false, isBlob = false, big = false; int len = 0;
        foreach (var r in rows)
            switch (r[i])
            {
                case long l: isInt = true; if (l > int.MaxValue || l < int.MinValue) big = true; break;
                case double: isReal = true; break;
                case string s: isText = true; len = Math.Max(len, s.Length); break;
                case byte[]: isBlob = true; break;
            }
        if (isText) return len > 4000 ? TType.NMax : TType.NVar;
        if (isBlob) return TType.VarBinMax;
        if (isReal) return TType.Float;
        return big ? TType.BigInt : TType.Int;
    }

    /// <summary>Select-list analysis on the T-SQL text: aliases and type hints for expression columns.</summary>
    List<Item> Items(List<T> s, Ctx ctx)
    {
        int i = 1, n = s.Count;
        if (i < n && (s[i].Is("DISTINCT") || s[i].Is("ALL"))) i++;
        if (i < n && s[i].Is("TOP"))
        {
            i++; i = i < n && s[i].K == K.LP ? Engine.Match(s, i) + 1 : i + 1;
            if (i < n && s[i].Is("PERCENT")) i++;
            if (i + 1 < n && s[i].Is("WITH") && s[i + 1].Is("TIES")) i += 2;
        }
        var list = new List<Item>();
        var tables = s.Where(t => t.IsName && Engine.Tables.ContainsKey(t.S)).Select(t => Engine.Tables[t.S]).Distinct().ToList();
        foreach (var it0 in Engine.Split(s, i, ListEnd(s, i)))
        {
            var it = it0; var item = new Item();
            if (it.Count == 0 || it[^1].S == "*") break;
            if (it.Count >= 3 && it[^2].Is("AS")) { item.Alias = it[^1].S; it = it.GetRange(0, it.Count - 2); }
            else if (it.Count >= 2 && it[^1].IsName && !NotAlias.Contains(it[^1].S) && it[^2].K != K.Dot && it[^2].K != K.Op) { item.Alias = it[^1].S; it = it.GetRange(0, it.Count - 1); }
            else if (it.Count >= 3 && it[0].IsName && it[1].S == "=") { item.Alias = it[0].S; it = it.GetRange(2, it.Count - 2); }
            item.ColRef = it.Count > 0 && it.Count % 2 == 1 && it.Select((t, k) => k % 2 == 0 ? t.IsName : t.K == K.Dot).All(x => x);
            try { item.Hint = Hint(it, ctx, tables); } catch { }
            list.Add(item);
        }
        return list;
    }

    TType Hint(List<T> e, Ctx ctx, List<Table> tables)
    {
        if (e.Count >= 3 && e[0].Is("dbo") && e[1].K == K.Dot) e = e.GetRange(2, e.Count - 2);
        if (e.Count == 0) return null;
        var f = e[0];
        if (e.Count == 1)
            switch (f.K)
            {
                case K.Sys: return f.S.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase) ? TType.Numeric38 : f.S.Equals("@@VERSION", StringComparison.OrdinalIgnoreCase) || f.S.Equals("@@SERVERNAME", StringComparison.OrdinalIgnoreCase) ? TType.NVar : TType.Int;
                case K.Str: return TType.Parse("varchar(" + Math.Max(1, f.S.Length) + ")");
                case K.NStr: return TType.Parse("nvarchar(" + Math.Max(1, f.S.Length) + ")");
                case K.Var: return ctx.Vars.TryGetValue(f.S, out var v) ? v.T : null;
                case K.Num:
                    if (f.S.Contains('e') || f.S.Contains('E')) return TType.Float;
                    if (f.S.Contains('.')) { int sc = f.S.Length - f.S.IndexOf('.') - 1, p = Math.Max(f.S.Replace(".", "").TrimStart('0').Length, sc); return TType.Parse("numeric(" + Math.Max(p, 1) + "," + sc + ")"); }
                    return long.TryParse(f.S, out var l) && l <= int.MaxValue ? TType.Int : TType.Parse("numeric(" + f.S.Length + ",0)");
                case K.Word: if (f.Is("CURRENT_TIMESTAMP")) return TType.DateTime; break;
            }
        if (f.K != K.Word || e.Count < 3 || e[1].K != K.LP || Engine.Match(e, 1) != e.Count - 1) return null;
        switch (f.U)
        {
            case "SCOPE_IDENTITY": case "IDENT_CURRENT": return TType.Numeric38;
            case "COUNT": return TType.Int;
            case "COUNT_BIG": return TType.BigInt;
            case "CAST": return TType.Parse(Engine.TypeText(e, Engine.IndexTop(e, 2, e.Count - 1, "AS") + 1, e.Count - 1));
            case "CONVERT": { int c = Engine.IndexTop(e, 2, e.Count - 1, ","); c = e.FindIndex(2, t => t.K == K.Comma); return TType.Parse(Engine.TypeText(e, 2, c)); }
            case "GETDATE": case "GETUTCDATE": case "DATEADD": return TType.DateTime;
            case "SYSDATETIME": case "SYSUTCDATETIME": return TType.Parse("datetime2");
            case "NEWID": return TType.Guid;
            case "LEN": case "DATALENGTH": case "CHARINDEX": case "YEAR": case "MONTH": case "DAY": case "DATEDIFF": case "DATEPART": return TType.Int;
            case "SUM": case "MIN": case "MAX": case "AVG":
                {
                    var name = e[e.Count - 2];
                    if (!name.IsName) return null;
                    var col = tables.SelectMany(t => t.Cols).FirstOrDefault(c => c.Name.Equals(name.S, StringComparison.OrdinalIgnoreCase));
                    if (col == null) return null;
                    if ((f.U == "SUM" || f.U == "AVG") && col.T.Id == 0x26 && col.T.Len < 4) return TType.Int;
                    if ((f.U == "SUM" || f.U == "AVG") && col.T.Id == 0x68) return null;
                    return col.T;
                }
        }
        return Engine.Funcs.TryGetValue(f.S, out var fn) && !fn.IsTable ? fn.Returns : null;
    }

    void XmlResult(List<T> s, List<T> spec, List<RCol> cols, List<object[]> rows)
    {
        string mode = spec.Count > 0 ? spec[0].U : "RAW", elem = "row", root = null;
        bool elements = false, type = false;
        for (int i = 1; i < spec.Count; i++)
        {
            if (spec[i].K == K.LP && i == 1 && i + 1 < spec.Count && spec[i + 1].K is K.Str or K.NStr) elem = spec[i + 1].S;
            if (spec[i].Is("ELEMENTS")) elements = true;
            if (spec[i].Is("TYPE")) type = true;
            if (spec[i].Is("ROOT")) root = i + 2 < spec.Count && spec[i + 1].K == K.LP && spec[i + 2].K is K.Str or K.NStr ? spec[i + 2].S : "root";
        }
        // PATH only switches to element output; column names such as @id or a/b are not turned
        // into attributes or nesting, as SQL Server does.
        if (mode == "PATH") elements = true;
        if (mode == "AUTO")
        {
            // AUTO names rows after the first FROM table or its alias and writes every column on
            // that one element; SQL Server nests joined tables' columns as child elements.
            int f = Engine.IndexTop(s, 0, s.Count, "FROM"), i = f + 1;
            var parts = new List<string>();
            while (i < s.Count && s[i].IsName) { parts.Add(s[i].S); i++; if (i < s.Count && s[i].K == K.Dot) i++; else break; }
            elem = string.Join(".", parts);
            if (i < s.Count && s[i].K == K.LP) i = Engine.Match(s, i) + 1;
            if (i < s.Count && s[i].Is("AS")) i++;
            if (i < s.Count && s[i].IsName && !NotAlias.Contains(s[i].S)) elem = s[i].S;
        }
        var sb = new StringBuilder(); var ci = CultureInfo.InvariantCulture;
        string X(object v, TType t) => v switch
        {
            DateTime d => t.Id == 0x28 ? d.ToString("yyyy-MM-dd", ci) : d.ToString(d.Millisecond == 0 ? "yyyy-MM-ddTHH:mm:ss" : "yyyy-MM-ddTHH:mm:ss.fff", ci),
            bool b => b ? "1" : "0",
            decimal m => m.ToString(t.Id == 0x6E ? "F4" : "F" + t.Scale, ci),
            double db => db.ToString("R", ci),
            float fl => fl.ToString("R", ci),
            byte[] bs => Convert.ToBase64String(bs),
            Guid g => g.ToString().ToUpperInvariant(),
            _ => Convert.ToString(v, ci)
        };
        string en = XmlConvert.EncodeName(elem);
        foreach (var row in rows)
        {
            sb.Append('<').Append(en);
            var inner = new StringBuilder();
            for (int i = 0; i < cols.Count; i++)
            {
                var v = cols[i].T.ToNet(row[i]); if (v == null) continue;
                string n = XmlConvert.EncodeName(cols[i].Name == "" ? "c" + i : cols[i].Name), x = X(v, cols[i].T);
                if (elements) inner.Append('<').Append(n).Append('>').Append(System.Security.SecurityElement.Escape(x)).Append("</").Append(n).Append('>');
                else sb.Append(' ').Append(n).Append("=\"").Append(System.Security.SecurityElement.Escape(x)).Append('"');
            }
            if (inner.Length > 0) sb.Append('>').Append(inner).Append("</").Append(en).Append('>'); else sb.Append("/>");
        }
        string xml = sb.ToString();
        if (root != null) xml = "<" + root + ">" + xml + "</" + root + ">";
        var col = new RCol { Name = "XML_F52E2B61-18A1-11d1-B105-00805F49916B", T = type ? TType.Parse("xml") : TType.NMax };
        ColMeta(new List<RCol> { col });
        if (!fmtonly && (rows.Count > 0 || root != null)) { o.W.Write((byte)0xD1); col.T.WriteVal(o.W, xml); }
    }

    // ---------------------------------------------------------------- T-SQL -> SQLite

    static T W(string s) => new T(K.Word, s);

    List<T> Tr(List<T> s, Ctx ctx)
    {
        var o = new List<T>(); var lim = new List<(int d, List<T> n)>(); int depth = 0;
        void Flush(int d) { for (int k = lim.Count - 1; k >= 0; k--) if (lim[k].d == d) { o.Add(W("LIMIT")); o.AddRange(lim[k].n); lim.RemoveAt(k); } }
        bool StrTok(T t) => t.K == K.Str || t.K == K.NStr || (t.K == K.Var && ctx.Vars.TryGetValue(t.S, out var v) && v.T.IsText);
        for (int i = 0; i < s.Count; i++)
        {
            var t = s[i];
            T Nx(int k) => i + k < s.Count ? s[i + k] : null;
            if (t.IsName && Nx(1)?.K == K.Dot && Nx(2) != null && Nx(2).Is("dbo") && Nx(3)?.K == K.Dot) { i++; continue; }
            if (t.IsName && Nx(1)?.K == K.Dot && Nx(2)?.K == K.Dot) { i += 2; continue; }
            if (t.IsName && t.S.Equals("dbo", StringComparison.OrdinalIgnoreCase) && Nx(1)?.K == K.Dot && Nx(2) != null && Nx(2).IsName) { i++; continue; }
            switch (t.K)
            {
                case K.LP: depth++; o.Add(t); continue;
                case K.RP: Flush(depth); depth--; o.Add(t); continue;
                case K.NStr: o.Add(new T(K.Str, t.S)); continue;
                // + becomes || only when the neighbouring token is a string literal or a
                // text-typed variable. Between two text columns it stays SQLite's numeric
                // addition, while SQL Server concatenates them.
                case K.Op when t.S == "+": o.Add((o.Count > 0 && StrTok(o[^1])) || (Nx(1) != null && StrTok(Nx(1))) ? new T(K.Op, "||") : t); continue;
                case K.Sys:
                    switch (t.U)
                    {
                        // last_insert_rowid() gives the last rowid inserted on this connection by
                        // any INSERT, and SCOPE_IDENTITY maps to it too. So both return the same
                        // value, even after an insert into a table without IDENTITY, where SQL
                        // Server's @@IDENTITY gives NULL.
                        case "@@IDENTITY": o.Add(W("last_insert_rowid")); o.Add(new T(K.LP, "(")); o.Add(new T(K.RP, ")")); break;
                        case "@@ROWCOUNT": o.Add(new T(K.Num, rowcount.ToString())); break;
                        case "@@TRANCOUNT": o.Add(new T(K.Num, tranCount.ToString())); break;
                        case "@@SPID": o.Add(new T(K.Num, spid.ToString())); break;
                        case "@@VERSION": o.Add(new T(K.Str, "Microsoft SQL Server 2019 (stand-in on SQLite)")); break;
                        case "@@SERVERNAME": o.Add(new T(K.Str, "TDOSTANDIN")); break;
                        // Any other @@ variable, such as @@ERROR or @@FETCH_STATUS, is replaced by
                        // 0, while SQL Server reports its real value.
                        default: o.Add(new T(K.Num, "0")); break;
                    }
                    continue;
                case K.Word: break;
                default: o.Add(t); continue;
            }
            string u = t.U;
            if (Nx(1)?.K == K.LP)
            {
                // User functions are expanded inline, with each parameter replaced by its
                // argument's text. An argument used twice in the body is therefore evaluated
                // twice, so NEWID() passed in can give two values, while SQL Server evaluates each
                // argument once.
                if (Engine.Funcs.TryGetValue(t.S, out var f))
                {
                    int e = Engine.Match(s, i + 1);
                    var args = Engine.Split(s, i + 2, e);
                    var body = new List<T>();
                    foreach (var bt in f.Body)
                    {
                        int pi = bt.K == K.Var ? f.Params.FindIndex(p => p.name.Equals(bt.S, StringComparison.OrdinalIgnoreCase)) : -1;
                        if (pi < 0) { body.Add(bt); continue; }
                        body.Add(new T(K.LP, "(")); if (pi < args.Count && !(args[pi].Count == 1 && args[pi][0].Is("DEFAULT"))) body.AddRange(args[pi]); else body.Add(W("NULL")); body.Add(new T(K.RP, ")"));
                    }
                    o.Add(new T(K.LP, "(")); o.AddRange(Tr(body, ctx)); o.Add(new T(K.RP, ")"));
                    i = e;
                    if (f.IsTable && !(Nx(1) != null && (Nx(1).Is("AS") || Nx(1).K == K.Quoted || Nx(1).K == K.Word && !NotAlias.Contains(Nx(1).S)))) o.Add(new T(K.Quoted, f.Name));
                    continue;
                }
                switch (u)
                {
                    case "SCOPE_IDENTITY": o.Add(W("last_insert_rowid")); continue;
                    case "GETDATE": case "SYSDATETIME": o.Add(new T(K.Raw, NowLocal)); i = Engine.Match(s, i + 1); continue;
                    case "GETUTCDATE": case "SYSUTCDATETIME": o.Add(new T(K.Raw, NowUtc)); i = Engine.Match(s, i + 1); continue;
                    case "ISNULL": o.Add(W("ifnull")); continue;
                    case "LEN": o.Add(W("tlen")); continue;
                    case "SUBSTRING": o.Add(W("substr")); continue;
                    case "LEFT": o.Add(W("tleft")); continue;
                    case "RIGHT": o.Add(W("tright")); continue;
                    case "COUNT_BIG": o.Add(W("count")); continue;
                    case "CEILING": o.Add(W("ceil")); continue;
                    case "DATEADD": case "DATEDIFF": case "DATEPART": case "DATENAME":
                        o.Add(W("t" + u.ToLowerInvariant())); o.Add(new T(K.LP, "(")); o.Add(new T(K.Str, s[i + 2].S)); depth++; i += 2; continue;
                    case "CAST":
                        {
                            int e = Engine.Match(s, i + 1), a = Engine.IndexTop(s, i + 2, e, "AS");
                            Cast(o, Tr(s.GetRange(i + 2, a - i - 2), ctx), TType.Parse(Engine.TypeText(s, a + 1, e))); i = e; continue;
                        }
                    case "CONVERT":
                        {
                            int e = Engine.Match(s, i + 1); var a = Engine.Split(s, i + 2, e);
                            Cast(o, Tr(a[1], ctx), TType.Parse(Engine.TypeText(a[0], 0, a[0].Count))); i = e; continue;
                        }
                }
            }
            switch (u)
            {
                case "TOP":
                    {
                        int j = i + 1; List<T> n;
                        if (s[j].K == K.LP) { int e = Engine.Match(s, j); n = s.GetRange(j, e - j + 1); j = e + 1; } else { n = new List<T> { s[j] }; j++; }
                        if (j < s.Count && s[j].Is("PERCENT")) j++;
                        if (j + 1 < s.Count && s[j].Is("WITH") && s[j + 1].Is("TIES")) j += 2;
                        // TOP becomes a LIMIT written when its parenthesis level closes, and
                        // PERCENT and WITH TIES are skipped. So TOP 10 PERCENT yields at most 10
                        // rows and tied rows past the limit are dropped, unlike SQL Server.
                        lim.Add((depth, Tr(n, ctx))); i = j - 1; continue;
                    }
                case "CURRENT_TIMESTAMP": o.Add(new T(K.Raw, NowLocal)); continue;
                case "WITH" when Nx(1)?.K == K.LP && Nx(2) != null && Nx(2).K == K.Word && "NOLOCK READUNCOMMITTED ROWLOCK UPDLOCK HOLDLOCK NOWAIT READPAST TABLOCK TABLOCKX XLOCK PAGLOCK READCOMMITTED SERIALIZABLE".Split(' ').Contains(Nx(2).U):
                    i = Engine.Match(s, i + 1); continue;
                case "OFFSET":
                    {
                        int j = i + 1; var n = new List<T>(); while (j < s.Count && !s[j].Is("ROWS") && !s[j].Is("ROW")) n.Add(s[j++]);
                        j++; var m = new List<T> { new T(K.Num, "-1") };
                        if (j < s.Count && s[j].Is("FETCH")) { j += 2; m = new List<T>(); while (j < s.Count && !s[j].Is("ROWS") && !s[j].Is("ROW")) m.Add(s[j++]); j++; if (j < s.Count && s[j].Is("ONLY")) j++; }
                        o.Add(W("LIMIT")); o.AddRange(Tr(m, ctx)); o.Add(W("OFFSET")); o.AddRange(Tr(n, ctx)); i = j - 1; continue;
                    }
            }
            o.Add(t);
        }
        while (lim.Count > 0) Flush(lim[^1].d);
        return o;
    }

    static void Cast(List<T> o, List<T> ex, TType t)
    {
        var lp = new T(K.LP, "("); var rp = new T(K.RP, ")");
        if (t != null && t.Id == 0x28) { o.Add(W("date")); o.Add(lp); o.AddRange(ex); o.Add(rp); return; }
        if (t != null && (t.Id == 0x6F || t.Id == 0x2A)) { o.Add(W("strftime")); o.Add(lp); o.Add(new T(K.Str, "%Y-%m-%d %H:%M:%f")); o.Add(new T(K.Comma, ",")); o.AddRange(ex); o.Add(rp); return; }
        // Even rounded, these types come back as SQLite REAL values, not as exact decimals as in
        // SQL Server.
        bool round = t != null && (t.Id == 0x6A || t.Id == 0x6C || t.Id == 0x6E);
        if (round) { o.Add(W("round")); o.Add(lp); }
        o.Add(W("CAST")); o.Add(lp); o.AddRange(ex); o.Add(W("AS")); o.Add(W(t?.Affinity() ?? "TEXT")); o.Add(rp);
        if (round) { o.Add(new T(K.Comma, ",")); o.Add(new T(K.Num, (t.Id == 0x6E ? 4 : t.Scale).ToString())); o.Add(rp); }
    }

    // ---------------------------------------------------------------- DDL

    string ColumnDef(List<T> d, Table tbl, Ctx ctx, bool identityKey)
    {
        var col = new Col { Name = d[0].S }; int i = 1;
        int te = i + 1; if (te < d.Count && d[te].K == K.LP) te = Engine.Match(d, te) + 1;
        if (d.Count > 1 && d[1].Is("AS")) throw new SqlErr(50000, "Computed columns are not supported by this stand-in.");
        col.T = TType.Parse(Engine.TypeText(d, 1, te)) ?? throw new SqlErr(2715, "Column, parameter, or variable #" + (tbl.Cols.Count + 1) + ": Cannot find data type " + d[1].S + ".");
        var sb = new StringBuilder(); var rest = new List<T>();
        for (i = te; i < d.Count; i++)
        {
            // The IDENTITY seed and increment are skipped, so a key IDENTITY(100,5) column numbers
            // rows 1, 2, 3 where SQL Server gives 100, 105, 110.
            if (d[i].Is("IDENTITY")) { col.Identity = true; if (i + 1 < d.Count && d[i + 1].K == K.LP) i = Engine.Match(d, i + 1); continue; }
            if (d[i].Is("PRIMARY")) { col.Pk = true; i++; if (i + 1 < d.Count && (d[i + 1].Is("CLUSTERED") || d[i + 1].Is("NONCLUSTERED"))) i++; continue; }
            if (d[i].Is("NOT") && i + 1 < d.Count && d[i + 1].Is("NULL")) { col.NotNull = true; i++; continue; }
            if (d[i].Is("NULL") || d[i].Is("ROWGUIDCOL") || d[i].Is("SPARSE") || d[i].Is("CLUSTERED") || d[i].Is("NONCLUSTERED")) continue;
            if (d[i].Is("COLLATE")) { i++; continue; }
            if (d[i].Is("CONSTRAINT")) { i++; continue; }
            if (d[i].Is("DEFAULT"))
            {
                int j = i + 1; var e = new List<T>();
                if (d[j].K == K.LP) { int m = Engine.Match(d, j); e = d.GetRange(j, m - j + 1); j = m + 1; }
                else { e.Add(d[j]); j++; if (j < d.Count && d[j].K == K.LP) { int m = Engine.Match(d, j); e.AddRange(d.GetRange(j, m - j + 1)); j = m + 1; } }
                rest.Add(W("DEFAULT")); rest.Add(new T(K.LP, "(")); rest.AddRange(e); rest.Add(new T(K.RP, ")")); i = j - 1; continue;
            }
            rest.Add(d[i]);
        }
        tbl.Cols.Add(col);
        sb.Append('"').Append(col.Name.Replace("\"", "\"\"")).Append("\" ");
        if (col.Identity && identityKey) { sb.Append("INTEGER PRIMARY KEY AUTOINCREMENT"); col.NotNull = true; }
        else
        {
            sb.Append(col.Identity ? "INTEGER" : col.T.Affinity());
            if (col.T.IsText && col.T.Id != 0xF1 || col.T.Id == 0x24) sb.Append(" COLLATE NOCASE");
            if (col.NotNull) sb.Append(" NOT NULL");
            if (col.Pk) sb.Append(" PRIMARY KEY");
        }
        if (col.Identity) col.Pk |= identityKey && (col.Pk || tbl.Cols.Count > 0 && false);
        if (rest.Count > 0) sb.Append(' ').Append(Engine.Join(Tr(rest, ctx)));
        return sb.ToString();
    }

    void CreateTable(List<T> s)
    {
        int i = 2; string name = Engine.Name(s, ref i);
        int rp = Engine.Match(s, i);
        var defs = Engine.Split(s, i + 1, rp);
        var tbl = new Table { Name = name }; var parts = new List<string>(); var ctx = new Ctx();
        static bool IsCons(List<T> d) => d[0].Is("CONSTRAINT") || d[0].Is("PRIMARY") || d[0].Is("UNIQUE") || d[0].Is("FOREIGN") || d[0].Is("CHECK") || d[0].Is("INDEX");
        static List<string> KeyCols(List<T> d) { int k = d.FindIndex(t => t.K == K.LP); return k < 0 ? new List<string>() : Engine.Split(d, k + 1, Engine.Match(d, k)).Select(x => x[0].S).ToList(); }
        List<string> pk = null;
        foreach (var d0 in defs) { var d = d0[0].Is("CONSTRAINT") ? d0.GetRange(2, d0.Count - 2) : d0; if (d[0].Is("PRIMARY")) pk = KeyCols(d); }
        bool inlinePk = defs.Any(d => !IsCons(d) && d.Any(t => t.Is("PRIMARY")));
        foreach (var d0 in defs)
        {
            if (d0.Count == 0) continue;
            var d = d0[0].Is("CONSTRAINT") ? d0.GetRange(2, d0.Count - 2) : d0;
            if (IsCons(d0))
            {
                // INDEX definitions inside CREATE TABLE are dropped, so no index is built, while
                // SQL Server creates it.
                if (d[0].Is("INDEX")) continue;
                var cl = d.Where(t => !t.Is("CLUSTERED") && !t.Is("NONCLUSTERED") && !t.Is("ASC") && !t.Is("DESC")).ToList();
                int wi = Engine.IndexTop(cl, 0, cl.Count, "WITH"); if (wi > 0) cl = cl.GetRange(0, wi);
                if (d[0].Is("PRIMARY") && pk.Count == 1 && tbl.Cols.Concat(new Col[0]).Any(c => false)) { }
                parts.Add(Engine.Join(Tr(cl, ctx)));
                continue;
            }
            // An IDENTITY column in a table with no declared primary key still becomes SQLite's
            // INTEGER PRIMARY KEY, so its values are forced unique, which SQL Server does not
            // enforce for IDENTITY alone.
            bool idKey = d.Any(t => t.Is("IDENTITY")) && (d.Any(t => t.Is("PRIMARY")) || (pk == null && !inlinePk));
            parts.Add(ColumnDef(d, tbl, ctx, idKey));
        }
        if (pk != null)
        {
            foreach (var c in tbl.Cols) if (pk.Contains(c.Name, StringComparer.OrdinalIgnoreCase)) { c.Pk = true; c.NotNull = true; }
            var idc = tbl.Cols.FirstOrDefault(c => c.Identity);
            if (idc != null && pk.Count == 1 && pk[0].Equals(idc.Name, StringComparison.OrdinalIgnoreCase))
            {
                int k = tbl.Cols.IndexOf(idc); var ci = parts.FindIndex(p => p.StartsWith("\"" + idc.Name + "\"", StringComparison.OrdinalIgnoreCase));
                parts[ci] = "\"" + idc.Name + "\" INTEGER PRIMARY KEY AUTOINCREMENT";
                parts.RemoveAll(p => p.StartsWith("PRIMARY", StringComparison.OrdinalIgnoreCase) || p.StartsWith("CONSTRAINT", StringComparison.OrdinalIgnoreCase) && p.Contains("PRIMARY"));
            }
        }
        if (fmtonly) return;
        Raw("CREATE " + (name.StartsWith("#") ? "TEMP " : "") + "TABLE \"" + name + "\" (" + string.Join(", ", parts) + ")");
        Engine.Tables[name] = tbl;
        Done(0, 0, false);
    }

    void AlterTable(List<T> s, Ctx ctx)
    {
        int i = 2; string name = Engine.Name(s, ref i);
        if (!s[1].Is("TABLE") || !Engine.Tables.TryGetValue(name, out var tbl)) { NonQuery(s, ctx, 0); return; }
        if (s[i].Is("ADD") && !(s[i + 1].Is("CONSTRAINT") || s[i + 1].Is("PRIMARY") || s[i + 1].Is("FOREIGN") || s[i + 1].Is("UNIQUE") || s[i + 1].Is("CHECK")))
        {
            foreach (var d in Engine.Split(s, i + 1, s.Count))
            {
                var copy = new Table { Name = tbl.Name, Cols = new List<Col>(tbl.Cols) };
                Raw("ALTER TABLE \"" + name + "\" ADD COLUMN " + ColumnDef(d, copy, ctx, false));
                tbl.Cols.Add(copy.Cols[^1]);
            }
        }
        else if (s[i].Is("DROP") && s[i + 1].Is("COLUMN"))
        {
            Raw("ALTER TABLE \"" + name + "\" DROP COLUMN \"" + s[i + 2].S + "\"");
            tbl.Cols.RemoveAll(c => c.Name.Equals(s[i + 2].S, StringComparison.OrdinalIgnoreCase));
        }
        Done(0, 0, false);
    }

    void Drop(List<T> s)
    {
        string kind = s[1].U; int i = 2; bool ifExists = false;
        if (s.Count > 3 && s[2].Is("IF") && s[3].Is("EXISTS")) { ifExists = true; i = 4; }
        if (kind == "INDEX") { string ix = Engine.Name(s, ref i); Raw("DROP INDEX " + (ifExists ? "IF EXISTS " : "") + "\"" + ix + "\""); return; }
        while (i < s.Count)
        {
            string name = Engine.Name(s, ref i);
            if (i < s.Count && s[i].K == K.Comma) i++;
            switch (kind)
            {
                case "TABLE": case "VIEW":
                    try { Raw("DROP " + kind + (ifExists ? " IF EXISTS" : "") + " \"" + name + "\""); }
                    catch (SqliteException) when (!ifExists) { throw new SqlErr(3701, "Cannot drop the " + kind.ToLowerInvariant() + " '" + name + "', because it does not exist or you do not have permission."); }
                    if (kind == "TABLE") Engine.Tables.TryRemove(name, out _);
                    break;
                case "PROC": case "PROCEDURE": case "FUNCTION":
                    bool ok = kind == "FUNCTION" ? Engine.Funcs.TryRemove(name, out _) : Engine.Procs.TryRemove(name, out _);
                    if (!ok && !ifExists) throw new SqlErr(3701, "Cannot drop the " + (kind == "FUNCTION" ? "function" : "procedure") + " '" + name + "', because it does not exist or you do not have permission.");
                    break;
                default: throw new SqlErr(50000, "DROP " + kind + " is not supported by this stand-in.");
            }
        }
    }

    void CreateObject(List<T> t, int k, int b, bool replace)
    {
        string kind = t[k].U; int i = k + 1; string name = Engine.Name(t, ref i);
        if (kind == "VIEW")
        {
            int a = Engine.IndexTop(t, i, b, "AS");
            var sel = t.GetRange(a + 1, b - a - 1); while (sel.Count > 0 && sel[^1].K == K.Semi) sel.RemoveAt(sel.Count - 1);
            if (replace) Raw("DROP VIEW IF EXISTS \"" + name + "\"");
            string cols = t[i].K == K.LP ? " " + Engine.Join(t.GetRange(i, Engine.Match(t, i) - i + 1)) : "";
            Raw("CREATE VIEW \"" + name + "\"" + cols + " AS " + Engine.Join(Tr(sel, new Ctx())));
        }
        else if (kind == "PROC" || kind == "PROCEDURE")
        {
            var p = new Proc { Name = name };
            int a = Engine.IndexTop(t, i, b, "AS");
            int pe = a; int wi = Engine.IndexTop(t, i, a, "WITH"); if (wi > 0) pe = wi;
            int ps = i; if (ps < pe && t[ps].K == K.LP) { pe = Engine.Match(t, ps); ps++; }
            foreach (var d in Engine.Split(t, ps, pe))
            {
                var pd = new PDef { Name = d[0].S }; int j = d.Count > 1 && d[1].Is("AS") ? 2 : 1, e = j;
                while (e < d.Count && !(d[e].K == K.Op && d[e].S == "=") && !d[e].Is("OUTPUT") && !d[e].Is("OUT") && !d[e].Is("READONLY")) e++;
                pd.T = TType.Parse(Engine.TypeText(d, j, e)) ?? TType.NVar;
                if (e < d.Count && d[e].S == "=") { int f = e + 1; e = f + 1; while (e < d.Count && !d[e].Is("OUTPUT") && !d[e].Is("OUT")) e++; pd.Default = d.GetRange(f, e - f); }
                pd.Output = e < d.Count && (d[e].Is("OUTPUT") || d[e].Is("OUT"));
                p.Params.Add(pd);
            }
            p.Body = t.GetRange(a + 1, b - a - 1);
            if (!replace && Engine.Procs.ContainsKey(name)) throw new SqlErr(2714, "There is already an object named '" + name + "' in the database.");
            // The body is kept as tokens and parsed only when the procedure runs, so a syntax
            // error shows up on EXEC; SQL Server rejects it at CREATE time.
            Engine.Procs[name] = p;
        }
        else if (kind == "FUNCTION")
        {
            var f = new Func { Name = name };
            int pe = Engine.Match(t, i);
            foreach (var d in Engine.Split(t, i + 1, pe))
            {
                int j = d.Count > 1 && d[1].Is("AS") ? 2 : 1, e = d.FindIndex(x => x.K == K.Op && x.S == "=");
                f.Params.Add((d[0].S, TType.Parse(Engine.TypeText(d, j, e < 0 ? d.Count : e)) ?? TType.NVar));
            }
            int r = pe + 1; // RETURNS
            int a = Engine.IndexTop(t, r + 1, b, "AS");
            var body = t.GetRange(a + 1, b - a - 1); while (body.Count > 0 && body[^1].K == K.Semi) body.RemoveAt(body.Count - 1);
            if (t[r + 1].Is("TABLE"))
            {
                f.IsTable = true;
                if (body[0].Is("RETURN")) body.RemoveAt(0);
                if (body[0].K == K.LP && Engine.Match(body, 0) == body.Count - 1) body = body.GetRange(1, body.Count - 2);
            }
            else
            {
                int we = Engine.IndexTop(t, r + 1, a, "WITH");
                f.Returns = TType.Parse(Engine.TypeText(t, r + 1, we > 0 ? we : a));
                if (body[0].Is("BEGIN")) body = body.GetRange(1, body.Count - 2);
                while (body.Count > 0 && body[^1].K == K.Semi) body.RemoveAt(body.Count - 1);
                if (body.Count == 0 || !body[0].Is("RETURN")) throw new SqlErr(50000, "This stand-in supports only scalar functions whose body is a single RETURN expression.");
                body.RemoveAt(0);
            }
            f.Body = body;
            if (!replace && Engine.Funcs.ContainsKey(name)) throw new SqlErr(2714, "There is already an object named '" + name + "' in the database.");
            Engine.Funcs[name] = f;
        }
        else throw new SqlErr(50000, "CREATE " + kind + " is not supported by this stand-in.");
    }
}
