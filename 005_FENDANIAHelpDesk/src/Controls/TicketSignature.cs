/*
 * A user control that digitally signs the last saved help desk ticket. It reads the ticket id from
 * the instance ticket and computes the hash and XML with HelpDeskSecurity.CalculateHash. When a
 * stored Nia authentication result exists, its SAML token is added to that XML and saved as the
 * signature. Otherwise the TicketSignature.htm template is rendered, with its tickethash and
 * signaturexml tokens supplied by UnknownToken. On a "Next" postback, SaveData then checks the
 * signature the client posted and stores the XML with signature and certificate.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Web.UI;
using System.Xml.Linq;
using TELVINIA.Utils;
using TELVINIA.Utils.IO;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Common;
using FENDANIA.Portal.Controls;

namespace FENDANIA.HelpDesk.Controls
{
	public class TicketSignature : QIUserControl
	{
		private IQIHelpDeskTicket _ticket;
		/// <summary>
		/// Item1 holds the hash string and Item2 the XML. Both stay null until CalculateHash runs.
		/// </summary>
		private (string, XElement) _ticketHash;
		private TemplateHelper _templateHelper;
		private bool _isPostBack = false;

		public TicketSignature()
		{
			base.FunctionName = "TicketList";
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Only the "Next" navigation action counts as a postback here.
			_isPostBack = "Next".Equals(navigationAction);

			IInstanceTicket instanceTicket = PortalController.GetTicket();
			if (instanceTicket == null) return;

			string ticketId = instanceTicket.Items["System.LastHelpdeskTicketSaved"] as string;
			if (string.IsNullOrEmpty(ticketId)) return;

			_ticket = EntityHelper.GetEntityById<IQIHelpDeskTicket>(ticketId);
			if (_ticket == null) return;

			_ticketHash = (HelpDeskController.Security as HelpDeskSecurity).CalculateHash(_ticket);
			if (instanceTicket.Items["System.Nia.AuthResult"] != null)
			{
				ProcessNiaSignature(instanceTicket.Items["System.Nia.AuthResult"]);
			}
			else
			{
				_templateHelper = new TemplateHelper(this, FunctionModule.HelpDesk, "TicketSignature.htm", UnknownToken);
				_templateHelper.AddEntity("Ticket", _ticket);

				string ticketDescId = instanceTicket.Items["System.LastHelpdeskTicketDescSaved"] as string;
				if (!string.IsNullOrEmpty(ticketDescId))
				{
					IQIHelpDeskTicketDesc desc = EntityHelper.GetEntityById<IQIHelpDeskTicketDesc>(ticketDescId);
					if (desc != null)
					{
						_templateHelper.AddEntity("TicketDesc", desc);
					}
				}

				Control ctrl = _templateHelper.Process();
				if (ctrl != null)
				{
					Controls.Add(ctrl);
				}

				// Saving waits for LoadComplete, after the page has finished loading. With no
				// current action or no next action, the user goes to TicketList.
				Page.LoadComplete += (sender, args) =>
				{
					if (_isPostBack)
					{
						if (SaveData())
						{
							var action = PortalController.Navigation.GetCurrentActionItem();
							if (action.IsEmpty || String.IsNullOrEmpty(action.NextAction))
							{
								PortalController.Navigation.RedirectToAction("TicketList");
							}
							else
							{
								PortalController.Navigation.RedirectToNextAction();
							}
						}
					}
				};
			}
		}

		/// <summary>
		/// The SAML2 token is added under a NiaSecurityToken element. The lock is retried every 100
		/// ms until it is taken, then the XML is saved as UTF-8 into Signature and ProcessStatus is
		/// set to 0.
		/// </summary>
		private void ProcessNiaSignature(object objectResult)
		{
			var result = objectResult as Dingo.Authentication.Nia.INiaAuthResult;

			var stringReader = new StringReader(result.Saml2Token);
			XElement rootNia = XElement.Load(stringReader);

			var root = _ticketHash.Item2;
			root.Add(new XElement("NiaSecurityToken", rootNia));

			try
			{
				while (!EntityHelper.LockEntity(_ticket))
				{
					System.Threading.Thread.Sleep(100);
				}

				var stringWriter = new Utf8StringWriter();
				root.Save(stringWriter);

				_ticket["Signature"] = stringWriter.ToString();
				_ticket.ProcessStatus = 0;
				EntityHelper.UpdateEntity(_ticket);
			}
			finally
			{
				EntityHelper.UnlockEntity(_ticket);
			}

			PortalController.Navigation.RedirectToAction("TicketList");
		}

		/// <summary>
		/// For tickethash, the hash text is returned. For signaturexml, the XML is written as UTF-8
		/// and Base64-encoded, which is the form SaveData later reads from the signatureXml field.
		/// Other tokens return null and stay unhandled.
		/// </summary>
		protected Control UnknownToken(TokenInfo tokenInfo)
		{
			Control ctrl = null;
			string ltoken = tokenInfo.TokenName.ToLowerInvariant();
			if ("tickethash".Equals(ltoken))
			{
				tokenInfo.Handled = true;

				if (_ticketHash.Item1 == null && _ticketHash.Item2 == null)
				{
					return null;
				}
				
				string hash = _ticketHash.Item1;
				tokenInfo.Value = hash;
				return new LiteralControl(hash);
			}
			else if ("signaturexml".Equals(ltoken))
			{
				tokenInfo.Handled = true;

				if (_ticketHash.Item1 == null && _ticketHash.Item2 == null)
				{
					return null;
				}

				XElement e = _ticketHash.Item2;

				var m = new MemoryStream();
				var sw = new StreamWriter(m, Encoding.UTF8);
				e.Save(sw);
				sw.Flush();

				string data = Convert.ToBase64String(m.ToArray());

				tokenInfo.Value = data;
				return new LiteralControl(data);
			}

			return ctrl;
		}

		/// <summary>
		/// The ASCII bytes of the hash are checked against the Base64 signature and certificate.
		/// When called on a postback, the hash used is the one posted in ticketHash rather than the
		/// one computed here. A failed check logs every value and throws a DisplayableException.
		/// </summary>
		bool SaveData()
		{
			bool retVal = false;
			bool locked = false;

			try
			{
				string signature = Request.Form["ticketSignature"];
				string publicCert = Request.Form["publicCert"];
				string ticketHash = Request.Form["ticketHash"];
				string signatureXml = Request.Form["signatureXml"];

				if (_ticketHash.Item1 == null && _ticketHash.Item2 == null) _ticketHash = (HelpDeskController.Security as HelpDeskSecurity).CalculateHash(_ticket);

				string hash = _ticketHash.Item1;
				if (_isPostBack)
				{
					hash = ticketHash;
				}

				if (hash == null)
				{
					PortalController.Logging.LogItem(LogItemTypes.Error, "TicketSignature.SaveData", null, "Hash sent from client is empty.");
					throw new DisplayableException(PortalController.Globalization.GetText("Text.InvalidTicketSignature", "Digitální podpis není platný."));
				}

				retVal = (HelpDeskController.Security as HelpDeskSecurity).VerifySignature(Encoding.ASCII.GetBytes(hash), Convert.FromBase64String(signature), Convert.FromBase64String(publicCert));
				if (retVal)
				{
					locked = EntityHelper.LockEntity(_ticket);
					if (locked)
					{
						// The XML posted back from the signaturexml token gets Signature and
						// PublicCert children before it is stored.
						MemoryStream ms = new MemoryStream(Convert.FromBase64String(signatureXml));
						ms.Position = 0;

						XElement root = XElement.Load(ms);
						root.Add(new XElement("Signature", signature));
						root.Add(new XElement("PublicCert", publicCert));

						var stringWriter = new Utf8StringWriter();
						root.Save(stringWriter);

						_ticket["Signature"] = stringWriter.ToString();
						_ticket.ProcessStatus = 0;
						EntityHelper.UpdateEntity(_ticket);
					}
					else
					{
						// When the lock is taken elsewhere, the update runs on a pool thread that
						// retries every 30 ms. SaveData returns true before that save is done, and
						// the finally below unlocks only a lock taken in this thread.
						ThreadPool.QueueUserWorkItem((state) =>
						{
							try
							{
								while (!EntityHelper.LockEntity(_ticket))
								{
									System.Threading.Thread.Sleep(30);
								}
								
								MemoryStream ms = new MemoryStream(Convert.FromBase64String(signatureXml));
								ms.Position = 0;

								XElement root = XElement.Load(ms);
								root.Add(new XElement("Signature", signature));
								root.Add(new XElement("PublicCert", publicCert));

								var stringWriter = new Utf8StringWriter();
								root.Save(stringWriter);

								_ticket["Signature"] = stringWriter.ToString();
								_ticket.ProcessStatus = 0;
								EntityHelper.UpdateEntity(_ticket);
							}
							finally
							{
								EntityHelper.UnlockEntity(_ticket);
							}
						});
					}
				}
				else
				{
					string text = "FormHash:\n" + ticketHash +
					              "\n\nTicketHash:\n" + _ticketHash.Item1 +
					              "\n\nSignature:\n" + signature +
					              "\n\nPublicCert:\n" + publicCert +
					              "\n\nData:\n" + _ticketHash.Item2;
					PortalController.Logging.LogItem(LogItemTypes.Error, "TicketSignature.SaveData", null, text);
					throw new DisplayableException(PortalController.Globalization.GetText("Text.InvalidTicketSignature", "Digitální podpis není platný."));
				}
			}
			finally
			{
				if (locked)
				{
					EntityHelper.UnlockEntity(_ticket);
				}
			}

			return retVal;
		}
	}
}
