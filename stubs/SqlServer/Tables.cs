// Part of the SQL Server stand-in (see Program.cs): SQL Server's CREATE TABLE, made as SQLite tables.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    // T-SQL CREATE TABLE in SQLite. The declared types are kept as written (SQLite
    // keeps them in table_info), so results come back typed. IDENTITY becomes INTEGER PRIMARY KEY
    // AUTOINCREMENT, text columns compare case-insensitively (COLLATE NOCASE), and DATETIME columns get
    // triggers that store every value as 'yyyy-MM-ddTHH:mm:ss'. A CREATE TABLE for a table that exists
    // is refused, as SQL Server refuses it.
    static class Tables
    {
        static readonly HashSet<string> ColumnWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "NOT", "NULL", "PRIMARY", "UNIQUE", "CONSTRAINT", "IDENTITY", "CHECK", "REFERENCES", "COLLATE", "DEFAULT", "ROWGUIDCOL", "SPARSE", "CLUSTERED", "NONCLUSTERED", "KEY", "FOREIGN" };

        sealed class Column
        {
            public string Name, Type, Default;
            public bool Identity, PrimaryKey, Unique, NotNull;
        }

        public static void Create(Engine e, List<Tok> st)
        {
            int open = st.FindIndex(k => k.Is("("));
            if (open < 3) throw new TsqlError(102, "Incorrect syntax near 'TABLE'.");
            string table = st[open - 1].Name;
            int close = Lexer.Close(st, open);
            if (close < 0) throw new TsqlError(102, "Incorrect syntax near '" + table + "'.");
            if (e.Deferred?.ContainsKey(table) == true || e.TableInfo(table).Rows.Count > 0)
                throw new TsqlError(2714, "There is already an object named '" + table + "' in the database.");
            Define(e, table, Items(st, open + 1, close));
        }

        static List<List<Tok>> Items(List<Tok> t, int from, int to)
        {
            var items = new List<List<Tok>>();
            var cur = new List<Tok>();
            int depth = 0;
            for (int i = from; i < to; i++)
            {
                if (t[i].Is("(")) depth++;
                if (t[i].Is(")")) depth--;
                if (depth == 0 && t[i].Is(",")) { if (cur.Count > 0) items.Add(cur); cur = new List<Tok>(); continue; }
                cur.Add(t[i]);
            }
            if (cur.Count > 0) items.Add(cur);
            return items;
        }

        static void Define(Engine e, string table, List<List<Tok>> items)
        {
            var columns = new List<Column>();
            var constraints = new List<string>();
            foreach (var item in items)
            {
                var k = item[0];
                int at = k.IsWord("CONSTRAINT") ? 2 : 0;
                if (at < item.Count && (item[at].IsWord("PRIMARY") || item[at].IsWord("UNIQUE")))
                {
                    int o = item.FindIndex(at, x => x.Is("("));
                    if (o > 0) constraints.Add((item[at].IsWord("PRIMARY") ? "PRIMARY KEY " : "UNIQUE ") + Lexer.Join(item, o, Lexer.Close(item, o) + 1));
                    continue;
                }
                if (k.IsWord("CONSTRAINT") || k.IsWord("FOREIGN") || k.IsWord("CHECK") || k.IsWord("INDEX")) continue;
                columns.Add(ParseColumn(item));
            }

            bool identity = columns.Any(c => c.Identity);
            var defs = new Deferred();
            defs.Defs.AddRange(columns.Select(c => ColumnSql(c, identity)));
            defs.Defs.AddRange(constraints.Select(c => identity && c.StartsWith("PRIMARY") ? "UNIQUE " + c.Substring(12) : c));
            // While the schema scripts run, the tables are made together at the end (MakeDeferred).
            if (e.Deferred != null) { e.Deferred[table] = defs; return; }
            e.Sql("CREATE TABLE \"" + table + "\" (" + string.Join(", ", defs.Defs) + ")");
            DateTriggers(e, table);
        }

        public sealed class Deferred
        {
            public readonly List<string> Defs = new List<string>();
        }

        // Makes the gathered tables, with their date triggers.
        public static void MakeDeferred(Engine e)
        {
            foreach (var (table, d) in e.Deferred)
            {
                e.Sql("CREATE TABLE \"" + table + "\" (" + string.Join(", ", d.Defs) + ")");
                DateTriggers(e, table);
            }
            e.Deferred.Clear();
        }

        static Column ParseColumn(List<Tok> item)
        {
            var c = new Column { Name = item[0].Name };
            int i = 1;
            if (i < item.Count && item[i].IsName && !ColumnWords.Contains(item[i].U))
            {
                int end = i + 1;
                if (end < item.Count && item[end].Is("(")) end = Lexer.Close(item, end) + 1;
                // SQLite type names take numbers only: (MAX) is kept as (-1), as SqlClient writes it.
                c.Type = Lexer.Compact(item, i, end).ToUpperInvariant().Replace("[", "").Replace("]", "").Replace("(MAX)", "(-1)");
                i = end;
            }
            else c.Type = "VARCHAR(50)";
            while (i < item.Count)
            {
                var k = item[i];
                if (k.IsWord("IDENTITY")) { c.Identity = true; i = item.Count > i + 1 && item[i + 1].Is("(") ? Lexer.Close(item, i + 1) + 1 : i + 1; }
                else if (k.IsWord("NOT") && i + 1 < item.Count && item[i + 1].IsWord("NULL")) { c.NotNull = true; i += 2; }
                else if (k.IsWord("PRIMARY")) { c.PrimaryKey = true; i += 2; }
                else if (k.IsWord("UNIQUE")) { c.Unique = true; i++; }
                else if (k.IsWord("CONSTRAINT") || k.IsWord("COLLATE")) i += 2;
                else if (k.IsWord("REFERENCES") || k.IsWord("CHECK"))
                {
                    i++;
                    while (i < item.Count && !ColumnWords.Contains(item[i].U)) i = item[i].Is("(") ? Lexer.Close(item, i) + 1 : i + 1;
                }
                else if (k.IsWord("DEFAULT"))
                {
                    int s = ++i;
                    while (i < item.Count && !(item[i].K == TK.Word && ColumnWords.Contains(item[i].U) && !(item[i].IsWord("NULL") && i == s)))
                        i = item[i].Is("(") ? Lexer.Close(item, i) + 1 : i + 1;
                    var expr = item.GetRange(s, i - s);
                    while (expr.Count > 2 && expr[0].Is("(") && Lexer.Close(expr, 0) == expr.Count - 1) expr = expr.GetRange(1, expr.Count - 2);
                    c.Default = Rewriter.Rewrite(expr, new SchemaInfo());
                }
                else i++;
            }
            return c;
        }

        static string ColumnSql(Column c, bool tableHasIdentity)
        {
            string name = "\"" + c.Name + "\"";
            if (c.Identity) return name + " INTEGER PRIMARY KEY AUTOINCREMENT";
            string sql = name + " " + StoredType(c.Type);
            if (SchemaInfo.IsText(c.Type)) sql += " COLLATE NOCASE";
            if (c.PrimaryKey && !tableHasIdentity) sql += " PRIMARY KEY";
            else if (c.PrimaryKey || c.Unique) sql += " UNIQUE";
            if (c.NotNull) sql += " NOT NULL";
            if (c.Default != null) sql += " DEFAULT (" + c.Default + ")";
            return sql;
        }

        // NUMERIC(p,s) with s > 0 and MONEY keep their fraction in T-SQL arithmetic (T_TR * D_P / 100 with 999
        // and 5 is 49.95), so they get SQLite's REAL affinity: a type name with FLOAT in it, NUMERIC FLOAT(18,2),
        // whose first word and arguments still give the declared type.
        static string StoredType(string type)
        {
            string b = SchemaInfo.BaseType(type);
            bool scaled = b is "NUMERIC" or "DECIMAL" && type.Contains(",") && !type.EndsWith(",0)");
            return scaled || b.EndsWith("MONEY") ? b + " FLOAT" + type.Substring(b.Length) : type;
        }

        // One insert and one update trigger per table, covering all its date columns.
        public static void DateTriggers(Engine e, string table)
        {
            var dates = e.TableInfo(table).Rows.Cast<System.Data.DataRow>()
                .Where(r => SchemaInfo.IsDate((string)r["type"]))
                .Select(r => (name: "\"" + r["name"] + "\"", conv: "CONVERT('" + (SchemaInfo.BaseType((string)r["type"]) == "DATE" ? "DATE" : "DATETIME") + "', NEW.\"" + r["name"] + "\")"))
                .ToList();
            string trig = "\"tsql_date_" + table;
            e.Sql("DROP TRIGGER IF EXISTS " + trig + "_ins\"");
            e.Sql("DROP TRIGGER IF EXISTS " + trig + "_upd\"");
            if (dates.Count == 0) return;
            string body = " FOR EACH ROW WHEN " + string.Join(" OR ", dates.Select(d => "NEW." + d.name + " IS NOT " + d.conv)) +
                " BEGIN UPDATE \"" + table + "\" SET " + string.Join(", ", dates.Select(d => d.name + " = " + d.conv)) + " WHERE rowid = NEW.rowid; END";
            e.Sql("CREATE TRIGGER " + trig + "_ins\" AFTER INSERT ON \"" + table + "\"" + body);
            e.Sql("CREATE TRIGGER " + trig + "_upd\" AFTER UPDATE OF " + string.Join(", ", dates.Select(d => d.name)) + " ON \"" + table + "\"" + body);
        }
    }
}
