/*
 * Signs the user out as soon as the control loads, then redirects. The target is the URL of the
 * function named by ReturnFunction. Otherwise it is the returnurl parameter if isLocalUrl accepts
 * it. Failing both, it is the application root after a Login action, or else the default
 * function's URL. Exceptions from sign-out or redirect are swallowed.
 */
using System;
using System.Web;
using System.Web.Security;

namespace FENDANIA.Portal.Controls
{

public class Logoff : QIUserControl, ITokenAware

  {
	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		try
		{
		  logoff();
		  redirect();
		}
		catch (Exception)
		{
		}
	}

	private void logoff()
	 {
	  try
	  {
		PortalController.Security.Logout(true, true);
	  }
	  catch (Exception) { }
	 }

	private void redirect()
	{
	  if (!string.IsNullOrEmpty(Request["ReturnFunction"]))
	  {
		IQIFunction function = PortalController.Functions.GetFunction(Request["ReturnFunction"]);
		// An unknown function name falls back to the default function. If neither exists, the
		// returnurl rules below apply.
		if (function == null) function = PortalController.Functions.GetDefaultFunction();
		if (function != null)
		{
		  string url = PortalController.Functions.GetFunctionUrl(function);
		  PortalController.Navigation.Redirect(url);
		  return;
		}
	  }
	  if (!isLocalUrl(Request["returnurl"]))
	  {
		if ("Login".Equals(PortalController.GetTicket().Items["Action"]))
		{
		  PortalController.Navigation.Redirect(PortalController.Settings.ApplicationPath);
		}
		else
		{
		  PortalController.Navigation.Redirect(PortalController.Functions.GetFunctionUrl(PortalController.Functions.GetDefaultFunction()));
		}
	  }
	  else
	  {
		PortalController.Navigation.Redirect(Request["returnurl"]);
	  }
	 }

	private bool isLocalUrl(string url)
	{
	  if (string.IsNullOrEmpty(url)) return false;
	  string path = url.Trim();
	  foreach (char c in path)
	  {
		if (char.IsControl(c)) return false;
	  }
	  if (path.StartsWith("~/")) path = path.Substring(1);
	  if (path.StartsWith("//") || path.StartsWith("/\\") || path.StartsWith("\\")) return false;
	  Uri uri;
	  if (!Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out uri)) return false;
	  if (!uri.IsAbsoluteUri) return true;
	  return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
		&& string.Equals(uri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
	}

    #region ITokenAware Members
	  
	  private TokenInfo _tokenInfo = null;
	  public void SetToken(TokenInfo tokenInfo)
      {
	    _tokenInfo = tokenInfo;
      }
    #endregion
}
}
