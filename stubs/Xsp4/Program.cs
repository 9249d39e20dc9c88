// Stand-in for xsp4, the Mono web server of Debian's mono-xsp4: that package does not start on Mono 6.8 (its
// Mono.Security lacks the TLS types xsp4.exe refers to). This one serves an ASP.NET application folder the way
// xsp4 does: an HTTP listener on the given address and port, every request handed to System.Web's HttpRuntime in
// the application's own domain (a new domain after the application restarts, e.g. when web.config changes).
// Usage: mono QIPortal.Xsp4.exe --root <site folder> [--address 127.0.0.1] [--port 8080]
// The assembly must also be in <site folder>/bin, where ASP.NET loads the host class from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace QIPortal.Stubs.Xsp4
{
	static class Program
	{
		static readonly object hostLock = new object();
		static Host host;
		static string root;

		static int Main(string[] args)
		{
			string address = "127.0.0.1", port = "8080";
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--root": root = Path.GetFullPath(args[i + 1]); break;
					case "--address": address = args[i + 1]; break;
					case "--port": port = args[i + 1]; break;
				}
			}
			if (root == null || !Directory.Exists(root))
			{
				Console.Error.WriteLine("usage: QIPortal.Xsp4.exe --root <site folder> [--address 127.0.0.1] [--port 8080]");
				return 2;
			}
			var listener = new HttpListener();
			listener.Prefixes.Add("http://" + address + ":" + port + "/");
			listener.Start();
			Console.WriteLine("Listening on http://" + address + ":" + port + "/, root " + root);
			while (listener.IsListening)
			{
				HttpListenerContext ctx = listener.GetContext();
				ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
			}
			return 0;
		}

		static readonly string[] defaultDocuments = { "Default.aspx", "default.aspx", "index.aspx", "index.html", "index.htm", "default.htm" };

		/// <summary>A folder's URL serves its default document, as xsp4 does.</summary>
		static string WithDefaultDocument(string rawUrl)
		{
			int q = rawUrl.IndexOf('?');
			string path = q < 0 ? rawUrl : rawUrl.Substring(0, q), query = q < 0 ? "" : rawUrl.Substring(q);
			string dir = Path.Combine(root, HttpUtility.UrlDecode(path).TrimStart('/'));
			if (!Directory.Exists(dir)) return rawUrl;
			string doc = defaultDocuments.FirstOrDefault(d => File.Exists(Path.Combine(dir, d)));
			return doc == null ? rawUrl : path.TrimEnd('/') + "/" + doc + query;
		}

		static Host GetHost(bool renew)
		{
			lock (hostLock)
			{
				if (host == null || renew)
					host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", root);
				return host;
			}
		}

		static void Serve(HttpListenerContext ctx)
		{
			HttpListenerRequest req = ctx.Request;
			HttpListenerResponse res = ctx.Response;
			try
			{
				byte[] body;
				using (var ms = new MemoryStream())
				{
					req.InputStream.CopyTo(ms);
					body = ms.ToArray();
				}
				string[] headers = req.Headers.AllKeys.Select(k => k + ": " + req.Headers[k]).ToArray();
				string remote = req.RemoteEndPoint.Address.ToString();
				string url = WithDefaultDocument(req.RawUrl);
				string[] outHeaders;
				byte[] outBody;
				int status;
				string statusText;
				Host h = GetHost(false);
				try
				{
					outHeaders = h.Process(req.HttpMethod, url, headers, body, remote, out outBody, out status, out statusText);
				}
				catch (AppDomainUnloadedException)
				{
					outHeaders = GetHost(true).Process(req.HttpMethod, url, headers, body, remote, out outBody, out status, out statusText);
				}
				res.StatusCode = status;
				if (!string.IsNullOrEmpty(statusText)) res.StatusDescription = statusText;
				foreach (string line in outHeaders)
				{
					int colon = line.IndexOf(':');
					string name = line.Substring(0, colon), value = line.Substring(colon + 1).Trim();
					if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
					if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) res.ContentType = value;
					else if (name.Equals("Location", StringComparison.OrdinalIgnoreCase)) res.RedirectLocation = value;
					else if (name.Equals("Connection", StringComparison.OrdinalIgnoreCase) || name.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase)) continue;
					else res.Headers.Add(name, value);
				}
				res.ContentLength64 = outBody.Length;
				if (req.HttpMethod != "HEAD") res.OutputStream.Write(outBody, 0, outBody.Length);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(req.HttpMethod + " " + req.RawUrl + ": " + ex);
				try { res.StatusCode = 500; } catch (Exception) { }
			}
			finally
			{
				try { res.Close(); } catch (Exception) { }
			}
		}
	}

	/// <summary>Lives in the application's domain and runs one request at a time per call.</summary>
	public class Host : MarshalByRefObject
	{
		public override object InitializeLifetimeService() => null;

		public string[] Process(string method, string rawUrl, string[] headers, byte[] body, string remoteAddress,
			out byte[] responseBody, out int status, out string statusText)
		{
			var wr = new WorkerRequest(method, rawUrl, headers, body, remoteAddress);
			HttpRuntime.ProcessRequest(wr);
			wr.Done.WaitOne();
			responseBody = wr.Output.ToArray();
			status = wr.Status;
			statusText = wr.StatusText;
			return wr.ResponseHeaders.ToArray();
		}
	}

	class WorkerRequest : SimpleWorkerRequest
	{
		readonly string method, path, query, remote;
		readonly byte[] body;
		readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public readonly ManualResetEvent Done = new ManualResetEvent(false);
		public readonly MemoryStream Output = new MemoryStream();
		public readonly List<string> ResponseHeaders = new List<string>();
		public int Status = 200;
		public string StatusText;

		public WorkerRequest(string method, string rawUrl, string[] headerLines, byte[] body, string remote)
			: base(Page(rawUrl), Query(rawUrl), TextWriter.Null)
		{
			this.method = method;
			path = rawUrl.Split('?')[0];
			query = Query(rawUrl);
			this.body = body ?? new byte[0];
			this.remote = remote;
			foreach (string h in headerLines)
				headers[h.Substring(0, h.IndexOf(':'))] = h.Substring(h.IndexOf(':') + 1).Trim();
		}

		static string Page(string rawUrl) => HttpUtility.UrlDecode(rawUrl.Split('?')[0].TrimStart('/'));
		static string Query(string rawUrl) => rawUrl.Contains("?") ? rawUrl.Substring(rawUrl.IndexOf('?') + 1) : "";

		public override string GetHttpVerbName() => method;
		public override string GetUriPath() => HttpUtility.UrlDecode(path);
		// The whole path is the file path (SimpleWorkerRequest would take all after its first segment as path info).
		public override string GetFilePath() => GetUriPath();
		public override string GetPathInfo() => "";
		public override string GetFilePathTranslated() =>
			Path.Combine(HttpRuntime.AppDomainAppPath, GetUriPath().TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
		public override string GetQueryString() => query;
		public override string GetRawUrl() => query.Length > 0 ? path + "?" + query : path;
		public override string GetRemoteAddress() => remote;
		public override string GetLocalAddress() => "127.0.0.1";
		public override string GetServerName() => headers.TryGetValue("Host", out string h) ? h.Split(':')[0] : "127.0.0.1";
		public override byte[] GetPreloadedEntityBody() => body;
		public override bool IsEntireEntityBodyIsPreloaded() => true;
		public override int ReadEntityBody(byte[] buffer, int size) => 0;
		public override string GetKnownRequestHeader(int index) => headers.TryGetValue(GetKnownRequestHeaderName(index), out string v) ? v : null;
		public override string GetUnknownRequestHeader(string name) => headers.TryGetValue(name, out string v) ? v : null;
		public override string[][] GetUnknownRequestHeaders() =>
			headers.Where(h => GetKnownRequestHeaderIndex(h.Key) < 0).Select(h => new[] { h.Key, h.Value }).ToArray();

		public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; StatusText = statusDescription; }
		public override void SendKnownResponseHeader(int index, string value) => ResponseHeaders.Add(GetKnownResponseHeaderName(index) + ": " + value);
		public override void SendUnknownResponseHeader(string name, string value) => ResponseHeaders.Add(name + ": " + value);
		public override void SendResponseFromMemory(byte[] data, int length) => Output.Write(data, 0, length);
		public override void SendResponseFromFile(string filename, long offset, long length)
		{
			using (var f = File.OpenRead(filename))
			{
				f.Seek(offset, SeekOrigin.Begin);
				var buffer = new byte[length < 0 ? f.Length - offset : length];
				int read = f.Read(buffer, 0, buffer.Length);
				Output.Write(buffer, 0, read);
			}
		}
		public override void SendResponseFromFile(IntPtr handle, long offset, long length) => throw new NotSupportedException();
		// The request ends with EndOfRequest, or (errors before the application starts) with the final flush.
		public override void FlushResponse(bool finalFlush) { if (finalFlush) Done.Set(); }
		public override void CloseConnection() => Done.Set();
		public override void EndOfRequest() => Done.Set();
	}
}
