// Stand-in for Microsoft SQL Server, part 3: runs the statements of a batch or procedure on MariaDB and sends the
// results back as TDS tokens (column metadata, rows, DONE counts). T-SQL procedures are kept in the table
// tsql_procedures and run here statement by statement, like batches.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text;
using MySqlConnector;

namespace QIPortal.Stubs.SqlServer
{
	partial class TdsSession
	{
		bool nocount, fmtonly, returned;
		/// <summary>Declared T-SQL types of variables and parameters, for the type of a selected variable.</summary>
		readonly Dictionary<string, string> varTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		long rowCount;
		int returnStatus;

		void RunBatch(string sql, Dictionary<string, object> vars, TdsWriter w, bool inProc, string declarations = null)
		{
			if (vars != null && vars.Count > 0) SetVariables(vars);
			if (declarations != null) Declare(TSql.Tokenize(declarations));
			var nodes = new TSqlParser(TSql.Tokenize(sql)).ParseAll();
			returned = false;
			RunNodes(nodes, w, inProc);
		}

		/// <summary>Parameters become session variables of the same name, so every statement and condition sees them.</summary>
		void SetVariables(Dictionary<string, object> vars)
		{
			using var cmd = new MySqlCommand { Connection = db };
			var sets = new List<string>();
			int n = 0;
			foreach (var v in vars)
			{
				string name = v.Key.StartsWith("@") ? v.Key : "@" + v.Key;
				sets.Add(name + " = @__p" + n);
				cmd.Parameters.AddWithValue("@__p" + n++, v.Value ?? DBNull.Value);
			}
			cmd.CommandText = "SET " + string.Join(", ", sets);
			running = cmd;
			cmd.ExecuteNonQuery();
		}

		/// <summary>Notes the types of "@a int, @b nvarchar(10) = ..." declarations.</summary>
		void Declare(List<Tok> declarations)
		{
			foreach (var d in TSql.SplitCommas(declarations))
				if (d.Count > 1 && d[0].T == TT.Var) varTypes[d[0].S] = d[1].U == "AS" && d.Count > 2 ? d[2].Name : d[1].Name;
		}

		void RunNodes(List<Node> nodes, TdsWriter w, bool inProc)
		{
			foreach (var node in nodes)
			{
				if (cancelled || returned) return;
				Run(node, w, inProc);
			}
		}

		void Run(Node node, TdsWriter w, bool inProc)
		{
			if (node.Block != null) RunNodes(node.Block, w, inProc);
			else if (node.Cond != null)
			{
				if (node.Loop) { while (!cancelled && !returned && Condition(node.Cond)) Run(node.Then, w, inProc); }
				else if (Condition(node.Cond)) Run(node.Then, w, inProc);
				else if (node.Else != null) Run(node.Else, w, inProc);
			}
			else Statement(node.Tokens, w, inProc);
		}

		bool Condition(List<Tok> cond)
		{
			string sql = TSql.Rewrite(cond, rowCount, out _);
			return Convert.ToInt64(Scalar("SELECT CASE WHEN " + sql + " THEN 1 ELSE 0 END")) == 1;
		}

		object Scalar(string sql)
		{
			using var cmd = new MySqlCommand(sql, db);
			running = cmd;
			return cmd.ExecuteScalar();
		}

		void Statement(List<Tok> t, TdsWriter w, bool inProc)
		{
			if (t.Count == 0) return;
			string k = t[0].U, k2 = t.Count > 1 ? t[1].U : "";
			switch (k)
			{
				case "SET":
					if (t.Count > 1 && t[1].T == TT.Word)
					{
						string on = t.Count > 2 ? t[2].U : "";
						if (k2 == "NOCOUNT") nocount = on == "ON";
						else if (k2 == "FMTONLY") fmtonly = on == "ON";
						else if (k2 == "DATEFORMAT" && on != "YMD") throw new TSqlException(50000, 16, "The stand-in reads dates as ymd only.");
						else if (k2 == "TRANSACTION") Db(TSql.Emit(t).Replace("SNAPSHOT", "REPEATABLE READ", StringComparison.OrdinalIgnoreCase));
						// other SET options (ANSI_*, QUOTED_IDENTIFIER, NO_BROWSETABLE, IDENTITY_INSERT, ...) do not apply to MariaDB
						return;
					}
					Db(TSql.Rewrite(t, rowCount, out _));
					rowCount = 1;
					return;
				case "DECLARE":
					Declare(t.GetRange(1, t.Count - 1));
					foreach (var d in TSql.SplitCommas(t.GetRange(1, t.Count - 1)))
					{
						if (d.Count == 0 || d[0].T != TT.Var) continue;
						if (d.Count > 1 && d[1].U == "TABLE") throw new TSqlException(50000, 16, "Table variables are not supported by the stand-in.");
						int eq = d.FindIndex(x => x.Is("="));
						Db("SET " + d[0].S + " = " + (eq > 0 ? TSql.Rewrite(d.GetRange(eq + 1, d.Count - eq - 1), rowCount, out _) : "NULL"));
					}
					return;
				case "BEGIN":
					if (transactionId == 0) BeginTransaction(w, 0);
					rowCount = 0;
					return;
				case "COMMIT": case "ROLLBACK":
					if (transactionId == 0) throw new TSqlException(3902, 16, "The COMMIT/ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
					Db(k);
					EndTransaction(w, (byte)(k == "COMMIT" ? 9 : 10));
					rowCount = 0;
					return;
				case "PRINT": case "GO": return;
				case "RAISERROR":
				{
					var a = TSql.SplitCommas(t[1].Is("(") ? t.GetRange(2, TSql.Close(t, 1) - 2) : t.GetRange(1, t.Count - 1));
					string text = Convert.ToString(Scalar("SELECT " + TSql.Rewrite(a[0], rowCount, out _)), CultureInfo.InvariantCulture);
					int severity = a.Count > 1 ? Convert.ToInt32(Scalar("SELECT " + TSql.Rewrite(a[1], rowCount, out _))) : 16;
					throw new TSqlException(50000, severity, text);
				}
				case "RETURN":
					if (t.Count > 1) returnStatus = Convert.ToInt32(Scalar("SELECT " + TSql.Rewrite(t.GetRange(1, t.Count - 1), rowCount, out _)));
					returned = true;
					return;
				case "USE":
					Db("USE " + t[1].S);
					w.EnvChange(1, t[1].Name, db.Database);
					return;
				case "EXEC": case "EXECUTE":
					Exec(t, w);
					return;
				case "CREATE": case "ALTER": case "DROP":
				{
					int j = 1;
					if (t[j].U == "OR") j += 2;
					if (t[j].U == "PROC" || t[j].U == "PROCEDURE") { Procedure(t, j); return; }
					if (t[j].U == "FUNCTION" && k != "DROP")
					{
						if (k == "ALTER" || j > 1) Db(TSql.Rewrite(TSql.Tokenize("DROP FUNCTION IF EXISTS " + TSql.Emit(t.GetRange(j + 1, 1 + (j + 2 < t.Count && t[j + 2].Is(".") ? 2 : 0)))), rowCount, out _));
						Db(TSqlFunction.Translate(t, j, rowCount));
						return;
					}
					break;
				}
			}
			if (fmtonly && k != "SELECT") return;
			string[] hints = k == "SELECT" ? TSql.SelectTypes(t, varTypes) : null;
			string sql = TSql.Rewrite(t, rowCount, out bool assign);
			if (sql == null) return;
			using var cmd = new MySqlCommand(sql, db);
			running = cmd;
			using var r = cmd.ExecuteReader();
			bool rows = false;
			do
			{
				if (r.FieldCount == 0) continue;
				rows = true;
				rowCount = Result(r, assign ? null : w, hints);
				hints = null;
				if (!assign) w.Done(inProc ? 0xFF : 0xFD, nocount ? 0x01 : 0x11, 0xC1, rowCount);
			} while (r.NextResult());
			if (!rows)
			{
				rowCount = Math.Max(r.RecordsAffected, 0);
				bool dml = k == "INSERT" || k == "UPDATE" || k == "DELETE" || k == "MERGE" || k == "WITH" || (k == "SELECT" && sql.StartsWith("CREATE"));
				if (dml) w.Done(inProc ? 0xFF : 0xFD, nocount ? 0x01 : 0x11, k == "INSERT" ? 0xC3 : k == "DELETE" ? 0xC4 : 0xC5, rowCount);
			}
		}

		// ---- procedures ----

		void Procedure(List<Tok> t, int at)
		{
			string verb = t[0].U;
			int nameAt = at + 1;
			if (verb == "DROP" && t[nameAt].U == "IF") nameAt += 2;
			int end = nameAt;
			while (end + 2 < t.Count && t[end + 1].Is(".")) end += 2;
			string name = t[end].Name;
			Db("CREATE TABLE IF NOT EXISTS tsql_procedures (name VARCHAR(128) PRIMARY KEY, params LONGTEXT NOT NULL, body LONGTEXT NOT NULL)");
			using var cmd = new MySqlCommand { Connection = db };
			cmd.Parameters.AddWithValue("@name", name);
			if (verb == "DROP")
			{
				cmd.CommandText = "DELETE FROM tsql_procedures WHERE name = @name";
				if (cmd.ExecuteNonQuery() == 0 && nameAt == at + 1) throw new TSqlException(3701, 11, "Cannot drop the procedure '" + name + "', because it does not exist.");
				return;
			}
			int asAt = t.FindIndex(end + 1, x => x.U == "AS");
			var ps = t.GetRange(end + 1, asAt - end - 1);
			if (ps.Count > 0 && ps[0].Is("(")) ps = ps.GetRange(1, ps.Count - 2);
			int with = ps.FindIndex(x => x.U == "WITH");
			if (with >= 0) ps = ps.GetRange(0, with);
			cmd.Parameters.AddWithValue("@params", TSql.Emit(ps));
			cmd.Parameters.AddWithValue("@body", TSql.Emit(t.GetRange(asAt + 1, t.Count - asAt - 1)));
			cmd.CommandText = (verb == "CREATE" && t[1].U != "OR" ? "INSERT" : "REPLACE") + " INTO tsql_procedures (name, params, body) VALUES (@name, @params, @body)";
			running = cmd;
			try { cmd.ExecuteNonQuery(); }
			catch (MySqlException e) when (e.ErrorCode == MySqlErrorCode.DuplicateKeyEntry)
			{
				throw new TSqlException(2714, 16, "There is already an object named '" + name + "' in the database.");
			}
		}

		/// <summary>EXEC [@r =] proc args: the arguments are computed by MariaDB, then the procedure runs.</summary>
		void Exec(List<Tok> t, TdsWriter w)
		{
			int i = 1;
			string target = null;
			if (t[i].T == TT.Var && t[i + 1].Is("=")) { target = t[i].S; i += 2; }
			int end = i;
			while (end + 2 < t.Count && t[end + 1].Is(".")) end += 2;
			string name = t[end].Name;
			var args = new List<KeyValuePair<string, object>>();
			if (end + 1 < t.Count)
				foreach (var a in TSql.SplitCommas(t.GetRange(end + 1, t.Count - end - 1)))
				{
					if (a.Count == 0) continue;
					string pname = "";
					var expr = a;
					if (a[0].T == TT.Var && a.Count > 2 && a[1].Is("=")) { pname = a[0].S; expr = a.GetRange(2, a.Count - 2); }
					if (expr.Count > 0 && (expr[^1].U == "OUTPUT" || expr[^1].U == "OUT")) expr = expr.GetRange(0, expr.Count - 1);
					args.Add(new KeyValuePair<string, object>(pname, Scalar("SELECT " + TSql.Rewrite(expr, rowCount, out _))));
				}
			int status = CallProcedure(name, args, w);
			if (target != null) Db("SET " + target + " = " + status.ToString(CultureInfo.InvariantCulture));
		}

		int CallProcedure(string name, List<KeyValuePair<string, object>> args, TdsWriter w)
		{
			name = name.Split('.').Last().Trim('[', ']');
			string ps, body;
			using (var cmd = new MySqlCommand("SELECT params, body FROM tsql_procedures WHERE name = @name", db))
			{
				cmd.Parameters.AddWithValue("@name", name);
				running = cmd;
				try
				{
					using var r = cmd.ExecuteReader();
					if (!r.Read()) throw new TSqlException(2812, 16, "Could not find stored procedure '" + name + "'.");
					ps = r.GetString(0); body = r.GetString(1);
				}
				catch (MySqlException e) when (e.ErrorCode == MySqlErrorCode.NoSuchTable)
				{
					throw new TSqlException(2812, 16, "Could not find stored procedure '" + name + "'.");
				}
			}
			var decls = TSql.SplitCommas(TSql.Tokenize(ps)).Where(d => d.Count > 0).ToList();
			var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < decls.Count; i++)
			{
				var d = decls[i];
				var given = args.FirstOrDefault(a => a.Key.Equals(d[0].S, StringComparison.OrdinalIgnoreCase));
				if (given.Key == null && i < args.Count && args[i].Key == "") given = args[i];
				if (given.Key != null) { values[d[0].S] = given.Value; continue; }
				int eq = d.FindIndex(x => x.Is("="));
				if (eq < 0) throw new TSqlException(201, 16, "Procedure or function '" + name + "' expects parameter '" + d[0].S + "', which was not supplied.");
				var def = d.GetRange(eq + 1, d.Count - eq - 1).Where(x => x.U != "OUTPUT" && x.U != "OUT").ToList();
				values[d[0].S] = Scalar("SELECT " + TSql.Rewrite(def, rowCount, out _));
			}
			bool savedNocount = nocount;
			returnStatus = 0;
			RunBatch(body, values, w, true, ps);
			nocount = savedNocount;
			returned = false;
			return returnStatus;
		}

		// ---- result sets ----

		enum Kind { Bit, TinyInt, SmallInt, Int, BigInt, Decimal, Float, Real, DateTime, NVarChar, NVarCharMax, VarBinary, VarBinaryMax, Guid }

		/// <summary>Sends one result set (or only reads it when w is null); returns the number of rows.</summary>
		long Result(MySqlDataReader r, TdsWriter w, string[] hints)
		{
			var schema = r.GetColumnSchema();
			var rows = new List<object[]>();
			while (r.Read())
			{
				var row = new object[r.FieldCount];
				for (int i = 0; i < row.Length; i++)
				{
					try { row[i] = r.GetValue(i); }
					catch (InvalidCastException) { row[i] = DBNull.Value; }
				}
				rows.Add(row);
			}
			if (w == null) return rows.Count;
			if (fmtonly) rows.Clear();
			int n = schema.Count;
			var kinds = new Kind[n];
			var size = new int[n];
			var prec = new byte[n];
			var scale = new byte[n];
			for (int c = 0; c < n; c++)
			{
				var col = schema[c];
				var type = col.DataType;
				bool computed = string.IsNullOrEmpty(col.BaseColumnName);
				Kind k;
				string hint = hints != null && c < hints.Length ? hints[c] : null;
				if (hint == "int") k = Kind.Int;
				else if (hint == "bigint") k = Kind.BigInt;
				else if (hint == "smallint") k = Kind.SmallInt;
				else if (hint == "tinyint") k = Kind.TinyInt;
				else if (hint == "bit") k = Kind.Bit;
				else if (type == typeof(bool)) k = Kind.Bit;
				else if (type == typeof(byte)) k = Kind.TinyInt;
				else if (type == typeof(sbyte) || type == typeof(short)) k = Kind.SmallInt;
				else if (type == typeof(ushort) || type == typeof(int)) k = Kind.Int;
				else if (type == typeof(ulong) && col.ColumnSize == 1) k = Kind.Bit;
				else if (type == typeof(uint) || type == typeof(long) || type == typeof(ulong))
					// a computed integer (COUNT, CAST AS int, a literal) is int in T-SQL when its values fit
					k = computed && rows.All(x => x[c] is DBNull || (Convert.ToDecimal(x[c]) >= int.MinValue && Convert.ToDecimal(x[c]) <= int.MaxValue)) ? Kind.Int : Kind.BigInt;
				else if (type == typeof(decimal))
				{
					k = Kind.Decimal;
					scale[c] = (byte)Math.Min(col.NumericScale ?? 0, 38);
					prec[c] = (byte)Math.Clamp(col.NumericPrecision ?? 38, Math.Max((int)scale[c], 1), 38);
				}
				else if (type == typeof(double)) k = Kind.Float;
				else if (type == typeof(float)) k = Kind.Real;
				else if (type == typeof(DateTime) || type == typeof(DateOnly)) k = Kind.DateTime;
				else if (type == typeof(Guid)) k = Kind.Guid;
				else if (type == typeof(byte[])) { int s = col.ColumnSize ?? -1; k = s > 0 && s <= 8000 ? Kind.VarBinary : Kind.VarBinaryMax; size[c] = s; }
				else { int s = col.ColumnSize ?? -1; k = s > 0 && s <= 4000 ? Kind.NVarChar : Kind.NVarCharMax; size[c] = s; }
				kinds[c] = k;
			}
			w.Byte(0x81); w.UShort(n);
			for (int c = 0; c < n; c++)
			{
				w.Int(0);
				w.UShort(0x09); // nullable, updatable unknown
				switch (kinds[c])
				{
					case Kind.Bit: w.Byte(0x68); w.Byte(1); break;
					case Kind.TinyInt: w.Byte(0x26); w.Byte(1); break;
					case Kind.SmallInt: w.Byte(0x26); w.Byte(2); break;
					case Kind.Int: w.Byte(0x26); w.Byte(4); break;
					case Kind.BigInt: w.Byte(0x26); w.Byte(8); break;
					case Kind.Decimal: w.Byte(0x6A); w.Byte(17); w.Byte(prec[c]); w.Byte(scale[c]); break;
					case Kind.Float: w.Byte(0x6D); w.Byte(8); break;
					case Kind.Real: w.Byte(0x6D); w.Byte(4); break;
					case Kind.DateTime: w.Byte(0x6F); w.Byte(8); break;
					case Kind.Guid: w.Byte(0x24); w.Byte(16); break;
					case Kind.NVarChar: w.Byte(0xE7); w.UShort(size[c] * 2); w.Bytes(Collation0, Collation1, Collation2, Collation3, Collation4); break;
					case Kind.NVarCharMax: w.Byte(0xE7); w.UShort(0xFFFF); w.Bytes(Collation0, Collation1, Collation2, Collation3, Collation4); break;
					case Kind.VarBinary: w.Byte(0xA5); w.UShort(size[c]); break;
					case Kind.VarBinaryMax: w.Byte(0xA5); w.UShort(0xFFFF); break;
				}
				// a column keeps the case of its definition, as in SQL Server, unless the query renames it
				string name = schema[c].ColumnName ?? "", baseName = schema[c].BaseColumnName;
				w.BVarChar(!string.IsNullOrEmpty(baseName) && name.Equals(baseName, StringComparison.OrdinalIgnoreCase) ? baseName : name);
			}
			foreach (var row in rows)
			{
				w.Byte(0xD1);
				for (int c = 0; c < n; c++) Value(w, kinds[c], scale[c], row[c]);
			}
			return rows.Count;
		}

		static void Value(TdsWriter w, Kind k, byte scale, object v)
		{
			bool isNull = v == null || v is DBNull;
			switch (k)
			{
				case Kind.NVarChar: case Kind.NVarCharMax:
				{
					if (isNull) { if (k == Kind.NVarChar) w.UShort(0xFFFF); else w.Long(-1); return; }
					string s = v is DateTime dt ? dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);
					byte[] b = Encoding.Unicode.GetBytes(s);
					if (k == Kind.NVarChar) { w.UShort(b.Length); w.Bytes(b); }
					else Plp(w, b);
					return;
				}
				case Kind.VarBinary: case Kind.VarBinaryMax:
				{
					if (isNull) { if (k == Kind.VarBinary) w.UShort(0xFFFF); else w.Long(-1); return; }
					byte[] b = v as byte[] ?? Encoding.UTF8.GetBytes(v.ToString());
					if (k == Kind.VarBinary) { w.UShort(b.Length); w.Bytes(b); }
					else Plp(w, b);
					return;
				}
			}
			if (isNull) { w.Byte(0); return; }
			switch (k)
			{
				case Kind.Bit: w.Byte(1); w.Byte(Convert.ToBoolean(v) ? 1 : 0); break;
				case Kind.TinyInt: w.Byte(1); w.Byte(Convert.ToByte(v)); break;
				case Kind.SmallInt: w.Byte(2); w.Bytes(BitConverter.GetBytes(Convert.ToInt16(v))); break;
				case Kind.Int: w.Byte(4); w.Int(Convert.ToInt32(v)); break;
				case Kind.BigInt: w.Byte(8); w.Long(Convert.ToInt64(v)); break;
				case Kind.Float: w.Byte(8); w.Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); break;
				case Kind.Real: w.Byte(4); w.Bytes(BitConverter.GetBytes(Convert.ToSingle(v))); break;
				case Kind.Guid: w.Byte(16); w.Bytes((v is Guid g ? g : Guid.Parse(v.ToString())).ToByteArray()); break;
				case Kind.DateTime:
				{
					var d = v is DateOnly only ? only.ToDateTime(TimeOnly.MinValue) : (DateTime)v;
					var epoch = new DateTime(1900, 1, 1);
					int days = (int)(d.Date - epoch).TotalDays;
					long ticks = (long)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
					if (ticks >= 25920000) { days++; ticks -= 25920000; }
					w.Byte(8); w.Int(days); w.Int((int)ticks);
					break;
				}
				case Kind.Decimal:
				{
					decimal m = Math.Round(Convert.ToDecimal(v), Math.Min((int)scale, 28));
					var units = new BigInteger(Math.Abs(m));
					decimal frac = Math.Abs(m) - Math.Truncate(Math.Abs(m));
					units = units * BigInteger.Pow(10, scale) + new BigInteger(frac * (decimal)Math.Pow(10, Math.Min((int)scale, 28)));
					byte[] mag = units.ToByteArray(isUnsigned: true);
					w.Byte(17); w.Byte(m < 0 ? 0 : 1);
					var full = new byte[16];
					Array.Copy(mag, full, Math.Min(mag.Length, 16));
					w.Bytes(full);
					break;
				}
			}
		}

		static void Plp(TdsWriter w, byte[] b)
		{
			w.Long(b.Length);
			if (b.Length > 0) { w.Int(b.Length); w.Bytes(b); }
			w.Int(0);
		}
	}
}
