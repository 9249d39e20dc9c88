/*
 * Declares the upload-status event handler in the usual sender-and-arguments form.
 */
using FENDANIA.Portal.Entities;
using TELVINIA.Web;

namespace FENDANIA.Portal.HttpModules

{
	#region "Delegates"

	public delegate void UploadStatusEventHandler(object sender, UploadStatusEventArgs e);

	#endregion "Delegates"
}
