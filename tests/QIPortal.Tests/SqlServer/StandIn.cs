using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using Xunit;

namespace QIPortal.Tests.SqlServer
{
	/// <summary>
	/// The SQL Server stand-in (stubs/SqlServer) the tests talk to. .ci/run starts it; a plain `dotnet test` starts it
	/// through stubs/SqlServer/start.sh when nothing answers. Settings: QIPORTAL_SQL_HOST, QIPORTAL_SQL_PORT,
	/// QIPORTAL_SQL_USER, QIPORTAL_SQL_PASSWORD (the defaults of start.sh) and QIPORTAL_SQL_DATABASE, whose "_tests" twin the
	/// tests write (made when missing), so that a later start.sh finds the site's database as the tests left it.
	/// </summary>
	public class StandIn
	{
		static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) is string v && v != "" ? v : fallback;

		public string ConnectionString { get; }

		public StandIn()
		{
			string host = Setting("QIPORTAL_SQL_HOST", "localhost"), port = Setting("QIPORTAL_SQL_PORT", "14330");
			string database = Setting("QIPORTAL_SQL_DATABASE", "qiportal");
			ConnectionString = $"Server={host},{port};Encrypt=false;User ID={Setting("QIPORTAL_SQL_USER", "qiportal")};"
				+ $"Password={Setting("QIPORTAL_SQL_PASSWORD", "qiportal")};Database={database}";
			if (!Answers(host, int.Parse(port))) Start();
			using (var connection = new SqlConnection(ConnectionString))
			using (var command = new SqlCommand($"CREATE DATABASE IF NOT EXISTS [{database}_tests]", connection))
			{
				connection.Open();
				command.ExecuteNonQuery();
			}
			ConnectionString += "_tests";
		}

		static void Start()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (dir != null && !File.Exists(Path.Combine(dir, "QIPortal.slnx"))) dir = Path.GetDirectoryName(dir);
			var start = Process.Start(new ProcessStartInfo("bash", Path.Combine(dir, "stubs", "SqlServer", "start.sh")) { UseShellExecute = false });
			start.WaitForExit();
		}

		static bool Answers(string host, int port)
		{
			try { using (var client = new TcpClient(host, port)) return true; }
			catch (SocketException) { return false; }
		}
	}

	[CollectionDefinition("SqlServer")]
	public class StandInCollection : ICollectionFixture<StandIn> { }
}
