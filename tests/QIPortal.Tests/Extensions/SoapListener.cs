using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace QIPortal.Tests.Extensions
{
	/// <summary>
	/// A SOAP service on 127.0.0.1: keeps the arguments of each call and answers with Answer, or a fault with Fault.
	/// </summary>
	public sealed class SoapListener : IDisposable
	{
		readonly HttpListener _listener = new HttpListener();
		public ConcurrentQueue<Dictionary<string, string>> Calls { get; } = new ConcurrentQueue<Dictionary<string, string>>();
		public string Url { get; }
		public string Answer = "<Result>OK</Result>";
		public string Fault;

		public SoapListener()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port + "/forms.asmx";
			_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			_listener.Start();
			new Thread(() =>
			{
				while (_listener.IsListening)
				{
					HttpListenerContext ctx;
					try { ctx = _listener.GetContext(); }
					catch (Exception) { return; }
					serve(ctx);
				}
			}) { IsBackground = true }.Start();
		}

		void serve(HttpListenerContext ctx)
		{
			XNamespace env = "http://schemas.xmlsoap.org/soap/envelope/";
			XElement call;
			using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
				call = XDocument.Parse(reader.ReadToEnd()).Root.Element(env + "Body").Elements().First();
			Calls.Enqueue(call.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value));
			XNamespace ns = call.Name.Namespace;
			XElement content = Fault == null
				? new XElement(ns + (call.Name.LocalName + "Response"), new XElement(ns + (call.Name.LocalName + "Result"), Answer))
				: new XElement(env + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", Fault));
			byte[] bytes = Encoding.UTF8.GetBytes(new XDocument(new XElement(env + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", env.NamespaceName), new XElement(env + "Body", content))).ToString());
			ctx.Response.StatusCode = Fault == null ? 200 : 500;
			ctx.Response.ContentType = "text/xml; charset=utf-8";
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			ctx.Response.Close();
		}

		public void Dispose()
		{
			_listener.Close();
		}
	}
}
