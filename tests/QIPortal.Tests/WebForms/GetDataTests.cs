using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QIPortal.Tests.WebForms
{
	/// <summary>
	/// 015's GetData on a running site, the QI application server answering as each test gives.
	/// </summary>
	public class GetDataTests : IClassFixture<WebFormsSite>
	{
		const string Route = "QIWebForms/Data/GetData/";
		readonly WebFormsSite _site;

		public GetDataTests(WebFormsSite site)
		{
			_site = site;
			_site.Operations["LoginMobileExt"] = a => a["User"] == WebFormsSite.User && a["Password"] == WebFormsSite.Password && a["ExtAppID"] == "WF-TEST"
				? "TICKET-" + a["User"]
				: throw new Exception("Incorrect password");
			_site.Operations["MCLGetConfiguration"] = a => "<Configuration><MainMenuID>1,1</MainMenuID></Configuration>";
			_site.Operations["Logout"] = a => "";
		}

		static string Json(object value) => JsonConvert.SerializeObject(value);

		/// <summary>Signs in; the browser then sends the SSID it got in X-WFSid.</summary>
		static JObject Login(Browser browser)
		{
			var response = browser.Send("POST", "/" + Route + "Login", Json(new[] { WebFormsSite.User, WebFormsSite.Password }));
			Assert.Equal(200, response.Status);
			var dto = JObject.Parse(response.Text);
			browser.Headers["X-WFSid"] = (string)dto["SSID"];
			return dto;
		}

		[Fact]
		public void Login_AnswersSessionIdAndFavourites()
		{
			var dto = Login(_site.NewBrowser());
			Assert.False(string.IsNullOrEmpty((string)dto["SSID"]));
			Assert.Empty((JArray)dto["FavouriteItems"]);
		}

		[Fact]
		public void Login_Refused_Answers401WithServerMessage()
		{
			var response = _site.NewBrowser().Send("POST", "/" + Route + "Login", Json(new[] { WebFormsSite.User, "wrong" }));
			Assert.Equal(401, response.Status);
			Assert.Equal("Incorrect password", response.Headers["X-WF-Error"]);
		}
	}
}
