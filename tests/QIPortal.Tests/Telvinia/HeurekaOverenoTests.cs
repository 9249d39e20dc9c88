using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using TELVINIA.Utils.Web;
using Xunit;

namespace QIPortal.Tests.Telvinia
{
	// The tests route the process's HTTP requests through a proxy on 127.0.0.1, so they run alone.
	[CollectionDefinition("HeurekaProxy", DisableParallelization = true)]
	public class HeurekaProxyCollection
	{
	}

	[Collection("HeurekaProxy")]
	public class HeurekaOverenoTests
	{
		const string ApiKey = "0123456789abcdef0123456789abcdef";

		// The Heureka address stays as the code names it; the proxy setting points it at this machine.
		static bool SendThroughProxy(HeurekaOvereno heureka, int port)
		{
			IWebProxy previous = WebRequest.DefaultWebProxy;
			WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port) { BypassProxyOnLocal = true };
			try
			{
				return heureka.Send();
			}
			finally
			{
				WebRequest.DefaultWebProxy = previous;
			}
		}

		// Answers one request with the given body and gives back its request line.
		static Task<string> AnswerOnce(TcpListener listener, string body)
		{
			return Task.Run(() =>
			{
				using (TcpClient client = listener.AcceptTcpClient())
				using (NetworkStream stream = client.GetStream())
				{
					StreamReader reader = new StreamReader(stream, Encoding.ASCII);
					string requestLine = reader.ReadLine();
					while (!string.IsNullOrEmpty(reader.ReadLine()))
					{
					}
					byte[] content = Encoding.UTF8.GetBytes(body);
					byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: "
						+ content.Length + "\r\nConnection: close\r\n\r\n");
					stream.Write(head, 0, head.Length);
					stream.Write(content, 0, content.Length);
					return requestLine;
				}
			});
		}

		static HeurekaOvereno NewOrder()
		{
			HeurekaOvereno heureka = new HeurekaOvereno(ApiKey);
			heureka.Email = "jan@example.cz";
			heureka.OrderId = 42;
			heureka.AddProduct("Stůl");
			heureka.AddProductItemId("12_3");
			return heureka;
		}

		[Fact]
		public void SendReportsOrderToService()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				Task<string> request = AnswerOnce(listener, "ok");
				Assert.True(SendThroughProxy(NewOrder(), ((IPEndPoint)listener.LocalEndpoint).Port));
				Assert.Equal("GET http://www.heureka.cz/direct/dotaznik/objednavka.php?id=" + ApiKey
					+ "&email=jan%40example.cz&produkt[]=St%c5%afl&itemId[]=12_3&orderid=42 HTTP/1.1", request.Result, ignoreCase: true);
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void SendFailsWithHeurekaOverenoException()
		{
			Assert.Throws<Exception>(() => new HeurekaOvereno("0123456789ABCDEF0123456789ABCDEF"));

			HeurekaOvereno noEmail = NewOrder();
			noEmail.Email = null;
			Assert.Equal("Customer email address not set", Assert.Throws<HeurekaOverenoException>(() => noEmail.Send()).Message);

			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			try
			{
				// The service answers, but not "ok".
				Task<string> request = AnswerOnce(listener, "ERROR: unknown shop");
				HeurekaOverenoException refused = Assert.Throws<HeurekaOverenoException>(() => SendThroughProxy(NewOrder(), port));
				Assert.Equal("ERROR: unknown shop", refused.Message);
				request.Wait();
			}
			finally
			{
				listener.Stop();
			}

			// Nothing listens any more: the connection is refused.
			HeurekaOverenoException failed = Assert.Throws<HeurekaOverenoException>(() => SendThroughProxy(NewOrder(), port));
			Assert.StartsWith("Error providing web request to address: http://www.heureka.cz/", failed.Message);
			Assert.IsType<WebException>(failed.InnerException);
		}
	}
}
