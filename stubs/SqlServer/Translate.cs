// Stand-in replacing SQL Server for this project: splits T-SQL batches into statements and rewrites them for PostgreSQL.
using System.Text;

namespace SqlServerStub;

/// <summary>
/// Lex turns T-SQL text into tokens, Split cuts them into statements, Translate rewrites each
/// statement and Render joins its tokens back into PostgreSQL text. USE, PRINT, IF, DECLARE, EXEC,
/// EXECUTE, CREATE or ALTER DATABASE and every SET come back with no SQL, so they have no effect
/// here, unlike SQL Server, which runs them. DROP TABLE gets IF EXISTS, so dropping a missing table
/// succeeds here where SQL Server raises an error.
/// </summary>
enum K { Word, Ident, Str, Num, Param, Sys, Op }

sealed class Tok
{
    public K K; public string T;
    public Tok(K k, string t) { K = k; T = t; }
    public bool Is(string w) => (K == K.Word || K == K.Ident) && string.Equals(T, w, StringComparison.OrdinalIgnoreCase);
    public bool Op(string o) => K == K.Op && T == o;
    public bool Name => K == K.Word || K == K.Ident;
}

/// <summary>One translated statement: PostgreSQL text (null = nothing to run), its parameter names in $n order.</summary>
sealed class Stmt
{
    public string Sql, First = "", IdentityReset;
    public List<string> Params = new();
    public List<string> Names = new();   // identifiers of a CREATE TABLE, in their original spelling
    public int CurCmd => First switch { "SELECT" or "WITH" => 0xC1, "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
}

static class Tsql
{
    public static List<Tok> Lex(string s)
    {
        var r = new List<Tok>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? n : e + 2; continue; }
            if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
            if (c == '\'' || c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : c; var sb = new StringBuilder(); i++;
                while (i < n) { if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; } sb.Append(s[i++]); }
                r.Add(new Tok(c == '\'' ? K.Str : K.Ident, sb.ToString())); continue;
            }
            if (c == '@')
            {
                int st = i; i++; bool sys = i < n && s[i] == '@'; if (sys) i++;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$')) i++;
                r.Add(new Tok(sys ? K.Sys : K.Param, s.Substring(st, i - st))); continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                int st = i; while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+')) { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                r.Add(new Tok(K.Num, s.Substring(st, i - st))); continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '#')
            {
                int st = i; while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$')) i++;
                r.Add(new Tok(K.Word, s.Substring(st, i - st))); continue;
            }
            string two = i + 1 < n ? s.Substring(i, 2) : "";
            if (two is "<=" or ">=" or "<>" or "!=" or "::") { r.Add(new Tok(K.Op, two)); i += 2; continue; }
            r.Add(new Tok(K.Op, c.ToString())); i++;
        }
        return r;
    }

    static readonly HashSet<string> Starters = new(StringComparer.OrdinalIgnoreCase)
        { "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "DROP", "ALTER", "TRUNCATE", "DECLARE", "USE", "BEGIN", "COMMIT", "ROLLBACK", "PRINT", "IF", "SET", "EXEC", "EXECUTE" };
    static readonly HashSet<string> SetOptions = new(StringComparer.OrdinalIgnoreCase)
        { "NOCOUNT", "IDENTITY_INSERT", "TRANSACTION", "ANSI_NULLS", "ANSI_PADDING", "ANSI_WARNINGS", "QUOTED_IDENTIFIER", "ARITHABORT",
          "XACT_ABORT", "LOCK_TIMEOUT", "DATEFORMAT", "LANGUAGE", "CONCAT_NULL_YIELDS_NULL", "NUMERIC_ROUNDABORT", "TEXTSIZE",
          "IMPLICIT_TRANSACTIONS", "DEADLOCK_PRIORITY", "DATEFIRST", "ROWCOUNT", "STATISTICS", "ANSI_NULL_DFLT_ON", "CURSOR_CLOSE_ON_COMMIT" };

    /// <summary>Splits a batch into statements: at ';' and at statement keywords on parenthesis depth 0 (T-SQL needs no separators).</summary>
    public static List<List<Tok>> Split(List<Tok> t)
    {
        var res = new List<List<Tok>>(); var cur = new List<Tok>(); int depth = 0;
        foreach (var (tok, i) in t.Select((x, i) => (x, i)))
        {
            if (tok.Op("(")) depth++; else if (tok.Op(")")) depth--;
            if (tok.Op(";") && depth == 0) { if (cur.Count > 0) res.Add(cur); cur = new(); continue; }
            if (depth == 0 && cur.Count > 0 && tok.K == K.Word && Starters.Contains(tok.T) && StartsHere(cur, tok, i + 1 < t.Count ? t[i + 1] : null))
            { res.Add(cur); cur = new(); }
            cur.Add(tok);
        }
        if (cur.Count > 0) res.Add(cur);
        return res;
    }

    static bool StartsHere(List<Tok> cur, Tok tok, Tok next)
    {
        var prev = cur[^1]; var first = cur[0];
        if (prev.Op("(") || prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT")) return false;
        if (prev.Is("ON") && (tok.Is("DELETE") || tok.Is("UPDATE"))) return false;
        if (first.Is("BEGIN") && (tok.Is("TRAN") || tok.Is("TRANSACTION"))) return false;
        if (first.Is("IF") && tok.Is("SELECT")) return false;
        if (first.Is("DECLARE") && tok.Is("SELECT")) return true;
        if (tok.Is("SET")) return next != null && (next.K == K.Param || SetOptions.Contains(next.T));
        if (tok.Is("SELECT"))
        {
            if (first.Is("INSERT") && !cur.Any(x => x.Is("VALUES"))) return false;
            if (first.Is("WITH") && !cur.Any(x => x.Is("SELECT"))) return false;
            if (first.Is("CREATE") && cur.Count > 1 && cur[1].Is("VIEW")) return false;
        }
        return true;
    }

    static readonly HashSet<string> Reserved = new(StringComparer.OrdinalIgnoreCase)
        { "all", "analyse", "analyze", "and", "any", "array", "as", "asc", "asymmetric", "both", "case", "cast", "check", "collate", "column",
          "constraint", "create", "current_catalog", "current_date", "current_role", "current_time", "current_timestamp", "current_user",
          "default", "deferrable", "desc", "distinct", "do", "else", "end", "except", "false", "fetch", "for", "foreign", "from", "grant",
          "group", "having", "in", "initially", "intersect", "into", "lateral", "leading", "limit", "localtime", "localtimestamp", "not",
          "null", "offset", "on", "only", "or", "order", "placing", "primary", "references", "returning", "select", "session_user", "some",
          "symmetric", "table", "then", "to", "trailing", "true", "union", "unique", "user", "using", "variadic", "when", "where", "window", "with" };
    // T-SQL type names (bracketed or not) and their PostgreSQL spelling
    static readonly Dictionary<string, string> Types = new(StringComparer.OrdinalIgnoreCase)
    {
        ["int"] = "int", ["bigint"] = "bigint", ["smallint"] = "smallint", ["tinyint"] = "smallint", ["bit"] = "boolean",
        ["decimal"] = "decimal", ["numeric"] = "numeric", ["float"] = "float8", ["real"] = "real", ["money"] = "numeric(19,4)",
        ["nvarchar"] = "varchar", ["varchar"] = "varchar", ["nchar"] = "char", ["char"] = "char", ["ntext"] = "text", ["text"] = "text",
        ["datetime"] = "timestamp", ["datetime2"] = "timestamp", ["smalldatetime"] = "timestamp", ["date"] = "date", ["time"] = "time",
        ["uniqueidentifier"] = "uuid", ["varbinary"] = "bytea", ["binary"] = "bytea", ["image"] = "bytea", ["sysname"] = "varchar(128)",
    };

    public interface ICtx { string Sys(string name); List<string> Key(string table); }

    /// <summary>Rewrites one statement. Parameters @x become $n (order recorded in Params).</summary>
    public static Stmt Translate(List<Tok> src, ICtx ctx)
    {
        var t = new List<Tok>(src); var st = new Stmt { First = t[0].T.ToUpperInvariant() };
        bool ddl = st.First is "CREATE" or "ALTER";
        bool table = ddl && t.Count > 1 && t[1].Is("TABLE");
        switch (st.First)
        {
            case "USE": case "PRINT": case "IF": case "DECLARE": case "EXEC": case "EXECUTE": return st;
            case "CREATE" or "ALTER" when t.Count > 1 && t[1].Is("DATABASE"): return st;
            case "SET":
                // SET IDENTITY_INSERT ON is never run. Identity columns become GENERATED BY
                // DEFAULT, which in PostgreSQL accepts explicit values anyway, so an insert that
                // SQL Server rejects without the option goes through here. OFF only records the
                // lowercased table name.
                if (t.Count > 2 && t[1].Is("IDENTITY_INSERT") && t[^1].Is("OFF")) st.IdentityReset = t[^2].T.ToLowerInvariant();
                return st;
            // Only the keyword is kept, so a transaction or savepoint name is dropped. ROLLBACK
            // TRANSACTION with a savepoint name therefore rolls back the whole transaction, unlike
            // in SQL Server.
            case "BEGIN" or "COMMIT" or "ROLLBACK": st.Sql = st.First; return st;
        }
        if (table) st.Names.AddRange(t.Where(x => x.Name && x.T.Any(char.IsLower)).Select(x => x.T));

        // three- and two-part names: quaveria.dbo.T / quaveria..T / dbo.T -> T
        for (int i = 0; i + 2 < t.Count; i++)
        {
            if (t[i].Name && t[i + 1].Op(".") && (t[i + 2].Is("dbo") || t[i + 2].Op(".")) && (i == 0 || !t[i - 1].Op(".")) && !t[i].Is("dbo"))
            { t.RemoveRange(i, 2); if (t[i].Op(".")) t.RemoveAt(i); else i--; continue; }
            if (t[i].Is("dbo") && t[i + 1].Op(".") && t[i + 2].Name) t.RemoveRange(i, 2);
        }

        // SELECT TOP n / TOP (n) -> LIMIT at the end of that SELECT
        for (int i = t.Count - 1; i > 0; i--)
        {
            if (!t[i].Is("TOP") || !(t[i - 1].Is("SELECT") || t[i - 1].Is("DISTINCT"))) continue;
            int end = i + 1;
            if (t[end].Op("(")) end = Close(t, end);
            var cnt = t.GetRange(i + 1, end - i);
            int e = end + 1, depth = 0;
            for (; e < t.Count; e++)
            {
                if (t[e].Op("(")) depth++;
                else if (t[e].Op(")")) { if (depth == 0) break; depth--; }
                else if (depth == 0 && (t[e].Is("UNION") || t[e].Is("EXCEPT") || t[e].Is("INTERSECT"))) break;
            }
            t.InsertRange(e, cnt.Prepend(new Tok(K.Word, "LIMIT")));
            t.RemoveRange(i, end - i + 1);
        }

        if (st.First == "SELECT") OrderByKey(t, ctx);

        // SQL Server sorts NULL lowest: NULLS FIRST ascending, NULLS LAST descending
        for (int i = 0; i + 1 < t.Count; i++)
        {
            if (!t[i].Is("ORDER") || !t[i + 1].Is("BY")) continue;
            for (int j = i + 2, depth = 0; ; j++)
            {
                bool end = j == t.Count || (depth == 0 && (t[j].Op(")") || t[j].Is("LIMIT") || t[j].Is("OFFSET") || t[j].Is("UNION") || t[j].Is("EXCEPT") || t[j].Is("INTERSECT") || t[j].Is("FOR")));
                if (end || (depth == 0 && t[j].Op(",")))
                {
                    if (!t[j - 1].Is("FIRST") && !t[j - 1].Is("LAST"))
                    { t.InsertRange(j, new[] { new Tok(K.Word, "NULLS"), new Tok(K.Word, t[j - 1].Is("DESC") ? "LAST" : "FIRST") }); j += 2; }
                    if (end) break;
                }
                else if (t[j].Op("(")) depth++;
                else if (t[j].Op(")")) depth--;
            }
        }

        for (int i = 0; i < t.Count; i++)
        {
            var x = t[i]; var next = i + 1 < t.Count ? t[i + 1] : null; var prev = i > 0 ? t[i - 1] : null;
            if (x.K == K.Param) { int k = st.Params.FindIndex(p => string.Equals(p, x.T, StringComparison.OrdinalIgnoreCase)); if (k < 0) { st.Params.Add(x.T); k = st.Params.Count; } else k++; t[i] = new Tok(K.Word, "$" + k); continue; }
            if (x.K == K.Sys) { t[i] = new Tok(K.Word, ctx.Sys(x.T.ToLowerInvariant())); continue; }
            if (x.K == K.Num && x.T.Contains('e', StringComparison.OrdinalIgnoreCase)) t[i] = new Tok(K.Word, x.T + "::float8");   // 1.5e0 is float
            if (x.K != K.Word && !(x.K == K.Ident && (ddl || prev?.Is("AS") == true) && Types.ContainsKey(x.T) && !(next?.Op(",") ?? false))) continue;
            string w = x.T.ToLowerInvariant();
            // SQL Server's ISNULL takes the type of its first argument and may truncate the
            // replacement value. coalesce takes the common type of all its arguments instead.
            if (w == "isnull" && next?.Op("(") == true) t[i] = new Tok(K.Word, "coalesce");
            else if (w == "count_big" && next?.Op("(") == true) t[i] = new Tok(K.Word, "pg_catalog.count");
            else if (Types.TryGetValue(w, out var pgType) && (ddl || prev?.Is("AS") == true))
            {
                // A bytea type loses its length, so varbinary(n) and binary(n) take longer values
                // than SQL Server allows.
                if (next?.Op("(") == true && (t[i + 2].Is("max") || pgType == "bytea"))
                { t.RemoveRange(i + 1, Close(t, i + 1) - i); pgType = pgType == "bytea" ? "bytea" : "text"; }
                // bit becomes boolean, so values are true/false rather than SQL Server's 0 and 1.
                // tinyint becomes smallint, which also holds negatives and values above 255.
                // datetime becomes timestamp, which keeps microseconds where SQL Server's datetime
                // rounds to steps of about 3 ms.
                t[i] = new Tok(K.Word, pgType);
            }
            else if (w == "identity" && table)
            {
                string opt = "";
                if (next?.Op("(") == true) { int c = Close(t, i + 1); opt = $" (START WITH {t[i + 2].T} INCREMENT BY {t[c - 1].T})"; t.RemoveRange(i + 1, c - i); }
                t[i] = new Tok(K.Word, "GENERATED BY DEFAULT AS IDENTITY" + opt);
            }
            else if (ddl && (w is "clustered" or "nonclustered")) t.RemoveAt(i--);
            else if (ddl && w == "textimage_on") t.RemoveRange(i--, 2);
            else if (ddl && w == "on" && next?.Is("primary") == true && !(i + 2 < t.Count && t[i + 2].Is("key"))) t.RemoveRange(i--, 2);
            else if (ddl && w == "with" && next?.Op("(") == true) t.RemoveRange(i, Close(t, i + 1) - i + 1);
            else if (table && (w is "asc" or "desc")) t.RemoveAt(i--);
            else if (w == "delete" && i == 0 && next != null && !next.Is("FROM")) t.Insert(1, new Tok(K.Word, "FROM"));
            else if (w == "insert" && i == 0 && next != null && !next.Is("INTO")) t.Insert(1, new Tok(K.Word, "INTO"));
            else if (w == "drop" && i == 0 && next?.Is("TABLE") == true && !t[2].Is("IF")) t.InsertRange(2, new[] { new Tok(K.Word, "IF"), new Tok(K.Word, "EXISTS") });
        }
        st.Sql = Render(t);
        return st;
    }

    static readonly string[] Aggregates = { "count", "sum", "avg", "min", "max" };
    static readonly string[] NoAlias = { "WHERE", "LIMIT", "OFFSET", "FOR" };
    static readonly string[] NotOneTable = { "ORDER", "GROUP", "HAVING", "UNION", "EXCEPT", "INTERSECT", "JOIN", "APPLY", "DISTINCT", "INTO" };

    /// <summary>SQL Server reads a single table without ORDER BY in the order of its clustered primary key, PostgreSQL in heap
    /// order (an updated row moves to the end): such a read gets ORDER BY the key.</summary>
    static void OrderByKey(List<Tok> t, ICtx ctx)
    {
        int from = -1, end = t.Count;
        for (int i = 1, depth = 0; i < t.Count; i++)
        {
            if (t[i].Op("(")) depth++;
            else if (t[i].Op(")")) depth--;
            else if (from < 0 && i + 1 < t.Count && t[i + 1].Op("(") && Aggregates.Any(t[i].Is)) return;
            else if (depth > 0) continue;
            else if (t[i].Is("FROM") && from < 0) from = i;
            else if (t[i].Is("LIMIT") || t[i].Is("OFFSET") || t[i].Is("FOR")) end = Math.Min(end, i);
            else if (NotOneTable.Any(t[i].Is) || (from > 0 && t[i].Op(","))) return;
        }
        if (from < 0 || from + 1 >= t.Count || !t[from + 1].Name) return;
        var table = t[from + 1]; Tok alias = null;
        if (from + 3 < t.Count && t[from + 2].Is("AS")) alias = t[from + 3];
        else if (from + 2 < t.Count && t[from + 2].Name && !NoAlias.Any(t[from + 2].Is)) alias = t[from + 2];
        var key = ctx.Key(Quote(table.T));
        if (key == null) return;
        var order = new List<Tok> { new(K.Word, "ORDER"), new(K.Word, "BY") };
        foreach (var k in key)
        {
            if (order.Count > 2) order.Add(new Tok(K.Op, ","));
            order.AddRange(new[] { new Tok(K.Ident, (alias ?? table).T), new Tok(K.Op, "."), new Tok(K.Ident, k) });
        }
        t.InsertRange(end, order);
    }

    static int Close(List<Tok> t, int open)
    {
        int d = 0;
        for (int j = open; j < t.Count; j++) { if (t[j].Op("(")) d++; else if (t[j].Op(")") && --d == 0) return j; }
        throw new FormatException("unbalanced parentheses");
    }

    public static string Render(List<Tok> t)
    {
        var sb = new StringBuilder(); Tok prev = null;
        foreach (var x in t)
        {
            if (prev != null && !x.Op(".") && !prev.Op(".") && !(x.Op("(") && prev.K == K.Word) && !x.Op(")") && !prev.Op("(") && !x.Op(",")) sb.Append(' ');
            sb.Append(x.K switch
            {
                K.Str => "'" + x.T.Replace("'", "''") + "'",
                K.Ident => Quote(x.T),
                _ => x.T,
            });
            prev = x;
        }
        return sb.ToString();
    }

    static string Quote(string name)
    {
        string l = name.ToLowerInvariant();
        bool plain = l.Length > 0 && (char.IsLetter(l[0]) || l[0] == '_') && l.All(c => char.IsLetterOrDigit(c) || c == '_');
        return plain && !Reserved.Contains(l) ? l : "\"" + l.Replace("\"", "\"\"") + "\"";
    }
}
