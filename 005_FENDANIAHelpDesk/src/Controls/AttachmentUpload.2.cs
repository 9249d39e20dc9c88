/*
 * An HTTP handler that stores uploaded files in a folder and serves them back, choosing the action
 * from the "act" query value: getSize, get, rm, or (by default) upload. Each upload has a handle,
 * taken from the X-qiTempName header or made as a new GUID, and is stored as handle + "_" + file
 * name, so later chunks append to the same file. The JSON result returns the handle for the client
 * to send back with later calls. getSize and get use qiTempName as the whole stored name, while rm
 * adds "_" + name itself. Every path goes through combineUploadPath, and downloads go through the
 * DownloadFile overloads, which handle Range, If-Range and throttling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Hosting;
using FENDANIA.Portal;
using TELVINIA.Utils;
using TELVINIA.Utils.Web;
using Newtonsoft.Json;
using Math = System.Math;

namespace FENDANIA.HelpDesk.Controls
{
	public class Handler : IHttpHandler
	{
		public void ProcessRequest(HttpContext context)
		{
			try
			{
                string range = context.Request.Headers["Content-Range"];
                string start = null;
                string end = null;
                // For a header "bytes 1000-1999/5000", Substring(6) leaves "1000-1999/5000", the
                // part before '/' is "1000-1999", and the split gives start "1000" and end "1999".
                // A value without '-' throws and ends in the catch below.
                if (!string.IsNullOrEmpty(range))
                {
                    string content = range.Substring(6); // for 'bytes *'
                    string fileData = content.Split('/')[0];
                    string[] startEnd = fileData.Split('-');
                    start = startEnd[0];
                    end = startEnd[1];

                    context.Response.AddHeader("Range:", "0-" + end);
                }

				context.Response.ContentType = "text/plain";

				List<ViewDataUploadFilesResult> listResult = new List<ViewDataUploadFilesResult>();

				// The folder is resolved on each request from the fup or fm parameters and is
				// created on first use.
				string uploadPath = getUploadPath(context);
				if (!Directory.Exists(uploadPath)) Directory.CreateDirectory(uploadPath);

				// getSize reports the stored length, or 0 when the file does not exist. This lets
				// a client find out how much of a chunked upload has already arrived.
				if (context.Request.QueryString["act"] == "getSize")
				{
					string qiTempName = context.Request["qiTempName"];

					string fullFileName = combineUploadPath(uploadPath, qiTempName);
					long fileSize = 0;

					var fi = new FileInfo(fullFileName);
					if (fi.Exists) fileSize = fi.Length;

					var jsonObject = new { MyTestJSonObject = new { qiTempName, fileSize } };

					context.Response.Write(JsonConvert.SerializeObject(jsonObject));
				}
				else if (context.Request.QueryString["act"] == "get")
				{
					string qiTempName = context.Request["qiTempName"];
					string fullFileName = combineUploadPath(uploadPath, qiTempName);

					DownloadFile(context, fullFileName);

					// The content type comes from the lower-cased extension, with image/png used
					// when the name has no extension.
					context.Response.ContentType = "image/png";
					string extension = Path.GetExtension(qiTempName);
					if (!string.IsNullOrEmpty(extension)) context.Response.ContentType = MimeTypes.GetMimeType(extension.ToLowerInvariant());
				}
				else if (context.Request.QueryString["act"] == "rm")
				{
					string qiTempName = context.Request["qiTempName"];
					string name = context.Request["name"];

					// The stored name is rebuilt the same way processAttachmentData builds it. A
					// missing file is silently ignored.
					string fullFileName = combineUploadPath(uploadPath, qiTempName + "_" + name);
					if (File.Exists(fullFileName))
					{
						File.Delete(fullFileName);
					}
				}
				else
				{
					string browser = HttpContext.Current.Request.Browser.Browser.ToLowerInvariant();

					// A raw-body upload has no form files and no multipart type, so the file name
					// comes from the filename= part of Content-Disposition. At+9 skips
					// "filename=", the rest is URL-decoded, and surrounding quotes are removed.
					if (context.Request.Files.Count == 0 && !context.Request.ContentType.StartsWith("multipart/form-data"))
					{
						string cd = context.Request.Headers["Content-Disposition"];
						int at = cd.IndexOf("filename=", StringComparison.InvariantCultureIgnoreCase);
						string fileName = HttpUtility.UrlDecode(cd.Substring(at + 9), context.Request.ContentEncoding);
						if (fileName.StartsWith("\"")) fileName = fileName.Substring(1, fileName.Length - 2);

						int contentLength = context.Request.ContentLength;
						string contentType = context.Request.ContentType;
						Stream stream = context.Request.InputStream;

						// FormC normalization makes composed and decomposed spellings of the same
						// characters produce one stored name.
						var viewData = processAttachmentData(context, browser, uploadPath, fileName.Normalize(NormalizationForm.FormC), stream, contentLength, contentType);
						// Null means a chunk arrived for a handle whose file does not exist. The
						// request then ends with no JSON body.
						if (viewData == null) return;
						listResult.Add(viewData);
					}
					else
					{
						foreach (string item in context.Request.Files)
						{
							HttpPostedFile hpf = context.Request.Files[item];

							string fileName;
							if ("ie".Equals(browser)) // IE renders "c:\fullpath\filename", we want to display only filename
							{
								string[] files = hpf.FileName.Split(new char[] { '\\' });
								fileName = files[files.Length - 1];
							}
							else
							{
								fileName = hpf.FileName;
							}

							int contentLength = hpf.ContentLength;
							string contentType = hpf.ContentType;
							Stream stream = hpf.InputStream;

							var viewData = processAttachmentData(context, browser, uploadPath, fileName.Normalize(NormalizationForm.FormC), stream, contentLength, contentType);
							if (viewData == null) return;

							listResult.Add(viewData);
						}
					}

					// The response has the form {"files":[{name,size,type,qiTempName,...}]}, with
					// one entry per stored file.
					var jsonObj = new { files = listResult.ToArray() };
					context.Response.Write(JsonConvert.SerializeObject(jsonObj));
				}

                if (!string.IsNullOrEmpty(end))
                {
                    context.Response.AddHeader("Range:", "0-" + end);
                }
			}
			catch (Exception ex)
			{
				// Any failure, such as a path rejected by combineUploadPath or a missing header,
				// is logged. The exception message is returned as the status description of a 500.
				PortalController.Logging.LogException(ex, "AttachmentUpload", null);
				context.Response.StatusCode = 500; // hack pro ie11, jinak dokresli div.error -> stack span
				context.Response.StatusDescription = ex.Message;
			}
		}

		/// <summary>
		/// With "fup", the configuration key "FileUploadPath" + fup is read. Values starting with
		/// '~', '/' or '.' are mapped through MapPath, and other values are used as given.
		/// Otherwise "fm" is parsed as a FunctionModule number, falling back to HelpDesk. A
		/// non-numeric fm throws.
		/// </summary>
		protected virtual string getUploadPath(HttpContext context)
		{
			string sFileUploadPath = context.Request["fup"];
			if (!string.IsNullOrEmpty(sFileUploadPath))
			{
				string cfgAttUploadPath = PortalController.Configuration.GetConfigurationValue(null, "FileUploadPath" + sFileUploadPath);
				if (!string.IsNullOrEmpty(cfgAttUploadPath))
				{
					return cfgAttUploadPath[0] == '~' || cfgAttUploadPath[0] == '/' || cfgAttUploadPath[0] == '.'
						? HostingEnvironment.MapPath(cfgAttUploadPath)
						: cfgAttUploadPath;
				}
			}

			string sFm = context.Request["fm"];
			if (!string.IsNullOrEmpty(sFm)) return PortalController.Settings.GetPhysicalTempUploadDirectory((FunctionModule)int.Parse(sFm));
			else return PortalController.Settings.GetPhysicalTempUploadDirectory(FunctionModule.HelpDesk);
		}

		/// <summary>
		/// Opens or creates the stored file, appends this chunk and returns its cumulative size.
		/// For example, an existing 1000-byte file plus a 500-byte chunk reports size 1500. A
		/// request without X-qiTempName starts a new file, and a request with a handle whose file
		/// is gone returns null.
		/// </summary>
		private ViewDataUploadFilesResult processAttachmentData(HttpContext context, string browser, string uploadPath, 
			string fileName, Stream stream, int contentLength, string contentType)
		{
			// hack for firefox, FileName is not returned correctly, it returns blob
			if ("firefox".Equals(browser) && "blob".Equals(fileName))
			{
				string cd = context.Request.Headers["Content-Disposition"];
				int at = cd.IndexOf("filename=", StringComparison.InvariantCultureIgnoreCase);
				fileName = HttpUtility.UrlDecode(cd.Substring(at + 9), context.Request.ContentEncoding);
				if (fileName.StartsWith("\"")) fileName = fileName.Substring(1, fileName.Length - 2);
			}

			bool isNewSegment = false;
			string fileSegmentHandle = context.Request.Headers["X-qiTempName"];
			if (string.IsNullOrEmpty(fileSegmentHandle))
			{
				fileSegmentHandle = Guid.NewGuid().ToString();
				isNewSegment = true;
			}

			string fileFullName = combineUploadPath(uploadPath, fileSegmentHandle + "_" + fileName);

			long existingFileSize = 0;
			FileInfo fileInfo = new FileInfo(fileFullName);

			int retries = 0;
			FileStream fs = null;
			try
			{
				// Up to 10 attempts are made, 500 ms apart, while the low 16 bits of the HRESULT
				// equal 32 (the Win32 sharing-violation code). Any other IOException propagates.
				while (retries < 10)
				{
					try
					{
						if (!fileInfo.Exists)
						{
							if (!isNewSegment)
							{
								return null;
							}
							fs = File.Create(fileFullName);
						}
						else
						{
							existingFileSize = fileInfo.Length;
							// Seeking to the end appends the chunk. The start parsed from
							// Content-Range is not used, so chunks are written in arrival order.
							fs = File.OpenWrite(fileFullName);
							fs.Seek(0, SeekOrigin.End);
						}
						break;
					}
					catch (IOException ioe)
					{
						// resource is occupied, cannot write file
						if (32 == (Marshal.GetHRForException(ioe) & 0xFFFF))
						{
							System.Threading.Thread.Sleep(500);
							retries++;
						}
						else throw;
					}
				}

				CopyStream(stream, fs);
			}
			finally
			{
				if (fs != null) fs.Dispose();
			}

			ViewDataUploadFilesResult viewData = new ViewDataUploadFilesResult
			{
				name = fileName,
				size = existingFileSize + contentLength,
				type = contentType,
				qiTempName = fileSegmentHandle
			};

			return viewData;
		}

		private static string combineUploadPath(string uploadPath, string name)
		{
			string basePath = Path.GetFullPath(Tools.EnsureEndingSeparator(uploadPath));
			string fullPath = Path.GetFullPath(basePath + name);
			if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
			{
				throw new ArgumentException("Invalid file name.");
			}
			return fullPath;
		}

		public bool IsReusable
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The buffer is min(length, 30000) bytes. An empty source writes nothing, and the source
		/// must support Length.
		/// </summary>
		public void CopyStream(Stream source, Stream destination)
		{
			if (source.Length == 0) return;

			int bytesRead;
			byte[] buffer = new byte[Math.Min(source.Length, 30000)];
			while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
				destination.Write(buffer, 0, bytesRead);
		}

		/// <summary>
		/// A speed of 0 disables throttling.
		/// </summary>
		public static bool DownloadFile(HttpContext httpContext, string filePath)
		{
			return DownloadFile(httpContext, filePath, 0);
		}

		/// <summary>
		/// FileShare.ReadWrite lets the file be read while an upload may still be appending to it.
		/// </summary>
		public static bool DownloadFile(HttpContext httpContext, string filePath, long speed)
		{
			if (!File.Exists(filePath))
			{
				httpContext.Response.StatusCode = 404;
				return false;
			}

			string attachmentName = Path.GetFileName(filePath);
			using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				return DownloadFile(httpContext, stream, attachmentName, System.IO.File.GetLastWriteTimeUtc(filePath), speed);
			}
		}

		/// <summary>
		/// Only GET and HEAD are served (otherwise 501), and streams over int.MaxValue get 413. The
		/// ETag is the URL-encoded name followed by the RFC 1123 last-write time. An If-Range value
		/// (quotes removed) that differs from the ETag gives 412. Returns false on any failure.
		/// </summary>
		public static bool DownloadFile(HttpContext httpContext, Stream stream, string attachmentName, DateTime lastUpdate, long speed)
		{
			bool success = true;
			try
			{
				switch (httpContext.Request.HttpMethod.ToUpper())
				{
					case "GET":
					case "HEAD":
						break;

					default:
						httpContext.Response.StatusCode = 501;
						return false;
				}

				long startBytes = 0;
				int packSize = 1024 * 10; //1 kilobyte = 1024bytes, 1 kilobyte * 10 = 10Kbyte  
				BinaryReader reader = new BinaryReader(stream);
				long fileSize = stream.Length;
				// With 10240-byte packets and a speed of 20480 bytes/s, the code waits
				// ceil(1000*10240/20480) = 500 ms after each packet.
				int sleep = (speed > 0) ? (int)Math.Ceiling(1000.0 * packSize / speed) : 0;
				string lastUpdateGMT = lastUpdate.ToString("r");
				string eTag = HttpUtility.UrlEncode(attachmentName, System.Text.Encoding.UTF8) + lastUpdateGMT;

				if (stream.Length > int.MaxValue)
				{
					httpContext.Response.StatusCode = 413;
					return false;
				}

				if (httpContext.Request.Headers["If-Range"] != null)
				{
					if (httpContext.Request.Headers["If-Range"].Replace("\"", "") != eTag)
					{
						httpContext.Response.StatusCode = 412;
						return false;
					}
				}

				try
				{
					//Indicate the start of the response  
					httpContext.Response.Clear();
					httpContext.Response.Buffer = false;
					httpContext.Response.AddHeader("Accept-Ranges", "bytes");
					httpContext.Response.AppendHeader("ETag", "\"" + eTag + "\"");
					httpContext.Response.AppendHeader("Last-Modified", lastUpdateGMT);
					httpContext.Response.ContentType = "application/octet-stream";
					httpContext.Response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(attachmentName, System.Text.Encoding.UTF8).Replace("+", "%20"));
					httpContext.Response.AddHeader("Connection", "Keep-Alive");
					httpContext.Response.ContentEncoding = System.Text.Encoding.UTF8;
					// response of partial matching conntents
					if (httpContext.Request.Headers["Range"] != null)
					{
						httpContext.Response.StatusCode = 206;
						// "bytes=500-" splits into ["bytes","500",""], so startBytes is 500. Only
						// the start is used, and any end value is ignored.
						string[] range = httpContext.Request.Headers["Range"].Split(new char[] { '=', '-' });
						startBytes = Convert.ToInt64(range[1]);
						if (startBytes < 0 || startBytes >= fileSize)
						{
							return false;
						}
					}
					// For a 2000-byte file from byte 500, Content-Length is 1500 and Content-Range
					// is " bytes 500-1999/2000". Content-Range is sent only when the start is
					// above 0.
					httpContext.Response.AddHeader("Content-Length", (fileSize - startBytes).ToString(CultureInfo.InvariantCulture));
					if (startBytes > 0)
					{
						httpContext.Response.AddHeader("Content-Range", string.Format(" bytes {0}-{1}/{2}", startBytes, fileSize - 1, fileSize));
					}
					//Seek the data start position  
					reader.BaseStream.Seek(startBytes, SeekOrigin.Begin);
					//Read the data in and write it to the output stream

					int read = (int)Math.Ceiling((fileSize - startBytes + 0.0) / packSize);
					// For 1500 bytes, ceil(1500/10240) gives one packet. The loop stops early when
					// the client disconnects.
					for (int i = 0; (i < read) && (httpContext.Response.IsClientConnected); i++)
					{
						httpContext.Response.BinaryWrite(reader.ReadBytes(packSize));
						httpContext.Response.Flush();

						if (sleep > 1)
							System.Threading.Thread.Sleep(sleep);
					}
				}
				catch
				{
					success = false;
				}
				finally
				{
					reader.Close();
				}
			}
			catch
			{
				success = false;
			}

			return success;
		}
	}

	/// <summary>
	/// Serialized once per stored file. The property names become the JSON keys, and thumbnail_url
	/// and url are not set by this handler.
	/// </summary>
	public class ViewDataUploadFilesResult
	{
		public string thumbnail_url { get; set; }
		public string url { get; set; }
		public string name { get; set; }
		public long size { get; set; }
		public string type { get; set; }
		public string qiTempName { get; set; }
	}

}
