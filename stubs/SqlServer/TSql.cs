// Stand-in for Microsoft SQL Server, part 2: splits T-SQL batches into statements (IF/ELSE/WHILE/BEGIN..END run here,
// their conditions are computed by MariaDB) and rewrites the T-SQL forms the product sends into MariaDB's dialect.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace QIPortal.Stubs.SqlServer
{
	enum TT { Word, Quoted, Str, Var, Num, Sym }

	class Tok
	{
		public TT T;
		public string S;
		public bool Space = true;
		public Tok(TT t, string s, bool space = true) { T = t; S = s; Space = space; }
		public string U => T == TT.Word ? S.ToUpperInvariant() : "";
		public bool Is(string sym) => (T == TT.Sym || T == TT.Word) && string.Equals(S, sym, StringComparison.OrdinalIgnoreCase);
		public bool IsName => T == TT.Word || T == TT.Quoted;
		/// <summary>The identifier without its quotes.</summary>
		public string Name => T == TT.Quoted ? S.Substring(1, S.Length - 2).Replace("``", "`") : S;
		public override string ToString() => S;
	}

	class Node
	{
		public List<Tok> Tokens;        // a simple statement
		public List<Tok> Cond;          // IF / WHILE
		public bool Loop;
		public Node Then, Else;
		public List<Node> Block;        // BEGIN ... END
	}

	static class TSql
	{
		public static List<Tok> Tokenize(string sql)
		{
			var list = new List<Tok>();
			int i = 0, n = sql.Length;
			bool space = false;
			while (i < n)
			{
				char c = sql[i];
				if (char.IsWhiteSpace(c)) { space = true; i++; continue; }
				if (c == '-' && i + 1 < n && sql[i + 1] == '-') { while (i < n && sql[i] != '\n') i++; space = true; continue; }
				if (c == '/' && i + 1 < n && sql[i + 1] == '*')
				{
					int depth = 0;
					do
					{
						if (sql[i] == '/' && i + 1 < n && sql[i + 1] == '*') { depth++; i += 2; }
						else if (sql[i] == '*' && i + 1 < n && sql[i + 1] == '/') { depth--; i += 2; }
						else i++;
					} while (depth > 0 && i < n);
					space = true;
					continue;
				}
				int start = i;
				Tok tok;
				if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
				{
					if (c != '\'') i++;
					i++;
					while (i < n) { if (sql[i] == '\'') { if (i + 1 < n && sql[i + 1] == '\'') i += 2; else break; } else i++; }
					i++;
					tok = new Tok(TT.Str, sql.Substring(start, Math.Min(i, n) - start));
				}
				else if (c == '[' || c == '"' || c == '`')
				{
					char close = c == '[' ? ']' : c;
					var sb = new StringBuilder();
					i++;
					while (i < n) { if (sql[i] == close) { if (i + 1 < n && sql[i + 1] == close) { sb.Append(close); i += 2; } else break; } else sb.Append(sql[i++]); }
					i++;
					tok = Quote(sb.ToString());
				}
				else if (c == '@')
				{
					i++;
					while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
					tok = new Tok(TT.Var, sql.Substring(start, i - start));
				}
				else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
				{
					if (c == '0' && i + 1 < n && (sql[i + 1] == 'x' || sql[i + 1] == 'X')) { i += 2; while (i < n && Uri.IsHexDigit(sql[i])) i++; }
					else
					{
						while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
						if (i < n && (sql[i] == 'e' || sql[i] == 'E') && i + 1 < n && (char.IsDigit(sql[i + 1]) || sql[i + 1] == '-' || sql[i + 1] == '+')) { i += 2; while (i < n && char.IsDigit(sql[i])) i++; }
					}
					tok = new Tok(TT.Num, sql.Substring(start, i - start));
				}
				else if (char.IsLetter(c) || c == '_' || c == '#')
				{
					while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '#' || sql[i] == '$')) i++;
					string word = sql.Substring(start, i - start);
					tok = word[0] == '#' ? Quote(word) : new Tok(TT.Word, word);
				}
				else
				{
					string two = i + 1 < n ? sql.Substring(i, 2) : "";
					if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "||" || two == ":=") i += 2; else i++;
					tok = new Tok(TT.Sym, sql.Substring(start, i - start));
				}
				tok.Space = space;
				space = false;
				list.Add(tok);
			}
			return list;
		}

		public static Tok Quote(string name) => new Tok(TT.Quoted, "`" + name.Replace("`", "``") + "`");
		public static string Emit(IEnumerable<Tok> tokens)
		{
			var sb = new StringBuilder();
			foreach (var t in tokens) { if (t.Space && sb.Length > 0) sb.Append(' '); sb.Append(t.S); }
			return sb.ToString();
		}
		static List<Tok> Toks(string sql)
		{
			var list = Tokenize(sql);
			if (list.Count > 0) list[0].Space = true;
			return list;
		}

		public static int Close(List<Tok> t, int open)
		{
			int depth = 0;
			for (int i = open; i < t.Count; i++)
			{
				if (t[i].Is("(")) depth++;
				else if (t[i].Is(")") && --depth == 0) return i;
			}
			return t.Count - 1;
		}

		/// <summary>Arguments between the parenthesis at open and its close, split at top-level commas.</summary>
		public static List<List<Tok>> Args(List<Tok> t, int open, int close)
		{
			var args = new List<List<Tok>> { new List<Tok>() };
			int depth = 0;
			for (int i = open + 1; i < close; i++)
			{
				if (t[i].Is("(")) depth++;
				else if (t[i].Is(")")) depth--;
				if (depth == 0 && t[i].Is(",")) { args.Add(new List<Tok>()); continue; }
				args[args.Count - 1].Add(t[i]);
			}
			return args;
		}

		public static List<List<Tok>> SplitCommas(List<Tok> t)
		{
			var list = new List<Tok>(t);
			list.Insert(0, new Tok(TT.Sym, "("));
			list.Add(new Tok(TT.Sym, ")"));
			return Args(list, 0, list.Count - 1);
		}

		static void Replace(List<Tok> t, int from, int toInclusive, string sql)
		{
			bool space = from < t.Count ? t[from].Space : true;
			t.RemoveRange(from, toInclusive - from + 1);
			var repl = Toks(sql);
			if (repl.Count > 0) repl[0].Space = space;
			t.InsertRange(from, repl);
		}

		// ---- types ----

		static readonly HashSet<string> TypeNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{ "nvarchar", "varchar", "nchar", "char", "ntext", "text", "image", "varbinary", "binary", "datetime", "smalldatetime", "datetime2",
		  "date", "time", "bit", "tinyint", "smallint", "int", "bigint", "money", "smallmoney", "decimal", "numeric", "float", "real",
		  "uniqueidentifier", "xml", "sql_variant", "sysname" };

		/// <summary>MariaDB's name for a T-SQL type, for a column (cast = false) or for CAST (cast = true).</summary>
		static string MapType(string name, List<string> a, bool cast)
		{
			string n = name.ToLowerInvariant();
			bool max = a.Count > 0 && a[0].Equals("max", StringComparison.OrdinalIgnoreCase);
			int size = a.Count > 0 && !max ? int.Parse(a[0], CultureInfo.InvariantCulture) : 0;
			switch (n)
			{
				case "nvarchar": case "varchar": case "nchar": case "char": case "sysname":
					if (cast) return max || size == 0 ? "CHAR" : "CHAR(" + size + ")";
					if (n == "sysname") return "VARCHAR(128)";
					if (max || size > 1000) return max ? "LONGTEXT" : "TEXT";
					return (n.EndsWith("varchar") ? "VARCHAR(" : "CHAR(") + (size == 0 ? 1 : size) + ")";
				case "ntext": case "text": case "xml": case "sql_variant": return cast ? "CHAR" : "LONGTEXT";
				case "image": return cast ? "BINARY" : "LONGBLOB";
				case "varbinary": case "binary":
					if (cast) return "BINARY";
					return max ? "LONGBLOB" : (n == "binary" ? "BINARY(" : "VARBINARY(") + (size == 0 ? 1 : size) + ")";
				case "datetime": return "DATETIME(3)";
				case "smalldatetime": return "DATETIME";
				case "datetime2": return "DATETIME(" + Math.Min(a.Count > 0 ? size : 6, 6) + ")";
				case "date": return "DATE";
				case "time": return "TIME(" + Math.Min(a.Count > 0 ? size : 6, 6) + ")";
				case "bit": return cast ? "SIGNED" : "BOOLEAN";
				case "tinyint": return cast ? "UNSIGNED" : "TINYINT UNSIGNED";
				case "smallint": case "int": case "bigint": return cast ? "SIGNED" : n.ToUpperInvariant();
				case "money": return "DECIMAL(19,4)";
				case "smallmoney": return "DECIMAL(10,4)";
				case "decimal": case "numeric": return "DECIMAL(" + (a.Count > 0 ? size : 18) + "," + (a.Count > 1 ? a[1] : "0") + ")";
				case "float": return a.Count > 0 && size <= 24 ? "FLOAT" : "DOUBLE";
				case "real": return "FLOAT";
				case "uniqueidentifier": return "CHAR(36)";
			}
			return name;
		}

		/// <summary>Replaces the type at t[i] (with its arguments) by MariaDB's; returns the index after it.</summary>
		public static int RewriteType(List<Tok> t, int i, bool cast)
		{
			var a = new List<string>();
			int end = i;
			if (i + 1 < t.Count && t[i + 1].Is("("))
			{
				end = Close(t, i + 1);
				foreach (var arg in Args(t, i + 1, end)) a.Add(Emit(arg).Trim());
			}
			string mapped = MapType(t[i].Name, a, cast);
			Replace(t, i, end, mapped);
			return i + Toks(mapped).Count;
		}

		// ---- the rewrite ----

		static readonly Dictionary<string, string> DateParts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "year", "YEAR" }, { "yy", "YEAR" }, { "yyyy", "YEAR" }, { "quarter", "QUARTER" }, { "qq", "QUARTER" }, { "q", "QUARTER" },
			{ "month", "MONTH" }, { "mm", "MONTH" }, { "m", "MONTH" }, { "week", "WEEK" }, { "wk", "WEEK" }, { "ww", "WEEK" },
			{ "day", "DAY" }, { "dd", "DAY" }, { "d", "DAY" }, { "dayofyear", "DAY" }, { "dy", "DAY" }, { "y", "DAY" },
			{ "hour", "HOUR" }, { "hh", "HOUR" }, { "minute", "MINUTE" }, { "mi", "MINUTE" }, { "n", "MINUTE" },
			{ "second", "SECOND" }, { "ss", "SECOND" }, { "s", "SECOND" }, { "millisecond", "MICROSECOND" }, { "ms", "MICROSECOND" },
		};

		const string ObjectsTable = "(SELECT CRC32(LOWER(TABLE_NAME)) AS object_id, CRC32(LOWER(TABLE_NAME)) AS id, TABLE_NAME AS name, IF(TABLE_TYPE = 'VIEW', 'V', 'U') AS type, IF(TABLE_TYPE = 'VIEW', 'V', 'U') AS xtype FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE())";
		static readonly Dictionary<string, string> SystemViews = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "sys.objects", ObjectsTable }, { "sys.tables", ObjectsTable }, { "sysobjects", ObjectsTable },
			{ "sys.columns", "(SELECT CRC32(LOWER(TABLE_NAME)) AS object_id, CRC32(LOWER(TABLE_NAME)) AS id, COLUMN_NAME AS name, ORDINAL_POSITION AS column_id, ORDINAL_POSITION AS colid FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE())" },
			{ "sys.indexes", "(SELECT DISTINCT CRC32(LOWER(TABLE_NAME)) AS object_id, CRC32(LOWER(TABLE_NAME)) AS id, INDEX_NAME AS name FROM information_schema.STATISTICS WHERE TABLE_SCHEMA = DATABASE())" },
			{ "sys.extended_properties", "(SELECT CRC32(LOWER(TABLE_NAME)) AS major_id, ORDINAL_POSITION AS minor_id, 'MS_Description' AS name, COLUMN_COMMENT AS value FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE())" },
			// SQL Server's information schema views show the current database only; MariaDB's show every database.
			{ "INFORMATION_SCHEMA.COLUMNS", "(SELECT * FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE())" },
			{ "INFORMATION_SCHEMA.TABLES", "(SELECT * FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE())" },
			{ "sysproperties", "(SELECT CRC32(LOWER(TABLE_NAME)) AS id, ORDINAL_POSITION AS smallid, 'MS_Description' AS name, COLUMN_COMMENT AS value FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE())" },
		};

		/// <summary>A derived table needs an alias in MariaDB: the view's own name, unless the query gives one.</summary>
		static string Alias(List<Tok> t, int next, string name)
		{
			bool given = next < t.Count && (t[next].U == "AS" || (t[next].IsName && !Keywords.Contains(t[next].S) && !Clauses.Contains(t[next].S)));
			return given ? "" : " AS " + name;
		}
		static readonly HashSet<string> Clauses = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{ "WHERE", "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "ORDER", "GROUP", "HAVING", "UNION", "WITH" };

		/// <summary>Rewrites one T-SQL statement into MariaDB's dialect. Returns null for a statement MariaDB has no use for.
		/// assignOnly: a SELECT that only sets variables (its rows are not sent).</summary>
		public static string Rewrite(List<Tok> src, long rowCount, out bool assignOnly)
		{
			var t = new List<Tok>(src);
			assignOnly = false;
			string first = t.Count > 0 ? t[0].U : "";
			bool ddl = first == "CREATE" || first == "ALTER";

			// schema prefixes (dbo.x), system views
			for (int i = 0; i < t.Count; i++)
			{
				if (t[i].IsName && i + 2 < t.Count && t[i + 1].Is(".") && t[i + 2].IsName)
				{
					string two = t[i].Name + "." + t[i + 2].Name;
					if (SystemViews.TryGetValue(two, out string view))
					{
						// past the view's own text, which names information_schema itself
						int count = t.Count;
						Replace(t, i, i + 2, view + Alias(t, i + 3, t[i + 2].Name));
						i += t.Count - count + 2;
						continue;
					}
					if (t[i].Name.Equals("dbo", StringComparison.OrdinalIgnoreCase)) { t[i + 2].Space = t[i].Space; t.RemoveRange(i, 2); i--; continue; }
				}
				if (t[i].T == TT.Word && SystemViews.TryGetValue(t[i].S, out string v1) && (i == 0 || !t[i - 1].Is("."))) Replace(t, i, i, v1 + Alias(t, i + 1, t[i].S));
				else if (t[i].T == TT.Word && t[i].S.Equals("TABLE_CATALOG", StringComparison.OrdinalIgnoreCase)) t[i].S = "TABLE_SCHEMA";
			}

			if (first == "ALTER" && t.Count > 2 && t[1].U == "TABLE")
			{
				if (t.Any(x => x.U == "CHECK" || x.U == "NOCHECK") && t.Any(x => x.U == "CONSTRAINT") && !t.Any(x => x.U == "ADD")) return null;
				for (int i = 3; i < t.Count; i++)
				{
					if (t[i].U == "WITH" && i + 1 < t.Count && (t[i + 1].U == "CHECK" || t[i + 1].U == "NOCHECK")) { t.RemoveRange(i, 2); i--; }
					else if (t[i].U == "ALTER" && i + 1 < t.Count && t[i + 1].U == "COLUMN") t[i].S = "MODIFY";
					else if (t[i].U == "DROP" && i + 1 < t.Count && t[i + 1].U == "COLUMN")
					{
						for (int j = i + 2, depth = 0; j < t.Count; j++)
							if (t[j].Is(",") && depth == 0) { t.InsertRange(j + 1, Toks("DROP COLUMN")); j += 2; }
						break;
					}
					else if (t[i].U == "ADD")
					{
						// ADD CONSTRAINT x DEFAULT (v) FOR col  ->  ALTER COLUMN col SET DEFAULT (v)
						int f = t.FindIndex(i, x => x.U == "FOR");
						int d = t.FindIndex(i, x => x.U == "DEFAULT");
						if (f > 0 && d > 0 && d < f)
						{
							string col = t[f + 1].S, value = Emit(t.GetRange(d + 1, f - d - 1));
							Replace(t, i, f + 1, "ALTER COLUMN " + col + " SET DEFAULT " + value);
							break;
						}
						int depth = 0;
						for (int j = i + 1; j < t.Count; j++)
						{
							if (t[j].Is("(")) depth++; else if (t[j].Is(")")) depth--;
							else if (depth == 0 && t[j].Is(",")) t.Insert(++j, new Tok(TT.Word, "ADD"));
						}
						break;
					}
				}
			}
			if (first == "DROP" && t.Count > 2 && t[1].U == "INDEX" && t.Count >= 5 && t[3].Is(".") && !t.Any(x => x.U == "ON"))
				Replace(t, 2, 4, t[4].S + " ON " + t[2].S);
			if (first == "DROP" && t.Count > 2 && t[1].U == "TABLE" && t[2].Name.StartsWith("#")) Replace(t, 0, 1, "DROP TEMPORARY TABLE IF EXISTS");
			if (first == "CREATE" && t.Count > 2 && t[1].U == "TABLE" && t[2].Name.StartsWith("#")) Replace(t, 0, 1, "CREATE TEMPORARY TABLE");
			if (first == "DELETE" && t.Count > 1 && t[1].U != "FROM" && t[1].U != "TOP") t.Insert(1, new Tok(TT.Word, "FROM"));
			if (first == "WITH" && t.Count > 1 && t[1].U != "RECURSIVE") t.Insert(1, new Tok(TT.Word, "RECURSIVE"));
			int item = t.Count > 2 && t[1].U == "TOP" ? (t[2].Is("(") ? Close(t, 2) + 1 : 3) : 1;
			if (first == "SELECT" && item + 1 < t.Count && t[item].T == TT.Var && t[item + 1].Is("="))
			{
				// SELECT @v = expr, ...  ->  SELECT @v := expr, ...  (rows not sent; the last row sets the value, as in T-SQL)
				assignOnly = true;
				int depth = 0;
				for (int i = 1; i < t.Count; i++)
				{
					if (t[i].Is("(")) depth++; else if (t[i].Is(")")) depth--;
					else if (depth == 0 && t[i].T == TT.Var && i + 1 < t.Count && t[i + 1].Is("=") && (t[i - 1].Is(",") || i == item)) t[i + 1].S = ":=";
				}
			}

			// SELECT ... INTO x FROM  ->  CREATE [TEMPORARY] TABLE x AS SELECT ... FROM
			if (first == "SELECT" || first == "WITH")
			{
				int depth = 0;
				for (int i = 1; i < t.Count; i++)
				{
					if (t[i].Is("(")) depth++; else if (t[i].Is(")")) depth--;
					else if (depth == 0 && t[i].U == "INTO" && i + 1 < t.Count && t[i + 1].IsName && !t[i + 1].Name.StartsWith("@"))
					{
						var name = t[i + 1];
						t.RemoveRange(i, 2);
						t.InsertRange(0, Toks((name.Name.StartsWith("#") ? "CREATE TEMPORARY TABLE " : "CREATE TABLE ") + name.S + " AS"));
						break;
					}
				}
			}

			for (int i = 0; i < t.Count; i++)
			{
				var k = t[i];
				string u = k.U;
				if (k.T == TT.Var)
				{
					string v = k.S.ToUpperInvariant();
					if (v == "@@ROWCOUNT") k.S = rowCount.ToString(CultureInfo.InvariantCulture);
					else if (v == "@@TRANCOUNT") k.S = "@@in_transaction";
					else if (v == "@@VERSION") k.S = "VERSION()";
					else if (v == "@@SPID") k.S = "CONNECTION_ID()";
					else if (v == "@@IDENTITY") Replace(t, i, i, "CAST(LAST_INSERT_ID() AS DECIMAL(38,0))");
					continue;
				}
				if (k.T == TT.Str && k.S[0] != '\'') k.S = k.S.Substring(1); // N'...': the connection is utf8mb4 already
				if (k.T == TT.Word && (u == "COLLATE") && i + 1 < t.Count) { t.RemoveRange(i, 2); i--; continue; }
				if (k.T == TT.Word && (u == "CLUSTERED" || u == "NONCLUSTERED" || u == "ROWGUIDCOL" || u == "TEXTIMAGE_ON"))
				{
					t.RemoveRange(i, u == "TEXTIMAGE_ON" ? 2 : 1); i--; continue;
				}
				if (u == "NOT" && i + 2 < t.Count && t[i + 1].U == "FOR" && t[i + 2].U == "REPLICATION") { t.RemoveRange(i, 3); i--; continue; }
				// table hints and index options: WITH (NOLOCK), WITH (PAD_INDEX = OFF, ...)
				if (u == "WITH" && i + 1 < t.Count && t[i + 1].Is("(")) { t.RemoveRange(i, Close(t, i + 1) - i + 1); i--; continue; }
				if (ddl && u == "INCLUDE" && i + 1 < t.Count && t[i + 1].Is("(")) { t.RemoveRange(i, Close(t, i + 1) - i + 1); i--; continue; }
				// filegroups: ) ON [PRIMARY]
				if (ddl && u == "ON" && i > 0 && t[i - 1].Is(")") && i + 1 < t.Count && t[i + 1].IsName && t[i + 1].U != "DELETE" && t[i + 1].U != "UPDATE"
					&& (i + 2 >= t.Count || !(t[i + 2].Is("(") || t[i + 2].Is("."))))
				{ t.RemoveRange(i, 2); i--; continue; }
				if (ddl && u == "IDENTITY")
				{
					int end = i + 1 < t.Count && t[i + 1].Is("(") ? Close(t, i + 1) : i;
					Replace(t, i, end, "AUTO_INCREMENT UNIQUE");
					continue;
				}
				// column types in CREATE / ALTER TABLE: a type name after a column name
				if (ddl && k.IsName && TypeNames.Contains(k.Name) && i > 0 && t[i - 1].IsName && !IsKeyword(t[i - 1]) && (i < 2 || !t[i - 2].Is(".")))
				{
					i = RewriteType(t, i, false) - 1;
					continue;
				}
				if (k.Is("*") && i > 0 && t[i - 1].Is(",")) { k.S = Source(t, i) + ".*"; continue; }
				if (k.T == TT.Word && (u == "SELECT" || u == "UPDATE" || u == "DELETE") && i + 1 < t.Count && t[i + 1].U == "TOP") { Top(t, i + 1); continue; }
				if (u == "LIKE" && i + 1 < t.Count && t[i + 1].T == TT.Str && t[i + 1].S.Contains('[')) { LikePattern(t, i + 1); continue; }
				if (k.T == TT.Word && i + 1 < t.Count && t[i + 1].Is("(") && (i == 0 || !t[i - 1].Is(".")))
					Function(t, i, u);
			}
			Concat(t);
			return Emit(t);
		}

		/// <summary>The declared T-SQL integer/bit type of each item of a SELECT list, where the item is a variable, a
		/// CAST/CONVERT to such a type or a ranking function (MariaDB widens or narrows them); null elsewhere.</summary>
		public static string[] SelectTypes(List<Tok> t, Dictionary<string, string> varTypes)
		{
			int i = 1;
			if (i < t.Count && t[i].U == "DISTINCT") i++;
			if (i < t.Count && t[i].U == "TOP") i += t[i + 1].Is("(") ? Close(t, i + 1) - i + 1 : 2;
			int end = i, depth = 0;
			for (; end < t.Count; end++)
			{
				if (t[end].Is("(")) depth++; else if (t[end].Is(")")) depth--;
				else if (depth == 0 && (t[end].U == "FROM" || t[end].U == "INTO" || t[end].U == "WHERE" || t[end].U == "UNION" || t[end].U == "ORDER" || t[end].U == "GROUP")) break;
			}
			var items = SplitCommas(t.GetRange(i, end - i));
			var types = new string[items.Count];
			for (int c = 0; c < items.Count; c++)
			{
				var item = items[c];
				if (item.Count >= 2 && item[item.Count - 1].IsName && (item.Count == 2 || item[item.Count - 2].U == "AS" || item[item.Count - 2].Is(")")))
					item = item.GetRange(0, item.Count - (item[item.Count - 2].U == "AS" ? 2 : 1));
				string type = null;
				if (item.Count == 1 && item[0].T == TT.Var) varTypes.TryGetValue(item[0].S, out type);
				else if (item.Count > 2 && (item[0].U == "ROW_NUMBER" || item[0].U == "RANK" || item[0].U == "DENSE_RANK" || item[0].U == "COUNT_BIG")) type = "bigint";
				else if (item.Count > 3 && item[0].U == "CONVERT" && item[1].Is("(")) type = item[2].Name;
				else if (item.Count > 3 && item[0].U == "CAST" && item[1].Is("(") && item[item.Count - 1].Is(")") && Close(item, 1) == item.Count - 1)
					type = item[item.Count - 2].Name;
				types[c] = type?.ToLowerInvariant();
			}
			return types;
		}

		static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{ "ADD", "COLUMN", "TABLE", "REFERENCES", "ALTER", "MODIFY", "CONSTRAINT", "KEY", "BY", "ON", "AS", "SELECT", "CREATE", "DEFAULT", "NULL", "NOT", "PRIMARY", "UNIQUE", "INDEX", "CAST", "CONVERT" };
		static bool IsKeyword(Tok t) => t.T == TT.Word && Keywords.Contains(t.S);

		/// <summary>"SELECT a, * FROM x": MariaDB takes a bare * only first, so it is qualified with the FROM's alias or name.</summary>
		static string Source(List<Tok> t, int star)
		{
			int depth = 0, j = star + 1;
			for (; j < t.Count; j++)
			{
				if (t[j].Is("(")) depth++;
				else if (t[j].Is(")") && --depth < 0) break;
				else if (depth == 0 && t[j].U == "FROM") break;
			}
			if (j + 1 >= t.Count || t[j].U != "FROM") throw new TSqlException(102, 15, "Incorrect syntax near '*'.");
			int at = t[j + 1].Is("(") ? Close(t, j + 1) : j + 1;
			while (at + 2 < t.Count && t[at + 1].Is(".") && t[at + 2].IsName) at += 2;
			int alias = at + 1 < t.Count && t[at + 1].U == "AS" ? at + 2 : at + 1;
			if (alias < t.Count && t[alias].IsName && !Keywords.Contains(t[alias].S) && !Clauses.Contains(t[alias].S)) return t[alias].S;
			return t[at].S;
		}

		/// <summary>TOP n [PERCENT] at t[i]: removed, LIMIT n put at the end of its query.</summary>
		static void Top(List<Tok> t, int i)
		{
			int end = i + 1;
			string count;
			if (t[end].Is("(")) { int c = Close(t, end); count = Emit(t.GetRange(end + 1, c - end - 1)); end = c; }
			else count = t[end].S;
			int last = end;
			if (last + 1 < t.Count && t[last + 1].U == "PERCENT") throw new TSqlException(50000, 16, "TOP ... PERCENT is not supported by the stand-in.");
			if (last + 2 < t.Count && t[last + 1].U == "WITH" && t[last + 2].U == "TIES") last += 2;
			t.RemoveRange(i, last - i + 1);
			int depth = 0, at = t.Count;
			for (int j = i; j < t.Count; j++)
			{
				if (t[j].Is("(")) depth++;
				else if (t[j].Is(")") && --depth < 0) { at = j; break; }
			}
			t.InsertRange(at, Toks("LIMIT " + count));
			// MariaDB takes no LIMIT directly in an IN/ANY/ALL subquery: one more derived table holds it
			if (i >= 3 && t[i - 2].Is("(") && (t[i - 3].U == "IN" || t[i - 3].U == "ANY" || t[i - 3].U == "ALL" || t[i - 3].U == "SOME"))
			{
				t.InsertRange(at + Toks("LIMIT " + count).Count, Toks(") AS top_rows"));
				t.InsertRange(i - 1, Toks("SELECT * FROM ("));
			}
		}

		/// <summary>LIKE 'a[_]b' -> LIKE 'a\_b' ESCAPE '\' (MariaDB's LIKE has no bracket classes).</summary>
		static void LikePattern(List<Tok> t, int i)
		{
			string s = t[i].S;
			int q = s.IndexOf('\'');
			string body = s.Substring(q + 1, s.Length - q - 2), prefix = s.Substring(0, q + 1);
			var sb = new StringBuilder();
			for (int j = 0; j < body.Length; j++)
			{
				if (body[j] == '[' && j + 2 < body.Length && body[j + 2] == ']') { char c = body[j + 1]; sb.Append(c == '_' || c == '%' || c == '\\' ? "\\" + c : c.ToString()); j += 2; }
				else if (body[j] == '\\') sb.Append("\\\\");
				else sb.Append(body[j]);
			}
			t[i].S = prefix + sb + "'";
			t.Insert(i + 1, new Tok(TT.Word, "ESCAPE"));
			t.Insert(i + 2, new Tok(TT.Str, "'\\'"));
		}

		static string StrValue(Tok t)
		{
			if (t.T != TT.Str) return null;
			int q = t.S.IndexOf('\'');
			return t.S.Substring(q + 1, t.S.Length - q - 2).Replace("''", "'");
		}

		static void Function(List<Tok> t, int i, string name)
		{
			int close = Close(t, i + 1);
			var a = Args(t, i + 1, close);
			string A(int n) => Emit(a[n]);
			switch (name)
			{
				case "GETDATE": case "CURRENT_TIMESTAMP": Replace(t, i, close, "NOW(3)"); break;
				case "GETUTCDATE": Replace(t, i, close, "UTC_TIMESTAMP(3)"); break;
				case "SYSDATETIME": Replace(t, i, close, "NOW(6)"); break;
				case "NEWID": Replace(t, i, close, i > 0 && t[i - 1].U == "BY" ? "RAND()" : "UUID()"); break;
				case "ISNULL": t[i].S = "IFNULL"; break;
				case "COUNT_BIG": t[i].S = "COUNT"; break;
				case "LEN": Replace(t, i, close, "CHAR_LENGTH(RTRIM(" + A(0) + "))"); break;
				case "CHARINDEX": t[i].S = "LOCATE"; break;
				case "DB_NAME": if (a.Count == 1 && a[0].Count == 0) Replace(t, i, close, "DATABASE()"); break;
				case "DATALENGTH": Replace(t, i, close, "IF(CHARSET(" + A(0) + ") = 'binary', OCTET_LENGTH(" + A(0) + "), CHAR_LENGTH(" + A(0) + ") * 2)"); break;
				case "SCOPE_IDENTITY": Replace(t, i, close, "CAST(LAST_INSERT_ID() AS DECIMAL(38,0))"); break;
				case "DATEADD":
				{
					string unit = DateParts[a[0][0].Name];
					string n = unit == "MICROSECOND" ? "(" + A(1) + ") * 1000" : A(1);
					Replace(t, i, close, "TIMESTAMPADD(" + unit + ", " + n + ", " + A(2) + ")");
					break;
				}
				case "DATEDIFF":
				{
					string unit = DateParts[a[0][0].Name];
					Replace(t, i, close, unit == "DAY" ? "DATEDIFF(" + A(2) + ", " + A(1) + ")" : "TIMESTAMPDIFF(" + unit + ", " + A(1) + ", " + A(2) + ")");
					break;
				}
				case "DATEPART":
				{
					string unit = DateParts[a[0][0].Name];
					Replace(t, i, close, "EXTRACT(" + unit + " FROM " + A(1) + ")");
					break;
				}
				case "CONVERT":
				{
					// CONVERT(type, expr[, style]) -> CAST(expr AS type); styles 120/121/126 are ISO, which MariaDB reads as is
					var type = new List<Tok>(a[0]);
					RewriteType(type, 0, true);
					Replace(t, i, close, "CAST(" + A(1) + " AS " + Emit(type) + ")");
					break;
				}
				case "CAST":
				{
					var arg = a[0];
					int asAt = -1, depth = 0;
					for (int j = 0; j < arg.Count; j++)
					{
						if (arg[j].Is("(")) depth++; else if (arg[j].Is(")")) depth--;
						else if (depth == 0 && arg[j].U == "AS") asAt = j;
					}
					if (asAt < 0) break;
					var type = arg.GetRange(asAt + 1, arg.Count - asAt - 1);
					if (type.Count == 0 || !TypeNames.Contains(type[0].Name)) break;
					RewriteType(type, 0, true);
					Replace(t, i, close, "CAST(" + Emit(arg.GetRange(0, asAt)) + " AS " + Emit(type) + ")");
					break;
				}
				case "SERVERPROPERTY":
				{
					string p = StrValue(a[0][0]) ?? "";
					string value = p.ToLowerInvariant() switch
					{
						"productversion" => "VERSION()",
						"productlevel" => "SUBSTRING_INDEX(SUBSTRING_INDEX(VERSION(), '-', 2), '-', -1)",
						"edition" => "@@version_comment",
						"collation" => "@@collation_database",
						"isfulltextinstalled" => "(SELECT COUNT(*) FROM information_schema.ENGINES WHERE ENGINE = 'InnoDB' AND SUPPORT IN ('YES', 'DEFAULT'))",
						"machinename" or "servername" => "@@hostname",
						_ => "NULL",
					};
					Replace(t, i, close, value);
					break;
				}
				case "DATABASEPROPERTYEX":
					Replace(t, i, close, (StrValue(a[1][0]) ?? "").Equals("Collation", StringComparison.OrdinalIgnoreCase)
						? "(SELECT DEFAULT_COLLATION_NAME FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = DATABASE())" : "NULL");
					break;
				case "OBJECT_ID":
				{
					string lit = a[0].Count == 1 ? StrValue(a[0][0]) : null;
					if (lit != null && lit.StartsWith("tempdb", StringComparison.OrdinalIgnoreCase))
					{
						// temporary tables are not listed by MariaDB: report one, so that the DROP (made IF EXISTS) runs
						Replace(t, i, close, "1");
						break;
					}
					string table = lit != null ? "'" + lit.Split('.').Last().Trim('[', ']').Replace("'", "''") + "'" : A(0);
					Replace(t, i, close, "(SELECT CRC32(LOWER(TABLE_NAME)) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = " + table + ")");
					break;
				}
			}
		}

		/// <summary>String + : a + next to a text literal, and the chain it is part of, becomes || (PIPES_AS_CONCAT).</summary>
		static void Concat(List<Tok> t)
		{
			bool changed = true;
			while (changed)
			{
				changed = false;
				for (int i = 1; i + 1 < t.Count; i++)
				{
					if (!t[i].Is("+")) continue;
					int ls = OperandStart(t, i - 1), re = OperandEnd(t, i + 1);
					bool text = t[i - 1].T == TT.Str || t[i + 1].T == TT.Str
						|| (ls > 0 && t[ls - 1].Is("||")) || (re + 1 < t.Count && t[re + 1].Is("||"));
					if (text) { t[i].S = "||"; changed = true; }
				}
			}
		}

		static int OperandStart(List<Tok> t, int end)
		{
			int j = end;
			if (t[j].Is(")"))
			{
				int depth = 0;
				for (; j >= 0; j--) { if (t[j].Is(")")) depth++; else if (t[j].Is("(") && --depth == 0) break; }
				if (j > 0 && t[j - 1].T == TT.Word) j--;
			}
			while (j >= 2 && t[j - 1].Is(".") && t[j - 2].IsName) j -= 2;
			return Math.Max(j, 0);
		}

		static int OperandEnd(List<Tok> t, int start)
		{
			int j = start;
			while (j + 2 < t.Count && t[j + 1].Is(".") && t[j + 2].IsName) j += 2;
			if (j + 1 < t.Count && t[j + 1].Is("(")) j = Close(t, j + 1);
			else if (t[j].Is("(")) j = Close(t, j);
			return j;
		}
	}

	/// <summary>CREATE FUNCTION (scalar): the T-SQL body becomes a MariaDB stored function. Variables and parameters
	/// keep their names as quoted identifiers (`@x`), so they never hide a column.</summary>
	static class TSqlFunction
	{
		public static string Translate(List<Tok> t, int at, long rowCount)
		{
			int end = at + 1;
			while (end + 2 < t.Count && t[end + 1].Is(".")) end += 2;
			string name = t[end].S;
			int returns = t.FindIndex(end, x => x.U == "RETURNS");
			var ps = t.GetRange(end + 1, returns - end - 1);
			if (ps.Count > 0 && ps[0].Is("(")) ps = ps.GetRange(1, ps.Count - 2);
			var parameters = TSql.SplitCommas(ps).Where(d => d.Count > 1).Select(d => Local(d[0]) + " " + Type(d.GetRange(1, d.Count - 1)));
			int asAt = t.FindIndex(returns, x => x.U == "AS" || x.U == "BEGIN");
			string result = Type(t.GetRange(returns + 1, asAt - returns - 1).TakeWhile(x => x.U != "WITH").ToList());
			if (t[asAt].U == "AS") asAt++;
			var declares = new StringBuilder();
			var body = new StringBuilder();
			foreach (var node in new TSqlParser(t.GetRange(asAt, t.Count - asAt)).ParseAll()) Node(node, body, declares, rowCount);
			string code = body.ToString().Trim();
			if (code.StartsWith("BEGIN ")) code = "BEGIN " + declares + code.Substring(6);
			else code = "BEGIN " + declares + code + " END";
			return "CREATE FUNCTION " + name + " (" + string.Join(", ", parameters) + ") RETURNS " + result + " READS SQL DATA " + code;
		}

		static string Local(Tok v) => TSql.Quote(v.S).S;
		static string Type(List<Tok> type)
		{
			var list = new List<Tok>(type);
			TSql.RewriteType(list, 0, false);
			return TSql.Emit(list);
		}

		static string Sql(List<Tok> t, long rowCount)
		{
			var local = t.Select(x => x.T == TT.Var && !x.S.StartsWith("@@") ? new Tok(TT.Quoted, Local(x), x.Space) : x).ToList();
			return TSql.Rewrite(local, rowCount, out _);
		}

		static void Node(Node n, StringBuilder sb, StringBuilder declares, long rowCount)
		{
			if (n.Block != null)
			{
				sb.Append("BEGIN ");
				foreach (var c in n.Block) Node(c, sb, declares, rowCount);
				sb.Append("END; ");
				return;
			}
			if (n.Cond != null)
			{
				sb.Append(n.Loop ? "WHILE " : "IF ").Append(Sql(n.Cond, rowCount)).Append(n.Loop ? " DO " : " THEN ");
				Node(n.Then, sb, declares, rowCount);
				if (n.Else != null) { sb.Append("ELSE "); Node(n.Else, sb, declares, rowCount); }
				sb.Append(n.Loop ? "END WHILE; " : "END IF; ");
				return;
			}
			var t = n.Tokens;
			string k = t[0].U;
			if (k == "DECLARE")
			{
				foreach (var d in TSql.SplitCommas(t.GetRange(1, t.Count - 1)).Where(d => d.Count > 1))
				{
					int eq = d.FindIndex(x => x.Is("="));
					declares.Append("DECLARE ").Append(Local(d[0])).Append(' ').Append(Type(d.GetRange(d[1].U == "AS" ? 2 : 1, (eq < 0 ? d.Count : eq) - (d[1].U == "AS" ? 2 : 1)))).Append("; ");
					if (eq > 0) sb.Append("SET ").Append(Local(d[0])).Append(" = ").Append(Sql(d.GetRange(eq + 1, d.Count - eq - 1), rowCount)).Append("; ");
				}
				return;
			}
			if (k == "SELECT" && t.Count > 2 && t[1].T == TT.Var && t[2].Is("="))
			{
				// SELECT @a = x, @b = y FROM ...  ->  SELECT x, y INTO `@a`, `@b` FROM ...
				int depth = 0, from = t.Count;
				var targets = new List<string>();
				var items = new List<Tok>();
				for (int i = 1; i < t.Count; i++)
				{
					if (t[i].Is("(")) depth++; else if (t[i].Is(")")) depth--;
					if (depth == 0 && t[i].U == "FROM") { from = i; break; }
					if (depth == 0 && t[i].T == TT.Var && i + 1 < t.Count && t[i + 1].Is("=") && (i == 1 || t[i - 1].Is(","))) { targets.Add(Local(t[i])); i++; continue; }
					items.Add(t[i]);
				}
				var select = new List<Tok> { new Tok(TT.Word, "SELECT") };
				select.AddRange(items);
				select.AddRange(TSql.Tokenize("INTO " + string.Join(", ", targets)));
				select.AddRange(t.GetRange(from, t.Count - from));
				sb.Append(Sql(select, rowCount)).Append("; ");
				return;
			}
			sb.Append(Sql(t, rowCount)).Append("; ");
		}
	}

	/// <summary>Splits a batch into statements and control-of-flow nodes.</summary>
	class TSqlParser
	{
		readonly List<Tok> t;
		int p;
		public TSqlParser(List<Tok> tokens) { t = tokens; }
		string U(int i) => i < t.Count ? t[i].U : "";

		public List<Node> ParseAll()
		{
			var list = new List<Node>();
			while (p < t.Count)
			{
				if (t[p].Is(";") || U(p) == "GO") { p++; continue; }
				if (U(p) == "END") throw new TSqlException(102, 15, "Incorrect syntax near 'END'.");
				list.Add(Statement());
			}
			return list;
		}

		Node Statement()
		{
			while (p < t.Count && t[p].Is(";")) p++;
			if (p >= t.Count) throw new TSqlException(102, 15, "Incorrect syntax near the end of the batch.");
			string k = U(p);
			if (k == "IF" || k == "WHILE")
			{
				p++;
				var node = new Node { Loop = k == "WHILE", Cond = Read("IF") };
				node.Then = Statement();
				while (p < t.Count && t[p].Is(";")) p++;
				if (!node.Loop && U(p) == "ELSE") { p++; node.Else = Statement(); }
				return node;
			}
			if (k == "BEGIN" && U(p + 1) != "TRAN" && U(p + 1) != "TRANSACTION")
			{
				p++;
				var block = new List<Node>();
				while (p < t.Count && U(p) != "END")
				{
					if (t[p].Is(";")) { p++; continue; }
					block.Add(Statement());
				}
				p++;
				return new Node { Block = block };
			}
			if (k == "CREATE" || k == "ALTER")
			{
				int j = p + 1;
				if (U(j) == "OR") j += 2;
				if (U(j) == "PROC" || U(j) == "PROCEDURE" || U(j) == "FUNCTION")
				{
					int start = p;
					while (p < t.Count && U(p) != "GO") p++;
					return new Node { Tokens = t.GetRange(start, p - start) };
				}
			}
			int s = p;
			p++;
			return new Node { Tokens = Read(k, s) };
		}

		/// <summary>Tokens from p up to where the next statement starts.</summary>
		List<Tok> Read(string first, int start = -1)
		{
			if (start < 0) start = p;
			int depth = 0, cases = 0;
			bool values = false, select = false, set = false, main = false;
			while (p < t.Count)
			{
				var k = t[p];
				string u = k.U;
				if (k.Is(";") && depth == 0) break;
				if (k.Is("(")) depth++;
				else if (k.Is(")")) depth--;
				else if (u == "CASE") cases++;
				else if (u == "END" && cases > 0) cases--;
				else if (depth == 0 && cases == 0 && k.T == TT.Word && p > start && Starts(first, start, u, p, values, select, set, main)) break;
				if (depth == 0 && k.T == TT.Word)
				{
					if (u == "VALUES") values = true;
					if (u == "SELECT" && p > start) select = true;
					if (u == "SET" && p > start) set = true;
					if (p > start && (u == "SELECT" || u == "INSERT" || u == "UPDATE" || u == "DELETE")) main = true;
				}
				p++;
			}
			var list = t.GetRange(start, p - start);
			if (p < t.Count && t[p].Is(";")) p++;
			return list;
		}

		bool Starts(string first, int start, string u, int i, bool values, bool select, bool set, bool main)
		{
			string prev = i > 0 ? U(i - 1) : "";
			switch (u)
			{
				case "IF":
					return !(prev == "TABLE" || prev == "INDEX" || prev == "PROC" || prev == "PROCEDURE" || prev == "VIEW" || prev == "DATABASE"
						|| prev == "COLUMN" || prev == "CONSTRAINT" || prev == "FUNCTION" || prev == "TRIGGER");
				case "WHILE": case "ELSE": case "DECLARE": case "PRINT": case "RETURN": case "EXEC": case "EXECUTE":
				case "TRUNCATE": case "USE": case "COMMIT": case "ROLLBACK": case "GO": case "END": case "CREATE": case "MERGE": case "RAISERROR":
					return true;
				case "BEGIN": return true;
				case "DROP": case "ALTER": return first != "ALTER";
				case "INSERT": case "UPDATE": case "DELETE":
					if (prev == "ON" || prev == "FOR" || prev == ",") return false;
					return !(first == "WITH" && !main);
				case "SELECT":
					if (prev == "UNION" || prev == "ALL" || prev == "EXCEPT" || prev == "INTERSECT") return false;
					if (first == "INSERT" && !values && !select) return false;
					if (first == "WITH" && !main) return false;
					if (first == "CREATE" && U(start + 1) == "VIEW" && !select) return false;
					return true;
				case "SET":
					if (first == "UPDATE" && !set) return false;
					return prev != "DELETE" && prev != "UPDATE";
				case "WITH":
					return i + 2 < t.Count && t[i + 1].IsName && (t[i + 2].U == "AS" || t[i + 2].Is("("));
			}
			return false;
		}
	}
}
