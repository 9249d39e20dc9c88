using System;
using System.Collections.Generic;
using System.IO;
using FENDANIA.HelpDesk;
using FENDANIA.Portal;
using Moq;
using TELVINIA.Utils.Security;
using Xunit;

namespace QIPortal.Tests.HelpDesk
{
	/// <summary>
	/// Files the AJAX upload left in the help desk's temp directory ("&lt;guid&gt;_&lt;name&gt;", ids posted as qiTempNames) become
	/// attachments of the saved ticket description (HelpDeskController.Attachments.HandleUploadedAttachments). The
	/// attachment factory stands in for the database and gives each saved attachment its keys, as the SQL factory does.
	/// </summary>
	[Collection("EntityServices")]
	public class AttachmentUploadTests : HelpDeskTestBase
	{
		private readonly List<QIHelpDeskAttachment> _saved = new List<QIHelpDeskAttachment>();
		private readonly string _tempDir = PortalController.Settings.GetPhysicalTempUploadDirectory(FunctionModule.HelpDesk);

		public AttachmentUploadTests()
		{
			var factory = new Mock<IEntityFactory>();
			factory.Setup(f => f.CreateNewEntity()).Returns(() => new QIHelpDeskAttachment());
			factory.Setup(f => f.SaveEntity(It.IsAny<object>())).Callback<object>(e =>
			{
				var attachment = (QIHelpDeskAttachment)e;
				attachment.IC = 900 + _saved.Count;
				attachment.U = 1;
				_saved.Add(attachment);
			});
			Factories.AddFactory(typeof(IQIHelpDeskAttachment), factory.Object);
			HelpDeskController.IsF4Attribute("subject", out string _);   // its start-up clean-up of the temp directory is done
			Directory.CreateDirectory(_tempDir);
		}

		private static IQIHelpDeskTicketDesc description(long ic, int u)
		{
			var desc = new Mock<IQIHelpDeskTicketDesc>();
			desc.SetupGet(d => d.IC).Returns(ic);
			desc.SetupGet(d => d.U).Returns(u);
			return desc.Object;
		}

		[Fact]
		public void UploadedFile_BecomesAnAttachmentOfTheDescription_AndIsRenamedToItsKeys()
		{
			string id = Guid.NewGuid() + "_report_v2.txt", stored = Path.Combine(_tempDir, "5_1_900_1_report_v2.txt");
			File.Delete(stored);
			File.WriteAllText(Path.Combine(_tempDir, id), "paper jam");

			HelpDeskController.Attachments.HandleUploadedAttachments(description(5, 1), id + "|" + id + "|");

			QIHelpDeskAttachment attachment = Assert.Single(_saved);
			Assert.Equal("report_v2.txt", attachment.Name);
			Assert.Equal(5, attachment.TicketDescIC);
			Assert.Equal(1, attachment.TicketDescU);
			Assert.Equal(9, attachment.FileSize);
			Assert.True(File.Exists(stored));
			Assert.False(File.Exists(Path.Combine(_tempDir, id)));
			using (FileStream fs = File.OpenRead(stored))
				Assert.Equal(SecTools.GetMD5(fs), attachment.MD5Hash);
		}

		[Fact]
		public void IdsOutsideTheTempDirectoryOrOfMissingFiles_AreSkipped()
		{
			string outside = Path.Combine(Path.GetDirectoryName(_tempDir.TrimEnd(Path.DirectorySeparatorChar)), "secret.txt");
			File.WriteAllText(outside, "not an upload");

			HelpDeskController.Attachments.HandleUploadedAttachments(description(6, 1), "../secret.txt|" + Guid.NewGuid() + "_gone.txt");

			Assert.Empty(_saved);
			Assert.True(File.Exists(outside));
		}

		private static string upload(string query)
		{
			var output = new StringWriter();
			var context = new System.Web.HttpContext(new System.Web.HttpRequest("", "http://127.0.0.1/Modules/QIHelpDesk/FileUpload.ashx", query), new System.Web.HttpResponse(output));
			new FENDANIA.HelpDesk.Controls.Handler().ProcessRequest(context);
			return context.Response.StatusCode + " " + output;
		}

		[Fact]
		public void UploadHandler_GivesTheSizeOfAnUploadAndRemovesIt_ButNoFileOutsideTheTempDirectory()
		{
			string id = Guid.NewGuid().ToString(), file = Path.Combine(_tempDir, id + "_scan.pdf");
			File.WriteAllText(file, "12345");

			Assert.Equal("200 {\"MyTestJSonObject\":{\"qiTempName\":\"" + id + "_scan.pdf\",\"fileSize\":5}}", upload("act=getSize&qiTempName=" + id + "_scan.pdf"));
			Assert.StartsWith("500", upload("act=rm&qiTempName=../" + id + "&name=scan.pdf"));
			Assert.True(File.Exists(file));
			upload("act=rm&qiTempName=" + id + "&name=scan.pdf");
			Assert.False(File.Exists(file));
		}
	}
}
