using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Hosting;
using QIPortal.Tests.WebForms;
using Xunit;

namespace QIPortal.Tests.Portal
{
	public class SassTests
	{
		/// <summary>
		/// A site with the *.scss / *.sass handlers mapped as site/web.config maps them, run by ASP.NET in its own
		/// application domain: each file comes back as CSS, a syntax error as the handler's plain-text 500.
		/// </summary>
		[Fact]
		public void ScssAndSassFilesAreServedAsCssAndSyntaxErrorsAsPlainText500()
		{
			string root = Path.Combine(Path.GetTempPath(), "qisass-" + Guid.NewGuid().ToString("N"));
			string bin = Path.Combine(root, "bin");
			Directory.CreateDirectory(bin);
			foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
				File.Copy(dll, Path.Combine(bin, Path.GetFileName(dll)));
			File.WriteAllText(Path.Combine(root, "web.config"),
				"<configuration><system.web><authentication mode=\"None\" /><httpHandlers>"
				+ "<add verb=\"GET\" path=\"*.scss\" type=\"FENDANIA.Portal.Handlers.ScssHttpHandler, FENDANIA.Portal\" />"
				+ "<add verb=\"GET\" path=\"*.sass\" type=\"FENDANIA.Portal.Handlers.SassHttpHandler, FENDANIA.Portal\" />"
				+ "</httpHandlers></system.web></configuration>");
			File.WriteAllText(Path.Combine(root, "site.scss"), "$c: #336699;\n.menu { a { color: $c; } }\n");
			File.WriteAllText(Path.Combine(root, "site.sass"), "$w: 10px\n.box\n  width: $w * 2\n");
			File.WriteAllText(Path.Combine(root, "broken.scss"), ".menu { color: #fff\n");
			var host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", root);
			try
			{
				(int Status, string Type, string Body) Get(string path)
				{
					string[] headers = host.Process("GET", path, new string[0], null, out byte[] body, out int status);
					return (status, headers.FirstOrDefault(h => h.StartsWith("Content-Type:")), Encoding.UTF8.GetString(body));
				}

				var scss = Get("/site.scss");
				Assert.Equal(200, scss.Status);
				Assert.StartsWith("Content-Type: text/css", scss.Type);
				Assert.Equal(".menu a {\n  color: #336699;\n}", scss.Body.Trim());

				var sass = Get("/site.sass");
				Assert.Equal(200, sass.Status);
				Assert.Equal(".box {\n  width: 20px;\n}", sass.Body.Trim());

				var broken = Get("/broken.scss");
				Assert.Equal(500, broken.Status);
				Assert.StartsWith("Content-Type: text/plain", broken.Type);
				Assert.StartsWith("Error compiling SCSS: Error:", broken.Body);
				Assert.Contains("broken.scss", broken.Body);
			}
			finally
			{
				host.Stop();
				Directory.Delete(root, true);
			}
		}
	}
}
