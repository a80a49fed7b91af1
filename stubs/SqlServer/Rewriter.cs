// Part of the SQL Server stand-in (see Program.cs): turns the T-SQL the project sends into SQLite's dialect.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    // The declared T-SQL column types of one database, read from SQLite's table_info.
    sealed class SchemaInfo
    {
        public readonly Dictionary<string, Dictionary<string, string>> Tables =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public string Decl(string table, string column) =>
            table != null && Tables.TryGetValue(table, out var cols) && cols.TryGetValue(column, out var d) ? d : null;

        // The declared type of a column named so in one of the given tables (any table if none has it).
        public string ColumnDecl(string column, ICollection<string> tables)
        {
            foreach (var tb in tables)
                if (Tables.TryGetValue(tb, out var cols) && cols.TryGetValue(column, out var d)) return d;
            if (tables.Count > 0) return null;
            foreach (var cols in Tables.Values)
                if (cols.TryGetValue(column, out var d)) return d;
            return null;
        }

        public static string BaseType(string decl)
        {
            if (string.IsNullOrEmpty(decl)) return "";
            int i = decl.IndexOfAny(new[] { '(', ' ' });
            return (i < 0 ? decl : decl.Substring(0, i)).ToUpperInvariant();
        }

        public static bool IsText(string decl) => BaseType(decl) is "CHAR" or "VARCHAR" or "NCHAR" or "NVARCHAR" or "TEXT" or "NTEXT" or "XML" or "SYSNAME" or "UNIQUEIDENTIFIER";
        public static bool IsDate(string decl) => BaseType(decl) is "DATETIME" or "SMALLDATETIME" or "DATETIME2" or "DATE";
    }

    // Rewrites one T-SQL statement into SQLite's dialect, token by token, covering only the forms the
    // project's code sends. What it does not know is passed on unchanged, so SQLite's error names it.
    sealed class Rewriter
    {
        static readonly HashSet<string> Hints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "NOLOCK", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "READUNCOMMITTED", "READCOMMITTED", "TABLOCK", "TABLOCKX", "XLOCK", "PAGLOCK", "NOWAIT", "SERIALIZABLE" };
        static readonly HashSet<string> StringFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "TSQL_LEFT", "TSQL_RIGHT", "SUBSTRING", "SUBSTR", "LTRIM", "RTRIM", "TRIM", "UPPER", "LOWER", "REPLACE", "DATENAME", "group_concat", "CHAR", "NCHAR", "SPACE" };
        static readonly HashSet<string> DateFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "GETDATE", "DATEADD", "SWITCHOFFSET", "SYSDATETIMEOFFSET", "TSQL_DT" };
        /// <summary>
        /// Only tables are listed, each with type 'U' and SQLite's rowid as object_id; views,
        /// procedures, keys and the other objects that SQL Server's sys.objects lists are absent.
        /// </summary>
        const string SysObjects = "(SELECT name COLLATE NOCASE AS name, rowid AS object_id, 'U' AS type, 'U' AS xtype FROM sqlite_master WHERE type = 'table')";
        /// <summary>
        /// Every table is reported in schema dbo as a BASE TABLE; views, which SQL Server's
        /// INFORMATION_SCHEMA.TABLES also lists, are absent.
        /// </summary>
        const string InfoTables = "(SELECT name COLLATE NOCASE AS TABLE_NAME, 'dbo' AS TABLE_SCHEMA, 'BASE TABLE' AS TABLE_TYPE FROM sqlite_master WHERE type = 'table')";

        readonly List<Tok> t;
        readonly SchemaInfo schema;
        readonly HashSet<string> tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        Rewriter(List<Tok> toks, SchemaInfo s) { t = toks.Select(k => new Tok(k.K, k.T, k.Lead)).ToList(); schema = s; }

        public static string Rewrite(List<Tok> toks, SchemaInfo s) => new Rewriter(toks, s).Run();

        // Also gives the T-SQL type of each item of the SELECT list where the statement says it
        // (CONVERT(DECIMAL(9,2), x), ISNULL(col, 0), SUM(col), GETDATE()), or null for an item it does not,
        // and the column names SQL Server would give them (see SelectNames).
        public static string Rewrite(List<Tok> toks, SchemaInfo s, out List<string> types, out List<string> names)
        {
            var r = new Rewriter(toks, s);
            string sql = r.Run();
            types = r.SelectTypes();
            names = r.SelectNames();
            return sql;
        }

        string Run()
        {
            foreach (var k in t)
                if (k.IsName && schema.Tables.ContainsKey(k.Name)) tables.Add(k.Name);
            Names();
            Functions();
            NumericScale();
            Top();
            StatementStart();
            Concatenation();
            DateComparisons();
            return Lexer.Join(t);
        }

        // The items of the first SELECT list: where each expression starts and ends, and its alias (AS x, x, AS 'x').
        List<(int s, int e, string alias)> SelectItems()
        {
            if (t.Count < 2 || !t[0].IsWord("SELECT")) return null;
            int i = 1;
            if (t[i].IsWord("DISTINCT") || t[i].IsWord("ALL")) i++;
            var items = new List<(int s, int e, string alias)>();
            int start = i, depth = 0;
            for (; i <= t.Count; i++)
            {
                bool end = i == t.Count || (depth == 0 && (t[i].K == TK.Word && t[i].U is "FROM" or "WHERE" or "GROUP" or "ORDER" or "UNION" or "LIMIT" or "HAVING" || t[i].Is(";")));
                if (end || (depth == 0 && t[i].Is(",")))
                {
                    int s = start, e = i - 1, asAt = -1, d = 0;
                    if (e < s) return null;
                    for (int j = s; j <= e; j++)
                    {
                        if (t[j].Is("(")) d++;
                        else if (t[j].Is(")")) d--;
                        else if (d == 0 && t[j].IsWord("AS")) asAt = j;
                    }
                    string alias = null;
                    if (asAt > s) { alias = t[e].K == TK.Str ? t[e].StrValue : t[e].Name; e = asAt - 1; }
                    else if (e > s && (t[e].IsName || t[e].K == TK.Str) && !t[e].IsWord("END") && !t[e - 1].Is(".") &&
                        (t[e - 1].Is(")") || t[e - 1].K is TK.Str or TK.Num or TK.Var || t[e - 1].IsName || t[e - 1].IsWord("END")))
                    { alias = t[e].K == TK.Str ? t[e].StrValue : t[e].Name; e--; }
                    items.Add((s, e, alias));
                    start = i + 1;
                    if (end) break;
                    continue;
                }
                if (t[i].Is("(")) depth++;
                else if (t[i].Is(")")) depth--;
            }
            return items;
        }

        List<string> SelectTypes()
        {
            var items = SelectItems();
            if (items == null || items.Any(x => t[x.e].Is("*"))) return null;
            return items.Select(x => TypeOf(x.s, x.e)).ToList();
        }

        // SQL Server names a result column by its alias or its column; an expression without alias has
        // no name (''). Null for an item SQLite names rightly (a column), or for the whole list when it has *.
        List<string> SelectNames()
        {
            var items = SelectItems();
            if (items == null || items.Any(x => t[x.e].Is("*"))) return null;
            return items.Select(x => x.alias ?? (IsColumnRef(x.s, x.e) ? null : "")).ToList();
        }

        // A column, bare or in brackets: DISTINCT(CM_ID) is named CM_ID.
        bool IsColumnRef(int s, int e) =>
            (s == e && t[s].IsName && !t[s].IsWord("NULL")) || (e == s + 2 && t[s].IsName && t[s + 1].Is(".") && t[e].IsName) ||
            (e > s + 1 && t[s].Is("(") && Lexer.Close(t, s) == e && IsColumnRef(s + 1, e - 1));

        string TypeOf(int s, int e)
        {
            if (s == e && t[s].IsName) return schema.ColumnDecl(t[s].Name, tables);
            if (e == s + 2 && t[s].IsName && t[s + 1].Is(".") && t[e].IsName) return schema.ColumnDecl(t[e].Name, tables);
            if (t[s].Is("(") && Lexer.Close(t, s) == e) return TypeOf(s + 1, e - 1);
            if (t[s].K != TK.Word || !OpenAt(s + 1) || Lexer.Close(t, s + 1) != e) return null;
            switch (t[s].U)
            {
                case "CONVERT": return s + 2 < e && t[s + 2].K == TK.Str ? t[s + 2].StrValue : null;
                case "GETDATE": case "DATEADD": return "DATETIME";
                case "IFNULL": case "SUM": case "MAX": case "MIN":
                    {
                        int a = s + 2, depth = 0, b = a;
                        for (; b < e; b++)
                        {
                            if (t[b].Is("(")) depth++;
                            else if (t[b].Is(")")) depth--;
                            else if (depth == 0 && t[b].Is(",")) break;
                        }
                        return b > a ? TypeOf(a, b - 1) : null;
                    }
            }
            return StringFunctions.Contains(t[s].U) || t[s].U == "TSQL_SCALE" ? "VARCHAR(-1)" : null;
        }

        bool OpenAt(int i) => i < t.Count && t[i].Is("(");
        static Tok Raw(string s) => new Tok(TK.Raw, s);

        // @params (case-insensitive in T-SQL), table hints, catalog views. (dbo. prefixes go in Engine.)
        void Names()
        {
            for (int i = 0; i < t.Count; i++)
            {
                var k = t[i];
                if (k.K == TK.Var)
                {
                    // SQLite's changes() counts only rows changed by INSERT, UPDATE or DELETE, so
                    // @@ROWCOUNT after a SELECT does not give the number of rows returned, as it
                    // does in SQL Server.
                    if (k.U.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase)) t[i] = new Tok(TK.Raw, "last_insert_rowid()", k.Lead);
                    else if (k.U.Equals("@@ROWCOUNT", StringComparison.OrdinalIgnoreCase)) t[i] = new Tok(TK.Raw, "changes()", k.Lead);
                    else if (!k.T.StartsWith("@@")) k.T = k.T.ToLowerInvariant();
                    continue;
                }
                // Table hints are removed together with their WITH, so none of them takes effect:
                // NOLOCK reads only committed data, as any WAL read does, and UPDLOCK or HOLDLOCK
                // take no lock of their own beyond SQLite's file-wide write lock.
                if (k.Is("(") && i + 2 < t.Count && Hints.Contains(t[i + 1].Name))
                {
                    int close = Lexer.Close(t, i);
                    bool onlyHints = close > 0 && Enumerable.Range(i + 1, close - i - 1).All(j => t[j].Is(",") || Hints.Contains(t[j].Name));
                    if (onlyHints)
                    {
                        int from = i > 0 && t[i - 1].IsWord("WITH") ? i - 1 : i;
                        t.RemoveRange(from, close + 1 - from);
                        i = from - 1;
                    }
                    continue;
                }
                if (k.IsName && (k.U == "SYS" || k.U == "INFORMATION_SCHEMA") && i + 2 < t.Count && t[i + 1].Is("."))
                {
                    string view = t[i + 2].U;
                    string sub = k.U == "SYS" && (view == "OBJECTS" || view == "TABLES" || view == "SYSOBJECTS") ? SysObjects
                        : k.U == "INFORMATION_SCHEMA" && view == "TABLES" ? InfoTables : null;
                    if (sub != null) { t[i] = new Tok(TK.Raw, sub, k.Lead); t.RemoveRange(i + 1, 2); }
                    continue;
                }
                if (k.IsName && k.U == "SYSOBJECTS" && !(i > 0 && t[i - 1].Is(".")))
                    t[i] = new Tok(TK.Raw, SysObjects, k.Lead);
            }
        }

        // Function calls whose T-SQL form SQLite does not take.
        void Functions()
        {
            for (int i = 0; i < t.Count; i++)
            {
                var k = t[i];
                if (k.K != TK.Word || !OpenAt(i + 1)) continue;
                switch (k.U)
                {
                    // SQL Server's ISNULL takes the type and length of its first argument, so
                    // ISNULL(c, 'longer text') on a CHAR(3) column gives 'lon'; SQLite's IFNULL
                    // returns the second value whole.
                    case "ISNULL": k.T = "IFNULL"; break;
                    case "LEFT": k.T = "TSQL_LEFT"; break;
                    case "RIGHT": k.T = "TSQL_RIGHT"; break;
                    case "STRING_AGG": k.T = "group_concat"; break;
                    case "SCOPE_IDENTITY": k.T = "last_insert_rowid"; break;
                    case "CONVERT": TypeToString(i + 2); break;
                    case "CAST": CastToConvert(i); break;
                    case "DATEADD":
                    case "DATEDIFF":
                    case "DATENAME":
                    case "DATEPART":
                        if (i + 2 < t.Count && (t[i + 2].IsName || t[i + 2].K == TK.Str))
                            t[i + 2] = new Tok(TK.Str, "'" + (t[i + 2].K == TK.Str ? t[i + 2].StrValue : t[i + 2].Name) + "'", t[i + 2].Lead);
                        break;
                    case "GETDATE": GetDateArithmetic(i); break;
                    case "OBJECT_ID":
                        {
                            int close = Lexer.Close(t, i + 1);
                            // Only a table is found, matched by name without regard to case, and
                            // the second argument (the object type) is ignored. A view, a
                            // procedure, a name with a schema other than dbo, or an argument that
                            // is not a string literal finds nothing here, where SQL Server's
                            // OBJECT_ID finds any schema-scoped object.
                            if (close == i + 3 || (close == i + 5 && t[i + 3].Is(",")))
                            {
                                if (t[i + 2].K != TK.Str) break;
                                string name = t[i + 2].StrValue;
                                if (name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) name = name.Substring(4);
                                name = name.Trim('[', ']');
                                t[i] = new Tok(TK.Raw, "(SELECT rowid FROM sqlite_master WHERE type = 'table' AND name = " + Tok.Str(name).T + " COLLATE NOCASE)", k.Lead);
                                t.RemoveRange(i + 1, close - i);
                            }
                            break;
                        }
                }
            }
        }

        // CONVERT(VARCHAR(10), x, 101): the type becomes a string argument of our CONVERT function.
        void TypeToString(int j)
        {
            if (j >= t.Count || !t[j].IsName) return;
            int end = j + 1;
            if (OpenAt(end)) end = Lexer.Close(t, end) + 1;
            if (end <= 0) return;
            var s = Tok.Str(Lexer.Compact(t, j, end).Replace("[", "").Replace("]", "").ToUpperInvariant());
            s.Lead = t[j].Lead;
            t.RemoveRange(j, end - j);
            t.Insert(j, s);
        }

        // CONVERT(VARCHAR, x) of a NUMERIC(p,s) column writes s decimals, as SQL Server does: SQLite keeps
        // the value as a plain number, so TSQL_SCALE(x, s) gives the digits first.
        void NumericScale()
        {
            for (int i = 0; i + 4 < t.Count; i++)
            {
                if (!t[i].IsWord("CONVERT") || !t[i + 1].Is("(") || t[i + 2].K != TK.Str || !SchemaInfo.IsText(t[i + 2].StrValue) || !t[i + 3].Is(",")) continue;
                int s = i + 4, e = SpanForward(s);
                // Only a bare column, or SUM, MAX or MIN of one, is padded to its scale; an
                // operand followed by arithmetic is skipped here. CONVERT(VARCHAR, price * 2) on a
                // NUMERIC(9,2) price of 5 gives SQLite's 10.0, where SQL Server writes 10.00.
                if (e < 0 || e + 1 >= t.Count || !(t[e + 1].Is(")") || t[e + 1].Is(","))) continue;
                int col = e;
                if (t[s].K == TK.Word && (t[s].U is "SUM" or "MAX" or "MIN") && e == s + 3) col = s + 2;
                else if (t[s].K == TK.Word && OpenAt(s + 1)) continue;
                if (!t[col].IsName) continue;
                string decl = schema.ColumnDecl(t[col].Name, tables);
                string b = SchemaInfo.BaseType(decl);
                int scale = b.EndsWith("MONEY") ? 4 : b is "NUMERIC" or "DECIMAL" && decl.Contains(",") ? int.Parse(decl.Substring(decl.IndexOf(',') + 1).TrimEnd(')', ' ')) : 0;
                if (scale <= 0) continue;
                t.Insert(e + 1, new Tok(TK.Op, ")", ""));
                t.Insert(e + 1, new Tok(TK.Num, scale.ToString()));
                t.Insert(e + 1, new Tok(TK.Op, ",", ""));
                t.Insert(s, new Tok(TK.Op, "(", ""));
                t.Insert(s, new Tok(TK.Word, "TSQL_SCALE", t[s].Lead));
                t[s + 2].Lead = "";
            }
        }

        // CAST(x AS type) becomes CONVERT('type', x).
        void CastToConvert(int i)
        {
            int open = i + 1, close = Lexer.Close(t, open);
            if (close < 0) return;
            int asAt = -1, depth = 0;
            for (int j = open + 1; j < close; j++)
            {
                if (t[j].Is("(")) depth++;
                else if (t[j].Is(")")) depth--;
                else if (depth == 0 && t[j].IsWord("AS")) asAt = j;
            }
            if (asAt < 0) return;
            string type = Lexer.Compact(t, asAt + 1, close).ToUpperInvariant();
            t.RemoveRange(asAt, close - asAt);
            t.Insert(open + 1, Tok.Str(type));
            t.Insert(open + 2, new Tok(TK.Op, ","));
            t[i].T = "CONVERT";
        }

        // GETDATE()-n and GETDATE()+n add days.
        void GetDateArithmetic(int i)
        {
            if (i + 4 >= t.Count || !t[i + 2].Is(")") || !(t[i + 3].Is("-") || t[i + 3].Is("+"))) return;
            int a = i + 4, b;
            if (t[a].K == TK.Num || t[a].K == TK.Var || (t[a].IsName && !OpenAt(a + 1) && !(a + 1 < t.Count && t[a + 1].Is(".")))) b = a;
            else if (t[a].Is("(")) b = Lexer.Close(t, a);
            else return;
            if (b < 0) return;
            var repl = new List<Tok> { new Tok(TK.Word, "DATEADD", t[i].Lead), new Tok(TK.Op, "(", ""), Tok.Str("day"), new Tok(TK.Op, ",", "") };
            if (t[i + 3].Is("-")) repl.Add(new Tok(TK.Op, "-"));
            repl.AddRange(t.GetRange(a, b - a + 1));
            repl.Add(new Tok(TK.Op, ",", ""));
            repl.Add(new Tok(TK.Word, "GETDATE"));
            repl.Add(new Tok(TK.Op, "(", ""));
            repl.Add(new Tok(TK.Op, ")", ""));
            repl.Add(new Tok(TK.Op, ")", ""));
            t.RemoveRange(i, b - i + 1);
            t.InsertRange(i, repl);
        }

        // SELECT TOP n ... becomes SELECT ... LIMIT n at the end of that SELECT.
        void Top()
        {
            for (int i = 1; i < t.Count; i++)
            {
                // TOP ... PERCENT and WITH TIES are not understood, and TOP after UPDATE, DELETE
                // or INSERT is left as written, because only a TOP that follows SELECT, DISTINCT
                // or ALL is rewritten.
                if (!t[i].IsWord("TOP") || !(t[i - 1].IsWord("SELECT") || t[i - 1].IsWord("DISTINCT") || t[i - 1].IsWord("ALL"))) continue;
                List<Tok> n;
                int after;
                if (i + 1 < t.Count && (t[i + 1].K == TK.Num || t[i + 1].K == TK.Var)) { n = t.GetRange(i + 1, 1); after = i + 2; }
                else if (OpenAt(i + 1)) { int c = Lexer.Close(t, i + 1); if (c < 0) continue; n = t.GetRange(i + 1, c - i); after = c + 1; }
                else continue;
                int end = t.Count, depth = 0;
                for (int j = after; j < t.Count; j++)
                {
                    if (t[j].Is("(")) depth++;
                    else if (t[j].Is(")")) { if (depth == 0) { end = j; break; } depth--; }
                    else if (depth == 0 && (t[j].Is(";") || t[j].IsWord("UNION") || t[j].IsWord("EXCEPT") || t[j].IsWord("INTERSECT"))) { end = j; break; }
                }
                var limit = new List<Tok> { new Tok(TK.Word, "LIMIT") };
                limit.AddRange(n.Select(x => new Tok(x.K, x.T, x.Lead)));
                t.InsertRange(end, limit);
                t.RemoveRange(i, after - i);
            }
        }

        // DELETE T (no FROM), INSERT T (no INTO), TRUNCATE TABLE T.
        void StatementStart()
        {
            if (t.Count < 2) return;
            if (t[0].IsWord("DELETE") && !t[1].IsWord("FROM")) t.Insert(1, new Tok(TK.Word, "FROM"));
            else if (t[0].IsWord("INSERT") && !t[1].IsWord("INTO")) t.Insert(1, new Tok(TK.Word, "INTO"));
            else if (t[0].IsWord("TRUNCATE") && t[1].IsWord("TABLE")) { t[0].T = "DELETE"; t[1].T = "FROM"; }
        }

        // String + string is || in SQLite. T-SQL adds numbers when either side is a number, so + becomes ||
        // when one side is a string (literal, text column, string function) and the other is not a number.
        void Concatenation()
        {
            for (int i = 1; i + 1 < t.Count; i++)
            {
                if (!t[i].Is("+") || !IsOperandEnd(i - 1)) continue;
                char l = KindBefore(i), r = KindAfter(i + 1);
                // When neither side is known to be a string, + stays + and SQLite adds the two
                // values as numbers. Parameters are of unknown kind here, so @a + @b with 'ab' and
                // 'cd' gives 0, where SQL Server gives 'abcd'.
                if ((l == 'S' && r != 'N') || (r == 'S' && l != 'N')) t[i].T = "||";
            }
        }

        bool IsOperandEnd(int j) => t[j].K is TK.Str or TK.Num or TK.Var or TK.QIdent or TK.Raw || t[j].Is(")") ||
            (t[j].K == TK.Word && !IsKeyword(t[j].U)) || t[j].IsWord("END");

        static bool IsKeyword(string u) => u is "SELECT" or "WHERE" or "AND" or "OR" or "NOT" or "ON" or "SET" or "VALUES" or "THEN" or "ELSE" or "WHEN" or "CASE" or "IN" or "LIKE" or "BETWEEN" or "IS" or "BY" or "FROM" or "RETURN";

        // 'S' string, 'N' number, '?' not known.
        static char KindOfDecl(string decl) =>
            decl == null ? '?' : SchemaInfo.IsText(decl) ? 'S' : SchemaInfo.IsDate(decl) ? '?' :
            SchemaInfo.BaseType(decl) is "VARBINARY" or "BINARY" or "IMAGE" ? '?' : 'N';

        char ColumnKind(string name) => KindOfDecl(schema.ColumnDecl(name, tables));

        // The kind of the operand that ends just before the + at plus.
        char KindBefore(int plus)
        {
            int j = plus - 1;
            var k = t[j];
            if (k.K == TK.Str) return 'S';
            if (k.K == TK.Num) return 'N';
            if (k.IsName && !k.IsWord("END")) return ColumnKind(k.Name);
            if (k.Is(")"))
            {
                int open = Lexer.Open(t, j);
                if (open < 0) return '?';
                if (open > 0 && t[open - 1].K == TK.Word && !IsKeyword(t[open - 1].U)) return FunctionKind(open - 1);
                return KindAfter(open + 1);
            }
            return '?';
        }

        // The kind of the operand that starts at j, just after a +.
        char KindAfter(int j)
        {
            if (j >= t.Count) return '?';
            var k = t[j];
            if (k.K == TK.Str) return 'S';
            if (k.K == TK.Num) return 'N';
            if (k.K == TK.Word && OpenAt(j + 1)) return FunctionKind(j);
            if (k.IsName && !IsKeyword(k.U))
                return j + 2 < t.Count && t[j + 1].Is(".") && t[j + 2].IsName ? ColumnKind(t[j + 2].Name) : ColumnKind(k.Name);
            if (k.Is("(")) return KindAfter(j + 1);
            return '?';
        }

        char FunctionKind(int f)
        {
            string name = t[f].U;
            if (StringFunctions.Contains(name)) return 'S';
            if (name is "COUNT" or "SUM" or "AVG" or "ABS" or "LEN" or "CHARINDEX" or "DATEDIFF" or "DATEPART" or "YEAR" or "MONTH" or "DAY" or "ROUND" or "FLOOR" or "CEILING") return 'N';
            if (name == "CONVERT" && f + 2 < t.Count && t[f + 2].K == TK.Str)
                return SchemaInfo.IsText(t[f + 2].StrValue) ? 'S' : SchemaInfo.IsDate(t[f + 2].StrValue) ? '?' : 'N';
            if (name is "IFNULL" or "COALESCE" or "MAX" or "MIN") return KindAfter(f + 2);
            return '?';
        }

        // A DATETIME column compared with a string ('01/05/2024', @param, CONVERT(VARCHAR, ..) + ' ' + ..)
        // compares as a date in T-SQL. DATETIME values are kept as 'yyyy-MM-ddTHH:mm:ss' text, so the
        // other side is brought to that form. x BETWEEN a AND b: when any of the three is a date, the
        // others are too.
        void DateComparisons()
        {
            for (int i = 1; i + 1 < t.Count; i++)
            {
                var op = t[i];
                if (op.K == TK.Op && op.T is "=" or "<>" or "!=" or "<" or ">" or "<=" or ">=")
                {
                    int ls = SpanBack(i - 1), re = SpanForward(i + 1);
                    if (ls < 0 || re < 0) continue;
                    bool ld = IsDate(ls, i - 1), rd = IsDate(i + 1, re);
                    if (ld && !rd) i += Normalise(i + 1, re);
                    else if (rd && !ld) i += Normalise(ls, i - 1);
                }
                else if (op.IsWord("BETWEEN"))
                {
                    int ls = SpanBack(i - 1), a = i + 1, ae = SpanForward(a);
                    if (ls < 0 || ae < 0 || ae + 1 >= t.Count || !t[ae + 1].IsWord("AND")) continue;
                    int b = ae + 2, be = SpanForward(b);
                    if (be < 0) continue;
                    bool xd = IsDate(ls, i - 1), ad = IsDate(a, ae), bd = IsDate(b, be);
                    if (!xd && !ad && !bd) continue;
                    if (!bd) Normalise(b, be); // right to left, so the earlier indexes hold
                    if (!ad) Normalise(a, ae);
                    if (!xd) i += Normalise(ls, i - 1);
                }
            }
        }

        static bool Arith(Tok k) => k.K == TK.Op && k.T is "+" or "-" or "*" or "/" or "||" or "%";

        // Start index of the operand that ends at j (a simple one, or string pieces joined by ||), or -1.
        int SpanBack(int j)
        {
            int s;
            if (t[j].Is(")"))
            {
                s = Lexer.Open(t, j);
                if (s > 0 && t[s - 1].K == TK.Word && !IsKeyword(t[s - 1].U)) s--;
            }
            else if (t[j].IsName) s = j >= 2 && t[j - 1].Is(".") && t[j - 2].IsName ? j - 2 : j;
            else if (t[j].K is TK.Str or TK.Var or TK.Num) s = j;
            else return -1;
            if (s >= 2 && t[s - 1].Is("||")) return SpanBack(s - 2);
            if (s < 0 || (s > 0 && Arith(t[s - 1]))) return -1;
            return s;
        }

        // End index of the operand that starts at j (a simple one, or string pieces joined by ||), or -1.
        int SpanForward(int j)
        {
            if (j >= t.Count) return -1;
            int e;
            if (t[j].K == TK.Word && OpenAt(j + 1)) e = Lexer.Close(t, j + 1);
            else if (t[j].Is("(")) { if (j + 1 < t.Count && t[j + 1].IsWord("SELECT")) return -1; e = Lexer.Close(t, j); }
            else if (t[j].IsName) e = j + 2 < t.Count && t[j + 1].Is(".") && t[j + 2].IsName ? j + 2 : j;
            else if (t[j].K is TK.Str or TK.Var or TK.Num) e = j;
            else return -1;
            if (e >= 0 && e + 2 < t.Count && t[e + 1].Is("||")) return SpanForward(e + 2);
            if (e < 0 || (e + 1 < t.Count && Arith(t[e + 1]))) return -1;
            return e;
        }

        // Whether the operand s..e is a date: a date column, a date function, CONVERT(DATETIME, ..), MAX/MIN of a date column.
        bool IsDate(int s, int e)
        {
            var k = t[s];
            if (k.IsName && e == s) return SchemaInfo.IsDate(schema.ColumnDecl(k.Name, tables));
            if (k.IsName && e == s + 2 && t[s + 1].Is(".")) return SchemaInfo.IsDate(schema.ColumnDecl(t[e].Name, tables));
            if (k.K == TK.Word && OpenAt(s + 1) && Lexer.Close(t, s + 1) == e)
            {
                if (DateFunctions.Contains(k.U)) return true;
                if (k.U == "CONVERT" && s + 2 < t.Count && t[s + 2].K == TK.Str) return SchemaInfo.IsDate(t[s + 2].StrValue);
                if ((k.U == "MAX" || k.U == "MIN") && e == s + 3) return IsDate(s + 2, s + 2);
            }
            if (k.Is("(") && Lexer.Close(t, s) == e && e > s + 1) return IsDate(s + 1, e - 1);
            return false;
        }

        // Brings the operand s..e to the stored date form; returns how many tokens were added.
        int Normalise(int s, int e)
        {
            var k = t[s];
            if (k.K == TK.Num) return 0;
            if (s == e && k.K == TK.Str)
            {
                if (TsqlValues.TryParseDate(k.StrValue, 0, out var d)) t[s] = new Tok(TK.Str, Tok.Str(TsqlValues.Canonical(d)).T, k.Lead);
                return 0;
            }
            t.Insert(e + 1, new Tok(TK.Op, ")", ""));
            t.Insert(s, new Tok(TK.Op, "(", ""));
            t.Insert(s, new Tok(TK.Word, "TSQL_DT", k.Lead));
            k.Lead = "";
            return 3;
        }
    }
}
