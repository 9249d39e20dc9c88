using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MimeKit;

namespace QIPortal.Tests.Portal
{
	/// <summary>
	/// The mail sink of stubs/SmtpSink (Debian's python3-aiosmtpd keeping each mail in a maildir) on a free port of
	/// 127.0.0.1, with its own maildir; <see cref="Mails"/> reads what it received.
	/// </summary>
	public sealed class SmtpSink : IDisposable
	{
		readonly Process _process;
		readonly string _dir = Path.Combine(Path.GetTempPath(), "smtpsink-" + Guid.NewGuid().ToString("N"));

		public int Port { get; }

		/// <summary>The settings (CommSettings) the portal's mail controller reads, pointing at the sink.</summary>
		public string CommSettings => $"<CommSettings><Settings Type=\"0\" ServerAddress=\"127.0.0.1\" ServerPort=\"{Port}\" SenderAddress=\"portal@shop.example\" SenderName=\"Shop\" /></CommSettings>";

		public SmtpSink()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			foreach (string sub in new[] { "tmp", "new", "cur" }) Directory.CreateDirectory(Path.Combine(_dir, sub));
			string python = Process.Start(new ProcessStartInfo("python3", "-c \"import aiosmtpd\"") { UseShellExecute = false, RedirectStandardError = true }) is Process p
				&& p.WaitForExit(10000) && p.ExitCode == 0 ? "python3" : "/usr/bin/python3";
			_process = Process.Start(new ProcessStartInfo(python, $"-m aiosmtpd -n -l 127.0.0.1:{Port} -c aiosmtpd.handlers.Mailbox \"{_dir}\"")
				{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
			for (int i = 0; i < 100; i++)
			{
				try { using (new TcpClient("127.0.0.1", Port)) return; }
				catch (SocketException) { Thread.Sleep(100); }
			}
			throw new InvalidOperationException("The SMTP sink did not start: " + _process.StandardError.ReadToEnd());
		}

		/// <summary>The mails received, waiting up to 5 s for at least <paramref name="atLeast"/> of them.</summary>
		public IList<MimeMessage> Mails(int atLeast = 1)
		{
			string[] files = new string[0];
			for (int i = 0; i < 50 && (files = Directory.GetFiles(Path.Combine(_dir, "new"))).Length < atLeast; i++) Thread.Sleep(100);
			return files.OrderBy(File.GetLastWriteTimeUtc).Select(f => MimeMessage.Load(f)).ToList();
		}

		public void Dispose()
		{
			try { _process.Kill(); _process.WaitForExit(5000); } catch (InvalidOperationException) { }
			try { Directory.Delete(_dir, true); } catch (IOException) { }
		}
	}
}
