using System;
using System.Web;

namespace FENDANIA.Portal.Modules
{
	/// <summary>
	/// Module ovladajici GetFile a zjistujici jestli je uzivatel prihlasen. 
	/// Pokud neni uzivatel přihlášen posila se na Login stránku.
	/// </summary>
	public class GetFileModule : GetFileBase, IHttpModule
	{
		#region IHttpModule Members

		/// <summary>
		/// Inits the HTTP Module.
		/// </summary>
		/// <param name="context">The <see cref="HttpApplication"/> context.</param>
		public void Init(HttpApplication context)
		{
			// GetFile runs at BeginRequest, before the authentication events, for every request of
			// the application.
			context.BeginRequest += BeginRequest;
        }

        #region Event Handlers

        /// <summary>
        /// Processing http request.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void BeginRequest(Object sender, EventArgs e)
		{
			// The sender is the HttpApplication this module was initialized with.
			GetFile((HttpApplication)sender);
		}

        #endregion

        /// <summary>
        /// Disposes the module
        /// </summary>
        public void Dispose()
		{
		}

		#endregion
	}
}
