/*
 * Shows one help-desk ticket through a template and lets the user add a new description to it,
 * close it, or move on to the next step. OnInit reads the configuration flags. OnLoad finds the
 * ticket from the request, checks access and binds it to a one-item Repeater, whose item handler
 * runs the template. UnknownToken builds the custom tokens. When a TicketDesc input appears, it
 * creates the new description entity that SaveData later fills from the posted edit controls and
 * saves. The Next action, function links that carry SaveData, and the close link all go through
 * SaveData.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Web;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using FENDANIA.Portal;
using FENDANIA.Portal.Controls;
using FENDANIA.Portal.Security;
using TELVINIA.Utils;
using TELVINIA.Utils.Security;
using TELVINIA.Utils.Web;
using TELVINIA.Web;

namespace FENDANIA.HelpDesk.Controls
{
	public class TicketDetail : QIUserControl
	{
		private TemplateHelper _templateHelper;
		/// <summary>
		/// Ticket IC and U as text, taken from TicketIC/TicketU or parsed from the id or icu
		/// parameter; also reused to build the redirect after Next.
		/// </summary>
		private string _ticketIC;
		private string _ticketU;
		/// <summary>
		/// Set in itemDatabound before the template runs, so every token handler and SaveData can
		/// read it.
		/// </summary>
		private IQIHelpDeskTicket _ticket;
		/// <summary>
		/// Stays null until the template has an input token whose Attribute starts with
		/// "TicketDesc."; SaveData and the attachment upload token do nothing without it.
		/// </summary>
		private IQIHelpDeskTicketDesc _ticketDesc;
		/// <summary>
		/// True unless HelpDesk/TicketDetailUrlAccess is exactly "1", so a missing setting keeps
		/// URL access on.
		/// </summary>
		private bool _allowTicketDetailUrlAccess;
		/// <summary>
		/// Control produced by the nextstep token; its client ID is sent to the browser in
		/// OnPreRender.
		/// </summary>
		private Control _nextStep = null;
		private bool _allowTicketId = true;

		public TicketDetail()
		{
			FunctionName = "TicketDetail";
		}

		private bool ascendingSort
		{
			get
			{
				// A "sort" query value takes priority over the per-user stored "TicketDetailSort"
				// value. Anything other than "asc" (case-insensitive) means descending, and so
				// does a missing persistence service.
				bool val = false;
				string sort = Request.QueryString["sort"];
				if (!string.IsNullOrEmpty(sort))
				{
					val = "asc".Equals(sort, StringComparison.InvariantCultureIgnoreCase);
				}
				else
				{
					IPortalPersistence persistence = PortalController.GetService<IPortalPersistence>();
					if(persistence != null)
					{
						val = "asc".Equals(persistence.Get("TicketDetailSort", null, PortalController.User.CurrentUserId), StringComparison.InvariantCultureIgnoreCase);
					}
				}
				return val;
			}
		}

		protected override void OnInit(EventArgs e)
		{
			HelpDeskController.InitializePage(Page, false, false);

			_allowTicketDetailUrlAccess = PortalController.Configuration.GetConfigurationValue("HelpDesk", "TicketDetailUrlAccess") != "1";
			// AllowTicketDetailId defaults to "True", so encrypted id links work unless they are
			// switched off.
			_allowTicketId = Tools.ToBool(PortalController.Configuration.GetConfigurationValue(null, "AllowTicketDetailId", "True"));
			base.OnInit(e);
		}

		protected override bool checkFunctionAccessRights(bool throwException)
		{
			// With an id parameter, and both id flags on, only the function-level allowed check
			// runs instead of the base check. The ticket-level check is then decided in OnLoad.
			if (_allowTicketId && _allowTicketDetailUrlAccess && Request["id"] != null)
				return PortalController.Security.CheckAllowedFunction(FunctionName);
			else
				return base.checkFunctionAccessRights(throwException);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Without a usable id route, the user must be able to reach TicketList. Otherwise
			// nothing is built and _templateHelper stays null.
			if ((Request["id"] == null || !_allowTicketId || !_allowTicketDetailUrlAccess) && !PortalController.Security.IsAccessible("TicketList"))
				return;

			string path = getModulePath();
			// Tokens the helper does not know go to UnknownToken; TokenProcessed sees each
			// processed token so nextstep can be captured.
			_templateHelper = new TemplateHelper(this, path, "TicketDetail.htm", UnknownToken, null, null);
			_templateHelper.FormatFieldValueHandler = TemplateHelper.FormatFieldValue;
			_templateHelper.TokenProcessedHandler = TokenProcessed;

			Control ccContentBody = TELVINIA.Web.Utils.FindControlByID(this, "ContentBody", true);

			// The Repeater goes inside the ContentBody control when the template page has one,
			// otherwise directly into this control.
			Repeater rep = new Repeater();
			if (ccContentBody != null)
				ccContentBody.Controls.Add(rep);
			else
				Controls.Add(rep);

			_ticketIC = Request["TicketIC"];
			_ticketU = Request["TicketU"];
			IQIHelpDeskTicket ticket = null;
			bool checkSecurity = true;
			// TicketIC/TicketU win. Only when TicketIC is empty are the id and icu parameters
			// used, and a decoded id replaces icu.
			if (string.IsNullOrEmpty(_ticketIC))
			{
				string idTicket = Request["icu"];
				string id = Request["id"];
				if (_allowTicketId && !string.IsNullOrEmpty(id))
				{
					string tempId = id;
					try
					{
						// A leading underscore selects the AES form of the id. Other ids are read
						// as Base64 and decoded with the RC6_QI class.
						if (id[0] == '_')
						{
							// Novy mod protoze Base64 ne u vsech prohlizecu funguje ...
							id = id.Substring(1);
							AesQI aesQI = new AesQI(PortalController.Settings.ExtAppID);
							try
							{
								// If the first attempt throws, it is repeated on the URL-decoded
								// value, for ids that arrive still encoded.
								idTicket = aesQI.Decrypt(id);
							}
							catch (Exception)
							{
								idTicket = aesQI.Decrypt(HttpUtility.UrlDecode(id));
							}
						}
						else
						{
							// Stary mod - kvuli zpetne kompatibilite zachovavame ...
							byte[] AppID = System.Text.Encoding.ASCII.GetBytes(PortalController.Settings.ExtAppID);
							RC6_QI rc6 = new RC6_QI(AppID, false);

							try
							{
								idTicket = rc6.Decode(Convert.FromBase64String(id));
							}
							catch (Exception)
							{
								idTicket = rc6.Decode(Convert.FromBase64String(HttpUtility.UrlDecode(id)));
							}
						}
						// Decoded text may carry a prefix before '|', like the GUID added in the
						// development branch below; only the part after the first '|' is kept.
						int pos = idTicket.IndexOf('|');
						if (pos > -1)
							idTicket = idTicket.Substring(pos + 1);
						// An id that decodes skips the per-ticket access check, unless URL access
						// is turned off.
						checkSecurity = !_allowTicketDetailUrlAccess;
					}
					catch (Exception ex)
					{
						// Decoding errors are swallowed unless LogInvalidTicketIdException is set,
						// in which case the page fails with the raw id in the message.
						if (Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("LogInvalidTicketIdException")))
							throw new Exception("Error decoding ticket id: " + tempId, ex);
					}
				}

				if (!string.IsNullOrEmpty(idTicket))
				{
					// On a development portal, a "$$" value returns the encrypted link text for
					// the rest of the value instead of the ticket. It is built as a new GUID, then
					// '|', then the value, and URL-encoded. It replaces all the controls and ends
					// the load.
					if (idTicket.StartsWith("$$") && Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "DevelopmentPortal")))
					{
						// Vytvoreni specialniho odkazu pro navrh ...
						idTicket = idTicket.Substring(2);
						AesQI aesQI1 = new AesQI(PortalController.Settings.ExtAppID);
						idTicket = Guid.NewGuid().ToString() + "|" + idTicket;
						string hash = HttpUtility.UrlEncode(aesQI1.Encrypt(idTicket));
						Controls.Clear();
						Controls.Add(new LiteralControl(hash));
						return;
					}
					// A "$" prefix marks an AES-encrypted icu value, handled like the decoded id:
					// the prefix is stripped and the URL-access rule applies.
					if (idTicket.StartsWith("$"))
					{
						// Nove - zpetne kompatibilni zpusob ...
						AesQI aesQI = new AesQI(PortalController.Settings.ExtAppID);
						idTicket = aesQI.Decrypt(idTicket.Substring(1));
						int pos = idTicket.IndexOf('|');
						if (pos > -1)
							idTicket = idTicket.Substring(pos + 1);
						checkSecurity = !_allowTicketDetailUrlAccess;
					}

					// Splits on '_' or ','. For example, "123_4" gives IC "123" and U "4", while
					// "123" gets the default node as U. Three or more parts set nothing, so the
					// ticket is not found.
					string[] mr = idTicket.Split(new[] { '_', ',' });
					if (mr.Length == 1)
					{
						_ticketIC = mr[0];
						_ticketU = PortalController.Settings.GetDefaultNode();
					}
					else if (mr.Length == 2)
					{
						_ticketIC = mr[0];
						_ticketU = mr[1];
					}
				}
			}
			if (!string.IsNullOrEmpty(_ticketIC))
			{
				long ic;
				int u;
				// Non-numeric IC or U ends the load silently, with an empty Repeater and no "not
				// found" message.
				if (!long.TryParse(_ticketIC, out ic) || !int.TryParse(_ticketU, out u))
				{
					// Predan neIC_U
					return;
				}
				ticket = PortalController.Entity.GetEntityByICU<IQIHelpDeskTicket>(long.Parse(_ticketIC), int.Parse(_ticketU));
			}
			// The iid fallback finds the ticket by InternalID and always applies the per-ticket
			// access check.
			if (ticket == null && !string.IsNullOrEmpty(Request["iid"]))
			{
				ticket = EntityHelper.GetEntity<IQIHelpDeskTicket>("InternalID", Request["iid"]);
				checkSecurity = true;
			}
			if (ticket != null)
			{
				bool access = !checkSecurity || HelpDeskController.Security.IsTicketAccessible(ticket);
				if (access)
				{
					rep.ItemDataBound += itemDatabound;
					rep.DataSource = new object[] { ticket };
					rep.DataBind();
				}
				else
				{
					Controls.Add(new LiteralControl(string.Format("<div class=\"NoTicketRights\">{0}</div>", PortalController.Globalization.GetText("Text.NoTicketRights", "Nemáte oprávnění na tento požadavek."))));
					return;
				}
			}
			else
			{
				Controls.Add(new LiteralControl(string.Format("<div class=\"TicketNotFound\">{0}</div>", PortalController.Globalization.GetText("Text.TicketNotFound", "Požadavek nenalezen"))));
				return;
			}

			// Nastavim stranku pokud jde o QIPageBase ...
			QIPageBase pg = Page as QIPageBase;
			if (pg != null)
			{
				pg.SetPageScrollPosition();
			}

			// LoadComplete runs after the postback event handlers, so Next saves only after the
			// control events have run. The redirect keeps the ticket reachable by passing the id,
			// else TicketIC/TicketU, else icu.
			Page.LoadComplete += delegate(object o, EventArgs args)
			{
				if (navigationAction == "Next")
				{
					if (SaveData())
					{
						// Redirekce na dalsi stranku ...
						string redirectParams = null;
						if (_allowTicketId && !string.IsNullOrEmpty(Request["id"]))
						{
							redirectParams = string.Format("id={0}", Uri.EscapeDataString(Request["id"]));
						}
						else if (!string.IsNullOrEmpty(_ticketIC))
						{
							redirectParams = string.Format("TicketIC={0}&TicketU={1}", _ticketIC, _ticketU);
						}
						else if (!string.IsNullOrEmpty(Request["icu"]))
						{
							redirectParams = string.Format("icu={0}", Request["icu"]);
						}
						PortalController.Navigation.RedirectToNextAction(redirectParams);
					}
				}
			};
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// Nastaveni promennych prohlizece pro praci s HelpDesk strankami
			HelpDeskUtils.SetPageVariables(Page);

			if (_nextStep != null)
			{
				// Client script uses this ID as the button that submits the help-desk form.
				PortalController.WebPage.RegisterDocReadyScript("submitBtn", "QIHelpDesk.submitButtonID = '" + _nextStep.ClientID + "';\n");
			}
		}

		#region = Event handlers =

		private void itemDatabound(object sender, RepeaterItemEventArgs e)
		{
			if (!(e != null && e.Item != null) || e.Item.DataItem == null) return;
			// _ticket must be set before Process, because Process calls UnknownToken, which reads
			// _ticket for status and rights checks.
			_ticket = e.Item.DataItem as IQIHelpDeskTicket;

			_templateHelper.AddEntity("Ticket", _ticket);
			_templateHelper.DefaultEntity = _ticket;
			Control reqDet = _templateHelper.Process();

			e.Item.Controls.Add(reqDet);
		}

		/// <summary>
		/// Two chains of branches run in turn: the first covers sort, attachment,
		/// canaddnewticketdesc and input, and the second covers upload, links, print, close and
		/// descriptions. A token that leaves Handled false goes to the general help-desk handler at
		/// the end.
		/// </summary>
		private Control UnknownToken(TokenInfo tokenInfo)
		{
			Control ctr = null;
			string methodName = tokenInfo.TokenName.ToLowerInvariant();
			if ("sortselection".Equals(methodName))
			{
				return createSortSelectionControl(tokenInfo);
			}
			else if ("attachment".Equals(methodName))
			{
				return HelpDeskUtils.GetTicketDescAttachment(tokenInfo);
			}
			else if ("canaddnewticketdesc".Equals(methodName))
			{
				tokenInfo.Handled = true;
				int intTicketStatus = 0;
				bool hasIntTicketStatus = true;
				// AllowNewTicketDescStatus is a bit mask tested against the ticket status. If it
				// is missing or not numeric, every status is allowed.
				if (int.TryParse(PortalController.Configuration.GetConfigurationValue("HelpDesk", "AllowNewTicketDescStatus"), out intTicketStatus))
				{
					hasIntTicketStatus = Tools.IsBitSet(intTicketStatus, _ticket.TicketStatus);
				}
				string strMessage;
				IQIUser user = PortalController.GetUser() as IQIUser;
				// An Active value of 2 is the value the input branch treats as an unconfirmed
				// registration, and it blocks adding here as well.
				bool canAddNewTicketDescription = hasIntTicketStatus &&
					PortalController.Security.CheckAllowedFunction("NewTicketDesc") &&
					PortalController.Security.IsAccessible("NewTicketDesc") &&
					(user == null || user.Active != 2) &&
					HelpDeskController.Security.CanAddNewTicketDescription(_ticket, out strMessage);

				// The boolean goes into Value for template conditions; the literal renders it as
				// "True" or "False".
				tokenInfo.Value = canAddNewTicketDescription;
				return new LiteralControl(canAddNewTicketDescription.ToString());
			}
			else if ("input".Equals(methodName))
			{
				string attribute = tokenInfo.GetPropertyValue("Attribute");
				// Only TicketDesc fields are editable here. Ticket fields get an inline error, and
				// other attributes go to the general handler.
				if (attribute.StartsWith("TicketDesc.", StringComparison.InvariantCultureIgnoreCase))
				{
					tokenInfo.Handled = true;
                    int intTicketStatus2 = 0;
					bool hasIntTicketStatus = true;
					if (int.TryParse(PortalController.Configuration.GetConfigurationValue("HelpDesk", "AllowNewTicketDescStatus"), out intTicketStatus2))
                    {
                        hasIntTicketStatus = Tools.IsBitSet(intTicketStatus2, _ticket.TicketStatus);
                    }
					// When the status mask, function rights or ticket rules forbid a new
					// description, the input renders nothing.
					if (!hasIntTicketStatus)
					{
						return null;
					}
					if (!PortalController.Security.CheckAllowedFunction("NewTicketDesc") ||
						!PortalController.Security.IsAccessible("NewTicketDesc"))
					{
						return null;
					}
					string strMessage;
					if (!HelpDeskController.Security.CanAddNewTicketDescription(_ticket, out strMessage))
					{
						return null;
					}
					IQIUser loggedUser = PortalController.GetUser() as IQIUser;
					if (loggedUser.Active == 2)
					{
						// Uzivatel zatim neni confirmed
						Control addDesc7 = new LiteralControl("<span class=\"error\">" + PortalController.Globalization.GetText("Text.RegNotConfirmed", "Vyčkejte do potvrzení Vaší registrace ze strany provozovatele.") + "</span>");
						return addDesc7;
					}
					// Handled is reset so the general handler builds the real edit control, bound
					// to the TicketDesc entity registered below.
					tokenInfo.Handled = false;
					_ticketDesc = EntityHelper.CreateNewEntity<IQIHelpDeskTicketDesc>();
					_ticketDesc.TicketIC = _ticket.IC;
					_ticketDesc.TicketU = _ticket.U;
					// An anonymous user's description is credited to the ticket's own login and
					// user name.
					if (!loggedUser.IsAnonymous)
					{
						// Nastavime uzivatele ...
						_ticketDesc.LoginIC = loggedUser.IC;
						_ticketDesc.LoginU = loggedUser.U;
						_ticketDesc.UserName = loggedUser.UserName;
					}
					else
					{
						_ticketDesc.LoginIC = _ticket.LoginIC;
						_ticketDesc.LoginU = _ticket.LoginU;
						_ticketDesc.UserName = _ticket.UserName;
					}
					_templateHelper.AddEntity("TicketDesc", _ticketDesc);

					HelpDeskController.SetAuthenticationExpiration();
				}
				else if (attribute.StartsWith("Ticket.", StringComparison.InvariantCultureIgnoreCase))
				{
					tokenInfo.Handled = true;
					ctr = new LiteralControl("<span class=\"error\">Ticket editing not allowed in this function. Please check your template.</span>");
				}
			}
			// The upload renders only after a TicketDesc input has created _ticketDesc, so in the
			// template it must follow that input.
			if ("attachmentupload".Equals(methodName))
			{
				tokenInfo.Handled = true;
				if (_ticketDesc == null) return null;
				ctr = HelpDeskTemplateTokenHandlers.AttachmentUpload(tokenInfo);
				if (ctr != null)
				{
					tokenInfo.IgnoreProperties = true;
				}
			}
			else if ("functionlink".Equals(methodName))
			{
				string funcName = tokenInfo.GetPropertyValue("Function").ToLowerInvariant();
				// The edit link is removed when the EditTicket function is not accessible, when
				// the AllowEditTicketStatus mask excludes the status, or when the ticket is not
				// editable. A missing EditTicket function does not block it.
				if ("editticket".Equals(funcName))
				{
					// Can be link to edit ticket ...
					bool allow = true;
					IQIFunction editTicketFunction = PortalController.Functions.GetFunction("EditTicket");
					if (editTicketFunction != null && !editTicketFunction.IsAccessible())
					{
						allow = false;
					}
					if (allow)
					{
						int intTicketStatus = 0;
						if (int.TryParse(PortalController.Configuration.GetConfigurationValue("HelpDesk", "AllowEditTicketStatus"), out intTicketStatus))
						{
							allow = Tools.IsBitSet(intTicketStatus, _ticket.TicketStatus);
						}
					}
					if (!HelpDeskController.Security.IsTicketEditable(_ticket) || !allow)
					{
						tokenInfo.Handled = true;
						tokenInfo.MainControl = null;
						return null;
					}
				}
				else if ("newticketdesc".Equals(funcName))
				{
					// Can be link to new ticket desc ...
					bool allow = true;
					IQIFunction editTicketFunction = PortalController.Functions.GetFunction("NewTicketDesc");
					if (editTicketFunction != null && !editTicketFunction.IsAccessible())
					{
						allow = false;
					}
					if (allow)
					{
						int intTicketStatus = 0;
						if (int.TryParse(PortalController.Configuration.GetConfigurationValue("HelpDesk", "AllowNewTicketDescStatus"), out intTicketStatus))
						{
							allow = Tools.IsBitSet(intTicketStatus, _ticket.TicketStatus);
						}
					}
					if (!HelpDeskController.Security.CanAddNewTicketDescription(_ticket) || !allow)
					{
						tokenInfo.Handled = true;
						tokenInfo.MainControl = null;
						return null;
					}
				}
				else if (tokenInfo.HasProperty("SaveData"))
				{
					TokenInfo cloned = tokenInfo.Clone();
					tokenInfo.Handled = true;
					tokenInfo.RemoveProperty("SaveData");
					tokenInfo.RemoveProperty("SendData");
					ctr = CommonTemplateTokenHandlers.CreateFunctionLink(tokenInfo, (sender, args) => functionLinkClicked(sender, args, cloned));
					if (ctr != null)
					{
						ctr.ID = "Submit";
						TELVINIA.Web.Utils.SetControlAttributeValue(ctr, "onclick", "QIHelpDesk.submitButtonID = this.id;");
					}
				}
			}
			else if ("printticketdetail".Equals(methodName))
			{
				string displayType = tokenInfo.GetPropertyValue("DisplayType");
				// The default is a button. Display types other than "link" or "button" leave ctr
				// null, so the token goes to the general handler.
				if (string.IsNullOrEmpty(displayType))
					displayType = "button";
				if ("link".Equals(displayType, StringComparison.InvariantCultureIgnoreCase))
				{
					tokenInfo.RemoveProperty("DisplayType");
					HyperLink linkToReport = new HyperLink();
					linkToReport.Text = tokenInfo.GetPropertyValue("Text", true);
					ctr = linkToReport;
				}
				if ("button".Equals(displayType, StringComparison.InvariantCultureIgnoreCase))
				{
					Button btnToReport = new Button();
					btnToReport.CausesValidation = false;
					btnToReport.Text = tokenInfo.GetPropertyValue("Text", true);
					ctr = btnToReport;
				}
				if (ctr != null)
				{
					tokenInfo.Handled = true;
					tokenInfo.IgnoreProperties = true;
					CommonTemplateTokenHandlers.SetControlAttributes(ctr, tokenInfo);
					// A user_PrintTicketDetail.aspx file in the module folder overrides the
					// standard print page.
					string reportPage = PortalController.Settings.GetModuleDirectory(FunctionModule.HelpDesk) + "user_PrintTicketDetail.aspx";
					if (!System.IO.File.Exists(MapPath(reportPage)))
						reportPage = PortalController.Settings.GetModuleDirectory(FunctionModule.HelpDesk) + "PrintTicketDetail.aspx";
					string prms = string.Empty;
					if (_allowTicketId && Request["id"] != null)
					{
						prms += "&id=" + HttpUtility.UrlEncode(Request["id"]);
					}
					tokenInfo.RemoveProperty("Params.IC");
					tokenInfo.RemoveProperty("Params.U");
					(ctr as WebControl).Attributes["onclick"] = string.Format("window.open('{0}?icu={1}{2}'); return false;",
						ResolveUrl(reportPage), HttpUtility.UrlEncode(Request["icu"]), prms);
				}
			}
			else if ("closeticket".Equals(methodName))
			{
				// An already closed ticket, or a user without the close right, gets no link.
				if (_ticket.TicketStatus == (int)HelpDeskTicketStatus.Closed ||
					!HelpDeskController.Security.CanCloseTicket(_ticket))
				{
					tokenInfo.Handled = true;
					tokenInfo.MainControl = null;
					return null;
				}
				string text = tokenInfo.GetPropertyValue("Text", true);
				if (string.IsNullOrEmpty(text))
					text = PortalController.Globalization.GetShortText("CloseTicket");
				// On click the ticket is saved as Closed with NoProcess, then any typed
				// description is saved. CloseTicket may add a system description and redirect.
				// ProcessStatus then goes back to None.
				ctr = CommonTemplateTokenHandlers.CreateLink(tokenInfo, null, text, null, null, (sender, args) =>
					{
						// Uzavirame ticket ...
						_ticket.TicketStatus = (int)HelpDeskTicketStatus.Closed;
						_ticket.ProcessStatus = (int)HelpDeskTicketProcessStatus.NoProcess;
						EntityHelper.UpdateEntity(_ticket);
						SaveData();
						CloseTicket(tokenInfo);
						_ticket.ProcessStatus = (int)HelpDeskTicketProcessStatus.None;
						EntityHelper.UpdateEntity(_ticket);
					});
				if (ctr != null)
				{
					tokenInfo.Handled = true;
					tokenInfo.IgnoreProperties = true;
					CommonTemplateTokenHandlers.SetControlAttributes(ctr, tokenInfo);
					ctr = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, ctr);
				}
			}
			else if ("ticketdescriptions".Equals(methodName) && ascendingSort)
			{
					// Handled stays false, so the general handler renders the list, with the
					// SortAscending property added.
					tokenInfo.SetProperty("SortAscending", "1");
			}
			if (tokenInfo.Handled == false)
				ctr = HelpDeskTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);

			return ctr;
		}

		private void functionLinkClicked(object sender, EventArgs e, TokenInfo tokenInfo)
		{
			// When postback is active - save data and redirect to requested function ...
			if (SaveData())
			{
				PortalController.Navigation.RedirectToFunction(tokenInfo.GetPropertyValue("Function"));
			}
		}

		private Control createSortSelectionControl(TokenInfo tokenInfo)
		{
			tokenInfo.Handled = true;
			CheckBox result = new CheckBox();
			result.CausesValidation = false;
			result.AutoPostBack = true;

			if (tokenInfo.HasProperty("Class")) result.CssClass = tokenInfo.GetPropertyValue("Class");

			// The localized default is used only when the Text property is null, not when it is
			// empty.
			result.Text = tokenInfo.GetPropertyValue("Text", true) ?? getText("Text.Ascending", "Vzestupně");

			// The order in effect when the control was built decides the toggle: the handler
			// always switches to the opposite order.
			bool asc = ascendingSort;
			result.Checked = asc;
			result.CheckedChanged += delegate(object e, EventArgs s)
			{
				// Remember scroll left/top position ...
				string qsPos = Context.Items["CurrentPagePos"] as string ?? Request["scroll"];
				string originalUrl = Context.Items["UrlRewrite:OriginalUrl"] as string;
				// The URL from before rewriting is used; Uri needs it to be an absolute URL.
				Uri url = new Uri(originalUrl);
				// we need to remove the query string from URL ...
				string redirectTo = url.LocalPath;
				NameValueCollection qs = HttpUtility.ParseQueryString(url.Query ?? string.Empty);
				IPortalPersistence persistence = PortalController.GetService<IPortalPersistence>();
				// With persistence, the choice is stored per user and "sort" is dropped from the
				// query so it cannot override it. Without it, the choice travels in the query. For
				// example, "/t?sort=asc" becomes "/t" when switching to descending.
				if (persistence != null)
				{
					if (!asc)
					{
						persistence.Set("TicketDetailSort", null, PortalController.User.CurrentUserId, "asc");
					}
					else
					{
						persistence.Remove("TicketDetailSort", null, PortalController.User.CurrentUserId);
					}
					qs.Remove("sort");
				}
				else
				{
					if (!asc)
					{
						qs["sort"] = "asc";
					}
					else
					{
						qs.Remove("sort");
					}
				}
				if (!string.IsNullOrEmpty(qsPos))
				{
					qs["scroll"] = qsPos;
				}
				else
				{
					qs.Remove("scroll");
				}
				string newQs = qs.ToString();
				if (!string.IsNullOrEmpty(newQs))
					redirectTo = url.LocalPath + "?" + newQs;

				PortalController.Navigation.Redirect(redirectTo);
			};

			tokenInfo.MainControl = result;
			return result;
		}

		private void CloseTicket(TokenInfo tokenInfo)
		{
			// The close right is checked again on postback, because the link was built earlier.
			if (!HelpDeskController.Security.CanCloseTicket(_ticket))
				return;

			bool createTicketDesc = Tools.StringToBool(tokenInfo.GetPropertyValue("CreateTicketDesc", true));
			if (createTicketDesc)
			{
				IQIHelpDeskTicketDesc desc = EntityHelper.CreateNewEntity<IQIHelpDeskTicketDesc>();
				desc.TicketIC = _ticket.IC;
				desc.TicketU = _ticket.U;
				// Get current user ...
				IQIUser user = PortalController.GetUser() as IQIUser;
				// With no user, or an unconfirmed one, it returns before saving or redirecting.
				if (user == null || user.Active == 2)
				{
					// Uzivatel neni prihlasen nebo neni confirmed
					return;
				}
				if (!user.IsAnonymous)
				{
					// Nastavime uzivatele ...
					desc.LoginIC = user.IC;
					desc.LoginU = user.U;
					desc.UserName = user.UserName;
				}
				else
				{
					desc.LoginIC = _ticket.LoginIC;
					desc.LoginU = _ticket.LoginU;
					desc.UserName = _ticket.UserName;
				}
				desc.Date = DateTime.Now;
				desc.IsFirst = false;
				desc.Direction = (int)HelpDeskTicketDescDirection.NotSet;
				desc.IsSystemCreated = true;
				// The TicketDescText property sets the text; without it the localized
				// Text.TicketClosedDesc is used. The HTML copy holds the same unescaped text.
				if (tokenInfo.HasProperty("TicketDescText"))
					desc.Description = tokenInfo.GetPropertyValue("TicketDescText", true);
				else
					desc.Description = PortalController.Globalization.GetText("Text.TicketClosedDesc");
				desc.DescriptionHTML = desc.Description;
				EntityHelper.SaveEntity(desc);
			}

			// Reloading the same URL shows the ticket with its new status.
			PortalController.Navigation.Redirect(Context.Request.RawUrl);
		}

		/// <summary>
		/// A token was processed
		/// </summary>
		/// <param name="tokenInfo">Token info</param>
		/// <param name="result">Processed value information and possibly handler set in MainControl property</param>
		protected virtual void TokenProcessed(TokenInfo tokenInfo, ref Control result)
		{
			if (tokenInfo.TokenName.ToLowerInvariant() == "nextstep")
			{
				// The captured control is used in OnPreRender and gets client-side validation on
				// click.
				_nextStep = result;

				HelpDeskUtils.SetOnClickValidation(result, true);
			}
		}

		protected virtual bool SaveData()
		{
			// Attachment sizes are checked first, so too-large uploads fail even when no
			// description is being added.
			if (!HelpDeskController.Attachments.CheckAttachmentSizes(Request))
			{
				handleException(new Exception(PortalController.Globalization.GetText("Text.AttachmentTooLarge", "Byla překročena povolená maximální velikost přílohy.")));
				return false;
			}

			if (_ticketDesc == null)
				return false;

			bool isAllValid = true;
			Control firstInvalid = null;
			IEntityPropertyMapper mapper = EntityHelper.GetEntityPropertyMapper(_ticketDesc);

			// Each edit control is checked with the validator whose ID is "validator_" plus the
			// control ID. Invalid fields are not copied, and the first one gets focus.
			processEditControls(this, (Control edit, string name, string entityName, string attrName, string value) =>
				{
					bool canSet = true;
					// Check control validation ...
					IValidator validator = TELVINIA.Web.Utils.FindControlByID(this, "validator_" + edit.ID, true) as IValidator;
					if (validator != null)
					{
						validator.Validate();
						if (!validator.IsValid)
						{
							isAllValid = false;
							canSet = false;
							if (firstInvalid == null) firstInvalid = edit;
						}
					}

					if (canSet)
					{
						// A value is copied when the field has text or when the entity already
						// holds a value, so a cleared field also empties the property. The
						// converted value is only compared; the raw string is stored.
						if (!string.IsNullOrEmpty(value)
						    || !_ticketDesc.IsPropertyEmpty(attrName))
						{
							// Nastavi se jen je-li neco vyplneno v editacnim poli ...
							Type pt = mapper.GetPropertyType(attrName);
							object newValue = TypeConverter.ChangeType(value, pt);
							object oldValue = _ticketDesc[attrName];
							if (oldValue == null && !string.IsNullOrEmpty(attrName) || !oldValue.Equals(newValue))
								_ticketDesc[attrName] = value;
						}
					}

					return true;
				});

			if (!isAllValid)
			{
				firstInvalid.Focus();
				return false;
			}

			// With no text in either description field nothing is saved, yet true is returned, so
			// Next and function links still go on.
			if (string.IsNullOrEmpty(_ticketDesc.DescriptionHTML) && string.IsNullOrEmpty(_ticketDesc.Description))
			{
				return true;
			}

			// Nastavime dalsi udaje ...
			long ic;
			int u;
			PortalController.Entity.CreateTempICU(out ic, out u);
			_ticketDesc.IC = ic;
			_ticketDesc.U = u;
			_ticketDesc.LastUpdate = new DateTime(1800, 1, 1);
			_ticketDesc.Date = DateTime.Now;
			_ticketDesc.IsFirst = false;
			_ticketDesc.Direction = (int)HelpDeskTicketDescDirection.NotSet;
			if (string.IsNullOrEmpty(_ticketDesc.DescriptionHTML)
			    && !string.IsNullOrEmpty(_ticketDesc.Description))
				_ticketDesc.DescriptionHTML = PortalController.Globalization.AutoFormatText(System.Security.SecurityElement.Escape(_ticketDesc.Description));

			// Pokud jsou vybrany nejake soubory pro attachment tak je nahodime ...
			try
			{
				// Attachment failures are logged and the description is still saved.
				checkAttachments();
			}
			catch (Exception ex)
			{
				PortalController.Logging.LogException(ex, "NewTicketDesc", null);
			}

			// Ulozime novy ticketDesc ...
			EntityHelper.SaveEntity(_ticketDesc);
			IInstanceTicket instTicket = PortalController.GetTicket();
			if(instTicket != null)
			{
				// The saved IDs are published on the instance ticket for later processing in the
				// request.
				instTicket.Items["System.LastHelpdeskTicketDescSaved"] = _ticketDesc.InternalID?.ToString();
			}

			bool saveTicket = false;

			IEntityPropertyMapper ticketMapper = EntityHelper.GetEntityPropertyMapper(_ticket);
			// Tickets that have a Signature property get it cleared whenever a description is
			// added.
			if (ticketMapper != null && ticketMapper.HasProperty("Signature"))
			{
				_ticket["Signature"] = null;
				saveTicket = true;
			}

			int intTicketStatus3;
			// TicketStatusNewDesc defaults to -1, which leaves the status unchanged; a value of 0
			// or more replaces the status.
			if (!int.TryParse(PortalController.Configuration.GetConfigurationValue("HelpDesk", "TicketStatusNewDesc", "-1"), out intTicketStatus3))
				intTicketStatus3 = -1;
			if (intTicketStatus3 > -1)
			{
				// Change ticket status on a new description
				_ticket.State |= EntityState.IgnoreSave;
				_ticket.TicketStatus = intTicketStatus3;
				saveTicket = true;
				_ticket.State ^= EntityState.IgnoreSave;
			}
			
			if (saveTicket)
			{
				_ticket.State |= EntityState.IgnoreSave;
				EntityHelper.SaveEntity(_ticket);
				_ticket.State ^= EntityState.IgnoreSave;
				if(instTicket != null)
				{
					instTicket.Items["System.LastHelpdeskTicketSaved"] = _ticket.InternalID?.ToString();
				}
			}

			return true;
		}

		private void checkAttachments()
		{
			// V pripade nahravani souboru pomoci HTML5 pak jsou v qiTempNames se ulozeny hodnoty odesilanych souboru ...
			if (!string.IsNullOrEmpty(Request.Form["qiTempNames"]))
			{
				HelpDeskController.Attachments.HandleUploadedAttachments(_ticketDesc, Request.Form["qiTempNames"].Normalize());
			}
			else
			{
				HelpDeskController.Attachments.SaveAttachments(_ticketDesc, Request);
			}
		}

		#endregion
	}
}
