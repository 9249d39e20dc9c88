// Stand-in for Microsoft SQL Server: listens on 127.0.0.1 for TDS 7.4 (the protocol System.Data.SqlClient speaks)
// and hands every statement to MariaDB (TSql.cs rewrites the T-SQL the product sends). Every answer comes from the
// database. Settings (environment): QIPORTAL_SQL_PORT (14330), QIPORTAL_MARIADB_HOST (localhost), QIPORTAL_MARIADB_PORT (13306),
// QIPORTAL_SQL_DATABASE (qiportal, the database when the login names none).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MySqlConnector;

namespace QIPortal.Stubs.SqlServer
{
	static class Program
	{
		public static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) is string v && v != "" ? v : fallback;

		static void Main()
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			var listener = new TcpListener(IPAddress.Loopback, int.Parse(Setting("QIPORTAL_SQL_PORT", "14330")));
			listener.Start();
			Console.WriteLine("listening on 127.0.0.1," + ((IPEndPoint)listener.LocalEndpoint).Port);
			while (true)
			{
				var client = listener.AcceptTcpClient();
				new Thread(() => new TdsSession(client).Run()) { IsBackground = true }.Start();
			}
		}
	}

	/// <summary>A T-SQL error with the number and class SQL Server gives it.</summary>
	class TSqlException : Exception
	{
		public int Number, Class;
		public TSqlException(int number, int cls, string message) : base(message) { Number = number; Class = cls; }
	}

	/// <summary>One client connection: TDS packets in and out, one MariaDB connection behind it.</summary>
	partial class TdsSession
	{
		const byte Collation0 = 0x09, Collation1 = 0x04, Collation2 = 0xD0, Collation3 = 0x00, Collation4 = 0x34; // Latin1_General_CI_AS
		static readonly Encoding Cp1252 = Encoding.GetEncoding(1252);
		static long lastTransactionId;

		readonly TcpClient client;
		readonly NetworkStream stream;
		int packetSize = 4096;
		MySqlConnection db;
		long transactionId;
		volatile MySqlCommand running;
		volatile bool cancelled;

		public TdsSession(TcpClient client) { this.client = client; stream = client.GetStream(); }

		public void Run()
		{
			try
			{
				while (true)
				{
					byte[] msg = ReadMessage(out byte type, out byte status);
					if (msg == null) break;
					if ((status & 0x08) != 0 && db != null) ResetSession();
					switch (type)
					{
						case 0x12: Send(PreLoginReply()); break;
						case 0x10: if (!Login(msg)) return; break;
						case 0x01: case 0x03: case 0x0E: Execute(type, msg); break;
						case 0x06: { var ack = new TdsWriter(); ack.Done(0xFD, 0x20, 0, 0); Send(ack.ToArray()); break; }
						default: return;
					}
				}
			}
			catch (IOException) { }
			catch (SocketException) { }
			catch (Exception e) { Console.Error.WriteLine(e); }
			finally
			{
				db?.Dispose();
				client.Close();
			}
		}

		// ---- packets ----

		byte[] ReadMessage(out byte type, out byte status)
		{
			var body = new MemoryStream();
			type = 0; status = 0;
			byte[] header = new byte[8];
			do
			{
				if (!ReadFull(header, 8)) return null;
				type = header[0];
				status |= header[1];
				int len = (header[2] << 8 | header[3]) - 8;
				byte[] data = new byte[len];
				if (!ReadFull(data, len)) return null;
				body.Write(data, 0, len);
				if ((header[1] & 0x01) != 0) break;
			} while (true);
			return body.ToArray();
		}

		bool ReadFull(byte[] buffer, int count)
		{
			int read = 0;
			while (read < count)
			{
				int n = stream.Read(buffer, read, count - read);
				if (n <= 0) return false;
				read += n;
			}
			return true;
		}

		void Send(byte[] payload)
		{
			int max = packetSize - 8, offset = 0;
			var output = new MemoryStream();
			do
			{
				int len = Math.Min(max, payload.Length - offset);
				bool last = offset + len >= payload.Length;
				output.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((len + 8) >> 8), (byte)(len + 8), 0, 0, 1, 0 }, 0, 8);
				output.Write(payload, offset, len);
				offset += len;
			} while (offset < payload.Length);
			stream.Write(output.ToArray());
		}

		// ---- pre-login and login ----

		static byte[] PreLoginReply()
		{
			// VERSION, ENCRYPTION = not supported, INSTOPT, THREADID, MARS = off
			var options = new (byte, byte[])[] { (0, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[0]), (4, new byte[] { 0 }) };
			var head = new MemoryStream(); var data = new MemoryStream();
			int offset = options.Length * 5 + 1;
			foreach (var (token, value) in options)
			{
				head.WriteByte(token);
				head.WriteByte((byte)((offset + data.Length) >> 8)); head.WriteByte((byte)(offset + data.Length));
				head.WriteByte((byte)(value.Length >> 8)); head.WriteByte((byte)value.Length);
				data.Write(value);
			}
			head.WriteByte(0xFF);
			head.Write(data.ToArray());
			return head.ToArray();
		}

		bool Login(byte[] msg)
		{
			packetSize = BitConverter.ToInt32(msg, 8);
			if (packetSize < 512 || packetSize > 32767) packetSize = 4096;
			string Field(int index)
			{
				int off = BitConverter.ToUInt16(msg, 36 + index * 4), len = BitConverter.ToUInt16(msg, 38 + index * 4);
				return Encoding.Unicode.GetString(msg, off, len * 2);
			}
			string user = Field(1), database = Field(8);
			int pwOff = BitConverter.ToUInt16(msg, 44), pwLen = BitConverter.ToUInt16(msg, 46) * 2;
			byte[] pw = new byte[pwLen];
			for (int i = 0; i < pwLen; i++)
			{
				int b = msg[pwOff + i] ^ 0xA5;
				pw[i] = (byte)((b << 4 | b >> 4) & 0xFF);
			}
			if (database == "") database = Program.Setting("QIPORTAL_SQL_DATABASE", "qiportal");
			var w = new TdsWriter();
			try
			{
				var csb = new MySqlConnectionStringBuilder
				{
					Server = Program.Setting("QIPORTAL_MARIADB_HOST", "localhost"), Port = uint.Parse(Program.Setting("QIPORTAL_MARIADB_PORT", "13306")),
					// SQL Server's master database has no MariaDB counterpart: such a session starts in no database
					UserID = user, Password = Encoding.Unicode.GetString(pw), Database = database.Equals("master", StringComparison.OrdinalIgnoreCase) ? "" : database,
					AllowUserVariables = true, NoBackslashEscapes = true, GuidFormat = MySqlGuidFormat.Char36, Pooling = false, TreatTinyAsBoolean = true,
					ConvertZeroDateTime = true, CharacterSet = "utf8mb4", DefaultCommandTimeout = 0,
				};
				db = new MySqlConnection(csb.ConnectionString);
				db.Open();
				InitSession();
			}
			catch (MySqlException e)
			{
				var err = Translate(e);
				if (e.ErrorCode == MySqlErrorCode.AccessDenied) err = new TSqlException(18456, 14, "Login failed for user '" + user + "'.");
				w.Error(err);
				w.Done(0xFD, 0x02, 0, 0);
				Send(w.ToArray());
				return false;
			}
			w.EnvChange(1, database, "master");
			w.Byte(0xE3); w.UShort(8); w.Byte(7); w.Byte(5); w.Bytes(Collation0, Collation1, Collation2, Collation3, Collation4); w.Byte(0);
			w.EnvChange(2, "us_english", "");
			var ack = new TdsWriter();
			ack.Byte(1); ack.Bytes(0x74, 0, 0, 4); ack.BVarChar("Microsoft SQL Server"); ack.Bytes(15, 0, 0x07, 0xD0);
			w.Byte(0xAD); w.UShort(ack.Length); w.Bytes(ack.ToArray());
			w.EnvChange(4, packetSize.ToString(), "4096");
			w.Done(0xFD, 0, 0, 0);
			Send(w.ToArray());
			return true;
		}

		void InitSession()
		{
			using var cmd = new MySqlCommand("SET NAMES utf8mb4 COLLATE utf8mb4_uca1400_ai_ci, sql_mode = 'MSSQL,NO_BACKSLASH_ESCAPES,STRICT_TRANS_TABLES'", db);
			cmd.ExecuteNonQuery();
			nocount = false;
		}

		/// <summary>A pooled connection taken again: roll back, drop temp tables and variables (COM_RESET_CONNECTION).</summary>
		void ResetSession()
		{
			db.ResetConnectionAsync().GetAwaiter().GetResult();
			transactionId = 0;
			fmtonly = false;
			varTypes.Clear();
			InitSession();
		}

		// ---- requests ----

		void Execute(byte type, byte[] msg)
		{
			int headers = BitConverter.ToInt32(msg, 0);
			var reader = new TdsReader(msg, headers);
			var w = new TdsWriter();
			cancelled = false;
			var work = Task.Run(() =>
			{
				try
				{
					if (type == 0x01) RunBatch(Encoding.Unicode.GetString(msg, headers, msg.Length - headers), null, w, false);
					else if (type == 0x03) Rpc(reader, w);
					else TransactionRequest(reader, w);
					if (!cancelled) w.Done(0xFD, 0, 0, 0);
				}
				catch (TSqlException e) { w.Error(e); w.Done(0xFD, 0x02, 0, 0); }
				catch (MySqlException e) { ReportDbError(e, w); w.Done(0xFD, 0x02, 0, 0); }
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
					w.Error(new TSqlException(50000, 16, "The stand-in could not run this: " + e.Message));
					w.Done(0xFD, 0x02, 0, 0);
				}
			});
			// An ATTENTION packet may come while the statement runs: cancel it and acknowledge.
			while (!work.Wait(50))
			{
				if (cancelled || !client.Client.Poll(0, SelectMode.SelectRead)) continue;
				byte[] next = ReadMessage(out byte nextType, out _);
				if (next == null) { CancelRunning(); work.Wait(); throw new IOException("closed"); }
				if (nextType == 0x06) CancelRunning();
			}
			if (cancelled) { var ack = new TdsWriter(); ack.Done(0xFD, 0x20, 0, 0); Send(ack.ToArray()); }
			else Send(w.ToArray());
		}

		void CancelRunning()
		{
			cancelled = true;
			try { running?.Cancel(); } catch (Exception) { }
		}

		void ReportDbError(MySqlException e, TdsWriter w)
		{
			var err = Translate(e);
			w.Error(err);
			// A deadlock rolls the transaction back on the server; tell the client so.
			if (err.Number == 1205 && transactionId != 0) EndTransaction(w, 10);
		}

		static TSqlException Translate(MySqlException e)
		{
			switch ((int)e.ErrorCode)
			{
				case 1062:
					return e.Message.Contains("'PRIMARY'")
						? new TSqlException(2627, 14, "Violation of PRIMARY KEY constraint. Cannot insert duplicate key. " + e.Message)
						: new TSqlException(2601, 14, "Cannot insert duplicate key row with unique index. " + e.Message);
				case 1213: return new TSqlException(1205, 13, "Transaction was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction.");
				case 1205: return new TSqlException(1222, 16, "Lock request time out period exceeded.");
				case 1146: return new TSqlException(208, 16, "Invalid object name. " + e.Message);
				case 1054: return new TSqlException(207, 16, "Invalid column name. " + e.Message);
				case 1064: return new TSqlException(102, 15, "Incorrect syntax. " + e.Message);
				case 1048: case 1364: return new TSqlException(515, 16, "Cannot insert the value NULL into column. " + e.Message);
				case 1451: case 1452: return new TSqlException(547, 16, "The statement conflicted with a FOREIGN KEY constraint. " + e.Message);
				case 1050: return new TSqlException(2714, 16, "There is already an object with this name in the database. " + e.Message);
				case 1406: return new TSqlException(8152, 16, "String or binary data would be truncated. " + e.Message);
				case 1292: case 1366: return new TSqlException(245, 16, "Conversion failed. " + e.Message);
				case 1049: return new TSqlException(4060, 11, "Cannot open database requested by the login. " + e.Message);
				case 1317: return new TSqlException(3617, 25, "Query was cancelled.");
				default: return new TSqlException(50000, 16, e.Message);
			}
		}

		// ---- transactions ----

		void TransactionRequest(TdsReader r, TdsWriter w)
		{
			int request = r.UShort();
			switch (request)
			{
				case 5: BeginTransaction(w, r.Byte()); break;
				case 7: case 8:
					if (transactionId == 0) throw new TSqlException(3902, 16, "The COMMIT/ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
					Db(request == 7 ? "COMMIT" : "ROLLBACK");
					EndTransaction(w, request == 7 ? 9 : 10);
					break;
				case 9: throw new TSqlException(50000, 16, "Save points are not supported.");
				default: throw new TSqlException(50000, 16, "Transaction manager request " + request + " is not supported.");
			}
		}

		void BeginTransaction(TdsWriter w, int isolation)
		{
			string[] levels = { null, "READ UNCOMMITTED", "READ COMMITTED", "REPEATABLE READ", "SERIALIZABLE", "REPEATABLE READ" };
			if (isolation > 0 && isolation < levels.Length) Db("SET TRANSACTION ISOLATION LEVEL " + levels[isolation]);
			Db("START TRANSACTION");
			transactionId = Interlocked.Increment(ref lastTransactionId);
			w.Byte(0xE3); w.UShort(11); w.Byte(8); w.Byte(8); w.Long(transactionId); w.Byte(0);
		}

		void EndTransaction(TdsWriter w, int type)
		{
			w.Byte(0xE3); w.UShort(11); w.Byte(type); w.Byte(0); w.Byte(8); w.Long(transactionId);
			transactionId = 0;
		}

		void Db(string sql)
		{
			using var cmd = new MySqlCommand(sql, db);
			running = cmd;
			cmd.ExecuteNonQuery();
		}

		// ---- RPC: sp_executesql and procedures by name ----

		void Rpc(TdsReader r, TdsWriter w)
		{
			int nameLen = r.UShort();
			string name = null;
			int procId = 0;
			if (nameLen == 0xFFFF) procId = r.UShort();
			else name = r.Unicode(nameLen);
			r.UShort(); // option flags
			var args = new List<KeyValuePair<string, object>>();
			while (!r.End)
			{
				string pname = r.BVarChar();
				r.Byte(); // status flags
				args.Add(new KeyValuePair<string, object>(pname, r.TypedValue()));
			}
			if (procId == 10 || (name != null && name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)))
			{
				var vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
				for (int i = 2; i < args.Count; i++) vars[args[i].Key] = args[i].Value;
				RunBatch((string)args[0].Value, vars, w, true, args.Count > 1 ? args[1].Value as string : null);
				w.Byte(0x79); w.Int(0);
				w.Done(0xFE, 0, 0, 0);
			}
			else if (name != null)
			{
				int status = CallProcedure(name, args, w);
				w.Byte(0x79); w.Int(status);
				w.Done(0xFE, 0, 0, 0);
			}
			else throw new TSqlException(2812, 16, "Could not find stored procedure with id " + procId + ".");
		}
	}

	/// <summary>Reads the typed values of an RPC request.</summary>
	class TdsReader
	{
		static readonly Encoding Cp1252 = Encoding.GetEncoding(1252);
		readonly byte[] b;
		int p;
		public TdsReader(byte[] data, int offset) { b = data; p = offset; }
		public bool End => p >= b.Length;
		public byte Byte() => b[p++];
		public int UShort() { int v = BitConverter.ToUInt16(b, p); p += 2; return v; }
		public int Int() { int v = BitConverter.ToInt32(b, p); p += 4; return v; }
		public string Unicode(int chars) { string s = Encoding.Unicode.GetString(b, p, chars * 2); p += chars * 2; return s; }
		public string BVarChar() => Unicode(Byte());
		byte[] Take(int n) { var r = new byte[n]; Array.Copy(b, p, r, 0, n); p += n; return r; }

		public object TypedValue()
		{
			byte type = Byte();
			switch (type)
			{
				case 0x30: return Take(1)[0];
				case 0x32: return Take(1)[0] != 0;
				case 0x34: return (short)BitConverter.ToInt16(Take(2));
				case 0x38: return BitConverter.ToInt32(Take(4));
				case 0x7F: return BitConverter.ToInt64(Take(8));
				case 0x3B: return BitConverter.ToSingle(Take(4));
				case 0x3E: return BitConverter.ToDouble(Take(8));
				case 0x3D: return DateTimeValue(Take(8));
				case 0x3A: return DateTimeValue(Take(4));
				case 0x3C: case 0x7A: return MoneyValue(Take(type == 0x3C ? 8 : 4));
				case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F:
				{
					Byte();
					int len = Byte();
					if (len == 0) return DBNull.Value;
					byte[] v = Take(len);
					switch (type)
					{
						case 0x24: return new Guid(v);
						case 0x68: return v[0] != 0;
						case 0x6D: return len == 4 ? (object)BitConverter.ToSingle(v) : BitConverter.ToDouble(v);
						case 0x6E: return MoneyValue(v);
						case 0x6F: return DateTimeValue(v);
						default: return len == 1 ? v[0] : len == 2 ? BitConverter.ToInt16(v) : len == 4 ? BitConverter.ToInt32(v) : (object)BitConverter.ToInt64(v);
					}
				}
				case 0x6A: case 0x6C:
				{
					Byte(); Byte(); int scale = Byte();
					int len = Byte();
					if (len == 0) return DBNull.Value;
					byte[] v = Take(len);
					var mag = new System.Numerics.BigInteger(v.AsSpan(1), isUnsigned: true);
					decimal d = (decimal)mag;
					for (int i = 0; i < scale; i++) d /= 10;
					return v[0] == 1 ? d : -d;
				}
				case 0x28: { int len = Byte(); return len == 0 ? DBNull.Value : (object)Date(Take(3)); }
				case 0x29: case 0x2A:
				{
					int scale = Byte(), len = Byte();
					if (len == 0) return DBNull.Value;
					byte[] v = Take(len);
					int tlen = type == 0x29 ? len : len - 3;
					long units = 0;
					for (int i = tlen - 1; i >= 0; i--) units = units << 8 | v[i];
					for (int i = scale; i < 7; i++) units *= 10;
					var time = new TimeSpan(units);
					return type == 0x29 ? time : (object)(Date(v.AsSpan(tlen).ToArray()) + time);
				}
				case 0xA5: case 0xA7: case 0xAD: case 0xAF: case 0xE7: case 0xEF:
				{
					int max = UShort();
					bool chars = type == 0xA7 || type == 0xAF || type == 0xE7 || type == 0xEF;
					if (chars) Take(5);
					byte[] v;
					if (max == 0xFFFF) v = Plp();
					else { int len = UShort(); v = len == 0xFFFF ? null : Take(len); }
					if (v == null) return DBNull.Value;
					if (!chars) return v;
					return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(v) : Cp1252.GetString(v);
				}
				case 0x22: case 0x23: case 0x63:
				{
					Int();
					if (type != 0x22) Take(5);
					int len = Int();
					if (len == -1) return DBNull.Value;
					byte[] v = Take(len);
					return type == 0x22 ? v : type == 0x63 ? Encoding.Unicode.GetString(v) : (object)Cp1252.GetString(v);
				}
				default: throw new TSqlException(8016, 16, "Parameter type 0x" + type.ToString("X2") + " is not supported.");
			}
		}

		byte[] Plp()
		{
			ulong total = BitConverter.ToUInt64(b, p); p += 8;
			if (total == ulong.MaxValue) return null;
			var ms = new MemoryStream();
			while (true)
			{
				int chunk = Int();
				if (chunk == 0) break;
				ms.Write(b, p, chunk); p += chunk;
			}
			return ms.ToArray();
		}

		static DateTime Date(byte[] v) => new DateTime(1, 1, 1).AddDays(v[0] | v[1] << 8 | v[2] << 16);

		static object DateTimeValue(byte[] v)
		{
			var epoch = new DateTime(1900, 1, 1);
			if (v.Length == 4) return epoch.AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2));
			return epoch.AddDays(BitConverter.ToInt32(v, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) * 10 / 3.0));
		}

		static decimal MoneyValue(byte[] v)
		{
			long units = v.Length == 4 ? BitConverter.ToInt32(v) : (long)BitConverter.ToInt32(v, 0) << 32 | BitConverter.ToUInt32(v, 4);
			return units / 10000m;
		}
	}

	/// <summary>Builds TDS tokens.</summary>
	class TdsWriter
	{
		readonly MemoryStream ms = new MemoryStream();
		public int Length => (int)ms.Length;
		public byte[] ToArray() => ms.ToArray();
		public void Byte(int v) => ms.WriteByte((byte)v);
		public void Bytes(params byte[] v) => ms.Write(v, 0, v.Length);
		public void UShort(int v) { Byte(v); Byte(v >> 8); }
		public void Int(int v) => Bytes(BitConverter.GetBytes(v));
		public void Long(long v) => Bytes(BitConverter.GetBytes(v));
		public void BVarChar(string s) { Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
		public void UsVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

		public void EnvChange(int type, string newValue, string oldValue)
		{
			Byte(0xE3); UShort(3 + 2 * (newValue.Length + oldValue.Length)); Byte(type); BVarChar(newValue); BVarChar(oldValue);
		}

		public void Done(int token, int status, int curCmd, long count)
		{
			Byte(token); UShort(status); UShort(curCmd); Long(count);
		}

		public void Error(TSqlException e)
		{
			string msg = e.Message.Length > 2000 ? e.Message.Substring(0, 2000) : e.Message;
			var body = new TdsWriter();
			body.Int(e.Number); body.Byte(1); body.Byte(e.Class); body.UsVarChar(msg); body.BVarChar("QIPortal"); body.BVarChar(""); body.Int(1);
			Byte(0xAA); UShort(body.Length); Bytes(body.ToArray());
		}
	}
}
