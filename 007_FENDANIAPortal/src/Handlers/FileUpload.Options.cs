using System.IO;
using System.Web;

namespace FENDANIA.Portal.Handlers
{
    /// <summary>
    /// The resumable upload (tus) requests the uploader sends besides POST/PATCH/HEAD: OPTIONS asks what the server takes,
    /// DELETE ends an upload and removes its file.
    /// </summary>
    public partial class FileUpload
    {
        private void HandleOptionsRequest(HttpContext context)
        {
            context.Response.StatusCode = 204;
            context.Response.AddHeader("Tus-Resumable", "1.0.0");
            context.Response.AddHeader("Tus-Version", "1.0.0");
            context.Response.AddHeader("Tus-Extension", "creation,termination");
            context.Response.AddHeader("Allow", "GET, HEAD, POST, PATCH, DELETE, OPTIONS");
        }

        private void HandleDeleteRequest(HttpContext context)
        {
            string filePath = GetFilePathFromRequest(context);
            if (filePath == null)
            {
                WriteInvalidFileName(context);
                return;
            }

            object fileLock = FileWriteLocks.GetOrAdd(filePath, _ => new object());
            lock (fileLock)
            {
                if (!File.Exists(filePath))
                {
                    context.Response.StatusCode = 404;
                    context.Response.ContentType = "text/plain";
                    context.Response.Write("File not found.");
                    HttpContext.Current.Items["System.Http404Handled"] = "1";
                    return;
                }
                File.Delete(filePath);
            }
            FileWriteLocks.TryRemove(filePath, out object removed);
            context.Response.StatusCode = 204;
            context.Response.AddHeader("Tus-Resumable", "1.0.0");
        }
    }
}
