/*
 * Handles application errors. A ThreadAbortException found anywhere in the inner-exception chain
 * is cleared so it produces no error response. Any other error is left in place and its type,
 * message and stack trace are written to ~/err.txt.
 */
using System;
using System.IO;
using System.Threading;
using System.Web;

namespace FENDANIA.Portal.Installer
{
public class ThreadAbortSilencerModule : IHttpModule
{
    private HttpApplication _context = null;
	#region IHttpModule Members

	public void Init(HttpApplication context)
	{
        _context = context;
		context.Error += new System.EventHandler(context_Error);
	}

	void context_Error(object sender, System.EventArgs e)
	{
        if (_context != null)
        {
            Exception ex = _context.Server.GetLastError();
            while (ex != null)
            {
                if (ex is ThreadAbortException)
                {
                    _context.Server.ClearError();
                    return;
                }
                ex = ex.InnerException;
            }

            // The chain walk left ex null, so the outermost error is fetched again for the report.
            ex = _context.Server.GetLastError();
            File.WriteAllText(_context.Server.MapPath("~/err.txt"), ex.GetType().Name + "\n\n" + ex.Message + "\n\n" + ex.StackTrace);
        }
	}

	public void Dispose()
	{
        if (_context != null)
        {
            // A new delegate for the same target and method compares equal, so this removes the
            // handler added in Init.
            _context.Error -= new System.EventHandler(context_Error);
            _context = null;
        }
	}

	#endregion
}
}
