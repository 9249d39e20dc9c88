using System;
using System.Web;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Web.UI;
using FENDANIA.Portal.Common;
using TELVINIA.Web;

namespace FENDANIA.Portal
{
    partial class PortalController
    {
		public static partial class Navigation
		{
			private static string checkForUrlVariable(string action, string url)
			{
				if (!string.IsNullOrEmpty(url) && url.IndexOf("[$Action]", StringComparison.InvariantCultureIgnoreCase) > -1)
				{
					IQIFunction f = Functions.GetFunction(action);
					if (f != null)
						url = url.Replace("[$Action]", Utils.CreateWebName(f.Name ?? f.FunctionID, "default"));
					else
						url = url.Replace("[$Action]", action);
				}
				if (!string.IsNullOrEmpty(url) && url.IndexOf("[$PreviousAction]", StringComparison.InvariantCultureIgnoreCase) > -1)
				{
					string action2 = GetTicket().Items["LastQIShopAction"] as string;
					IQIFunction f = Functions.GetFunction(action2);
					if (f != null)
						url = url.Replace("[$PreviousAction]", Utils.CreateWebName(f.Name, "default"));
					else
						url = url.Replace("[$PreviousAction]", action);
				}
				return url;
			}

			private static string buildUrlInternal(NavigationItem item)
			{
				if (item.IsEmpty)
					return null;
				else
				if (item.Url == null)
					return Settings.UseShortUrls ? "[$Action]" : "[$Action].aspx";
				else
				if (string.Empty.Equals(item.Url))
					return null;
				else
				if (item.Url.StartsWith("javascript:"))
					return Settings.UseShortUrls ? (item.Url.EndsWith(".aspx") ? item.Url.Remove(item.Url.Length - 5) : item.Url) : item.Url;
				else
				{
					string url = Settings.UseShortUrls ? (item.Url.EndsWith(".aspx") ? item.Url.Remove(item.Url.Length - 5) : item.Url) : item.Url;

					return Utils.GetApplicationRoot() + url;
				}
			}

			/// <summary>
			/// Nastavi cesty pro navrat na predchozi stranku.
			/// </summary>
			public static void SetReturnPaths()
			{
				TELVINIA.Utils.Web.IInstanceTicket ticket = GetTicket();

				if (ticket != null)
				{
					HttpContext context = TELVINIA.Utils.Web.HttpCallContext.Current;

					ticket.Items["AppRelativeReturnPath"] = context.Request.AppRelativeCurrentExecutionFilePath;
					ticket.Items["ReturnPath"] = context.Request.Path;
				}
			}

			/// <summary>
			/// Zpet na predchozi stranku, ktera je ulozena v session stavu jako ReturnPath.
			/// </summary>
			public static void BackRedirect()
			{
				TELVINIA.Utils.Web.IInstanceTicket ticket = GetTicket();
				Redirect(ticket.Items["ReturnPath"] as string);
			}

			/// <summary>
			/// Redirect to url of the qiAction.
			/// </summary>
			/// <param name="action">Name of the qiAction.</param>
			/// <returns><b>True</b> if redirect was successfull.</returns>
			public static bool RedirectToAction(string action)
			{
				return RedirectToAction(action, null);
			}

			/// <summary>
			/// Redirect to url of the qiAction.
			/// </summary>
			/// <param name="action">Name of the qiAction.</param>
			/// <param name="args">Url arguments</param>
			/// <returns><b>True</b> if redirect was successfull.</returns>
			public static bool RedirectToAction(string action, string args)
			{
				string url = BuildUrl(action);
				if (!string.IsNullOrEmpty(url))
				{
					if (!string.IsNullOrEmpty(args))
						url += args.StartsWith("?") ? args : "?" + args;

					Redirect(url);
					return true;
				}
				else
					return false;
			}

			public static void RedirectToAction(NavigationItem item)
			{
				RedirectToAction(item, null);
			}

			/// <summary>
			/// Redirect to url of the qiAction.
			/// </summary>
			/// <param name="item">NavigationItem of the qiAction.</param>
			/// <param name="args">Url arguments</param>
			public static void RedirectToAction(NavigationItem item, string args)
			{
				if (item.IsEmpty)
					return;

				string url = BuildUrl(item.NextAction);
				if (!string.IsNullOrEmpty(url))
				{
					if (!string.IsNullOrEmpty(args))
						url += args.StartsWith("?") ? args : "?" + args;

					Redirect(url);
				}
			}

			/// <summary>
			/// Redirect to url of the next qiAction.
			/// </summary>
			public static void RedirectToNextAction()
			{
				RedirectToNextAction(GetCurrentActionItem());
			}

			/// <summary>
			/// Redirect to url of the next qiAction.
			/// </summary>
			/// <param name="args">Url arguments</param>
			public static void RedirectToNextAction(string args)
			{
				RedirectToNextAction(GetCurrentActionItem(), args);
			}

			/// <summary>
			/// Redirect to url of the next qiAction.
			/// </summary>
			/// <param name="item">Current qiAction</param>
			public static void RedirectToNextAction(NavigationItem item)
			{
				RedirectToNextAction(item, null);
			}

			/// <summary>
			/// Redirect to url of the next qiAction.
			/// </summary>
			/// <param name="item">Current qiAction</param>
			/// <param name="args">Url arguments</param>
			public static void RedirectToNextAction(NavigationItem item, string args)
			{
				if (item.IsEmpty)
					return;

				string url = BuildUrl(item.NextAction);
				if (!string.IsNullOrEmpty(url))
				{
					if (!string.IsNullOrEmpty(args))
						url += args.StartsWith("?") ? args : "?" + args;

					Redirect(url);
				}
			}

			/// <summary>
			/// Redirect to url of the previous qiAction.
			/// </summary>
			public static void RedirectToPreviousAction()
			{
				RedirectToPreviousAction(GetCurrentActionItem());
			}

			/// <summary>
			/// Redirect to url of the previous qiAction.
			/// </summary>
			/// <param name="args">Url arguments</param>
			public static void RedirectToPreviousAction(string args)
			{
				RedirectToPreviousAction(GetCurrentActionItem(), args);
			}

			/// <summary>
			/// Redirect to url of the previous qiAction.
			/// </summary>
			/// <param name="item">Previous qiAction</param>
			public static void RedirectToPreviousAction(NavigationItem item)
			{
				RedirectToPreviousAction(item, null);
			}

			/// <summary>
			/// Redirect to url of the previous qiAction.
			/// </summary>
			/// <param name="item">Current qiAction</param>
			/// <param name="queryString">Redirect queryString</param>
			public static void RedirectToPreviousAction(NavigationItem item, string queryString)
			{
				if (item.IsEmpty)
					return;

				string url = BuildUrl(item.PreviousAction);
				if (!string.IsNullOrEmpty(url))
				{
					if (!string.IsNullOrEmpty(queryString))
						url += queryString.StartsWith("?") ? queryString : "?" + queryString;

					Redirect(url);
				}
			}


			/// <summary>
			/// Redirect to url of the qiFunction.
			/// </summary>
			/// <param name="functionName">Name of the qiFunction.</param>
			public static void RedirectToFunction(string functionName)
			{
				RedirectToFunction(functionName, null);
			}

			/// <summary>
			/// Redirect to url of the qiFunction.
			/// </summary>
			/// <param name="functionName">Name of the qiFunction.</param>
			/// <param name="queryString">Redirect queryString</param>
			public static void RedirectToFunction(string functionName, string queryString)
			{
				string url = Functions.GetFunctionUrl(functionName);
				if (!string.IsNullOrEmpty(url))
				{
					if (!string.IsNullOrEmpty(queryString))
						url += queryString.StartsWith("?") ? queryString : "?" + queryString;

					Redirect(url);
				}
			}

			/// <summary>
			/// Transfer to url of the qiFunction.
			/// </summary>
			/// <param name="functionName">Name of the qiFunction.</param>
			public static void TransferToFunction(string functionName)
			{
				TransferToFunction(functionName, null);
			}

			/// <summary>
			/// Transfer to url of the qiFunction.
			/// </summary>
			/// <param name="functionName">Name of the qiFunction.</param>
			/// <param name="queryString">Redirect queryString</param>
			public static void TransferToFunction(string functionName, string queryString)
			{
				string url = Functions.GetFunctionUrl(functionName);
				if (!string.IsNullOrEmpty(url))
				{
					if (!string.IsNullOrEmpty(queryString))
						url += queryString.StartsWith("?") ? queryString : "?" + queryString;

					TELVINIA.Utils.Web.HttpCallContext.Current.Server.Transfer(url);
				}
			}

			public static void RedirectRaw()
			{
				if (TELVINIA.Utils.Web.HttpCallContext.Current != null)
				{
					string rawUrl = TELVINIA.Utils.Web.HttpCallContext.Current.Request.RawUrl;
					Redirect(rawUrl);
				}
			}

			public static void RedirectToCurrentUrl(HttpRequest request = null)
			{
				if (request == null)
					request = TELVINIA.Utils.Web.HttpCallContext.Current.Request;

				Redirect(request.RawUrl);
			}

			/// <summary>
			/// Redirects a client to a new URL. Specifies the new URL and whether execution of the current page should terminate.
			/// </summary>
			/// <param name="url">A string that represents the target location.</param>
			public static void Redirect(string url)
			{
				Redirect(url, true);
			}

			/// <summary>
			/// Redirects a client to a new URL.
			/// </summary>
			/// <param name="url">A string that represents the target location.</param>
			/// <param name="endResponse">true to stop processing the current page.</param>
			public static void Redirect(string url, bool endResponse)
			{
				HttpContext context = TELVINIA.Utils.Web.HttpCallContext.Current;

				if (_useQIID)
					context.Response.Redirect(url + "?_QI_QIID=" + context.Server.UrlEncode(GetTicket().ToString()), endResponse);
				else
					context.Response.Redirect(url, endResponse);

				if (!endResponse)
					TELVINIA.Utils.Web.HttpCallContext.Current.ApplicationInstance.CompleteRequest();
			}

			/// <summary>
			/// Perform a permanent redirection from the requested URL to the specified URL.
			/// </summary>
			/// <param name="url">A string that represents the target location.</param>
			public static void RedirectPermanent(string url)
			{
				RedirectPermanent(url, true);
			}

			/// <summary>
			/// Perform a permanent redirection from the requested URL to the specified URL.
			/// </summary>
			/// <param name="url">A string that represents the target location.</param>
			/// <param name="endResponse">true to stop processing the current page.</param>
			public static void RedirectPermanent(string url, bool endResponse)
			{
				HttpResponse response = HttpContext.Current.Response;

				response.Clear();
				response.Status = "301 Moved Permanently";
				response.Write("<html><head><title>Object moved</title></head><body>\r\n");
				response.Write("<h2>Object moved to <a href=\"" + HttpUtility.HtmlAttributeEncode(url) + "\">here</a>.</h2>\r\n");
				response.Write("</body></html>\r\n");
				response.RedirectLocation = url;

				if (endResponse)
					response.End();
				else
					TELVINIA.Utils.Web.HttpCallContext.Current.ApplicationInstance.CompleteRequest();
			}

			public static bool IsOnLoginPage()
			{
				return "Login".Equals(GetCurrentActionItem().Action, StringComparison.InvariantCultureIgnoreCase);
			}

			public static bool IsOnRegistrationPage()
			{
				return "Registration".Equals(GetCurrentActionItem().Action, StringComparison.InvariantCultureIgnoreCase);
			}

			public static bool IsOnNewPasswordPage()
			{
				return "NewPassword".Equals(GetCurrentActionItem().Action, StringComparison.InvariantCultureIgnoreCase);
			}

			/// <summary>
			/// A structure that represents informations about action.
			/// </summary>
			public struct NavigationItem
			{
				/// <summary>
				/// The action.
				/// </summary>
				public readonly string Action;
				/// <summary>
				/// Name of the action.
				/// </summary>
				public readonly string ActionName;
				/// <summary>
				/// Name of the control representing the action.
				/// </summary>
				public readonly string ControlName;
				/// <summary>
				/// Class name of the control.
				/// </summary>
				public readonly string ClassName;
				/// <summary>
				/// Pattern exact URL for action.
				/// </summary>
				public readonly string Url;
				/// <summary>
				/// The action that is called before this action if PostBack occurs (Detail).
				/// </summary>
				public readonly string ExecuteBefore;
				/// <summary>
				/// Previous action.
				/// </summary>
				public readonly string PreviousAction;
				/// <summary>
				/// Previous action args.
				/// </summary>
				public readonly string PreviousActionArgs;
				/// <summary>
				/// Specify if previous action should postback (Default <b>False</b>).
				/// </summary>
				public readonly bool PreviousActionPostBack;
				/// <summary>
				/// Next action.
				/// </summary>
				public readonly string NextAction;
				/// <summary>
				/// Next action args.
				/// </summary>
				public readonly string NextActionArgs;
				/// <summary>
				/// Specify if next action should postback (Default <b>False</b>).
				/// </summary>
				public readonly bool NextActionPostBack;
				/// <summary>
				/// Specify if current action should ignore rights (Default <b>False</b>).
				/// </summary>
				public readonly bool IgnoreAccessRights;
				/// <summary>
				/// Specify if input is validated (Default <b>True</b>).
				/// </summary>
				public readonly bool ValidateInput;
				/// <summary>
				/// Function module of the action.
				/// </summary>
				public readonly string FunctionModule;


				/// <summary>
				/// Initializes a new instance of the <see cref="NavigationItem"/> struct.
				/// </summary>
				/// <param name="action">The action.</param>
				/// <param name="actionName">Name of the action.</param>
				/// <param name="controlName">Name of the control representing the action.</param>
				/// <param name="className">Class name of the control.</param>
				/// <param name="functionModule">Function module of the action.</param>
				/// <param name="url">Pattern exact URL for action.</param>
				/// <param name="executeBefore">The action that is called before this action if PostBack occurs.</param>
				/// <param name="previousAction">Previous action.</param>
				/// <param name="previousActionArgs">Previous action args.</param>
				/// <param name="previousActionPostBack">Specify if previous action should postback.</param>
				/// <param name="nextAction">Next action.</param>
				/// <param name="nextActionArgs">Next action args.</param>
				/// <param name="nextActionPostBack">Specify if next action should postback.</param>
				/// <param name="validateInput">Specify if input is validated.</param>
				/// <param name="ignoreAccessRights">Specify if current action should ignore rights (Detail).</param>
				private NavigationItem(string action, string actionName, string controlName, string className, string functionModule, string url, string executeBefore, string previousAction, string previousActionArgs, bool previousActionPostBack, string nextAction, string nextActionArgs, bool nextActionPostBack, bool validateInput, bool ignoreAccessRights)
				{
					Action = action;
					ActionName = actionName;
					ControlName = controlName;
					ClassName = className;
					Url = url;
					ExecuteBefore = executeBefore;
					PreviousAction = previousAction;
					PreviousActionArgs = previousActionArgs;
					PreviousActionPostBack = previousActionPostBack;
					NextAction = nextAction;
					NextActionArgs = nextActionArgs;
					NextActionPostBack = nextActionPostBack;
					ValidateInput = validateInput;
					IgnoreAccessRights = ignoreAccessRights;
					FunctionModule = functionModule;
				}

				/// <summary>
				/// Initializes a new instance of the <see cref="NavigationItem"/> struct.
				/// </summary>
				/// <param name="item">XML element representing navigation item.</param>
				public NavigationItem(XmlElement item)
				{
					Action = item.GetAttribute("Action");
					ActionName = item.GetAttribute("ActionName");
					ControlName = item.GetAttribute("FileName");
					ClassName = item.GetAttribute("ClassName");
					FunctionModule = item.GetAttribute("FunctionModule");
					Url = item.HasAttribute("Url") ? item.GetAttribute("Url") : null;
					ExecuteBefore = item.GetAttribute("ExecuteBefore");

					PreviousAction = null;
					PreviousActionArgs = null;
					PreviousActionPostBack = false;

					XmlElement previous = item["Previous"];
					if (previous != null)
					{
						PreviousAction = previous.GetAttribute("Action");
						if (previous.HasAttribute("ActionArgs"))
							PreviousActionArgs = previous.GetAttribute("ActionArgs");
						else
							PreviousActionArgs = "Previous";
						PreviousActionPostBack = TELVINIA.Utils.Tools.StringToBool(previous.GetAttribute("PostBack"));
					}

					NextAction = null;
					NextActionArgs = null;
					NextActionPostBack = false;

					XmlElement next = item["Next"];
					if (next != null)
					{
						NextAction = next.GetAttribute("Action");
						if (next.HasAttribute("ActionArgs"))
							NextActionArgs = next.GetAttribute("ActionArgs");
						else
							NextActionArgs = "Next";
						NextActionPostBack = TELVINIA.Utils.Tools.StringToBool(next.GetAttribute("PostBack"));
					}

					ValidateInput = item.HasAttribute("ValidateInput") ? TELVINIA.Utils.Tools.StringToBool(item.GetAttribute("ValidateInput")) : true;
					IgnoreAccessRights = TELVINIA.Utils.Tools.StringToBool(item.GetAttribute("IgnoreAccessRights"));
				}

				/// <summary>
				/// Gets a value indicating whether this <see cref="NavigationItem" /> is empty.
				/// </summary>
				/// <value><see langword="true" /> if it is empty; otherwise, <see langword="false" />.</value>
				public bool IsEmpty
				{
					get { return Equals(Empty); }
				}

				public static readonly NavigationItem Empty = new NavigationItem(null, null, null, null, null, null, null, null, null, false, null, null, false, true, false);
			}

			private static IDictionary<string, NavigationItem> _items = null;
			private static string _controlsDir = "Controls";
			private static UserControl _tmpUserControl = new UserControl();
		}
	}
}
