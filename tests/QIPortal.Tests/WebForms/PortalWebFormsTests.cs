using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Routing;
using FENDANIA.Portal;
using FENDANIA.Portal.Events;
using FENDANIA.WebForms;
using Moq;
using QIPortal.Tests.Extensions;
using Xunit;

namespace QIPortal.Tests.WebForms
{
	/// <summary>
	/// 014 joins the web forms engine to the portal: the GetData route leads to its proxy (which signs the portal's
	/// user in to 015's GetData), and the portal's begin-request leaves those requests to the route; a portal logout
	/// of a session that showed web forms logs it out of the engine too.
	/// </summary>
	[Collection("EntityServices")]
	public class PortalWebFormsTests : IDisposable
	{
		readonly PortalWebForms _webForms;

		public PortalWebFormsTests()
		{
			PortalServices.Start();
			_webForms = new PortalWebForms();
		}

		public void Dispose()
		{
			_webForms.Dispose();
			foreach (var route in RouteTable.Routes.OfType<Route>().Where(r => r.RouteHandler is DataRouteHandler).ToList())
				RouteTable.Routes.Remove(route);
		}

		static RouteData route(string appRelativePath)
		{
			var request = new Mock<HttpRequestBase>();
			request.Setup(r => r.AppRelativeCurrentExecutionFilePath).Returns(appRelativePath);
			request.Setup(r => r.PathInfo).Returns("");
			var context = new Mock<HttpContextBase>();
			context.Setup(c => c.Request).Returns(request.Object);
			return RouteTable.Routes.GetRouteData(context.Object);
		}

		static bool leftToTheRoute(string url)
		{
			var ev = new HttpBeginRequestEvent(null, new HttpContext(new HttpRequest("", url, ""), new HttpResponse(TextWriter.Null)));
			PortalController.Events.Invoke<IHttpBeginRequestEvent>(ev);
			return ev.Handled;
		}

		static System.Collections.IDictionary logout(bool webFormsUsed)
		{
			var items = new System.Collections.Hashtable();
			if (webFormsUsed) items["System.WebFormsUsed"] = true;
			var ticket = new Mock<TELVINIA.Utils.Web.IInstanceTicket>();
			ticket.Setup(t => t.Items).Returns(items);
			var context = new HttpContext(new HttpRequest("", "http://127.0.0.1/Default.aspx", ""), new HttpResponse(TextWriter.Null));
			context.Items["System.Ticket"] = ticket.Object;
			System.Threading.Thread.SetData(System.Threading.Thread.GetNamedDataSlot("Context"), context);
			try
			{
				PortalController.Events.Invoke(new Mock<IBeforeUserLogoutEvent>().Object);
			}
			finally
			{
				System.Threading.Thread.SetData(System.Threading.Thread.GetNamedDataSlot("Context"), null);
			}
			return items;
		}

		[Fact]
		public void LogoutOfASessionThatShowedWebForms_EndsTheEnginesPortalMode_OtherLogoutsLeaveIt()
		{
			Fenrivo.WebForms.QI.Controller.RunningInPortal = true;
			Fenrivo.WebForms.QI.Controller.ConfigFile = PortalWebForms.WebFormsConfig;

			logout(false);
			Assert.True(Fenrivo.WebForms.QI.Controller.RunningInPortal);

			var items = logout(true);
			Assert.False(Fenrivo.WebForms.QI.Controller.RunningInPortal);
			Assert.Null(Fenrivo.WebForms.QI.Controller.ConfigFile);
			Assert.False(items.Contains("System.WebFormsUsed"));
		}

		[Fact]
		public void GetDataRequests_GoToTheProxyWithTheirDataType_OtherRequestsStayThePortals()
		{
			RouteData data = route("~/QIWebForms/Data/GetData/GetForm");

			Assert.Equal("GetForm", data.Values["DataType"]);
			Assert.IsType<GetDataProxy>(data.RouteHandler.GetHttpHandler(new RequestContext(new Mock<HttpContextBase>().Object, data)));
			Assert.True(leftToTheRoute("http://127.0.0.1/QIWebForms/Data/GetData/Login"));

			Assert.Null(route("~/QIWebForms/Data/GetFile/1"));
			Assert.False(leftToTheRoute("http://127.0.0.1/Default.aspx?QIShopAction=Login"));
		}
	}
}
