// Stand-in replacing SQL Server for this project: the TDS 7.4 protocol as System.Data.SqlClient (Mono) uses it.
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStub;

/// <summary>Little-endian token writer.</summary>
sealed class W
{
    public readonly MemoryStream M = new();
    public W B(int v) { M.WriteByte((byte)v); return this; }
    public W U16(int v) { B(v); return B(v >> 8); }
    public W I32(long v) { U16((int)v); return U16((int)(v >> 16)); }
    public W I64(long v) { I32(v); return I32(v >> 32); }
    public W Bytes(byte[] b) { M.Write(b); return this; }
    public W BStr(string s) { B(s.Length); return Bytes(Encoding.Unicode.GetBytes(s)); }
    public W UsStr(string s) { U16(s.Length); return Bytes(Encoding.Unicode.GetBytes(s)); }
}

/// <summary>Reader over a request payload.</summary>
sealed class R
{
    readonly byte[] d; public int P;
    public R(byte[] data, int pos = 0) { d = data; P = pos; }
    public bool More => P < d.Length;
    public byte U8() => d[P++];
    public int U16() { int v = d[P] | d[P + 1] << 8; P += 2; return v; }
    public uint U32() { uint v = BitConverter.ToUInt32(d, P); P += 4; return v; }
    public byte[] Bytes(int n) { var b = d.AsSpan(P, n).ToArray(); P += n; return b; }
    public string BStr() => Encoding.Unicode.GetString(Bytes(U8() * 2));
    public ulong U64() { ulong v = BitConverter.ToUInt64(d, P); P += 8; return v; }
    public ulong UN(int n) { ulong v = 0; for (int i = 0; i < n; i++) v |= (ulong)d[P + i] << (8 * i); P += n; return v; }
}

sealed class Tds
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
    static long txCounter;
    readonly TcpClient client; readonly NetworkStream s;
    int packetSize = 4096;
    Engine eng;
    long txId;

    public Tds(TcpClient c) { client = c; s = c.GetStream(); client.NoDelay = true; }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, status, data) = ReadMessage();
                if (data == null) break;
                // On a packet carrying the reset-connection status bit, the stub only rolls back
                // an open transaction; SQL Server's reset also clears other session state, such as
                // temporary tables and SET options.
                if ((status & 0x08) != 0 && eng?.InTx == true) { eng.Exec("ROLLBACK"); eng.InTx = false; }   // pooled connection reset
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: Login(data); break;
                    case 0x01: Batch(data); break;
                    case 0x03: Rpc(data); break;
                    case 0x0E: TxManager(data); break;
                    // Messages are handled one at a time, so when an attention message is read no
                    // earlier request is still running; the stub only acknowledges it and has
                    // nothing to cancel.
                    case 0x06: Send(new W().B(0xFD).U16(0x20).U16(0).I64(0)); break;   // attention: DONE with ATTN
                    default: throw new InvalidDataException($"unsupported TDS packet type {type}");
                }
            }
        }
        catch (Exception ex) when (ex is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception ex) { Console.WriteLine("connection error: " + ex); }
        finally { eng?.Pg.Dispose(); client.Dispose(); }
    }

    (byte, byte, byte[]) ReadMessage()
    {
        var ms = new MemoryStream(); var h = new byte[8]; byte type = 0, status = 0;
        while (true)
        {
            if (!ReadExact(h)) return (0, 0, null);
            type = h[0]; status |= h[1];
            var body = new byte[(h[2] << 8 | h[3]) - 8];
            if (!ReadExact(body)) return (0, 0, null);
            ms.Write(body);
            if ((h[1] & 1) != 0) return (type, status, ms.ToArray());
        }
    }

    bool ReadExact(byte[] b)
    {
        for (int n = 0; n < b.Length;) { int k = s.Read(b, n, b.Length - n); if (k <= 0) return false; n += k; }
        return true;
    }

    void Send(W w, byte type = 4)
    {
        var data = w.M.ToArray(); int pos = 0; byte id = 1;
        do
        {
            int n = Math.Min(packetSize - 8, data.Length - pos);
            var h = new byte[] { type, (byte)(pos + n == data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 };
            s.Write(h); s.Write(data, pos, n); pos += n;
        } while (pos < data.Length);
    }

    void PreLogin()
    {
        // options VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS; 5 x 5 header bytes + terminator
        byte[][] vals = { new byte[] { 11, 0, 0x08, 0x34, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        var w = new W(); int off = vals.Length * 5 + 1;
        for (int i = 0; i < vals.Length; i++) { w.B(i).B(off >> 8).B(off).B(0).B(vals[i].Length); off += vals[i].Length; }
        w.B(0xFF); foreach (var v in vals) w.Bytes(v);
        Send(w);
    }

    void Login(byte[] d)
    {
        // Only the packet size is taken from the LOGIN7 payload. The login name, password and
        // requested database are not read, so any credentials are accepted, unlike SQL Server,
        // which authenticates them.
        var r = new R(d, 8); packetSize = Math.Clamp((int)r.U32(), 512, 32767);
        var w = new W();
        try
        {
            var pg = Program.Open(); eng = new Engine(pg); Program.LoadNames(pg);
        }
        catch (Exception ex) { Error(w, 18456, "Login failed: " + ex.Message); w.B(0xFD).U16(2).U16(0).I64(0); Send(w); return; }
        // The database change is always reported with the fixed names shown here, whatever
        // database the client asked for.
        EnvChange(w, 1, Str("quaveria"), Str("master"));
        EnvChange(w, 7, Collation, Array.Empty<byte>());
        EnvChange(w, 4, Str(packetSize.ToString()), Str(packetSize.ToString()));
        var ack = new W().B(1).B(0x74).B(0).B(0).B(4).BStr("Microsoft SQL Server").B(11).B(0).B(0x08).B(0x34);
        w.B(0xAD).U16((int)ack.M.Length).Bytes(ack.M.ToArray());
        w.B(0xFD).U16(0).U16(0).I64(0);
        Send(w);
    }

    static byte[] Str(string v) => Encoding.Unicode.GetBytes(v);

    static void EnvChange(W w, int type, byte[] nw, byte[] old)
    {
        bool chars = type is 1 or 4;   // B_VARCHAR values carry a char count, the others a byte count
        w.B(0xE3).U16(3 + nw.Length + old.Length).B(type).B(chars ? nw.Length / 2 : nw.Length).Bytes(nw).B(chars ? old.Length / 2 : old.Length).Bytes(old);
    }

    static int SkipHeaders(byte[] d) => (int)BitConverter.ToUInt32(d, 0);

    void Batch(byte[] d)
    {
        int p = SkipHeaders(d);
        Execute(Encoding.Unicode.GetString(d, p, d.Length - p), new(), false);
    }

    void Rpc(byte[] d)
    {
        var r = new R(d, SkipHeaders(d));
        int nameLen = r.U16();
        string proc = nameLen == 0xFFFF ? "#" + r.U16() : Encoding.Unicode.GetString(r.Bytes(nameLen * 2));
        r.U16();   // option flags
        var prms = new Dictionary<string, Prm>(); var pos = new List<Prm>();
        while (r.More)
        {
            string name = r.BStr(); r.U8();   // status flags (output parameters are not used by the project)
            var v = ReadValue(r);
            pos.Add(v);
            if (name != "") prms[name.ToLowerInvariant()] = v;
        }
        // Only sp_executesql, called by name or by procedure id 10, is executed. Any other
        // procedure gets error 2812, where SQL Server would run it.
        if (proc is "#10" or "sp_executesql" && pos.Count > 0) Execute((string)pos[0].Value, prms, true);
        else { var w = new W(); Error(w, 2812, $"Could not find stored procedure '{proc}'."); w.B(0xFE).U16(2).U16(0).I64(0); Send(w); }
    }

    void TxManager(byte[] d)
    {
        var r = new R(d, SkipHeaders(d)); int req = r.U16(); var w = new W();
        if (Program.Trace) Console.WriteLine($"[{eng.Pg.ProcessID}] transaction manager request {req}");
        try
        {
            switch (req)
            {
                case 5:   // begin
                    // A begin request always opens a READ COMMITTED transaction, because the
                    // isolation level and name in the request payload are never read.
                    eng.Exec("BEGIN ISOLATION LEVEL READ COMMITTED"); eng.InTx = true;
                    txId = Interlocked.Increment(ref txCounter);
                    EnvChange(w, 8, BitConverter.GetBytes(txId), Array.Empty<byte>());
                    break;
                case 7: case 8:   // commit, rollback
                    string name = r.BStr();
                    if (req == 8 && name != "") { eng.Exec($"ROLLBACK TO SAVEPOINT \"{name.Replace("\"", "")}\""); break; }
                    eng.Exec(req == 7 ? "COMMIT" : "ROLLBACK"); eng.InTx = false;
                    EnvChange(w, req == 7 ? 9 : 10, Array.Empty<byte>(), BitConverter.GetBytes(txId));
                    break;
                case 9: eng.Exec($"SAVEPOINT \"{r.BStr().Replace("\"", "")}\""); break;
                default: throw new NotSupportedException("distributed transactions are not supported by this stand-in");
            }
            w.B(0xFD).U16(0).U16(0).I64(0);
        }
        catch (Exception ex) { Error(w, 3902, ex.Message); w.B(0xFD).U16(2).U16(0).I64(0); }
        Send(w);
    }

    void Execute(string sql, Dictionary<string, Prm> prms, bool rpc)
    {
        var w = new W(); int done = rpc ? 0xFF : 0xFD, last = -1; bool failed = false;
        try
        {
            foreach (var o in eng.Run(sql, prms))
            {
                if (o.Cols != null) WriteResult(w, o);
                last = (int)w.M.Length;   // DONE(INPROC) with MORE; cleared on the last one of a batch below
                w.B(done).U16(0x01 | (o.Count >= 0 ? 0x10 : 0)).U16(o.St.CurCmd).I64(Math.Max(o.Count, 0));
            }
        }
        catch (Exception ex)
        {
            failed = true;
            var pe = ex as PostgresException;
            // Only these PostgreSQL SQLSTATE codes map to SQL Server error numbers. Every other
            // failure, including exceptions that are not PostgresException, is reported as 50000,
            // so clients that test for specific numbers may see different ones than from SQL
            // Server.
            int num = pe?.SqlState switch { "42P01" => 208, "42703" => 207, "42601" => 102, "23505" => 2627, "23502" => 515, "22P02" => 245, "22012" => 8134, _ => 50000 };
            Error(w, num, pe != null ? pe.MessageText : ex.Message);
            last = (int)w.M.Length;
            w.B(done).U16(0x03).U16(0).I64(0);
        }
        if (rpc) w.B(0x79).I32(0).B(0xFE).U16(failed ? 2 : 0).U16(0).I64(0);
        else if (last < 0) w.B(0xFD).U16(0).U16(0).I64(0);
        else w.M.GetBuffer()[last + 1] &= 0xFE;
        Send(w);
    }

    void Error(W w, int number, string msg)
    {
        // Every error goes out with state 1, severity class 16 and line number 1, whatever the
        // failure. SQL Server varies these by error.
        var t = new W().I32(number).B(1).B(16).UsStr(msg).BStr("quaveria").BStr("").I32(1);
        w.B(0xAA).U16((int)t.M.Length).Bytes(t.M.ToArray());
    }

    static void WriteResult(W w, Outcome o)
    {
        w.B(0x81).U16(o.Cols.Count);
        foreach (var c in o.Cols)
        {
            w.I32(0).U16(1).B(c.Type);   // user type, flags = nullable, type
            switch (c.Type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24: w.B(c.Len); break;
                case 0x6A: w.B(17).B(c.Prec).B(c.Scale); break;
                case 0xE7: w.U16(c.Len < 0 ? 0xFFFF : c.Len * 2).Bytes(Collation); break;
                case 0xA5: w.U16(0xFFFF); break;
            }
            w.BStr(c.Name);
        }
        foreach (var row in o.Rows)
        {
            w.B(0xD1);
            for (int i = 0; i < row.Length; i++) WriteValue(w, o.Cols[i], row[i]);
        }
    }

    static void WriteValue(W w, Col c, object v)
    {
        bool plp = (c.Type == 0xE7 && c.Len < 0) || c.Type == 0xA5;
        if (v == null)
        {
            if (plp) w.I64(-1); else if (c.Type == 0xE7) w.U16(0xFFFF); else w.B(0);
            return;
        }
        switch (c.Type)
        {
            case 0x26: w.B(c.Len); long l = Convert.ToInt64(v); for (int i = 0; i < c.Len; i++) w.B((int)(l >> (8 * i))); break;
            case 0x68: w.B(1).B((bool)v ? 1 : 0); break;
            case 0x6D: w.B(c.Len).Bytes(c.Len == 4 ? BitConverter.GetBytes(Convert.ToSingle(v)) : BitConverter.GetBytes(Convert.ToDouble(v))); break;
            case 0x6A:
                {
                    decimal d = Math.Round(Convert.ToDecimal(v), c.Scale);
                    var mag = Unscaled(d, c.Scale);
                    var b = new byte[16]; mag.TryWriteBytes(b, out _, isUnsigned: true);
                    w.B(17).B(d < 0 ? 0 : 1).Bytes(b);
                    break;
                }
            case 0x6F:
                {
                    var dt = (DateTime)v; var base1900 = new DateTime(1900, 1, 1);
                    long ticks = (long)Math.Round((dt - dt.Date).TotalMilliseconds * 0.3);
                    w.B(8).I32((dt.Date - base1900).Days).I32(ticks);
                    break;
                }
            case 0x28: { var dt = v is DateOnly o ? o.ToDateTime(TimeOnly.MinValue) : (DateTime)v; int days = (dt.Date - DateTime.MinValue).Days; w.B(3).B(days).B(days >> 8).B(days >> 16); break; }
            case 0x24: w.B(16).Bytes(((Guid)v).ToByteArray()); break;
            case 0xE7:
            case 0xA5:
                {
                    var b = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                    if (!plp) { w.U16(b.Length).Bytes(b); break; }
                    w.I64(b.Length); if (b.Length > 0) w.I32(b.Length).Bytes(b); w.I32(0);
                    break;
                }
        }
    }

    static BigInteger Unscaled(decimal d, int scale)
    {
        var bits = decimal.GetBits(d);
        var m = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
        int sc = (bits[3] >> 16) & 0xFF;
        return m * BigInteger.Pow(10, scale - sc);
    }

    /// <summary>Reads one RPC parameter: TYPE_INFO then value.</summary>
    static Prm ReadValue(R r)
    {
        byte t = r.U8();
        object v = null; NpgsqlDbType type = NpgsqlDbType.Unknown;
        switch (t)
        {
            case 0x30: v = (short)r.U8(); type = NpgsqlDbType.Smallint; break;
            case 0x34: v = (short)r.U16(); type = NpgsqlDbType.Smallint; break;
            case 0x38: v = (int)r.U32(); type = NpgsqlDbType.Integer; break;
            case 0x7F: v = (long)r.U64(); type = NpgsqlDbType.Bigint; break;
            case 0x32: v = r.U8() != 0; type = NpgsqlDbType.Boolean; break;
            case 0x3B: v = BitConverter.ToSingle(r.Bytes(4)); type = NpgsqlDbType.Real; break;
            case 0x3E: v = BitConverter.ToDouble(r.Bytes(8)); type = NpgsqlDbType.Double; break;
            case 0x3D: v = DateTime8(r); type = NpgsqlDbType.Timestamp; break;
            case 0x26: // INTN
                {
                    int ml = r.U8(), l = r.U8();
                    type = ml == 8 ? NpgsqlDbType.Bigint : ml == 4 ? NpgsqlDbType.Integer : NpgsqlDbType.Smallint;
                    if (l > 0) { long x = (long)r.UN(l); v = l switch { 1 => (short)x, 2 => (short)x, 4 => (int)x, _ => x }; }
                    break;
                }
            case 0x68: r.U8(); type = NpgsqlDbType.Boolean; if (r.U8() > 0) v = r.U8() != 0; break;
            case 0x6D:
                {
                    r.U8(); int l = r.U8(); type = l == 4 ? NpgsqlDbType.Real : NpgsqlDbType.Double;
                    if (l == 4) v = BitConverter.ToSingle(r.Bytes(4)); else if (l == 8) v = BitConverter.ToDouble(r.Bytes(8));
                    break;
                }
            case 0x6A: case 0x6C: // DECIMALN / NUMERICN
                {
                    r.U8(); r.U8(); int scale = r.U8(), l = r.U8(); type = NpgsqlDbType.Numeric;
                    if (l > 0)
                    {
                        bool pos = r.U8() == 1; var mag = new BigInteger(r.Bytes(l - 1), isUnsigned: true);
                        v = (decimal)mag / (decimal)BigInteger.Pow(10, scale) * (pos ? 1 : -1);
                    }
                    break;
                }
            case 0x6E: case 0x3C: case 0x7A: // MONEY
                {
                    int l = t == 0x3C ? 8 : t == 0x7A ? 4 : r.U8(); if (t == 0x6E) l = r.U8(); type = NpgsqlDbType.Numeric;
                    if (l == 8) { long hi = (int)r.U32(); long lo = r.U32(); v = (decimal)(hi << 32 | lo) / 10000m; }
                    else if (l == 4) v = (int)r.U32() / 10000m;
                    break;
                }
            case 0x6F: { r.U8(); int l = r.U8(); type = NpgsqlDbType.Timestamp; if (l == 8) v = DateTime8(r); else if (l == 4) { int days = r.U16(), mins = r.U16(); v = new DateTime(1900, 1, 1).AddDays(days).AddMinutes(mins); } break; }
            case 0x28: { int l = r.U8(); type = NpgsqlDbType.Date; if (l == 3) v = DateTime.MinValue.AddDays(r.UN(3)); break; }
            case 0x29: case 0x2A: case 0x2B: // TIME / DATETIME2 / DATETIMEOFFSET
                {
                    int scale = r.U8(), l = r.U8(); type = t == 0x29 ? NpgsqlDbType.Time : NpgsqlDbType.Timestamp;
                    if (l == 0) break;
                    int tl = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                    var time = TimeSpan.FromTicks((long)r.UN(tl) * (long)Math.Pow(10, 7 - scale));
                    if (t == 0x29) { v = time; break; }
                    var dt = DateTime.MinValue.AddDays(r.UN(3)) + time;
                    if (t == 0x2B) { short off = (short)r.U16(); dt = dt.AddMinutes(off); }
                    v = dt; break;
                }
            case 0x24: { r.U8(); int l = r.U8(); type = NpgsqlDbType.Uuid; if (l == 16) v = new Guid(r.Bytes(16)); break; }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD: // (n)(var)char, (var)binary
                {
                    int ml = r.U16(); bool bin = t is 0xA5 or 0xAD; if (!bin) r.Bytes(5);
                    byte[] b = ml == 0xFFFF ? Plp(r) : ReadUs(r);
                    if (bin) { type = NpgsqlDbType.Bytea; v = b; }
                    else if (b != null) v = (t is 0xE7 or 0xEF ? Encoding.Unicode : Encoding.Latin1).GetString(b);
                    break;
                }
            case 0x63: case 0x23: case 0x22: // ntext / text / image
                {
                    r.U32(); if (t != 0x22) r.Bytes(5);
                    uint l = r.U32(); byte[] b = l == 0xFFFFFFFF ? null : r.Bytes((int)l);
                    if (t == 0x22) { type = NpgsqlDbType.Bytea; v = b; }
                    else if (b != null) v = (t == 0x63 ? Encoding.Unicode : Encoding.Latin1).GetString(b);
                    break;
                }
            case 0xF1: { if (r.U8() != 0) { r.BStr(); r.BStr(); r.Bytes(r.U16() * 2); } var b = Plp(r); if (b != null) v = Encoding.Unicode.GetString(b); break; }
            default: throw new NotSupportedException($"unsupported parameter type 0x{t:X2}");
        }
        return new Prm { Value = v ?? DBNull.Value, Type = type };
    }

    static DateTime DateTime8(R r)
    {
        int days = (int)r.U32(); uint ticks = r.U32();
        return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
    }

    static byte[] ReadUs(R r) { int l = r.U16(); return l == 0xFFFF ? null : r.Bytes(l); }

    static byte[] Plp(R r)
    {
        if (r.U64() == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (uint n; (n = r.U32()) != 0;) ms.Write(r.Bytes((int)n));
        return ms.ToArray();
    }
}
