// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Apewer.Source
{

    /// <summary>
    /// Rewrites the T-SQL forms that MariaDB (in sql_mode MSSQL) lacks, token by token, outside string literals:
    /// TOP n [WITH TIES], GETDATE(), ISNULL, LEN, CHARINDEX, IIF, ROUND, STUFF, SUBSTRING from below 1, DATEADD/DATEDIFF/DATEPART/DATENAME, CONVERT(type, x[, style]),
    /// CAST(x AS type), WITH(NOLOCK), #temp tables, [WITH ..] SELECT .. INTO #t, IF OBJECT_ID('tempdb..#t') .. DROP TABLE #t,
    /// DECLARE @x, SELECT @x = .., DELETE t, db.dbo.t, EXEC proc, PRINT x, text + text, FOR XML PATH(''), "< =", UNION .. ORDER BY t.x,
    /// ISNUMERIC, the table functions Split/STRING_SPLIT(text, separator), PIVOT over a subquery, MariaDB's reserved words that T-SQL takes as names, SELECT name = x, SELECT x, * (t.*),
    /// SET x += n, UPDATE t SET .. FROM .. JOIN .., integer / integer (DIV, where the operands are integer literals, columns or functions),
    /// the catalog views sys.indexes, sys.all_objects and sysobjects;
    /// statements that follow each other without ";", BEGIN .. END blocks and IF .. ELSE (run as a compound statement).
    /// </summary>
    internal sealed class TSql
    {

        enum Kind { Space, Str, Word, Var, Temp, Num, Punct }

        struct Token
        {
            public Kind Kind;
            public string Text;
            public override string ToString() => Text;
        }

        readonly List<Token> _t;
        readonly Dictionary<int, string> _before = new Dictionary<int, string>();
        readonly HashSet<int> _skip = new HashSet<int>();
        readonly HashSet<int> _starts = new HashSet<int>();
        readonly HashSet<int> _concat = new HashSet<int>();

        /// <summary>Whether the store's columns of a name are of integer types.</summary>
        readonly Func<string, bool> _integer;

        TSql(string sql, Func<string, bool> integer) { _integer = integer ?? (x => false); _t = Tokenize(sql); Split(); Concat(); }

        public static string Rewrite(string sql, Func<string, bool> integer = null)
        {
            if (string.IsNullOrEmpty(sql)) return sql;
            var t = new TSql(Pivot(sql), integer);
            var text = t.Emit(0, t._t.Count);
            return t._wrap ? Tidy("begin not atomic " + text + "; end") : text;
        }

        /// <summary>A batch that ends in EXEC (@x): the statements before it, and @x in variable; else null.</summary>
        public static string Exec(string sql, out string variable)
        {
            variable = null;
            var t = Tokenize(sql ?? "");
            var n = Enumerable.Range(0, t.Count).Where(i => t[i].Kind != Kind.Space).ToList();
            if (n.Count > 0 && t[n[n.Count - 1]].Text == ";") n.RemoveAt(n.Count - 1);
            var exec = n.Count < 4 ? "" : t[n[n.Count - 4]].Text.ToLowerInvariant();
            if ((exec != "exec" && exec != "execute") || t[n[n.Count - 3]].Text != "(" || t[n[n.Count - 2]].Kind != Kind.Var || t[n[n.Count - 1]].Text != ")") return null;
            variable = t[n[n.Count - 2]].Text;
            return string.Concat(t.Take(n[n.Count - 4]).Select(x => x.Text));
        }

        #region Tokens

        static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '$' || c > 127;

        static List<Token> Tokenize(string s)
        {
            var list = new List<Token>();
            var i = 0;
            var n = s.Length;
            while (i < n)
            {
                var c = s[i];
                var j = i + 1;
                Kind kind;
                if (char.IsWhiteSpace(c)) { while (j < n && char.IsWhiteSpace(s[j])) j++; kind = Kind.Space; }
                else if (c == '-' && j < n && s[j] == '-') { while (j < n && s[j] != '\n') j++; kind = Kind.Space; }
                else if (c == '/' && j < n && s[j] == '*') { var e = s.IndexOf("*/", j + 1, StringComparison.Ordinal); j = e < 0 ? n : e + 2; kind = Kind.Space; }
                else if (c == '\'' || ((c == 'N' || c == 'n') && j < n && s[j] == '\''))
                {
                    if (c != '\'') j++;
                    while (j < n) { if (s[j] == '\'') { if (j + 1 < n && s[j + 1] == '\'') { j += 2; continue; } j++; break; } j++; }
                    kind = Kind.Str;
                }
                else if (c == '[' || c == '"' || c == '`')
                {
                    var close = c == '[' ? ']' : c;
                    while (j < n) { if (s[j] == close) { if (j + 1 < n && s[j + 1] == close) { j += 2; continue; } j++; break; } j++; }
                    kind = Kind.Word;
                }
                else if (c == '@') { while (j < n && s[j] == '@') j++; while (j < n && IsWordChar(s[j])) j++; kind = Kind.Var; }
                else if (c == '#' && j < n && (IsWordChar(s[j]) || s[j] == '#')) { while (j < n && s[j] == '#') j++; while (j < n && IsWordChar(s[j])) j++; kind = Kind.Temp; }
                else if (char.IsDigit(c))
                {
                    var hex = c == '0' && j < n && (s[j] == 'x' || s[j] == 'X');
                    while (j < n && (char.IsDigit(s[j]) || s[j] == '.' || (hex && char.IsLetterOrDigit(s[j])))) j++;
                    kind = Kind.Num;
                    // T-SQL reads "1=1and x" as "1=1 and x"; MariaDB needs the space.
                    if (!hex && j < n && IsWordChar(s[j])) { list.Add(new Token { Kind = kind, Text = s.Substring(i, j - i) }); list.Add(new Token { Kind = Kind.Space, Text = " " }); i = j; continue; }
                }
                else if (IsWordChar(c)) { while (j < n && IsWordChar(s[j])) j++; kind = Kind.Word; }
                else kind = Kind.Punct;
                // A "--" comment becomes a space: T-SQL takes "--x", MariaDB only "-- x".
                list.Add(new Token { Kind = kind, Text = kind == Kind.Space && c == '-' ? " " : s.Substring(i, j - i) });
                i = j;
            }
            return list;
        }

        /// <summary>Lower-case name of a word token, without its brackets or quotes.</summary>
        string W(int i)
        {
            if (i < 0 || i >= _t.Count) return "";
            var t = _t[i];
            if (t.Kind != Kind.Word) return t.Kind == Kind.Punct ? t.Text : "";
            var text = t.Text;
            if (text.Length > 1 && (text[0] == '[' || text[0] == '"' || text[0] == '`')) text = text.Substring(1, text.Length - 2);
            return text.ToLowerInvariant();
        }

        Kind KindAt(int i) => i >= 0 && i < _t.Count ? _t[i].Kind : Kind.Space;

        int Next(int i) { i++; while (i < _t.Count && _t[i].Kind == Kind.Space) i++; return i; }

        int Prev(int i) { i--; while (i >= 0 && _t[i].Kind == Kind.Space) i--; return i; }

        bool Is(int i, string text) => i >= 0 && i < _t.Count && (_t[i].Kind == Kind.Word || _t[i].Kind == Kind.Punct) && W(i) == text;

        /// <summary>Index of the ")" that closes the "(" at i.</summary>
        int Close(int open)
        {
            var depth = 0;
            for (var i = open; i < _t.Count; i++)
            {
                if (Is(i, "(")) depth++;
                else if (Is(i, ")") && --depth == 0) return i;
            }
            return _t.Count;
        }

        /// <summary>Ranges of the arguments between "(" and ")".</summary>
        List<(int, int)> Args(int open, int close)
        {
            var args = new List<(int, int)>();
            var start = open + 1;
            var depth = 0;
            for (var i = open + 1; i < close; i++)
            {
                if (Is(i, "(")) depth++;
                else if (Is(i, ")")) depth--;
                else if (depth == 0 && Is(i, ",")) { args.Add((start, i)); start = i + 1; }
            }
            args.Add((start, close));
            return args;
        }

        string Raw(int from, int to)
        {
            var sb = new StringBuilder();
            for (var i = from; i < to; i++) sb.Append(_t[i].Text);
            return sb.ToString().Trim();
        }

        static readonly HashSet<string> Statements = new HashSet<string> { "select", "insert", "update", "delete", "set", "declare", "if", "while", "exec", "execute", "drop", "create", "truncate", "merge", "print" };

        /// <summary>Where a statement that T-SQL lets end without ";" ends: ";", ",", or the next statement's keyword, at its depth.</summary>
        int StatementEnd(int i, bool comma)
        {
            var depth = 0;
            for (; i < _t.Count; i++)
            {
                if (Is(i, "(")) depth++;
                else if (Is(i, ")")) { if (--depth < 0) return i; }
                else if (depth == 0 && (Is(i, ";") || _starts.Contains(i) || (comma && Is(i, ",")) || (_t[i].Kind == Kind.Word && Statements.Contains(W(i))))) return i;
            }
            return _t.Count;
        }

        /// <summary>End of the statement part that starts at i: a ")" closing an outer "(", ";", UNION/EXCEPT/INTERSECT, or the end.</summary>
        int ScopeEnd(int i)
        {
            var depth = 0;
            for (; i < _t.Count; i++)
            {
                if (Is(i, "(")) depth++;
                else if (Is(i, ")")) { if (--depth < 0) return i; }
                else if (depth == 0 && (Is(i, ";") || _starts.Contains(i) || Is(i, "union") || Is(i, "except") || Is(i, "intersect"))) return i;
            }
            return _t.Count;
        }

        /// <summary>Words after which a statement goes on: a keyword that a statement keyword may follow.</summary>
        static readonly HashSet<string> Open = new HashSet<string> {
            "union", "all", "except", "intersect", "as", "else", "then", "when", "begin", "and", "or", "not", "on", "in", "is", "from", "where",
            "by", "into", "values", "select", "distinct", "exists", "set", "if", "while", "top", "with", "like", "between", "case", "return",
            "join", "having", "table", "for", "go" };

        /// <summary>Words before which IF [NOT] EXISTS belongs to MariaDB's own DDL.</summary>
        static readonly HashSet<string> Ddl = new HashSet<string> { "table", "column", "index", "key", "constraint", "database", "schema", "view", "procedure", "function", "trigger", "partition", "sequence" };

        /// <summary>An IF being read: State 0 its condition, 1 its body, 2 after ELSE, 3 the ELSE body; Block the depth of its BEGIN .. END, -1 for one statement.</summary>
        sealed class If { public int State; public int Block = -1; }

        /// <summary>The batch holds an IF: it runs as a compound statement (BEGIN NOT ATOMIC .. END).</summary>
        bool _wrap;

        void Add(int at, string text) => _before[at] = (_before.TryGetValue(at, out var b) ? b : "") + text;

        /// <summary>
        /// Marks where a statement starts that T-SQL lets follow the one before without ";": a statement keyword at depth 0 after
        /// a complete statement. A BEGIN .. END block that no IF/WHILE/ELSE holds only groups statements: both words are dropped.
        /// IF cond stmt|BEGIN .. END [ELSE ..] becomes IF cond THEN ..; [ELSE ..;] END IF.
        /// </summary>
        void Split()
        {
            string kind = null;
            var more = false;
            var depth = 0;
            var prev = -1;
            var semi = false;
            // 0: CASE, 1: a block that only groups, 2: a block that IF/ELSE holds.
            var blocks = new Stack<int>();
            var ifs = new Stack<If>();
            // The statement before "at" is complete: the IFs whose body (or ELSE body) it was end there, or go on to their ELSE.
            void Finish(int at)
            {
                while (ifs.Count > 0 && (ifs.Peek().State == 1 || ifs.Peek().State == 3) && ifs.Peek().Block < 0)
                {
                    if (ifs.Peek().State == 1 && Is(at, "else")) { Add(at, "; "); ifs.Peek().State = 2; return; }
                    Add(at, "; end if; ");
                    ifs.Pop();
                }
            }
            // A statement or a BEGIN block starts at i: the body of the IF that waits for one.
            void Body(int i, bool block)
            {
                if (ifs.Count < 1 || (ifs.Peek().State != 0 && ifs.Peek().State != 2)) return;
                var f = ifs.Peek();
                if (f.State == 0) Add(i, " then ");
                f.State++;
                if (block) { _skip.Add(i); f.Block = blocks.Count + 1; }
            }
            for (var i = 0; i < _t.Count; i++)
            {
                if (_t[i].Kind == Kind.Space) continue;
                var w = W(i);
                // IF [NOT] EXISTS of MariaDB's own DDL is no statement.
                var word = _t[i].Kind == Kind.Word && _t[i].Text.Length == w.Length && !(w == "if" && Ddl.Contains(W(prev)));
                if (semi && depth == 0) { semi = false; Finish(i); }
                if (w == "(") depth++;
                else if (w == ")") depth--;
                else if (depth > 0) { }
                else if (w == ";") { kind = null; semi = true; }
                else if (word && w == "case") blocks.Push(0);
                else if (word && w == "begin" && !Is(Next(i), "tran") && !Is(Next(i), "transaction") && !Is(Next(i), "try") && !Is(Next(i), "catch"))
                {
                    var bare = (kind == null || kind == "end") && KindAt(Next(i)) == Kind.Word && (Statements.Contains(W(Next(i))) || Is(Next(i), "begin") || Is(Next(i), "with"));
                    if (bare) _skip.Add(i);
                    else { kind = null; Body(i, true); }
                    blocks.Push(bare ? 1 : 2);
                }
                else if (word && w == "end" && blocks.Count > 0)
                {
                    if (blocks.Peek() > 0) { Finish(i); kind = "end"; }
                    if (blocks.Pop() == 1) _skip.Add(i);
                    if (ifs.Count > 0 && ifs.Peek().Block == blocks.Count + 1)
                    {
                        _skip.Add(i);
                        Add(i, "; ");
                        ifs.Peek().Block = -1;
                        Finish(Next(i));
                    }
                }
                else if (word && w == "else" && (blocks.Count < 1 || blocks.Peek() > 0)) { Finish(i); kind = "else"; }
                else if (word && w == "values" && kind == "insert") more = false;
                else if (word && (Statements.Contains(w) || (w == "with" && KindAt(Next(i)) == Kind.Word && (Is(Next(Next(i)), "as") || Is(Next(Next(i)), "(")))))
                {
                    var goesOn = false;
                    if (kind != null && kind != "if" && kind != "while" && kind != "else" && kind != "end")
                    {
                        var p = W(prev);
                        goesOn = kind == "merge" || (KindAt(prev) == Kind.Punct && p != ")") || (KindAt(prev) == Kind.Word && Open.Contains(p) && _t[prev].Text.Length == p.Length);
                        if (more && ((w == "select" && (kind == "insert" || kind == "with" || kind == "create")) || (w == "set" && kind == "update"))) { more = false; goesOn = true; }
                        if (!goesOn) { Finish(i); _starts.Add(i); }
                    }
                    else if (kind == "end") _starts.Add(i);
                    if (!goesOn)
                    {
                        Body(i, false);
                        kind = w;
                        more = w == "insert" || w == "with" || w == "create" || w == "update";
                        if (w == "if" && DropIf(i) < 0) { ifs.Push(new If()); _wrap = true; }
                    }
                }
                prev = i;
            }
            Finish(_t.Count);
        }

        /// <summary>
        /// IF OBJECT_ID('tempdb..#t') IS NOT NULL / IF EXISTS (.. OBJECT_ID('tempdb..#t') ..) [BEGIN] DROP TABLE #t: the index of #t, else -1.
        /// </summary>
        int DropIf(int i)
        {
            var next = Next(i);
            if (!Is(next, "object_id") && !Is(next, "exists")) return -1;
            var end = Is(next, "exists") ? Close(Next(next)) : Next(Next(Next(Close(Next(next)))));
            var temp = false;
            for (var k = next; k < end && k < _t.Count; k++) temp |= KindAt(k) == Kind.Str && _t[k].Text.TrimStart('N', 'n').StartsWith("'tempdb..", StringComparison.OrdinalIgnoreCase);
            var drop = Next(end);
            if (Is(drop, "begin")) drop = Next(drop);
            var name = Next(Next(drop));
            return temp && Is(drop, "drop") && Is(Next(drop), "table") && KindAt(name) == Kind.Temp ? name : -1;
        }

        #region Concatenation

        static readonly HashSet<string> TextFunctions = new HashSet<string> { "left", "right", "substring", "ltrim", "rtrim", "replace", "upper", "lower", "stuff", "space", "datename", "concat" };

        static readonly HashSet<string> TextTypes = new HashSet<string> { "varchar", "nvarchar", "char", "nchar", "text", "ntext" };

        /// <summary>Whether the call name(..) at "(" open gives text.</summary>
        bool TextCall(int name, int open)
        {
            var w = W(name);
            if (TextFunctions.Contains(w)) return true;
            var close = Close(open);
            if (w == "convert") return TextTypes.Contains(W(Next(open)));
            if (w == "cast")
            {
                var depth = 0;
                for (var k = open + 1; k < close; k++)
                {
                    if (Is(k, "(")) depth++;
                    else if (Is(k, ")")) depth--;
                    else if (depth == 0 && Is(k, "as")) return TextTypes.Contains(W(Next(k)));
                }
                return false;
            }
            if (w == "isnull" || w == "coalesce")
            {
                foreach (var (start, end) in Args(open, close)) { var k = Next(start - 1); if (Next(k) >= end && Text(k)) return true; }
            }
            return false;
        }

        /// <summary>A string literal that is no number.</summary>
        bool Text(int k) => KindAt(k) == Kind.Str && !decimal.TryParse(_t[k].Text.TrimStart('N', 'n').Trim('\''), out _);

        /// <summary>Start of the operand that ends at k (-1 where none), and whether it is text.</summary>
        int Before(int k, out bool text)
        {
            text = Text(k);
            var kind = KindAt(k);
            if (k < 0 || kind == Kind.Space) return -1;
            if (kind == Kind.Str || kind == Kind.Num || kind == Kind.Var || kind == Kind.Temp) return k;
            if (Is(k, ")"))
            {
                var depth = 0;
                var open = k;
                for (; open >= 0; open--) { if (Is(open, ")")) depth++; else if (Is(open, "(") && --depth == 0) break; }
                if (open < 0) return -1;
                var name = Prev(open);
                if (KindAt(name) != Kind.Word || Open.Contains(W(name))) return open;
                text = TextCall(name, open);
                return name;
            }
            if (kind != Kind.Word) return -1;
            while (Is(Prev(k), ".") && KindAt(Prev(Prev(k))) == Kind.Word) k = Prev(Prev(k));
            return k;
        }

        /// <summary>End of the operand that starts at k (-1 where none), and whether it is text.</summary>
        int After(int k, out bool text)
        {
            text = Text(k);
            var kind = KindAt(k);
            if (k >= _t.Count || kind == Kind.Space) return -1;
            if (kind == Kind.Str || kind == Kind.Num || kind == Kind.Var || kind == Kind.Temp) return k;
            if (Is(k, "(")) return Close(k);
            if (kind != Kind.Word) return -1;
            if (Is(Next(k), "(")) { text = TextCall(k, Next(k)); return Close(Next(k)); }
            while (Is(Next(k), ".") && KindAt(Next(Next(k))) == Kind.Word) k = Next(Next(k));
            return k;
        }

        /// <summary>Marks the "+" of each chain a + b + .. that has a text operand: they join text ("||" in sql_mode MSSQL).</summary>
        void Concat()
        {
            var done = new HashSet<int>();
            for (var i = 0; i < _t.Count; i++)
            {
                if (!Is(i, "+") || done.Contains(i)) continue;
                var plus = new List<int> { i };
                var start = Before(Prev(i), out var text);
                while (start >= 0 && Is(Prev(start), "+")) { plus.Add(Prev(start)); start = Before(Prev(Prev(start)), out var t); text |= t; }
                var end = After(Next(i), out var u);
                text |= u;
                while (end >= 0 && Is(Next(end), "+")) { plus.Add(Next(end)); end = After(Next(Next(end)), out var t); text |= t; }
                done.UnionWith(plus);
                // A term that is multiplied or divided is a number (datename(hh, x) * 60 + datename(mi, x)): the chain adds.
                bool Factor(int k) => Is(k, "*") || Is(k, "/") || Is(k, "%");
                if (text && !(start >= 0 && Factor(Prev(start))) && !(end >= 0 && Factor(Next(end)))) _concat.UnionWith(plus);
            }
        }

        #endregion

        /// <summary>Drops the ";" that follow another ";" or start a compound statement's part.</summary>
        static string Tidy(string sql)
        {
            var t = Tokenize(sql);
            var sb = new StringBuilder();
            var last = "then";
            foreach (var token in t)
            {
                if (token.Kind == Kind.Space) { sb.Append(token.Text); continue; }
                var w = token.Text.ToLowerInvariant();
                if (w == ";" && (last == ";" || last == "then" || last == "else" || last == "atomic")) continue;
                sb.Append(token.Text);
                last = w;
            }
            return sb.ToString();
        }

        #endregion

        #region Pivot

        /// <summary>
        /// (SELECT a, .., k, v FROM ..) t PIVOT (AGG(v) FOR k IN (x, ..)) AS p:
        /// (SELECT a, .., AGG(CASE WHEN k = 'x' THEN v END) AS x, .. FROM (SELECT ..) t GROUP BY a, ..) AS p.
        /// </summary>
        static string Pivot(string sql)
        {
            var m = System.Text.RegularExpressions.Regex.Match(sql, @"\)\s*(\w+)\s+pivot\s*\(\s*(\w+)\s*\(\s*\[?(\w+)\]?\s*\)\s*for\s+\[?(\w+)\]?\s+in\s*\(([^)]*)\)\s*\)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (!m.Success) return sql;
            // The source's opening parenthesis, matched backwards.
            var open = m.Index;
            for (var depth = 0; open >= 0; open--)
            {
                if (sql[open] == ')') depth++;
                else if (sql[open] == '(' && --depth == 0) break;
            }
            if (open < 0) return sql;
            var source = sql.Substring(open + 1, m.Index - open - 1);
            var list = System.Text.RegularExpressions.Regex.Match(source, @"^\s*select\s+(.*?)\s+from\s", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
            if (!list.Success) return sql;
            var value = m.Groups[3].Value;
            var key = m.Groups[4].Value;
            var names = list.Groups[1].Value.Split(',').Select(x => x.Trim().Split('.').Last().Trim('[', ']')).ToList();
            var others = string.Join(", ", names.Where(x => !x.Equals(value, StringComparison.OrdinalIgnoreCase) && !x.Equals(key, StringComparison.OrdinalIgnoreCase)));
            var columns = m.Groups[5].Value.Split(',').Select(x => x.Trim().Trim('[', ']')).Select(x => $"{m.Groups[2].Value}(case when {key} = '{x}' then {value} end) as {x}");
            var rewritten = $"(select {others}, {string.Join(", ", columns)} from ({source}) {m.Groups[1].Value} group by {others})";
            return Pivot(sql.Substring(0, open) + rewritten + sql.Substring(m.Index + m.Length));
        }

        #endregion

        #region Types and parts

        static readonly HashSet<string> Types = new HashSet<string> {
            "varchar", "nvarchar", "char", "nchar", "text", "ntext", "sysname", "int", "integer", "bigint", "smallint", "tinyint", "bit",
            "decimal", "numeric", "money", "smallmoney", "float", "real", "datetime", "datetime2", "smalldatetime", "date", "time", "uniqueidentifier" };

        static readonly HashSet<string> Hints = new HashSet<string> { "nolock", "readuncommitted", "rowlock", "updlock", "holdlock", "readpast", "tablock", "tablockx", "paglock", "xlock" };

        /// <summary>MariaDB cast type of a T-SQL type written as name[(args)].</summary>
        static string CastType(string type)
        {
            type = type.Trim();
            var paren = type.IndexOf('(');
            var name = (paren < 0 ? type : type.Substring(0, paren)).Trim().Trim('[', ']').ToLowerInvariant();
            var args = paren < 0 ? "" : type.Substring(paren + 1).TrimEnd(')', ' ').Trim();
            switch (name)
            {
                case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": case "sysname":
                    return args.Length < 1 || args.Equals("max", StringComparison.OrdinalIgnoreCase) ? "char" : "char(" + args + ")";
                case "int": case "integer": case "bigint": case "smallint": case "tinyint": return "signed";
                case "bit": return "unsigned";
                case "decimal": case "numeric": return args.Length < 1 ? "decimal(18,0)" : "decimal(" + args + ")";
                case "money": case "smallmoney": return "decimal(19,4)";
                case "float": case "real": return "double";
                case "datetime": case "datetime2": case "smalldatetime": return "datetime(3)";
                case "uniqueidentifier": return "char(36)";
                default: return type;
            }
        }

        /// <summary>MariaDB unit of a T-SQL date part.</summary>
        static string Unit(string part)
        {
            switch (part.Trim().Trim('[', ']', '\'').ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "YEAR";
                case "quarter": case "qq": case "q": return "QUARTER";
                case "month": case "mm": case "m": return "MONTH";
                case "week": case "wk": case "ww": return "WEEK";
                case "day": case "dd": case "d": case "dayofyear": case "dy": case "y": case "weekday": case "dw": case "w": return "DAY";
                case "hour": case "hh": return "HOUR";
                case "minute": case "mi": case "n": return "MINUTE";
                case "second": case "ss": case "s": return "SECOND";
                case "millisecond": case "ms": return "MILLISECOND";
                case "microsecond": case "mcs": return "MICROSECOND";
                default: return part.Trim().ToUpperInvariant();
            }
        }

        /// <summary>DATE_FORMAT pattern of a CONVERT date style, and how many characters T-SQL keeps.</summary>
        static string DateStyle(string style, out int keep)
        {
            keep = 0;
            switch (style.Trim())
            {
                case "0": case "100": return "%b %e %Y %l:%i%p";
                case "1": return "%m/%d/%y";
                case "101": return "%m/%d/%Y";
                case "2": return "%y.%m.%d";
                case "102": return "%Y.%m.%d";
                case "3": return "%d/%m/%y";
                case "103": return "%d/%m/%Y";
                case "104": return "%d.%m.%Y";
                case "105": return "%d-%m-%Y";
                case "106": return "%d %b %Y";
                case "107": return "%b %d, %Y";
                case "8": case "24": case "108": return "%H:%i:%s";
                case "110": return "%m-%d-%Y";
                case "111": return "%Y/%m/%d";
                case "112": return "%Y%m%d";
                case "13": case "113": keep = 24; return "%d %b %Y %H:%i:%s:%f";
                case "14": case "114": keep = 12; return "%H:%i:%s:%f";
                case "20": case "120": return "%Y-%m-%d %H:%i:%s";
                case "21": case "25": case "121": keep = 23; return "%Y-%m-%d %H:%i:%s.%f";
                case "23": return "%Y-%m-%d";
                case "126": case "127": keep = 23; return "%Y-%m-%dT%H:%i:%s.%f";
                default: return null;
            }
        }

        #endregion

        #region Functions

        string Call(string name, List<string> a)
        {
            string Arg(int i) => i < a.Count ? a[i] : "";
            // A date given as the number 0 is T-SQL's day zero, 1900-01-01.
            string Date(int i) => Arg(i).Trim() == "0" ? "'1900-01-01'" : Arg(i);
            switch (name)
            {
                case "getdate": return "now(3)";
                case "getutcdate": return "utc_timestamp(3)";
                case "sysdatetime": return "now(6)";
                case "newid": return "uuid()";
                case "isnull": return "ifnull(" + string.Join(", ", a) + ")";
                case "len": return "char_length(rtrim(" + Arg(0) + "))";
                case "datalength": return "length(" + Arg(0) + ")";
                case "charindex": return "locate(" + string.Join(", ", a) + ")";
                case "iif": return "if(" + string.Join(", ", a) + ")";
                case "replicate": return "repeat(" + string.Join(", ", a) + ")";
                case "stuff": return "insert(" + string.Join(", ", a) + ")";
                // SUBSTRING(x, s, n): T-SQL counts a start below 1 against the length (SUBSTRING(x, 0, 11) is the first 10 characters); MariaDB answers ''.
                case "substring":
                    if (a.Count != 3 || int.TryParse(Arg(1), out var start) && start > 0) return "substring(" + string.Join(", ", a) + ")";
                    return $"substring({Arg(0)}, greatest({Arg(1)}, 1), greatest(({Arg(1)}) + ({Arg(2)}) - greatest({Arg(1)}, 1), 0))";
                // 1 where the text reads as a number, else 0.
                case "isnumeric": return "(ifnull(" + Arg(0) + ", '') regexp '^[[:space:]]*[-+]?([0-9]+[.]?[0-9]*|[.][0-9]+)([eE][-+]?[0-9]+)?[[:space:]]*$')";
                // ROUND(x, n, f): f other than 0 truncates.
                case "round": return a.Count > 2 ? (Arg(2).Trim() == "0" ? "round(" : "truncate(") + Arg(0) + ", " + Arg(1) + ")" : "round(" + string.Join(", ", a) + ")";
                case "dateadd":
                    {
                        var unit = Unit(Arg(0));
                        if (unit == "MILLISECOND") return $"timestampadd(MICROSECOND, ({Arg(1)}) * 1000, {Date(2)})";
                        return $"timestampadd({unit}, {Arg(1)}, {Date(2)})";
                    }
                case "datediff":
                    {
                        // T-SQL counts the boundaries crossed between the two dates.
                        string x = Date(1), y = Date(2);
                        switch (Unit(Arg(0)))
                        {
                            case "YEAR": return $"(year({y}) - year({x}))";
                            case "QUARTER": return $"((year({y}) - year({x})) * 4 + quarter({y}) - quarter({x}))";
                            case "MONTH": return $"period_diff(date_format({y}, '%Y%m'), date_format({x}, '%Y%m'))";
                            case "WEEK": return $"floor((datediff({y}, {x}) + dayofweek({x}) - 1) / 7)";
                            case "DAY": return $"datediff({y}, {x})";
                            case "HOUR": return $"timestampdiff(HOUR, date_format({x}, '%Y-%m-%d %H:00:00'), date_format({y}, '%Y-%m-%d %H:00:00'))";
                            case "MINUTE": return $"timestampdiff(MINUTE, date_format({x}, '%Y-%m-%d %H:%i:00'), date_format({y}, '%Y-%m-%d %H:%i:00'))";
                            case "MILLISECOND": return $"floor(timestampdiff(MICROSECOND, {x}, {y}) / 1000)";
                            default: return $"timestampdiff({Unit(Arg(0))}, {x}, {y})";
                        }
                    }
                case "datepart":
                    {
                        var part = Arg(0).Trim('[', ']', '\'').ToLowerInvariant();
                        if (part == "weekday" || part == "dw" || part == "w") return $"dayofweek({Arg(1)})";
                        if (part == "dayofyear" || part == "dy" || part == "y") return $"dayofyear({Arg(1)})";
                        if (part == "week" || part == "wk" || part == "ww") return $"(week({Arg(1)}, 0) + 1)";
                        if (part == "millisecond" || part == "ms") return $"floor(microsecond({Arg(1)}) / 1000)";
                        return $"extract({Unit(part)} from {Arg(1)})";
                    }
                case "datename":
                    {
                        var part = Arg(0).Trim('[', ']', '\'').ToLowerInvariant();
                        if (part == "month" || part == "mm" || part == "m") return $"monthname({Arg(1)})";
                        if (part == "weekday" || part == "dw" || part == "w") return $"dayname({Arg(1)})";
                        return "cast(" + Call("datepart", a) + " as char)";
                    }
                case "convert":
                    {
                        var type = CastType(Arg(0));
                        if (a.Count > 2 && type.StartsWith("char"))
                        {
                            var pattern = DateStyle(Arg(2), out var keep);
                            if (pattern != null)
                            {
                                var length = type.Length > 4 ? type.Substring(5).TrimEnd(')') : "";
                                var text = $"date_format({Arg(1)}, '{pattern}')";
                                if (int.TryParse(length, out var n) && (keep == 0 || n < keep)) keep = n;
                                return keep > 0 ? $"left({text}, {keep})" : text;
                            }
                        }
                        return $"cast({Arg(1)} as {type})";
                    }
                default: return name + "(" + string.Join(", ", a) + ")";
            }
        }

        static readonly HashSet<string> Functions = new HashSet<string> {
            "getdate", "getutcdate", "sysdatetime", "newid", "isnull", "len", "datalength", "charindex", "iif", "replicate", "round", "stuff", "substring",
            "dateadd", "datediff", "datepart", "datename", "convert", "cast", "isnumeric" };

        /// <summary>Words that may follow a table in FROM and are no alias.</summary>
        static readonly HashSet<string> Joins = new HashSet<string> { "left", "right", "inner", "outer", "cross", "full", "group", "order", "limit" };

        /// <summary>SQL Server's catalog views, as this store's information_schema holds them.</summary>
        static readonly Dictionary<string, string> Catalog = new Dictionary<string, string>
        {
            ["indexes"] = "(select distinct index_name as name, table_name as object_id, index_name = 'PRIMARY' as is_primary_key, non_unique = 0 as is_unique from information_schema.statistics where table_schema = database())",
            ["all_objects"] = "(select table_name as object_id, table_name as name, if(table_type = 'VIEW', 'V', 'U') as type from information_schema.tables where table_schema = database())",
            ["sysobjects"] = "(select table_name as id, table_name as name, if(table_type = 'VIEW', 'V', 'U') as type from information_schema.tables where table_schema = database())",
        };

        #endregion

        /// <summary>Writes the tokens from..to, rewritten.</summary>
        string Emit(int from, int to)
        {
            var sb = new StringBuilder();
            for (var i = from; i < to; i++)
            {
                if (_before.TryGetValue(i, out var before)) { sb.Append(before); _before.Remove(i); }
                if (_starts.Contains(i)) sb.Append("; ");
                if (_skip.Contains(i)) continue;
                var t = _t[i];
                var w = W(i);
                // LINES, ROW_NUMBER and BEFORE are reserved in MariaDB, not in T-SQL, where queries take them as names (ROW_NUMBER() stays the function).
                if (t.Kind == Kind.Word && (w == "lines" || w == "row_number" || w == "before") && t.Text.Length == w.Length && !Is(Next(i), "(")) { sb.Append('`').Append(t.Text).Append('`'); continue; }
                // So is ROWS, where a query names a column so (AS rows, x.rows).
                if (t.Kind == Kind.Word && w == "rows" && t.Text.Length == w.Length && (Is(Prev(i), "as") || Is(Prev(i), "."))) { sb.Append('`').Append(t.Text).Append('`'); continue; }

                // SQL Server (us_english) reads 'M/d/yyyy H:mm:ss', as a DateTime prints in the invariant culture, as a date; MariaDB reads 'yyyy-MM-dd HH:mm:ss'.
                if (t.Kind == Kind.Str && DateTime.TryParseExact(t.Text.Trim('\''), "M/d/yyyy H:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var date)) { sb.Append('\'').Append(date.ToString("yyyy-MM-dd HH:mm:ss")).Append('\''); continue; }

                if (t.Kind == Kind.Word)
                {
                    var next = Next(i);

                    // SELECT name = expr, ..: expr AS name.
                    if (Is(next, "=") && (Is(Prev(i), "select") || Is(Prev(i), "distinct") || (Is(Prev(i), ",") && InSelectList(i))))
                    {
                        var end = ScopeEnd(next);
                        var depth = 0;
                        for (var k = Next(next); k < end; k++)
                        {
                            if (Is(k, "(")) depth++;
                            else if (Is(k, ")")) depth--;
                            else if (depth == 0 && (Is(k, ",") || Is(k, "from") || Is(k, "into") || Is(k, "where"))) { end = k; break; }
                        }
                        sb.Append(Emit(Next(next), end).Trim()).Append(" as ").Append(t.Text).Append(' ');
                        i = end - 1;
                        continue;
                    }

                    // Functions.
                    if (Functions.Contains(w) && Is(next, "(") && !Is(Prev(i), "."))
                    {
                        var close = Close(next);
                        var ranges = Args(next, close);
                        // CONVERT(x USING cs) and CONVERT(x, type) are MariaDB's own forms.
                        if (w == "convert" && !Types.Contains(W(Next(next)))) { sb.Append(t.Text); continue; }
                        if (w == "cast")
                        {
                            // CAST(x AS type): rewrite x, map the type.
                            var asAt = -1;
                            var depth = 0;
                            for (var k = next + 1; k < close; k++)
                            {
                                if (Is(k, "(")) depth++;
                                else if (Is(k, ")")) depth--;
                                else if (depth == 0 && Is(k, "as")) asAt = k;
                            }
                            if (asAt < 0) { sb.Append(t.Text); continue; }
                            sb.Append("cast(").Append(Emit(next + 1, asAt).Trim()).Append(" as ").Append(CastType(Raw(asAt + 1, close))).Append(')');
                            i = close;
                            continue;
                        }
                        var args = new List<string>();
                        foreach (var (start, end) in ranges) args.Add(Emit(start, end).Trim());
                        if (args.Count == 1 && args[0].Length < 1) args.Clear();
                        if (w == "convert") args[0] = Raw(ranges[0].Item1, ranges[0].Item2);
                        sb.Append(Call(w, args));
                        i = close;
                        // GETDATE() + n: n days.
                        var op = Next(close);
                        if (w == "getdate" && (Is(op, "+") || Is(op, "-")) && KindAt(Next(op)) == Kind.Num)
                        {
                            sb.Append(' ').Append(_t[op].Text).Append(" interval ").Append(_t[Next(op)].Text).Append(" day");
                            i = Next(op);
                        }
                        continue;
                    }

                    // FROM|JOIN [dbo.]Split(text, separator) / STRING_SPLIT(..): JSON_TABLE over the parts as a JSON array, column value.
                    var owner = Is(Prev(i), ".") && Is(Prev(Prev(i)), "dbo") ? Prev(Prev(Prev(i))) : Prev(i);
                    if ((w == "split" || w == "string_split") && Is(next, "(") && (Is(owner, "from") || Is(owner, "join")) && Args(next, Close(next)).Count == 2)
                    {
                        var close = Close(next);
                        var ranges = Args(next, close);
                        sb.Append("json_table(concat('[', replace(json_quote(").Append(Emit(ranges[0].Item1, ranges[0].Item2).Trim()).Append("), ")
                            .Append(Emit(ranges[1].Item1, ranges[1].Item2).Trim()).Append(", '\",\"'), ']'), '$[*]' columns (value varchar(191) path '$'))");
                        // MariaDB wants an alias for a table function.
                        var after = Next(close);
                        if (!Is(after, "as") && (KindAt(after) != Kind.Word || Open.Contains(W(after)) || Joins.Contains(W(after)))) sb.Append(" as _split");
                        i = close;
                        continue;
                    }

                    // TOP n / TOP (n) [PERCENT]: LIMIT n at the end of the statement part.
                    if (w == "top" && (Is(Prev(i), "select") || Is(Prev(i), "distinct") || Is(Prev(i), "all") || Is(Prev(i), "delete") || Is(Prev(i), "update")))
                    {
                        string count;
                        var last = next;
                        if (Is(next, "(")) { last = Close(next); count = Emit(next + 1, last).Trim(); }
                        else if (next < _t.Count) count = _t[next].Text;
                        else { sb.Append(t.Text); continue; }
                        var after = Next(last);
                        if (Is(after, "percent")) { i = after; continue; }
                        var ties = Is(after, "with") && Is(Next(after), "ties");
                        if (ties) last = Next(after);
                        var end = ScopeEnd(last + 1);
                        // WITH TIES: FETCH FIRST n ROWS WITH TIES, which also takes the rows equal to the last one in the ORDER BY.
                        var limit = ties ? " fetch first " + count + " rows with ties " : " limit " + count + " ";
                        // MariaDB takes no LIMIT in an IN/ANY/ALL/SOME subquery: it is wrapped in a derived table.
                        var select = Is(Prev(i), "select") ? Prev(i) : Prev(Prev(i));
                        var wrap = Is(Prev(select), "(") && (Is(Prev(Prev(select)), "in") || Is(Prev(Prev(select)), "any") || Is(Prev(Prev(select)), "all") || Is(Prev(Prev(select)), "some"));
                        if (wrap)
                        {
                            var at = select < 0 ? -1 : sb.ToString().LastIndexOf(_t[select].Text, StringComparison.Ordinal);
                            if (at >= 0) { sb.Insert(at, "select * from ("); limit += ") as _top "; }
                        }
                        _before[end] = (_before.TryGetValue(end, out var b) ? b : "") + limit;
                        i = last;
                        continue;
                    }

                    // (SELECT x FROM .. FOR XML PATH('')): (SELECT GROUP_CONCAT(x SEPARATOR '') FROM ..)
                    if (w == "select")
                    {
                        int end = ScopeEnd(next), fromAt = -1, xml = -1, groupAt = -1, depth = 0;
                        for (var k = next; k < end; k++)
                        {
                            if (Is(k, "(")) depth++;
                            else if (Is(k, ")")) depth--;
                            else if (depth == 0 && fromAt < 0 && Is(k, "from")) fromAt = k;
                            else if (depth == 0 && fromAt > 0 && Is(k, "group") && Is(Next(k), "by")) groupAt = k;
                            else if (depth == 0 && Is(k, "for") && Is(Next(k), "xml") && Is(Next(Next(k)), "path") && Is(Next(Next(Next(k))), "(") && W(Next(Next(Next(Next(k))))) == "" && _t[Next(Next(Next(Next(k))))].Text == "''") xml = k;
                        }
                        // .. GROUP BY x, where the text is made of x: each group gives its text once (DISTINCT).
                        var list = Raw(next, fromAt).ToLowerInvariant();
                        if (fromAt > 0 && xml > groupAt && groupAt > fromAt && !Is(next, "distinct") && Args(Next(groupAt), xml).All(x => list.Contains(Raw(x.Item1, x.Item2).ToLowerInvariant())))
                        {
                            sb.Append(t.Text).Append(" group_concat(distinct ").Append(Emit(next, fromAt).Trim()).Append(" separator '') ").Append(Emit(fromAt, groupAt).Trim()).Append(' ');
                            i = Close(Next(Next(Next(xml))));
                            continue;
                        }
                        if (fromAt > 0 && xml > fromAt)
                        {
                            sb.Append(t.Text).Append(" group_concat(").Append(Emit(next, fromAt).Trim()).Append(" separator '') ").Append(Emit(fromAt, xml).Trim()).Append(' ');
                            i = Close(Next(Next(Next(xml))));
                            continue;
                        }
                    }

                    // [WITH ..] SELECT .. INTO #t FROM ..: CREATE TEMPORARY TABLE #t AS [WITH ..] SELECT ..
                    var into = w == "select" ? IntoTemp(i) : w == "with" && KindAt(next) == Kind.Word && (Is(Next(next), "as") || Is(Next(next), "(")) ? IntoTemp(MainSelect(i)) : -1;
                    if (into >= 0)
                    {
                        var name = Next(into);
                        sb.Append("create temporary table `").Append(_t[name].Text).Append("` as ");
                        for (var s = into; s <= name; s++) _skip.Add(s);
                    }

                    // IF OBJECT_ID('tempdb..#t') IS NOT NULL / IF EXISTS (.. OBJECT_ID('tempdb..#t') ..) [BEGIN] DROP TABLE #t [END]:
                    // DROP TEMPORARY TABLE IF EXISTS #t.
                    var dropped = w == "if" ? DropIf(i) : -1;
                    if (dropped >= 0)
                    {
                        sb.Append("drop temporary table if exists `").Append(_t[dropped].Text).Append('`');
                        i = dropped;
                        if (Is(Prev(Prev(Prev(i))), "begin"))
                        {
                            if (Is(Next(i), ";")) i = Next(i);
                            if (Is(Next(i), "end")) i = Next(i);
                        }
                        continue;
                    }

                    // CREATE TABLE #t / DROP TABLE #t: temporary tables.
                    if (w == "table" && KindAt(next) == Kind.Temp && (Is(Prev(i), "create") || Is(Prev(i), "drop")))
                    {
                        sb.Append("temporary table");
                        continue;
                    }

                    // WITH (NOLOCK): dropped.
                    if (w == "with" && Is(next, "(") && Hints.Contains(W(Next(next))))
                    {
                        i = Close(next);
                        continue;
                    }

                    // DELETE t WHERE ..: DELETE FROM t WHERE ..
                    if (w == "delete" && KindAt(next) == Kind.Word && !Is(next, "from") && !Is(next, "top"))
                    {
                        var after = Next(next);
                        while (Is(after, ".")) after = Next(Next(after));
                        if (!Is(after, "from") && !Is(after, ",")) { sb.Append("delete from"); continue; }
                    }

                    // .. UNION .. ORDER BY t.x: ORDER BY x (MariaDB orders a union by its columns).
                    if (w == "order" && Is(next, "by"))
                    {
                        var depth = 0;
                        var union = false;
                        for (var k = Prev(i); k >= 0 && depth >= 0 && !Is(k, ";") && !_starts.Contains(k); k = Prev(k))
                        {
                            if (Is(k, ")")) depth++;
                            else if (Is(k, "(")) depth--;
                            else if (depth == 0 && Is(k, "union")) union = true;
                        }
                        var end = ScopeEnd(next);
                        for (var k = Next(next); union && k < end; k = Next(k))
                        {
                            if (Is(k, "(")) k = Close(k);
                            else if (KindAt(k) == Kind.Word && Is(Next(k), ".") && KindAt(Next(Next(k))) == Kind.Word) { for (var s = k; s <= Next(k); s++) _skip.Add(s); k = Next(k); }
                        }
                    }

                    // UPDATE t SET x = .. FROM a [JOIN ..] [WHERE ..]: UPDATE a [JOIN ..] SET t.x = .. [WHERE ..], t as FROM names it
                    // (UPDATE t, a .. where FROM doesn't hold it).
                    if (w == "update" && KindAt(next) == Kind.Word)
                    {
                        var name = next;
                        while (Is(Next(name), ".")) name = Next(Next(name));
                        var set = Next(name);
                        int end = Is(set, "set") ? ScopeEnd(Next(set)) : -1, fromAt = -1, whereAt = end, depth = 0;
                        for (var k = Next(set); k < end; k++)
                        {
                            if (Is(k, "(")) depth++;
                            else if (Is(k, ")")) depth--;
                            else if (depth == 0 && fromAt < 0 && Is(k, "from")) fromAt = k;
                            else if (depth == 0 && fromAt > 0 && Is(k, "where")) { whereAt = k; break; }
                        }
                        if (fromAt > 0)
                        {
                            var target = TableIn(Next(fromAt), whereAt, W(name));
                            sb.Append("update ");
                            if (target == null) { target = _t[name].Text; sb.Append(Emit(next, name + 1).Trim()).Append(", "); }
                            sb.Append(Emit(Next(fromAt), whereAt).Trim()).Append(" set ");
                            var parts = new List<string>();
                            foreach (var (start, stop) in Args(set, fromAt))
                            {
                                var column = Next(start - 1);
                                parts.Add((KindAt(column) == Kind.Word && !Is(Next(column), ".") ? target + "." : "") + Emit(column, stop).Trim());
                            }
                            sb.Append(string.Join(", ", parts)).Append(' ');
                            i = whereAt - 1;
                            continue;
                        }
                    }

                    // db.dbo.t, dbo.t: the schema is dropped (each store is a database).
                    if (w == "dbo" && Is(next, ".")) { i = next; continue; }

                    // SQL Server's catalog views sys.indexes, sys.all_objects and sysobjects: derived tables over the store's information_schema.
                    var view = w == "sys" && Is(next, ".") ? Next(next) : w == "sysobjects" ? i : -1;
                    if (view >= 0 && Catalog.TryGetValue(W(view), out var catalog))
                    {
                        var after = Next(view);
                        var aliased = Is(after, "as") || (KindAt(after) == Kind.Word && !Open.Contains(W(after)) && !Joins.Contains(W(after)));
                        sb.Append(catalog).Append(aliased ? " " : " as " + W(view) + " ");
                        i = view;
                        continue;
                    }

                    // DECLARE @x type [= value], ..: SET @x = value (NULL where none).
                    if (w == "declare" && KindAt(next) == Kind.Var)
                    {
                        i = Declare(sb, next) - 1;
                        continue;
                    }

                    // PRINT x: DO x (the value goes to no result).
                    if (w == "print" && t.Text.Length == w.Length) { sb.Append("do"); continue; }

                    // EXEC[UTE] proc [@p =] value, ..: CALL proc(value, ..), the values in the order written.
                    if ((w == "exec" || w == "execute") && KindAt(next) == Kind.Word)
                    {
                        var name = next;
                        while (Is(Next(name), ".")) name = Next(Next(name));
                        var end = StatementEnd(Next(name), false);
                        var values = new List<string>();
                        if (Next(name) < end)
                        {
                            foreach (var (start, stop) in Args(Next(name) - 1, end))
                            {
                                var value = Next(start - 1);
                                if (KindAt(value) == Kind.Var && Is(Next(value), "=")) value = Next(Next(value));
                                values.Add(Emit(value, stop).Trim());
                            }
                        }
                        sb.Append("call ").Append(Emit(next, name + 1).Trim()).Append('(').Append(string.Join(", ", values)).Append(')');
                        i = end - 1;
                        continue;
                    }
                }
                else if (t.Kind == Kind.Temp)
                {
                    sb.Append('`').Append(t.Text).Append('`');
                    continue;
                }
                // SELECT @x = ..: SELECT @x := ..
                else if (t.Kind == Kind.Var && Is(Next(i), "=") && (Is(Prev(i), "select") || (Is(Prev(i), ",") && InSelectList(i))))
                {
                    sb.Append(t.Text).Append(" :=");
                    i = Next(i);
                    continue;
                }
                else if (t.Kind == Kind.Punct)
                {
                    // db..t
                    if (w == "." && i + 1 < _t.Count && Is(i + 1, ".")) continue;
                    // SET x += n / x -= n: SET x = x + n.
                    if ((w == "+" || w == "-") && Is(i + 1, "=") && Before(Prev(i), out _) is var column && column >= 0)
                    {
                        sb.Append("= ").Append(Raw(column, Prev(i) + 1)).Append(' ').Append(w == "+" && Text(Next(i + 1)) ? "||" : w);
                        i++;
                        continue;
                    }
                    if (w == "+" && _concat.Contains(i)) { sb.Append("||"); continue; }
                    // SELECT x, * FROM ..: MariaDB takes a bare * only first in the list; it becomes t.* for each table of the FROM.
                    if (w == "*" && Is(Prev(i), ",") && InSelectList(i) && Stars(i) is var stars && stars.Count > 0) { sb.Append(string.Join(", ", stars)); continue; }
                    // a / b: T-SQL divides an integer by an integer to an integer, MariaDB to a decimal.
                    if (w == "/" && Dividend(i) is var dividend && dividend >= 0 && After(Next(i), out _) is var divisor && divisor >= 0
                        && Integer(dividend, Prev(i) + 1) && Integer(Next(i), divisor + 1))
                    {
                        sb.Append(" div ");
                        continue;
                    }
                    // "< =", "> =", "! =", "< >": T-SQL takes them with a space between.
                    if ((w == "<" || w == ">" || w == "!") && KindAt(i + 1) == Kind.Space && (Is(i + 2, "=") || (w == "<" && Is(i + 2, ">"))))
                    {
                        sb.Append(w).Append(_t[i + 2].Text);
                        i += 2;
                        continue;
                    }
                    // t (NOLOCK)
                    if (w == "(" && Hints.Contains(W(Next(i))) && KindAt(Prev(i)) == Kind.Word)
                    {
                        i = Close(i);
                        continue;
                    }
                }
                sb.Append(t.Text);
            }
            if (_before.TryGetValue(to, out var tail)) { sb.Append(tail); _before.Remove(to); }
            return sb.ToString();
        }

        /// <summary>The tables of FROM (from..to): the last token of each (the ")" of a derived table or table function), and its alias (-1 where none).</summary>
        List<(int Last, int Alias)> Tables(int from, int to)
        {
            var tables = new List<(int, int)>();
            var depth = 0;
            for (var k = from; k < to; k++)
            {
                var first = depth == 0 && (k == from || Is(Prev(k), "join") || Is(Prev(k), ","));
                if (first && (Is(k, "(") || KindAt(k) == Kind.Word || KindAt(k) == Kind.Temp))
                {
                    var last = k;
                    if (Is(k, "(")) last = Close(k);
                    else while (Is(Next(last), ".")) last = Next(Next(last));
                    // A table function: name(..).
                    if (Is(Next(last), "(")) last = Close(Next(last));
                    var alias = Is(Next(last), "as") ? Next(Next(last)) : Next(last);
                    var aliased = alias < to && KindAt(alias) == Kind.Word && !Open.Contains(W(alias)) && !Joins.Contains(W(alias));
                    tables.Add((last, aliased ? alias : -1));
                    k = last;
                }
                else if (Is(k, "(")) depth++;
                else if (Is(k, ")")) depth--;
            }
            return tables;
        }

        /// <summary>How FROM (from..to) names the table or alias "name": its alias, or its name; null where it doesn't hold it.</summary>
        string TableIn(int from, int to, string name)
        {
            foreach (var (last, alias) in Tables(from, to))
            {
                if (alias >= 0 && W(alias) == name) return _t[alias].Text;
                if (W(last) == name) return alias >= 0 ? _t[alias].Text : _t[last].Text;
            }
            return null;
        }

        /// <summary>Each table of the FROM of the SELECT list that holds i qualified, as t.*; empty where one has no name.</summary>
        List<string> Stars(int i)
        {
            int end = ScopeEnd(i), from = -1, to = end, depth = 0;
            for (var k = i; k < end && to == end; k++)
            {
                if (Is(k, "(")) depth++;
                else if (Is(k, ")")) depth--;
                else if (depth == 0 && from < 0 && Is(k, "from")) from = k;
                else if (depth == 0 && from > 0 && (Is(k, "where") || Is(k, "group") || Is(k, "order") || Is(k, "having") || Is(k, "for") || Is(k, "option"))) to = k;
            }
            var stars = new List<string>();
            if (from < 0) return stars;
            foreach (var (last, alias) in Tables(Next(from), to))
            {
                var name = alias >= 0 ? alias : last;
                if (KindAt(name) == Kind.Temp) stars.Add("`" + _t[name].Text + "`.*");
                else if (KindAt(name) == Kind.Word) stars.Add(_t[name].Text + ".*");
                else return new List<string>();
            }
            return stars;
        }

        /// <summary>Start of the dividend of the "/" at i: the operands before it that "*", "/" and "%" join; -1 where none.</summary>
        int Dividend(int i)
        {
            var start = Before(Prev(i), out _);
            while (start >= 0 && (Is(Prev(start), "*") || Is(Prev(start), "/") || Is(Prev(start), "%"))) start = Before(Prev(Prev(start)), out _);
            return start;
        }

        static readonly HashSet<string> IntegerTypes = new HashSet<string> { "int", "integer", "bigint", "smallint", "tinyint" };

        /// <summary>Functions that give an integer (DATENAME's text, a number of the date part, is one in arithmetic).</summary>
        static readonly HashSet<string> IntegerFunctions = new HashSet<string> { "count", "count_big", "datediff", "datepart", "datename", "len", "datalength", "charindex", "year", "month", "day" };

        /// <summary>Whether the expression from..to is of integers: integer literals and columns, and functions that give an integer, joined by + - * / %.</summary>
        bool Integer(int from, int to)
        {
            for (var k = from; k < to; k++)
            {
                var kind = KindAt(k);
                if (kind == Kind.Space || Is(k, "(") || Is(k, ")") || Is(k, "+") || Is(k, "-") || Is(k, "*") || Is(k, "/") || Is(k, "%")) continue;
                if (kind == Kind.Num) { if (_t[k].Text.Contains('.')) return false; continue; }
                if (kind != Kind.Word) return false;
                var open = Next(k);
                if (Is(open, "("))
                {
                    var close = Close(open);
                    var f = W(k);
                    if (f == "cast" || f == "convert")
                    {
                        var type = W(Next(open));
                        if (f == "cast") for (int a = open + 1, depth = 0; a < close; a++) { if (Is(a, "(")) depth++; else if (Is(a, ")")) depth--; else if (depth == 0 && Is(a, "as")) type = W(Next(a)); }
                        if (!IntegerTypes.Contains(type)) return false;
                    }
                    else if (f == "sum" || f == "max" || f == "min" || f == "abs" || f == "isnull" || f == "coalesce")
                    {
                        if (!Args(open, close).All(x => Integer(x.Item1, x.Item2))) return false;
                    }
                    else if (!IntegerFunctions.Contains(f)) return false;
                    k = close;
                    continue;
                }
                while (Is(Next(k), ".")) k = Next(Next(k));
                if (!_integer(W(k))) return false;
            }
            return true;
        }

        /// <summary>Index of the INTO of a SELECT .. INTO #t, else -1.</summary>
        int IntoTemp(int select)
        {
            if (select < 0 || select >= _t.Count) return -1;
            var end = ScopeEnd(Next(select));
            var depth = 0;
            for (var k = Next(select); k < end; k++)
            {
                if (Is(k, "(")) depth++;
                else if (Is(k, ")")) depth--;
                else if (depth == 0 && Is(k, "from")) break;
                else if (depth == 0 && Is(k, "into") && KindAt(Next(k)) == Kind.Temp && !_skip.Contains(k)) return k;
            }
            return -1;
        }

        /// <summary>The SELECT that a WITH's common table expressions are for.</summary>
        int MainSelect(int with)
        {
            var depth = 0;
            for (var k = Next(with); k < _t.Count; k++)
            {
                if (Is(k, "(")) depth++;
                else if (Is(k, ")")) depth--;
                else if (depth == 0 && (Is(k, "select") || Is(k, ";") || _starts.Contains(k))) return Is(k, "select") ? k : -1;
            }
            return -1;
        }

        bool InSelectList(int i)
        {
            var depth = 0;
            for (var k = Prev(i); k >= 0; k = Prev(k))
            {
                if (Is(k, ")")) { depth++; continue; }
                if (Is(k, "(") && depth > 0) { depth--; continue; }
                if (depth > 0) continue;
                if (Is(k, "select")) return true;
                if (Is(k, "from") || Is(k, "where") || Is(k, "set") || Is(k, ";") || Is(k, "(") || Is(k, ")")) return false;
            }
            return false;
        }

        /// <summary>Writes SET for each variable of a DECLARE; returns the index after it.</summary>
        int Declare(StringBuilder sb, int i)
        {
            var parts = new List<string>();
            while (i < _t.Count && _t[i].Kind == Kind.Var)
            {
                var name = _t[i].Text;
                var k = Next(i);
                // The type (with its arguments).
                if (Is(k, "as")) k = Next(k);
                if (KindAt(k) == Kind.Word && !Is(k, "=")) { k = Next(k); if (Is(k, "(")) k = Next(Close(k)); }
                var value = "null";
                if (Is(k, "="))
                {
                    var start = k + 1;
                    var end = StatementEnd(Next(k), true);
                    value = Emit(start, end).Trim();
                    k = end;
                }
                parts.Add(name + " = " + value);
                if (Is(k, ",")) { i = Next(k); continue; }
                i = k;
                break;
            }
            sb.Append("set ").Append(string.Join(", ", parts));
            return i;
        }

    }

}
