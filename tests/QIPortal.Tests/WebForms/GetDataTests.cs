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

		[Fact]
		public void GetForm_AnswersDefinitionWithDataAndTemplate_IdsEncrypted()
		{
			var calls = new System.Collections.Concurrent.ConcurrentQueue<Dictionary<string, string>>();
			_site.Operations["MCLGetFunction"] = a =>
			{
				calls.Enqueue(a);
				Assert.Equal("TICKET-" + WebFormsSite.User, a["Ticket"]);
				Assert.Equal("10,1", a["FunctionID"]);
				return a["GetDefinition"] == "true"
					? "<Form PFID=\"10,1\" PFPFID=\"10,1\" Caption=\"Orders\" TemplateName=\"Orders\" TimeStamp=\"7\"><DataModule><Dataset DSID=\"20,1\" DSPFID=\"21,1\" Caption=\"Items\"><Field Name=\"name\" Caption=\"Name\" Type=\"string\" Size=\"50\" /></Dataset></DataModule></Form>"
					: "<Form PFID=\"10,1\" PFPFID=\"10,1\" TimeStamp=\"7\"><DataModule><Dataset DSPFID=\"21,1\"><Record RecID=\"500,1\" RecNo=\"0\"><FieldValue Name=\"name\" Value=\"Pump\" /><FieldValue Name=\"ic\" Value=\"77\" /></Record></Dataset></DataModule></Form>";
			};
			Directory.CreateDirectory(Path.Combine(_site.Root, "resources", "templates"));
			File.WriteAllText(Path.Combine(_site.Root, "resources", "templates", "Orders.htm"), "<div id=\"orders\"></div>");
			var browser = _site.NewBrowser();
			Login(browser);

			var dto = JObject.Parse(browser.Send("GET", "/" + Route + "GetForm?PFPFID=10,1").Text);

			Assert.Equal("form", (string)dto["Type"]);
			Assert.Equal("<div id=\"orders\"></div>", (string)dto["TemplateHtml"]);
			var form = dto["FormData"];
			Assert.Equal("Orders", (string)form["Caption"]);
			var ds = form["DataModule"]["Datasets"].Single();
			Assert.Equal("Name", (string)ds["Fields"].Single()["Caption"]);
			var rec = ds["Records"].Single();
			var values = rec["FieldValues"].ToDictionary(v => (string)v["Name"], v => (string)v["Value"]);
			Assert.Equal("Pump", values["name"]);
			// ids and the ic field go out encrypted
			Assert.NotEqual("10,1", (string)form["PFPFID"]);
			Assert.NotEqual("21,1", (string)ds["DSPFID"]);
			Assert.NotEqual("500,1", (string)rec["RecID"]);
			Assert.NotEqual("77", values["ic"]);
			Assert.Contains(calls, a => a["GetDefinition"] == "true" && a["GetData"] == "false");
			Assert.Contains(calls, a => a["GetDefinition"] == "false" && a["GetData"] == "true");
		}

		[Fact]
		public void GetForm_TicketExpired_LogsInAgainAndRetries()
		{
			var tickets = new System.Collections.Concurrent.ConcurrentQueue<string>();
			var login = _site.Operations["LoginMobileExt"];
			_site.Operations["LoginMobileExt"] = a => { tickets.Enqueue(login(a) + "-" + tickets.Count); return tickets.Last(); };
			_site.Operations["MCLGetFunction"] = a => a["Ticket"] == tickets.First()
				? throw new QIFault("Client.SessionError", "Ticket is invalid.")
				: "<Form PFID=\"12,1\" PFPFID=\"12,1\" Caption=\"Stock\" TimeStamp=\"1\"><DataModule /></Form>";
			var browser = _site.NewBrowser();
			Login(browser);

			var dto = JObject.Parse(browser.Send("GET", "/" + Route + "GetForm?PFPFID=12,1").Text);

			Assert.Equal("Stock", (string)dto["FormData"]["Caption"]);
			Assert.Equal(2, tickets.Count);
		}

		[Fact]
		public void FavouriteItems_AddGetRemove_KeptInUsersFile()
		{
			var browser = _site.NewBrowser();
			Login(browser);
			string file = Path.Combine(_site.Root, "FavouriteItems", WebFormsSite.User + ".config");
			var item = new { FormID = "10,1", FormCaption = "Orders", MasterID = "3,1", MasterCaption = "Main store" };

			browser.Send("POST", "/" + Route + "AddFavouriteItem", Json(new { FavouriteItems = new[] { item } }));
			var items = (JArray)JObject.Parse(browser.Send("POST", "/" + Route + "GetFavouriteItems").Text)["FavouriteItems"];

			Assert.Equal("Orders", (string)items.Single()["FormCaption"]);
			Assert.Equal("3,1", (string)items.Single()["MasterID"]);
			Assert.Contains("Main store", File.ReadAllText(file));

			browser.Send("POST", "/" + Route + "RemoveFavouriteItem", Json(new { FavouriteItems = new[] { new { FormID = "10,1", MasterID = "3,1" } } }));
			items = (JArray)JObject.Parse(browser.Send("POST", "/" + Route + "GetFavouriteItems").Text)["FavouriteItems"];

			Assert.Empty(items);
			Assert.DoesNotContain("Orders", File.ReadAllText(file));
		}

		[Fact]
		public void Register_SendsRequestUnderRegistrationLogin()
		{
			string xmlIn = null;
			_site.Operations["MCLLoginRegistrationRequest_ex"] = a => a["User"] == "registrar" && a["Password"] == "reg-pwd" ? (xmlIn = a["XmlIn"]) : throw new Exception("Incorrect password");
			_site.OutParameters["MCLLoginRegistrationRequest_ex"] = a => new Dictionary<string, string> { ["NewAccount"] = "1", ["Message"] = "Account created." };
			string[] reg = { "regSex=F", "regFirstName=Anna", "regSurname=Nova", "regLogin=anna2", "regPassword=Secret1!", "regMobile=123456", "regEmail=anna@example.test", "regContractNumber=C-1" };

			var dto = JObject.Parse(_site.NewBrowser().Send("POST", "/" + Route + "Register", Json(reg)).Text);

			Assert.Equal("Account created.", (string)dto["Data"]);
			Assert.Equal("Nova", (string)System.Xml.Linq.XElement.Parse(xmlIn).Element("Surname"));

			dto = JObject.Parse(_site.NewBrowser().Send("POST", "/" + Route + "Register", Json(reg.Select(r => r == "regSurname=Nova" ? "regSurname=" : r))).Text);

			Assert.Equal("exception", (string)dto["Type"]);
			Assert.Equal("regSurname", (string)dto["Data"]["FieldId"]);
		}

		[Fact]
		public void GetQrCode_AnswersPngOfPostedText()
		{
			const string text = "https://example.test/order/4711";
			var browser = _site.NewBrowser();
			Login(browser);

			var response = browser.Send("POST", "/" + Route + "GetQrCode", Json(new { Data = text }));

			var modules = new QRCoder.QRCodeGenerator().CreateQrCode(text, QRCoder.QRCodeGenerator.ECCLevel.Q, true).ModuleMatrix;
			using (var png = new System.Drawing.Bitmap(new MemoryStream(response.Body)))
			{
				Assert.Equal(modules.Count * 10, png.Width);
				for (int y = 0; y < modules.Count; y++)
					for (int x = 0; x < modules.Count; x++)
						Assert.Equal(modules[y][x], png.GetPixel(x * 10 + 5, y * 10 + 5).GetBrightness() < 0.5f);
			}
		}

		[Fact]
		public void GetQrCode_WithForgedSessionId_Refused()
		{
			var browser = _site.NewBrowser();
			Login(browser);
			// base64 that does not decrypt
			browser.Headers["X-WFSid"] = Convert.ToBase64String(new byte[16]);

			var response = browser.Send("POST", "/" + Route + "GetQrCode", Json(new { Data = "x" }));

			Assert.Equal(400, response.Status);
			Assert.Empty(response.Body);
		}

		/// <summary>A signer's certificate (CN=Anna Test) with its RSA key, PKCS#12, password "test"; made for this test only.</summary>
		const string SignerPfx = "MIIGAQIBAzCCBccGCSqGSIb3DQEHAaCCBbgEggW0MIIFsDCCAq8GCSqGSIb3DQEHBqCCAqAwggKcAgEAMIIClQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQMwDgQIzzSwj4ACPPkCAggAgIICaCyTD+XrKYhYTwBmvsDaxkif9Zq/5/vUJ89SQqOMe3Apgh5JP6TDATu2XQ479zb37c5Od+VgCjvs+jbaxnUE/cHCPXPgvcXC3dAI/+5IKjKiiY1rq1QDPNJMuDsnSD8qAcayDRgvvN06+JgBms+XlI+PDb5mOne0DdvnE3VG0OuX31TpMmv+U00lwMpTV+7Jj9ryEGsbvvFHulGsuOATlqCPq8Sl0uTEBt6lCgJrPZYaNmE3TLh2siZek6St0ODibQkUUjn/J+K0MZxWVgudpNCYPpWsqazerzDqGvjNGAtge5qbXT+PVWk/FY0asRBj1vzKy3w5XN/Y250sSAFLeduc03OsM18Jq+4OUTgHdu2Qy/GZzP/rX+zmqxnGbKVYNNZi3QzA93CV9kT3rulU6CqocGL7pcZPJ/b6lwiDYnLE3qGkwp+DJys9+Td+HbnY6VUG0NVB/KGod3Xfowy3uzQvBNWlyVmnCHOdw2OM+Cncwh6fMpv+1mifx5epeqFPUDs+AO7otGDNg+VJ7hLrk+sDmorBxPDpAwalP+BVouY3WTzbuzmq+4epJ9F4K5wkAiEDOjh9TRHIjkdUm7vJCIXS7FAuO5cqYHXRpisKHRaOvgxmyVDq3UYCR/1fMV9Oo7UxogF7RqtzfHk1RdvaOtdYxGyVOQ9pyd3jKI2rv7AOSIDRSk7dzPyM7uXUNeZsD6KORPKq6PJHm9PV7EOALUFM+VlbfHAwA2pzIO5l32GJ5sEinaf83KdN8Pf82oZ6SKJL6o6cRhyxz5iDJo8Qn0mgDN+1bPbrn13CnNHpppapxn2CrnMbnGswggL5BgkqhkiG9w0BBwGgggLqBIIC5jCCAuIwggLeBgsqhkiG9w0BDAoBAqCCAqYwggKiMBwGCiqGSIb3DQEMAQMwDgQIp3oysc7y5a4CAggABIICgMSags4HpQFjgVH6tmIjU1GvTO0G1yicj4RGgHCwyzjHjqmvSb+FV/+lo9+puSRwMuB/71nAiEj+rqZqlUX+FYm3Ng3tEu8En5QtBT1W/9jAglbdG6/cjEFlQsc/tjJdykGYoWDwseUmhjhp3SFAdVYf56N6xpADUHppuCQVMJgJ/aUTs/zi1s8eYgArUIxZhSKCK22gIdYac8Yyf2qwHHV9Ov4rWG+63BVT3tU/dMzKtBpI4AzZih9oeHiW1xI41cpdNJoaA75uXPZoFLiyGOJEXClRyAo3HIk/p5COQvKggc+QVZFI4tndFUJEgJgsG/hU+eAiG1DyeBqDD5CCbG9k3dVI4B2R/uNZD2lgUSGzZ8LVgYxNgnljhLd8+s5AdIzbtAmrlScMFxIKqBACMaGfsLTuyBEQPLeOP0mlHPNsUwKftXJxVUQe4vhO04a7VtrAk9FnPc7DLCtyJyWaSc08YdzzgFEg+FNb9fSDGogqRFrPt8jd8ui9biXSHbO7oYbjbSlupyMUvxNCJWU9gQeSTwvL8EH8uIr3Sa1zbbvdLMq/PG1l87BCcWMUM9ZOtpJVq0hCtPRYHj8Q8/8gRSfamMd7sI37lYY/QKO/AqTDes8dDB1v4A9cMXnQRNFoKbcp1NYMMQbnDTIG13QlWB31+tDvpth33q9v688PUOPfqubvlZCgBYySSKv1gkIiuNlQYF9SFdUIMrascXnp0uj0D/wk5TxS39AIAerAnwNpUFeVpotlRZdsTa2LL2c82k9Fpm75LSatZow1HD020ZWzAhj8zxYRi5Dz1KHOiJyae/RcjZmjM0vJZF9IVeCp/xV3/aky8UIe2lXpqTRK1tYxJTAjBgkqhkiG9w0BCRUxFgQU1GkN9mulQY6JSCsEh1S0LMd5Y1YwMTAhMAkGBSsOAwIaBQAEFDBOTyoK7AcZvbU+ecVooy5ZuCbXBAhJ0IYkEnAeXgICCAA=";

		[Fact]
		public void ProcessSignedData_VerifiesSignatureBeforeSendingIt()
		{
			var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(SignerPfx), "test");
			using (var rsa = (System.Security.Cryptography.RSA)cert.PrivateKey)
			{
				const string hash = "9f86d081884c7d659a2feaa0c55ad015a3bf4f1b2b0b822cd15d6c15b0f00a08";
				byte[] signature = rsa.SignData(Encoding.ASCII.GetBytes(hash), System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1);
				var browser = _site.NewBrowser();
				Login(browser);
				object Dto(string signedHash) => new { token = "?act=sign&doc=5", fileName = "order.pdf", hash = signedHash, signature = Convert.ToBase64String(signature), publicCert = Convert.ToBase64String(cert.RawData) };
				while (_site.Posts.TryDequeue(out _)) { }

				var tampered = JObject.Parse(browser.Send("POST", "/" + Route + "ProcessSignedData", Json(Dto(hash.Replace('9', '8')))).Text);

				Assert.Equal("exception", (string)tampered["Type"]);
				Assert.Empty(_site.Posts);

				var signed = JObject.Parse(browser.Send("POST", "/" + Route + "ProcessSignedData", Json(Dto(hash))).Text);

				var xml = System.Xml.Linq.XElement.Parse((string)signed["Data"]);
				Assert.Equal(hash, (string)xml.Element("Hash"));
				Assert.Equal("CN=Anna Test", (string)xml.Element("Signer"));
				Assert.True(_site.Posts.TryDequeue(out var post));
				Assert.EndsWith("?act=sign&doc=5", post.Url);
				Assert.Equal("signatureXml=" + System.Net.WebUtility.UrlEncode((string)signed["Data"]), post.Body);
			}
		}
	}
}
