/*
 * Implements a resumable upload over HTTP. POST creates an empty file, PATCH appends the request
 * body when Upload-Offset equals the file's current length, and HEAD reports that length. The file
 * name comes from the X-Filename header and the directory from getUploadPath; CombineUploadPath
 * rejects any name that resolves outside that directory with 400. Writes to one path are
 * serialized through a static per-path lock shared by all handler instances. A failing append is
 * retried briefly before the handler answers 423. Methods other than POST, PATCH, HEAD, OPTIONS
 * and DELETE get 405.
 */
using TELVINIA.Utils;
using TELVINIA.Web;
using FENDANIA.Portal;
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.SessionState;

namespace FENDANIA.Portal.Handlers
{
    public partial class FileUpload : IHttpHandler, IReadOnlySessionState
    {
        /// <summary>
        /// Keys are full file paths. GetOrAdd hands every request for the same path the same lock
        /// object, so creation and appends on one file do not overlap within this application
        /// domain.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> FileWriteLocks = new ConcurrentDictionary<string, object>();
        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            if (context.Request.HttpMethod.Equals("POST", StringComparison.OrdinalIgnoreCase))
            {
                HandlePostRequest(context);
            }
            else if (context.Request.HttpMethod.Equals("PATCH", StringComparison.OrdinalIgnoreCase))
            {
                HandlePatchRequest(context);
            }
            else if (context.Request.HttpMethod.Equals("HEAD", StringComparison.OrdinalIgnoreCase))
            {
                HandleHeadRequest(context);
            }
            else if (context.Request.HttpMethod.Equals("OPTIONS", StringComparison.OrdinalIgnoreCase))
            {
                HandleOptionsRequest(context);
            }
            else if (context.Request.HttpMethod.Equals("DELETE", StringComparison.OrdinalIgnoreCase))
            {
                HandleDeleteRequest(context);
            }
            else
            {
                context.Response.StatusCode = 405;
                context.Response.ContentType = "text/plain";
                context.Response.Write("Unsupported HTTP method.");
            }
        }

        private void HandlePostRequest(HttpContext context)
        {
            string fileId = context.Request.Headers["X-Filename"];
            // long.Parse throws if the Upload-Length header is missing or not a number.
            long uploadLength = long.Parse(context.Request.Headers["Upload-Length"]);
            string uploadPath = getUploadPath(context);
            string filePath = CombineUploadPath(uploadPath, fileId);
            if (filePath == null)
            {
                WriteInvalidFileName(context);
                return;
            }

            // File.Create truncates an existing file, so a repeated POST for the same name
            // restarts that upload from zero bytes.
            object fileLock = FileWriteLocks.GetOrAdd(filePath, _ => new object());
            lock (fileLock)
            {
                // Create an empty file to initiate the upload
                using (var createdFile = File.Create(filePath))
                {
                }
            }

            // The Location is fixed rather than per file; later requests identify the file again
            // through the X-Filename header.
            context.Response.StatusCode = 201;
            context.Response.AddHeader("Location", "FileUpload/TusPatch");
            context.Response.ContentType = "text/plain";
            context.Response.Write("File uploaded successfully.");
        }

        private void HandlePatchRequest(HttpContext context)
        {
            Stream fileStream = context.Request.InputStream;

            string fileId = GetFileIdFromRequest(context);
            string uploadPath = getUploadPath(context);
            string filePath = CombineUploadPath(uploadPath, fileId);
            if (filePath == null)
            {
                WriteInvalidFileName(context);
                return;
            }

            if (File.Exists(filePath))
            {
                // The offset must equal the bytes already on disk. For example, a 1000-byte file
                // accepts only Upload-Offset 1000; anything else gets 409 with the actual size in
                // Upload-Offset, which gives the client its resume point.
                long offset = long.Parse(context.Request.Headers["Upload-Offset"]);

                FileInfo file = new FileInfo(filePath);
                long fileSize = file.Length;

                // If the offset does not match the current size of the resource, return 409 Conflict
                if (offset == fileSize)
                {
                    object fileLock = FileWriteLocks.GetOrAdd(filePath, _ => new object());
                    lock (fileLock)
                    {
                        // num 0 starts the retry count, and fileSize is passed as the bytes
                        // already uploaded so the new offset can be reported.
                        AttempWriteToFile(context, 0, filePath, fileStream, fileSize);
                    }
                }
                else
                {
                    if (offset < fileSize)
                    {
                        context.Response.StatusCode = 201;
                        context.Response.ContentType = "text/plain";
                        context.Response.AddHeader("Upload-Offset", fileSize.ToString());
                    }

                    context.Response.StatusCode = 409;
                    context.Response.ContentType = "text/plain";
                    context.Response.AddHeader("Upload-Offset", fileSize.ToString());
                    context.Response.Write("Offset mismatch.");
                }
            }
            else
            {
                context.Response.StatusCode = 404;
                context.Response.ContentType = "text/plain";
                context.Response.Write("File not found.");
                HttpContext.Current.Items["System.Http404Handled"] = "1";
            }
        }

        private void HandleHeadRequest(HttpContext context)
        {
            string fileId = GetFileIdFromRequest(context);
            string uploadPath = getUploadPath(context);
            string filePath = CombineUploadPath(uploadPath, fileId);
            if (filePath == null)
            {
                WriteInvalidFileName(context);
                return;
            }

            if (File.Exists(filePath))
            {
                using (var fileStream = File.OpenRead(filePath))
                {
                    // Upload-Length reports the file's current size on disk.
                    long fileSize = fileStream.Length;

                    context.Response.StatusCode = 200;
                    context.Response.ContentType = "text/plain";
                    context.Response.AddHeader("Upload-Offset", fileStream.Position.ToString());
                    context.Response.AddHeader("Upload-Length", fileSize.ToString());
                    context.Response.Write("File information retrieved successfully.");
                }
            }
            else
            {
                context.Response.StatusCode = 404;
                context.Response.ContentType = "text/plain";
                context.Response.Write("File not found.");
                HttpContext.Current.Items["System.Http404Handled"] = "1";
            }
        }

        private string GetFileIdFromRequest(HttpContext context)
        {
            return context.Request.Headers["X-Filename"];
        }

        /// <summary>
        /// A non-empty fup selects the configuration value FileUploadPath plus fup, e.g. fup=2
        /// reads FileUploadPath2. Values starting with ~, / or . are mapped through
        /// HostingEnvironment.MapPath; others are used as given. Without a usable value, fm is
        /// parsed as an int and cast to FunctionModule to choose a temp upload directory, with
        /// QIHelpDesk as the default. A non-numeric fm makes int.Parse throw. Being virtual, this
        /// lookup can be replaced in a subclass.
        /// </summary>
        protected virtual string getUploadPath(HttpContext context)
        {
            string fup = context.Request["fup"];
            if (!string.IsNullOrEmpty(fup))
            {
                string uploadPath = PortalController.Configuration.GetConfigurationValue(null, "FileUploadPath" + fup);
                if (!string.IsNullOrEmpty(uploadPath))
                {
                    if (uploadPath[0] == '~' || uploadPath[0] == '/' || uploadPath[0] == '.')
                        return System.Web.Hosting.HostingEnvironment.MapPath(uploadPath);
                    else
                        return uploadPath;
                }
            }
            string fm = context.Request["fm"];
            return string.IsNullOrEmpty(fm) ? PortalController.Settings.GetPhysicalTempUploadDirectory(FunctionModule.QIHelpDesk) : PortalController.Settings.GetPhysicalTempUploadDirectory((FunctionModule)int.Parse(fm));
        }


        /// <summary>
        /// Takes the text between "filename " and the next comma and Base64-decodes it as UTF-8, so
        /// the filename pair must be followed by a comma.
        /// </summary>
        protected string getNameFromMetadata(string input)
        {
            string filenameKey = "filename ";
            string delimiter = ",";
            int start = input.IndexOf(filenameKey) + filenameKey.Length;
            int end = input.IndexOf(delimiter, start);
            string base64 = input.Substring(start, end - start);
            return DecodeBase64(base64);
        }

        private string GetFilePathFromRequest(HttpContext context)
        {
            string fileId = GetFileIdFromRequest(context);
            string uploadPath = getUploadPath(context);
            return CombineUploadPath(uploadPath, fileId);
        }

        private static string CombineUploadPath(string uploadPath, string fileId)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(uploadPath) ? "." : uploadPath);
            string filePath = Path.GetFullPath(Path.Combine(basePath, fileId));
            string baseDir = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            return filePath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) ? filePath : null;
        }

        private static void WriteInvalidFileName(HttpContext context)
        {
            context.Response.StatusCode = 400;
            context.Response.ContentType = "text/plain";
            context.Response.Write("Invalid file name.");
        }

        private string DecodeBase64(string input)
        {
            byte[] base64Bytes = Convert.FromBase64String(input);
            return System.Text.Encoding.UTF8.GetString(base64Bytes);
        }

        /// <summary>
        /// Appends the whole request body in FileMode.Append, with FileShare.ReadWrite so others
        /// may still open the file. On any exception it sleeps 2 ms and calls itself with num plus
        /// one, giving up to 11 attempts (num 0 through 10) before answering 423. On success,
        /// Upload-Offset is bytesUploaded plus the body length, e.g. 1000 + 500 = 1500.
        /// </summary>
        private HttpContext AttempWriteToFile(HttpContext context, int num, string filePath, Stream fileStream, long bytesUploaded)
        {
            try
            {
                using (FileStream destinationStream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    fileStream.CopyTo(destinationStream);
                }

                context.Response.StatusCode = 204;
                context.Response.ContentType = "text/plain";
                context.Response.AddHeader("Upload-Offset", (bytesUploaded + fileStream.Length).ToString());
            }
            catch (Exception)
            {
                if (num < 10)
                {
                    Thread.Sleep(2);
                    AttempWriteToFile(context, ++num, filePath, fileStream, bytesUploaded);
                }
                else
                {
                    context.Response.StatusCode = 423;
                    context.Response.ContentType = "text/plain";
                    context.Response.Write("File is being used by another process.");
                }
            }
            return context;
        }
    }
}
