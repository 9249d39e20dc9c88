using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.Routing;
using System.Xml.Linq;
using Fenrivo.WebForms;

namespace QIPortal.Tests.WebForms
{
	/// <summary>
	/// A web site in a temporary folder run by ASP.NET (System.Web) in its own application domain, with 015's
	/// GetData on its route (xsp4 of this machine does not start: its Mono.Security lacks a type), and
	/// a SOAP listener the site's WebForms.config points at, answering each operation as the test says.
	/// </summary>
	public sealed class WebFormsSite : IDisposable
	{
		public const string User = "anna", Password = "Secret1!";

		readonly HttpListener _qi = new HttpListener();
		readonly SiteHost _host;
		public string Root { get; }
		public string QIUrl { get; }

		/// <summary>Answers by operation name, from the call's arguments; an exception becomes a SOAP fault.</summary>
		public ConcurrentDictionary<string, Func<Dictionary<string, string>, string>> Operations { get; } = new ConcurrentDictionary<string, Func<Dictionary<string, string>, string>>();
		/// <summary>Out (ref) parameters of an operation's answer, from the call's arguments.</summary>
		public ConcurrentDictionary<string, Func<Dictionary<string, string>, Dictionary<string, string>>> OutParameters { get; } = new ConcurrentDictionary<string, Func<Dictionary<string, string>, Dictionary<string, string>>>();
		/// <summary>Plain (not SOAP) posts the QI server got: address and body.</summary>
		public ConcurrentQueue<(string Url, string Body)> Posts { get; } = new ConcurrentQueue<(string, string)>();

		public WebFormsSite()
		{
			Root = Path.Combine(Path.GetTempPath(), "qiwf-" + Guid.NewGuid().ToString("N"));
			string bin = Path.Combine(Root, "bin");
			Directory.CreateDirectory(bin);
			// this assembly, and 015 with what it uses from the build's folder
			File.Copy(typeof(WebFormsSite).Assembly.Location, Path.Combine(bin, Path.GetFileName(typeof(WebFormsSite).Assembly.Location)));
			var todo = new Queue<System.Reflection.Assembly>(new[] { typeof(GetData).Assembly });
			var copied = new HashSet<string>();
			while (todo.Count > 0)
			{
				var assembly = todo.Dequeue();
				if (!copied.Add(assembly.GetName().Name))
					continue;
				File.Copy(assembly.Location, Path.Combine(bin, Path.GetFileName(assembly.Location)));
				foreach (var name in assembly.GetReferencedAssemblies())
					if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name.Name + ".dll")))
						todo.Enqueue(System.Reflection.Assembly.Load(name));
			}
			File.WriteAllText(Path.Combine(Root, "web.config"),
				"<configuration><system.web><compilation debug=\"true\" /><sessionState mode=\"InProc\" timeout=\"20\" /><authentication mode=\"None\" />"
				+ "<httpModules><add name=\"GetDataRoute\" type=\"" + typeof(GetDataRouteModule).AssemblyQualifiedName + "\" /></httpModules>"
				+ "</system.web></configuration>");

			int qiPort = FreePort();
			QIUrl = "http://127.0.0.1:" + qiPort + "/cgi-bin/icdisp.exe?act=soap";
			_qi.Prefixes.Add("http://127.0.0.1:" + qiPort + "/");
			_qi.Start();
			new Thread(Serve) { IsBackground = true }.Start();
			new global::QI.Config { Server = QIUrl, ExtAppId = "WF-TEST", UseFormCache = true, RegistrationEnabled = true, RegistrationLogin = "registrar", RegistrationPassword = "reg-pwd" }.Save(Path.Combine(Root, "WebForms.config"));

			_host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", Root);
		}

		/// <summary>A browser: its own session cookie, so its own ASP.NET session and Controller.</summary>
		public Browser NewBrowser() => new Browser(_host);

		static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		void Serve()
		{
			while (_qi.IsListening)
			{
				HttpListenerContext ctx;
				try
				{
					ctx = _qi.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				string body;
				using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
					body = reader.ReadToEnd();
				string answer;
				if (ctx.Request.Headers["SOAPAction"] == null)
				{
					Posts.Enqueue((ctx.Request.Url.PathAndQuery, body));
					answer = "OK";
					ctx.Response.ContentType = "text/plain";
				}
				else
				{
					answer = Soap(body, out int status);
					ctx.Response.StatusCode = status;
					ctx.Response.ContentType = "text/xml; charset=utf-8";
				}
				byte[] bytes = Encoding.UTF8.GetBytes(answer);
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
			}
		}

		string Soap(string request, out int status)
		{
			XNamespace env = "http://schemas.xmlsoap.org/soap/envelope/";
			XElement call = XDocument.Parse(request).Root.Element(env + "Body").Elements().First();
			string op = call.Name.LocalName;
			var args = call.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
			XElement content;
			status = 200;
			try
			{
				if (!Operations.TryGetValue(op, out var answer))
					throw new InvalidOperationException("Operation " + op + " not known.");
				XNamespace m = "urn:AppServer";
				content = new XElement(m + (op + "Response"), new XElement(op + "Result", answer(args)));
				if (OutParameters.TryGetValue(op, out var outs))
					foreach (var o in outs(args))
						content.Add(new XElement(o.Key, o.Value));
			}
			catch (Exception ex)
			{
				status = 500;
				content = new XElement(env + "Fault",
					new XElement("faultcode", "SOAP-ENV:" + (ex is QIFault fault ? fault.Code : "Server")),
					new XElement("faultstring", ex.Message),
					new XElement("detail", new XElement("MainMsg", ex.Message)));
			}
			return new XDocument(new XElement(env + "Envelope", new XAttribute(XNamespace.Xmlns + "SOAP-ENV", env.NamespaceName),
				new XElement(env + "Body", content))).ToString();
		}

		public void Dispose()
		{
			_host.Stop();
			_qi.Close();
			try
			{
				Directory.Delete(Root, true);
			}
			catch (IOException) { }
		}
	}

	/// <summary>A fault with its own faultcode (Client.SessionError: the ticket is no longer valid).</summary>
	public class QIFault : Exception
	{
		public QIFault(string code, string message) : base(message)
		{
			Code = code;
		}

		public string Code { get; }
	}

	/// <summary>Puts 015's GetData on the route the portal gives it (QIWebForms/Data/GetData/{DataType}).</summary>
	public class GetDataRouteModule : IHttpModule, IRouteHandler
	{
		static readonly object _sync = new object();
		static bool _added;

		public void Init(HttpApplication app)
		{
			lock (_sync)
			{
				if (_added)
					return;
				RouteTable.Routes.Add(new Route("QIWebForms/Data/GetData/{*DataType}", this));
				_added = true;
			}
		}

		public IHttpHandler GetHttpHandler(RequestContext requestContext) => new GetData();

		public void Dispose() { }
	}
}

namespace QIPortal.Tests.WebForms
{
	public class Response
	{
		public int Status;
		public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public byte[] Body;
		public string Text => Encoding.UTF8.GetString(Body);
	}

	/// <summary>Sends requests to the site as one browser would: the session cookie it was given goes back.</summary>
	public class Browser
	{
		readonly SiteHost _host;
		string _cookie;
		public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

		internal Browser(SiteHost host)
		{
			_host = host;
		}

		public Response Send(string method, string pathAndQuery, string body = null)
		{
			var headers = new Dictionary<string, string>(Headers);
			if (_cookie != null)
				headers["Cookie"] = _cookie;
			string[] raw = _host.Process(method, pathAndQuery, headers.Select(h => h.Key + ": " + h.Value).ToArray(), body == null ? null : Encoding.UTF8.GetBytes(body), out byte[] responseBody, out int status);
			var response = new Response { Status = status, Body = responseBody };
			foreach (string h in raw)
			{
				int i = h.IndexOf(':');
				string name = h.Substring(0, i), value = h.Substring(i + 1).Trim();
				response.Headers[name] = value;
				if (name.Equals("Set-Cookie", StringComparison.OrdinalIgnoreCase))
					_cookie = value.Split(';')[0];
			}
			return response;
		}
	}

	/// <summary>Runs in the site's application domain: hands each request to HttpRuntime and waits for its end.</summary>
	public class SiteHost : MarshalByRefObject
	{
		public override object InitializeLifetimeService() => null;

		public string[] Process(string method, string pathAndQuery, string[] headers, byte[] body, out byte[] responseBody, out int status)
		{
			var wr = new WorkerRequest(method, pathAndQuery, headers, body);
			HttpRuntime.ProcessRequest(wr);
			if (!wr.Done.WaitOne(TimeSpan.FromSeconds(60)))
				throw new TimeoutException(pathAndQuery);
			responseBody = wr.Output.ToArray();
			status = wr.Status;
			return wr.ResponseHeaders.ToArray();
		}

		public void Stop() => HttpRuntime.UnloadAppDomain();

		class WorkerRequest : SimpleWorkerRequest
		{
			readonly string _method, _path, _query;
			readonly byte[] _body;
			readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			public readonly ManualResetEvent Done = new ManualResetEvent(false);
			public readonly MemoryStream Output = new MemoryStream();
			public readonly List<string> ResponseHeaders = new List<string>();
			public int Status = 200;

			public WorkerRequest(string method, string pathAndQuery, string[] headers, byte[] body)
				: base(pathAndQuery.Split('?')[0].TrimStart('/'), pathAndQuery.Contains("?") ? pathAndQuery.Substring(pathAndQuery.IndexOf('?') + 1) : "", TextWriter.Null)
			{
				_method = method;
				_path = pathAndQuery.Split('?')[0];
				_query = pathAndQuery.Contains("?") ? pathAndQuery.Substring(pathAndQuery.IndexOf('?') + 1) : "";
				_body = body ?? new byte[0];
				foreach (string h in headers)
					_headers[h.Substring(0, h.IndexOf(':'))] = h.Substring(h.IndexOf(':') + 1).Trim();
				_headers["Content-Length"] = _body.Length.ToString();
				if (!_headers.ContainsKey("Content-Type") && _body.Length > 0)
					_headers["Content-Type"] = "application/json";
			}

			public override string GetHttpVerbName() => _method;
			public override string GetUriPath() => _path;
			public override string GetQueryString() => _query;
			public override string GetRawUrl() => _query.Length > 0 ? _path + "?" + _query : _path;
			public override string GetRemoteAddress() => "127.0.0.1";
			public override string GetLocalAddress() => "127.0.0.1";
			public override byte[] GetPreloadedEntityBody() => _body;
			public override bool IsEntireEntityBodyIsPreloaded() => true;
			public override int ReadEntityBody(byte[] buffer, int size) => 0;

			public override string GetKnownRequestHeader(int index)
			{
				return _headers.TryGetValue(GetKnownRequestHeaderName(index), out string v) ? v : null;
			}

			public override string GetUnknownRequestHeader(string name)
			{
				return _headers.TryGetValue(name, out string v) ? v : null;
			}

			public override string[][] GetUnknownRequestHeaders()
			{
				return _headers.Where(h => GetKnownRequestHeaderIndex(h.Key) < 0).Select(h => new[] { h.Key, h.Value }).ToArray();
			}

			public override void SendStatus(int statusCode, string statusDescription) => Status = statusCode;
			public override void SendKnownResponseHeader(int index, string value) => ResponseHeaders.Add(GetKnownResponseHeaderName(index) + ": " + value);
			public override void SendUnknownResponseHeader(string name, string value) => ResponseHeaders.Add(name + ": " + value);
			public override void SendResponseFromMemory(byte[] data, int length) => Output.Write(data, 0, length);
			public override void EndOfRequest() => Done.Set();
		}
	}
}
