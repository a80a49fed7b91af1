// Part of the SQL Server stand-in (see Program.cs): splits the T-SQL text a client sends into tokens.
using System;
using System.Collections.Generic;
using System.Text;

namespace SqlServerStandIn
{
    // Splits T-SQL text into tokens. Whitespace and comments are kept as each token's Lead, so the
    // text can be put back together as it was written (apart from N'..' prefixes and comments).
    enum TK { Word, QIdent, Str, Num, Var, Op, Raw }

    sealed class Tok
    {
        public TK K;
        public string T;
        public string Lead = " ";

        public Tok(TK k, string t, string lead = " ") { K = k; T = t; Lead = lead; }

        // The name of a word or quoted identifier, without [] or "".
        public string Name => K == TK.QIdent ? T.Substring(1, T.Length - 2) : T;
        public string U => (K == TK.Word || K == TK.QIdent) ? Name.ToUpperInvariant() : T;
        public bool IsName => K == TK.Word || K == TK.QIdent;
        public bool Is(string op) => K == TK.Op && T == op;
        public bool IsWord(string w) => K == TK.Word && string.Equals(T, w, StringComparison.OrdinalIgnoreCase);
        public string StrValue => T.Substring(1, T.Length - 2).Replace("''", "'");
        public static Tok Str(string s) => new Tok(TK.Str, "'" + s.Replace("'", "''") + "'");
        public override string ToString() => T;
    }

    static class Lexer
    {
        static bool WordStart(char c) => char.IsLetter(c) || c == '_' || c == '#';
        static bool WordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$';

        public static List<Tok> Lex(string s)
        {
            var list = new List<Tok>();
            var lead = new StringBuilder();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                char next = i + 1 < s.Length ? s[i + 1] : '\0';
                if (char.IsWhiteSpace(c)) { lead.Append(c); i++; continue; }
                if (c == '-' && next == '-')
                {
                    while (i < s.Length && s[i] != '\n') i++;
                    lead.Append(' ');
                    continue;
                }
                if (c == '/' && next == '*')
                {
                    int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = e < 0 ? s.Length : e + 2;
                    lead.Append(' ');
                    continue;
                }
                TK k;
                if ((c == 'N' || c == 'n') && next == '\'') { i++; c = '\''; } // N'..' is '..' to SQLite
                int start = i;
                if (c == '\'')
                {
                    i++;
                    while (i < s.Length)
                    {
                        if (s[i] == '\'')
                        {
                            if (i + 1 < s.Length && s[i + 1] == '\'') { i += 2; continue; }
                            break;
                        }
                        i++;
                    }
                    i = Math.Min(i + 1, s.Length);
                    k = TK.Str;
                }
                else if (c == '[' || c == '"')
                {
                    // A bracketed name ends at the first ], so the ]] that SQL Server reads as one
                    // ] inside the name is not handled.
                    int e = s.IndexOf(c == '[' ? ']' : '"', i + 1);
                    i = e < 0 ? s.Length : e + 1;
                    k = TK.QIdent;
                }
                else if (c == '@')
                {
                    i++;
                    while (i < s.Length && (WordChar(s[i]) || s[i] == '@')) i++;
                    k = TK.Var;
                }
                else if (char.IsDigit(c) || (c == '.' && char.IsDigit(next)))
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length &&
                        (char.IsDigit(s[i + 1]) || ((s[i + 1] == '-' || s[i + 1] == '+') && i + 2 < s.Length && char.IsDigit(s[i + 2]))))
                    {
                        i += 2;
                        while (i < s.Length && char.IsDigit(s[i])) i++;
                    }
                    // A binary literal such as 0x1F is not one token here: 0 becomes a number and
                    // x1F a word, where SQL Server reads one varbinary constant.
                    k = TK.Num;
                }
                else if (WordStart(c))
                {
                    while (i < s.Length && WordChar(s[i])) i++;
                    k = TK.Word;
                }
                else
                {
                    string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                    i += two is "<=" or ">=" or "<>" or "!=" or "||" or "!<" or "!>" ? 2 : 1;
                    k = TK.Op;
                }
                list.Add(new Tok(k, s.Substring(start, i - start), lead.ToString()));
                lead.Clear();
            }
            return list;
        }

        public static string Join(List<Tok> toks, int from = 0, int to = -1)
        {
            if (to < 0) to = toks.Count;
            var sb = new StringBuilder();
            for (int i = from; i < to; i++)
            {
                if (i > from) sb.Append(toks[i].Lead.Length > 0 ? toks[i].Lead : "");
                sb.Append(toks[i].T);
            }
            return sb.ToString();
        }

        // Joins without whitespace, for type names such as VARCHAR(10).
        public static string Compact(List<Tok> toks, int from, int to)
        {
            var sb = new StringBuilder();
            for (int i = from; i < to; i++) sb.Append(toks[i].T);
            return sb.ToString();
        }

        // Index of the ")" that closes the "(" at open, or -1.
        public static int Close(List<Tok> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].Is("(")) depth++;
                else if (t[i].Is(")") && --depth == 0) return i;
            }
            return -1;
        }

        // Index of the "(" that the ")" at close closes, or -1.
        public static int Open(List<Tok> t, int close)
        {
            int depth = 0;
            for (int i = close; i >= 0; i--)
            {
                if (t[i].Is(")")) depth++;
                else if (t[i].Is("(") && --depth == 0) return i;
            }
            return -1;
        }

        // Splits a batch into statements at ";" and before a CREATE that starts a new statement
        // (schema scripts list CREATE TABLEs without separators).
        public static List<List<Tok>> Statements(List<Tok> t)
        {
            var all = new List<List<Tok>>();
            var cur = new List<Tok>();
            int depth = 0;
            foreach (var k in t)
            {
                if (k.Is("(")) depth++;
                if (k.Is(")")) depth--;
                if (depth == 0 && k.Is(";"))
                {
                    if (cur.Count > 0) all.Add(cur);
                    cur = new List<Tok>();
                    continue;
                }
                if (depth == 0 && k.IsWord("CREATE") && cur.Count > 0 && !cur[0].IsWord("IF"))
                {
                    all.Add(cur);
                    cur = new List<Tok>();
                }
                cur.Add(k);
            }
            if (cur.Count > 0) all.Add(cur);
            return all;
        }
    }
}
