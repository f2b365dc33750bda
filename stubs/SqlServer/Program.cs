// Stand-in replacing SQL Server for this project: entry point, PostgreSQL compatibility definitions and statement execution.
// Usage: SqlServer [--load file.sql]   (env SQLSTUB_PG = Npgsql connection string, SQLSTUB_PORT = TDS port, SQLSTUB_TRACE=1 logs SQL)
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStub;

sealed class Col { public string Name; public byte Type; public int Len; public byte Prec, Scale; }
sealed class Outcome { public Stmt St; public List<Col> Cols; public List<object[]> Rows; public long Count = -1; }
sealed class Prm { public object Value; public NpgsqlDbType Type; }

static class Program
{
    public static string PgConn = (Environment.GetEnvironmentVariable("SQLSTUB_PG") ?? "Host=127.0.0.1;Port=54329;Username=postgres;Database=quaveria")
        + ";Search Path=public,tsql,pg_catalog";
    public static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSTUB_TRACE") == "1";
    public static volatile Dictionary<string, string> Names = new();

    static int Main(string[] args)
    {
        using (var c = Open()) EnsureCompat(c);
        if (args.Length == 2 && args[0] == "--load") return Load(args[1]);
        int port = int.Parse(Environment.GetEnvironmentVariable("SQLSTUB_PORT") ?? "14330");
        var l = new TcpListener(IPAddress.Loopback, port); l.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
        while (true)
        {
            var client = l.AcceptTcpClient();
            new Thread(() => new Tds(client).Run()) { IsBackground = true }.Start();
        }
    }

    public static NpgsqlConnection Open() { var c = new NpgsqlConnection(PgConn); c.Open(); return c; }

    public static void LoadNames(NpgsqlConnection c)
    {
        var d = new Dictionary<string, string>();
        using var cmd = new NpgsqlCommand("select lname, name from tsql.names", c);
        using var r = cmd.ExecuteReader();
        while (r.Read()) d[r.GetString(0)] = r.GetString(1);
        Names = d;
    }

    static int Load(string file)
    {
        int errors = 0;
        using var c = Open(); var e = new Engine(c);
        foreach (var batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        {
            try { foreach (var _ in e.Run(batch, new())) { } }
            catch (Exception ex) { errors++; Console.Error.WriteLine($"{file}: {ex.Message}\n  in batch: {batch.Trim()[..Math.Min(300, batch.Trim().Length)]}"); }
        }
        new NpgsqlCommand("select tsql.reset_identity(null)", c).ExecuteNonQuery();
        Console.WriteLine($"loaded {file}: {errors} failed batch(es)");
        return errors == 0 ? 0 : 1;
    }

    static void EnsureCompat(NpgsqlConnection c)
    {
        if ((bool)new NpgsqlCommand("select exists(select 1 from pg_namespace where nspname = 'tsql')", c).ExecuteScalar()) return;
        var ops = string.Concat(new[] { ("+", "pl"), ("-", "mi"), ("*", "mul"), ("/", "div") }.Select(o => $"""
            CREATE FUNCTION tsql.tf_{o.Item2}(text, float8) RETURNS float8 LANGUAGE sql IMMUTABLE AS 'select $1::float8 {o.Item1} $2';
            CREATE FUNCTION tsql.ft_{o.Item2}(float8, text) RETURNS float8 LANGUAGE sql IMMUTABLE AS 'select $1 {o.Item1} $2::float8';
            CREATE OPERATOR tsql.{o.Item1} (leftarg = text, rightarg = float8, function = tsql.tf_{o.Item2});
            CREATE OPERATOR tsql.{o.Item1} (leftarg = float8, rightarg = text, function = tsql.ft_{o.Item2});

            """));
        // SQL Server behaviour the project relies on; schema tsql comes before pg_catalog in search_path, so these win.
        new NpgsqlCommand($$"""
            CREATE SCHEMA tsql;
            CREATE TABLE tsql.names (lname text PRIMARY KEY, name text NOT NULL);
            -- result types as SQL Server gives them: COUNT is int, SUM(int) int, SUM(bigint) bigint, AVG(int) int
            CREATE AGGREGATE tsql.count(*) (sfunc = int8inc, stype = int8, finalfunc = int4, initcond = '0');
            CREATE AGGREGATE tsql.count("any") (sfunc = int8inc_any, stype = int8, finalfunc = int4, initcond = '0');
            CREATE AGGREGATE tsql.sum(int4) (sfunc = int4pl, stype = int4);
            CREATE AGGREGATE tsql.sum(int8) (sfunc = int8pl, stype = int8);
            CREATE FUNCTION tsql.avg_int(int8[]) RETURNS int4 LANGUAGE sql IMMUTABLE AS 'select case when $1[1] = 0 then null else ($1[2] / $1[1])::int4 end';
            CREATE AGGREGATE tsql.avg(int4) (sfunc = int4_avg_accum, stype = int8[], finalfunc = tsql.avg_int, initcond = '{0,0}');
            CREATE FUNCTION tsql.round(float8, int4) RETURNS float8 LANGUAGE sql IMMUTABLE AS 'select round($1::numeric, $2)::float8';
            CREATE FUNCTION tsql.len(text) RETURNS int4 LANGUAGE sql IMMUTABLE AS 'select length(rtrim($1))';
            CREATE FUNCTION tsql.getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'select localtimestamp';
            CREATE FUNCTION tsql.charindex(text, text) RETURNS int4 LANGUAGE sql IMMUTABLE AS 'select strpos($2, $1)';
            CREATE FUNCTION tsql.newid() RETURNS uuid LANGUAGE sql AS 'select gen_random_uuid()';
            CREATE FUNCTION tsql.serverproperty(text) RETURNS text LANGUAGE sql IMMUTABLE AS
              $$select case lower($1) when 'engineedition' then '3' when 'productversion' then '11.0.2100.60' when 'edition' then 'Standard Edition' end$$;
            CREATE FUNCTION tsql.scope_identity() RETURNS numeric LANGUAGE plpgsql AS $$begin return lastval(); exception when others then return null; end$$;
            -- LIKE on int columns, '+' on strings, numeric text in float arithmetic (implicit conversions)
            CREATE FUNCTION tsql.int_like(int4, text) RETURNS bool LANGUAGE sql IMMUTABLE AS 'select $1::text like $2';
            CREATE FUNCTION tsql.int_nlike(int4, text) RETURNS bool LANGUAGE sql IMMUTABLE AS 'select $1::text not like $2';
            CREATE OPERATOR tsql.~~ (leftarg = int4, rightarg = text, function = tsql.int_like);
            CREATE OPERATOR tsql.!~~ (leftarg = int4, rightarg = text, function = tsql.int_nlike);
            CREATE OPERATOR tsql.+ (leftarg = text, rightarg = text, function = textcat);
            {{ops}}
            -- after rows with explicit ids (SET IDENTITY_INSERT): move identity sequences past max(id), never below the declared seed
            CREATE FUNCTION tsql.reset_identity(t text) RETURNS void LANGUAGE plpgsql AS $$
            DECLARE r record; s text; BEGIN
              FOR r IN SELECT table_name tn, column_name cn FROM information_schema.columns
                       WHERE is_identity = 'YES' AND table_schema = 'public' AND (t IS NULL OR table_name = t) LOOP
                s := pg_get_serial_sequence(quote_ident(r.tn), r.cn);
                EXECUTE format('SELECT setval(%L, greatest(coalesce((SELECT max(%I) FROM %I), 0) + 1,
                                  (SELECT CASE WHEN is_called THEN last_value + 1 ELSE last_value END FROM %s)), false)', s, r.cn, r.tn, s);
              END LOOP;
            END $$;
            """, c).ExecuteNonQuery();
    }
}

/// <summary>Runs T-SQL batches on one PostgreSQL connection.</summary>
sealed class Engine : Tsql.ICtx
{
    public readonly NpgsqlConnection Pg;
    public bool InTx;
    long lastCount;
    public Engine(NpgsqlConnection pg) { Pg = pg; }

    public string Sys(string name) => name switch
    {
        "@@rowcount" => lastCount.ToString(),
        "@@identity" => "lastval()",
        "@@version" => "'Microsoft SQL Server 2012 - 11.0.2100.60 (stand-in on PostgreSQL)'",
        "@@trancount" => InTx ? "1" : "0",
        "@@spid" => "pg_backend_pid()",
        "@@error" => "0",
        _ => throw new NotSupportedException("unsupported " + name),
    };

    static readonly ConcurrentDictionary<string, List<string>> Keys = new();
    public List<string> Key(string table)
    {
        if (Keys.TryGetValue(table, out var key)) return key;
        using var cmd = new NpgsqlCommand("""
            select a.attname from pg_index i join pg_attribute a on a.attrelid = i.indrelid and a.attnum = any(i.indkey)
            where i.indrelid = to_regclass($1) and i.indisprimary order by array_position(i.indkey, a.attnum)
            """, Pg);
        cmd.Parameters.Add(new NpgsqlParameter { Value = table });
        using var r = cmd.ExecuteReader();
        key = new();
        while (r.Read()) key.Add(r.GetString(0));
        return key.Count == 0 ? null : Keys[table] = key;
    }

    public IEnumerable<Outcome> Run(string sql, Dictionary<string, Prm> prms)
    {
        var stmts = Tsql.Split(Tsql.Lex(sql));
        foreach (var toks in stmts)
        {
            var st = Tsql.Translate(toks, this);
            var o = new Outcome { St = st };
            if (Program.Trace) Console.WriteLine($"[{Pg.ProcessID}] {Tsql.Render(toks)}\n    => {st.Sql}");
            if (st.IdentityReset != null) Exec($"select tsql.reset_identity('{st.IdentityReset.Replace("'", "''")}')");
            if (st.Sql != null)
            {
                using var cmd = new NpgsqlCommand(st.Sql, Pg);
                foreach (var p in st.Params)
                {
                    if (!prms.TryGetValue(p.ToLowerInvariant(), out var v)) throw new ArgumentException($"Must declare the scalar variable \"{p}\".");
                    // strings go untyped so PostgreSQL infers the type from the context (SQL Server's implicit conversions),
                    // except where only "@p IS NULL" could type them
                    var type = v.Type == NpgsqlDbType.Unknown && Regex.IsMatch(st.Sql, $@"\${cmd.Parameters.Count + 1}\s+IS\s+(NOT\s+)?NULL", RegexOptions.IgnoreCase) ? NpgsqlDbType.Text : v.Type;
                    cmd.Parameters.Add(new NpgsqlParameter { Value = v.Value, NpgsqlDbType = type });
                }
                try { Read(cmd, o, toks); }
                catch (Exception ex) when (!Program.Trace) { Console.WriteLine($"[{Pg.ProcessID}] error {ex.Message}\n  T-SQL: {Tsql.Render(toks)}\n  PG: {st.Sql}"); throw; }
                if (st.First is "BEGIN") InTx = true; else if (st.First is "COMMIT" or "ROLLBACK") InTx = false;
                if (st.Names.Count > 0) SaveNames(st.Names);
            }
            lastCount = Math.Max(o.Count, 0);
            yield return o;
        }
    }

    public void Exec(string sql) { using var c = new NpgsqlCommand(sql, Pg); c.ExecuteNonQuery(); }

    void SaveNames(List<string> names)
    {
        var d = new Dictionary<string, string>(Program.Names);
        foreach (var n in names)
        {
            d[n.ToLowerInvariant()] = n;
            using var c = new NpgsqlCommand("insert into tsql.names values ($1, $2) on conflict (lname) do update set name = excluded.name", Pg);
            c.Parameters.Add(new NpgsqlParameter { Value = n.ToLowerInvariant() }); c.Parameters.Add(new NpgsqlParameter { Value = n });
            c.ExecuteNonQuery();
        }
        Program.Names = d;
    }

    static void Read(NpgsqlCommand cmd, Outcome o, List<Tok> toks)
    {
        using var r = cmd.ExecuteReader();
        if (r.FieldCount == 0) { o.Count = r.RecordsAffected; return; }
        var schema = r.GetColumnSchema();
        o.Rows = new();
        while (r.Read())
        {
            var row = new object[r.FieldCount];
            for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
            o.Rows.Add(row);
        }
        o.Count = o.Rows.Count;
        var local = toks.Where(t => t.Name).GroupBy(t => t.T.ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First().T);
        var names = Program.Names;
        o.Cols = schema.Select((c, i) =>
        {
            string n = c.ColumnName == "?column?" ? "" : names.TryGetValue(c.ColumnName, out var s) ? s : local.TryGetValue(c.ColumnName, out s) ? s : c.ColumnName;
            var col = new Col { Name = n };
            switch (c.TypeOID)
            {
                case 16: col.Type = 0x68; col.Len = 1; break;                                 // bool -> bit
                case 21: col.Type = 0x26; col.Len = 2; break;                                 // smallint
                case 23: col.Type = 0x26; col.Len = 4; break;                                 // int
                case 20: col.Type = 0x26; col.Len = 8; break;                                 // bigint
                case 700: col.Type = 0x6D; col.Len = 4; break;                                // real
                case 701: col.Type = 0x6D; col.Len = 8; break;                                // float
                case 1700: case 790:                                                          // numeric -> decimal(p,s)
                    col.Type = 0x6A; col.Len = 17;
                    if (c.NumericPrecision is int p && p > 0 && p <= 38) { col.Prec = (byte)p; col.Scale = (byte)(c.NumericScale ?? 0); }
                    else
                    {
                        col.Prec = 38;
                        col.Scale = (byte)Math.Min(20, o.Rows.Select(row => row[i] is decimal d ? d.Scale : 0).DefaultIfEmpty(0).Max());
                    }
                    break;
                case 1114: case 1184: col.Type = 0x6F; col.Len = 8; break;                    // timestamp -> datetime
                case 1082: col.Type = 0x28; break;                                            // date
                case 2950: col.Type = 0x24; col.Len = 16; break;                              // uuid -> uniqueidentifier
                case 17: col.Type = 0xA5; col.Len = -1; break;                                // bytea -> varbinary(max)
                default:                                                                      // strings -> nvarchar(n) / nvarchar(max)
                    col.Type = 0xE7;
                    col.Len = c.TypeOID is 1043 or 1042 && c.ColumnSize is int z && z > 0 && z <= 4000 ? z : -1;
                    for (int k = 0; k < o.Rows.Count; k++) if (o.Rows[k][i] != null && o.Rows[k][i] is not string) o.Rows[k][i] = o.Rows[k][i].ToString();
                    break;
            }
            return col;
        }).ToList();
    }
}
