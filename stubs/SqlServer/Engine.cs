// Part of the SQL Server stand-in (see Program.cs): runs T-SQL batches on one SQLite connection, the
// work SQL Server does for one client connection.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    sealed class ColumnInfo
    {
        public string Name;
        public string Decl; // the declared T-SQL type when the column is a table column, else null
    }

    // What one statement gave: rows, a row count, a transaction change, or an error.
    sealed class Result
    {
        public string Verb = "";
        public List<ColumnInfo> Columns;
        public List<object[]> Rows;
        public int RowsAffected = -1;
        public string TranEvent; // "begin", "commit", "rollback"
        public Exception Error;
    }

    // One SQLite connection that runs T-SQL batches: the SQL work of one client connection.
    sealed class Engine : IDisposable
    {
        static readonly HashSet<string> StatementStarts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "CREATE", "ALTER", "DROP", "INSERT", "UPDATE", "DELETE", "SELECT", "BEGIN", "EXEC", "EXECUTE", "PRINT", "SET", "TRUNCATE", "RETURN" };
        static readonly Dictionary<string, object> NoParams = new Dictionary<string, object>();

        public readonly SqliteConnection Conn;
        public bool NoCount;
        public bool Trace;
        public Dictionary<string, Tables.Deferred> Deferred; // while the schema scripts run: tables made at the end (Tables.MakeDeferred)
        SchemaInfo schema;
        long schemaVersion = -1;

        public Engine(SqliteConnection c) { Conn = c; }
        public void Dispose() => Conn.Dispose();

        public bool InTransaction => SQLitePCL.raw.sqlite3_get_autocommit(Conn.Handle) == 0;

        public SchemaInfo Schema
        {
            get
            {
                long v = Convert.ToInt64(Scalar("PRAGMA schema_version"));
                if (v == schemaVersion) return schema;
                var s = new SchemaInfo();
                using (var cmd = Conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT m.name, p.name, p.type FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table'";
                    using var r = cmd.ExecuteReader();
                    while (r.Read())
                    {
                        if (!s.Tables.TryGetValue(r.GetString(0), out var cols))
                            s.Tables[r.GetString(0)] = cols = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        cols[r.GetString(1)] = r.GetString(2);
                    }
                }
                schema = s;
                schemaVersion = v;
                return s;
            }
        }

        object Scalar(string sql)
        {
            using var cmd = Conn.CreateCommand();
            cmd.CommandText = sql;
            return cmd.ExecuteScalar();
        }

        void Exec(string sql)
        {
            if (Trace) Console.Error.WriteLine("  sqlite> " + sql);
            using var cmd = Conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }

        public void Begin() { if (!InTransaction) Exec("BEGIN"); }
        public void Commit() { if (InTransaction) Exec("COMMIT"); }
        public void Rollback() { if (InTransaction) Exec("ROLLBACK"); }

        // Runs a batch; stops at the first failing statement, whose Result carries the error.
        public List<Result> Execute(string sql, IDictionary<string, object> prms = null)
        {
            if (Trace) Console.Error.WriteLine("tsql> " + sql.Replace("\n", " "));
            var results = new List<Result>();
            foreach (var st in Lexer.Statements(Lexer.Lex(sql)))
                if (!Statement(st, prms ?? NoParams, results)) break;
            return results;
        }

        bool Statement(List<Tok> st, IDictionary<string, object> prms, List<Result> results)
        {
            string sqlite = null;
            // The database part of a three-part name is dropped along with dbo, so [other].dbo.T
            // names T in this connection's own file, where SQL Server would read the table from
            // the other database.
            for (int i = st.Count - 2; i >= 0; i--) // [db].dbo.T and dbo.T name T
                if (st[i].IsName && st[i].U == "DBO" && st[i + 1].Is("."))
                {
                    int from = i >= 2 && st[i - 1].Is(".") && st[i - 2].IsName ? i - 2 : i;
                    st = new List<Tok>(st);
                    st[i + 2 < st.Count ? i + 2 : i + 1].Lead = st[from].Lead;
                    st.RemoveRange(from, i + 2 - from);
                    i = from;
                }
            try
            {
                string first = st[0].U, second = st.Count > 1 ? st[1].U : "";
                if (Deferred?.Count > 0 && !(first == "CREATE" && second == "TABLE")) Tables.MakeDeferred(this);
                switch (first)
                {
                    case "SET":
                        // Only NOCOUNT is kept here; any other SET option is accepted and has no
                        // effect, where SQL Server applies it to the session.
                        if (second == "NOCOUNT" && st.Count > 2) NoCount = st[2].U == "ON";
                        results.Add(new Result { Verb = "SET" });
                        return true;
                    // USE does not switch to another file and PRINT sends no message, unlike SQL
                    // Server; GO is accepted here, where SQL Server rejects it as incorrect
                    // syntax.
                    case "USE":
                    case "PRINT":
                    case "GO":
                        results.Add(new Result { Verb = first });
                        return true;
                    // Transactions do not nest here: a second BEGIN TRAN does nothing and the
                    // first COMMIT commits everything, where SQL Server counts levels in
                    // @@TRANCOUNT and commits only at the outermost COMMIT. A COMMIT or ROLLBACK
                    // with no open transaction passes silently instead of raising an error.
                    case "BEGIN" when second is "TRAN" or "TRANSACTION":
                        Begin();
                        results.Add(new Result { Verb = first, TranEvent = "begin" });
                        return true;
                    case "COMMIT":
                        Commit();
                        results.Add(new Result { Verb = first, TranEvent = "commit" });
                        return true;
                    case "ROLLBACK":
                        Rollback();
                        results.Add(new Result { Verb = first, TranEvent = "rollback" });
                        return true;
                    case "IF":
                        return If(st, prms, results);
                    case "CREATE" when second == "TABLE":
                        Tables.Create(this, st);
                        results.Add(new Result { Verb = first });
                        return true;
                }
                sqlite = Rewriter.Rewrite(st, Schema, out var types, out var names);
                results.Add(Run(sqlite, prms, first, types, names));
                return true;
            }
            catch (Exception e)
            {
                if (Trace) Console.Error.WriteLine("  error: " + e.Message);
                results.Add(new Result { Error = sqlite == null || e is TsqlError ? e : new SqliteFailure(e, sqlite) });
                // The batch stops at this statement. SQL Server goes on to the next statement
                // after many run-time errors, such as a constraint violation, unless XACT_ABORT is
                // on.
                return false;
            }
        }

        public Result Run(string sql, IDictionary<string, object> prms, string verb, List<string> types = null, List<string> names = null)
        {
            if (Trace) Console.Error.WriteLine("  sqlite> " + sql);
            using var cmd = Conn.CreateCommand();
            cmd.CommandText = sql;
            foreach (var p in prms) cmd.Parameters.AddWithValue(p.Key.ToLowerInvariant(), Bindable(p.Value));
            using var r = cmd.ExecuteReader();
            if (r.FieldCount == 0) return new Result { Verb = verb, RowsAffected = r.RecordsAffected };
            var s = Schema;
            var info = r.GetSchemaTable();
            var cols = new List<ColumnInfo>();
            for (int i = 0; i < r.FieldCount; i++)
            {
                var row = info.Rows[i];
                cols.Add(new ColumnInfo
                {
                    Name = names != null && names.Count == r.FieldCount && names[i] != null ? names[i] : r.GetName(i),
                    Decl = s.Decl(row["BaseTableName"] as string, row["BaseColumnName"] as string) ??
                        (types != null && types.Count == r.FieldCount ? types[i] : null),
                });
            }
            var rows = new List<object[]>();
            while (r.Read())
            {
                var vals = new object[r.FieldCount];
                for (int i = 0; i < vals.Length; i++) vals[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                rows.Add(vals);
            }
            return new Result { Verb = "SELECT", Columns = cols, Rows = rows };
        }

        static object Bindable(object v)
        {
            switch (v)
            {
                case null: return DBNull.Value;
                case DateTime d: return TsqlValues.Canonical(d);
                // A decimal bound as a double keeps only about 15 to 17 significant digits, where
                // SQL Server's decimal is exact up to 38 digits.
                case decimal m: return (double)m;
                case bool b: return b ? 1L : 0L;
                case Guid g: return g.ToString().ToUpperInvariant();
                case int i: return (long)i;
                case short sh: return (long)sh;
                case byte by: return (long)by;
                case float f: return (double)f;
                default: return v;
            }
        }

        // IF <condition> <statement> [ELSE <statement>], with BEGIN .. END blocks.
        bool If(List<Tok> st, IDictionary<string, object> prms, List<Result> results)
        {
            int depth = 0, body = -1, otherwise = -1;
            for (int i = 1; i < st.Count; i++)
            {
                if (st[i].Is("(")) depth++;
                else if (st[i].Is(")")) depth--;
                else if (depth == 0 && st[i].IsWord("BEGIN")) depth += 1000;
                else if (depth == 1000 && st[i].IsWord("END")) depth -= 1000;
                else if (depth == 0 && body < 0 && StatementStarts.Contains(st[i].U)) { body = i; if (st[i].IsWord("BEGIN")) depth += 1000; }
                else if (depth == 0 && body > 0 && st[i].IsWord("ELSE")) { otherwise = i; break; }
            }
            if (body < 0) throw new TsqlError(102, "Incorrect syntax near 'IF'.");
            var cond = new List<Tok> { new Tok(TK.Word, "SELECT"), new Tok(TK.Word, "CASE"), new Tok(TK.Word, "WHEN") };
            cond.AddRange(st.GetRange(1, body - 1));
            cond.AddRange(Lexer.Lex("THEN 1 ELSE 0 END"));
            var r = Run(Rewriter.Rewrite(cond, Schema), prms, "SELECT");
            bool yes = Convert.ToInt64(r.Rows[0][0]) == 1;
            List<Tok> chosen = yes ? st.GetRange(body, (otherwise < 0 ? st.Count : otherwise) - body)
                : otherwise < 0 ? new List<Tok>() : st.GetRange(otherwise + 1, st.Count - otherwise - 1);
            if (chosen.Count >= 2 && chosen[0].IsWord("BEGIN") && chosen[chosen.Count - 1].IsWord("END"))
                chosen = chosen.GetRange(1, chosen.Count - 2);
            foreach (var s in Lexer.Statements(chosen))
                if (!Statement(s, prms, results)) return false;
            return true;
        }

        public DataTable TableInfo(string table)
        {
            using var cmd = Conn.CreateCommand();
            cmd.CommandText = "SELECT name, type FROM pragma_table_info($t)";
            cmd.Parameters.AddWithValue("$t", table);
            var t = new DataTable();
            using var r = cmd.ExecuteReader();
            t.Load(r);
            return t;
        }

        public void Sql(string sql) => Exec(sql);
    }

    // A statement SQLite refused: the message names the SQL it was given, so the rewriter can be extended.
    sealed class SqliteFailure : Exception
    {
        public SqliteFailure(Exception inner, string sql) : base(inner.Message + " [SQLite statement: " + sql + "]", inner) { }
    }

    // The database files: one SQLite file per database name, made from the schema scripts on first use.
    static class Databases
    {
        static readonly object Gate = new object();
        public static string DataDir, SchemaDir;
        public static bool Trace;

        public static Engine Open(string name)
        {
            if (!Regex.IsMatch(name, @"^[A-Za-z0-9_.\-]+$") || name.Contains(".."))
                throw new TsqlError(4060, "Cannot open database \"" + name + "\" requested by the login. The login failed.");
            string path = Path.Combine(DataDir, name.ToLowerInvariant() + ".db"); // names are case-insensitive
            lock (Gate)
            {
                // A database name that has no file yet gets a new file copied from the schema
                // template, where SQL Server fails the login with error 4060.
                if (!File.Exists(path)) File.Copy(Template(), path);
            }
            // WAL: a read on one connection goes on while another holds an open transaction with writes (it
            // sees what is committed). Writes take turns for the whole file, where SQL Server locks only rows: a
            // write that waits on another connection's open transaction (a log row written beside a job's
            // transaction) fails after 5 s with SQLite's "database is locked" (error 1222).
            var c = new SqliteConnection("Data Source=" + path + ";Pooling=False;Default Timeout=5");
            c.Open();
            TsqlValues.Register(c);
            var e = new Engine(c) { Trace = Trace };
            e.Sql("PRAGMA journal_mode=WAL");
            e.Sql("PRAGMA synchronous=NORMAL");
            return e;
        }

        // An empty database built from <schema>/*.sql in name order (GO lines separate batches),
        // made once for each set of scripts and copied for every new database.
        static string Template()
        {
            var files = Directory.Exists(SchemaDir)
                ? Directory.GetFiles(SchemaDir, "*.sql").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal).ToArray()
                : new string[0];
            var all = new StringBuilder(typeof(Databases).Assembly.ManifestModule.ModuleVersionId.ToString());
            foreach (var f in files) all.Append(Path.GetFileName(f)).Append('\0').Append(File.ReadAllText(f)).Append('\0');
            string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(all.ToString()))).Substring(0, 16);
            string template = Path.Combine(DataDir, ".schema-" + hash + ".sqlite");
            if (File.Exists(template)) return template;
            string tmp = template + ".tmp";
            File.Delete(tmp);
            using (var c = new SqliteConnection("Data Source=" + tmp + ";Pooling=False"))
            {
                c.Open();
                TsqlValues.Register(c);
                var e = new Engine(c) { Trace = Trace, Deferred = new Dictionary<string, Tables.Deferred>(StringComparer.OrdinalIgnoreCase) };
                e.Begin();
                foreach (var f in files)
                {
                    string name = Path.GetFileName(f);
                    foreach (var batch in Regex.Split(File.ReadAllText(f), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    {
                        var failed = e.Execute(batch).FirstOrDefault(r => r.Error != null);
                        if (failed != null)
                            throw new TsqlError(50000, "Schema script " + name + " failed: " + failed.Error.Message);
                    }
                }
                Tables.MakeDeferred(e);
                e.Commit();
            }
            File.Move(tmp, template, true);
            return template;
        }
    }
}
