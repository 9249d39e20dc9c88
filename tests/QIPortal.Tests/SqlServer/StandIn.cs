using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using Xunit;

namespace QIPortal.Tests.SqlServer
{
	/// <summary>
	/// The SQL Server stand-in (stubs/SqlServer) the tests talk to. .ci/run starts it; a plain `dotnet test` starts it
	/// through stubs/SqlServer/start.sh when nothing answers. Settings: QIPORTAL_SQL_HOST, QIPORTAL_SQL_PORT,
	/// QIPORTAL_SQL_USER, QIPORTAL_SQL_PASSWORD, QIPORTAL_SQL_DATABASE (the defaults of start.sh).
	/// </summary>
	public class StandIn
	{
		static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) is string v && v != "" ? v : fallback;

		public string ConnectionString { get; }

		public StandIn()
		{
			string host = Setting("QIPORTAL_SQL_HOST", "localhost"), port = Setting("QIPORTAL_SQL_PORT", "14330");
			ConnectionString = $"Server={host},{port};Encrypt=false;User ID={Setting("QIPORTAL_SQL_USER", "qiportal")};"
				+ $"Password={Setting("QIPORTAL_SQL_PASSWORD", "qiportal")};Database={Setting("QIPORTAL_SQL_DATABASE", "qiportal")}";
			if (Answers(host, int.Parse(port))) return;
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
