/*
 * Serves a stored file, or a resized or reformatted image, for one HTTP request. GetFile picks a
 * file provider from the "fm" value and derives the target format and size from query values and
 * configuration. It then tries a disk cache in the module's imageCache folder and otherwise asks
 * the provider. New images are resized or converted and written back to the cache, and a 304
 * answer is sent when the client's If-Modified-Since is not older than the content. GetImageUrl
 * resolves picture "0" requests to template or image files, and IsInDirectory keeps cache patterns
 * inside the cache folder.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Hosting;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;

using TELVINIA.Utils;
using TELVINIA.Utils.Graphics;
using TELVINIA.Utils.Web;

namespace FENDANIA.Portal
{
	/// <summary>
	/// Сlass enables presentation of the uploaded file from the portal "App_Files\[type]\[itemID]\*.*" 
	/// from any URL address eg. for ShopFrame: "http://shop/Handlers/GetPortalFile.ashx?pu={ShopUrl}&pic={PictureID}" where PictureID is number of the uploaded file 
	/// or gets the thumbnail of the uploaded  image "http://shop/Handlers/GetPortalFile.ashx?pu={ShopUrl}&pic={PictureID}&w={width}&h={height}" 
	/// 
	/// The file can be downloaded also from other FENDANIA.Portals installed on the server provided that the target portal have properly configured aliases.
	/// On one the portal domain can be uploaded or downloaded files of the websites of all shops that are available defined aliases.
	/// To avoid conflicts in such cases, it is necessary to mark portal numbers "http://shop/Handlers/GetPortalFile.ashx?pu={ShopNodeID}&pic={PictureID}" where pu is portal//store//virtual number
	/// 
	/// </summary>
	public class GetFileBase
	{		
		
		public void GetFile(System.Web.HttpApplication app)
		{
			DateTime beginProcessing = DateTime.UtcNow;
			HttpContext context = app.Context;
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;

            HttpCallContext.Current.Items["System.IgnoreUserInfo"] = "1";
            HttpCallContext.Current.Items["System.IgnoreBasket"] = "1";
			
			string picture = request["pic"];
			string portalUrl = request["pu"];
			string imageName = request["name"];
			string imageId = request["iid"];
			string funcModule = request["fm"];
			bool ignoreCache = Tools.StringToBool( request["ignoreCache"]);

			// Without "pu" the default node is used, so cache names and the numeric provider
			// lookup still get a portal value.
			if (string.IsNullOrEmpty(portalUrl))
			{
				portalUrl = PortalController.Settings.GetDefaultNode();
			}
			
			
			FunctionModule fm = FunctionModule.QIShop;
			int functionModuleID;
			// A missing or non-numeric "fm" becomes -1, which selects the goods provider below
			// unless fm is ggrp, pgrp or ft.
			if (!Int32.TryParse(funcModule, out functionModuleID)) functionModuleID = -1;
			
			string w = request["width"] ?? request["w"];
			string h = request["height"] ?? request["h"];

			bool convertFormat = true;

			string format = request["format"];

			string originalMime = null;

			
			// When format is "original", or absent while UseAttachmentFormatExtension is true (its
			// default), the format comes from the request path. "/img.png" gives "png" with
			// conversion off; a path without an extension gives "jpg" with conversion on.
			if ("original".Equals(format, StringComparison.OrdinalIgnoreCase) || 
				string.IsNullOrEmpty(format) && Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null,"UseAttachmentFormatExtension","true")))
			{
				Uri u = new Uri(HttpCallContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + HttpCallContext.Current.Request.RawUrl);
				string ext = Path.GetExtension(u.LocalPath);
				if (string.IsNullOrEmpty(ext))
				{
					format = "jpg";
				}
				else
				{
					format = ext.Substring(1);
					convertFormat = false;
				}
			}

			bool fitToSize = Tools.StringToBool(request["fitToSize"]);
			string color = request["bgColor"];

			// Disk caching defaults to on through CacheImages and is turned off per request by
			// ignoreCache.
			bool cacheImages = Tools.StringToBool( PortalController.Configuration.GetConfigurationValue(null,"CacheImages","true")) && !ignoreCache;

			IQIFileProvider fileProvider = null;			
			string mimeType = null;

			ImageFormat imgFormat = ImageFormat.Jpeg;
			string extension = "jpg";
			// Progressive output comes from "p" or CreateProgressiveImages; the formats prefixed
			// with p below also force it.
			bool progressive = Tools.StringToBool(request["p"]) || Tools.ToBool(PortalController.Configuration.GetConfigurationValue("CreateProgressiveImages"));

			if (!string.IsNullOrEmpty(format))
			{
				// Unknown format names keep the JPEG defaults set above.
				switch (format.ToLowerInvariant())
				{
					case "original":
					case "keep":
						convertFormat = false;
						break;
					case "jpeg":
					case "jpg":
						imgFormat = ImageFormat.Jpeg;
						extension  = "jpg";
						break;
					case "pjpeg":
					case "pjpg":
						imgFormat = ImageFormat.Jpeg;
						extension  = "jpg";
						progressive = true;
						break;
					case "gif":
						imgFormat = ImageFormat.Gif;
						extension  = "gif";
						break;
					case "pgif":
						imgFormat = ImageFormat.Gif;
						extension  = "gif";
						progressive = true;
						break;
					case "png":
						imgFormat = ImageFormat.Png;
						extension  = "png";
						break;
					case "ppng":
						imgFormat = ImageFormat.Png;
						extension  = "png";
						progressive = true;
						break;
					case "bmp":
						imgFormat = ImageFormat.Bmp;
						extension  = "bmp";
						break;
					case "tiff":
						imgFormat = ImageFormat.Tiff;
						extension  = "tiff";
						break;
					case "webp":
						imgFormat = ImageHelper.WebPImageFormat;
						extension  = "webp";

						string[] acceptTypes = HttpCallContext.Current?.Request.AcceptTypes;
						if (acceptTypes != null && Array.IndexOf(acceptTypes, "image/webp") == -1)
						{ //Preference:	Accept: image/webp,image/apng,image/*,*/*;q=0.8
							//application/signed-exchange;v=b3;q=0.9 Google can accepts WEBP obligatorily
							imgFormat = ImageFormat.Jpeg;
							extension = "jpg";
						}
						break;

				}
				// originalMime is compared later with the provider's MIME type to decide whether
				// the bytes need converting.
				mimeType = originalMime = MimeTypes.GetMimeType(extension);
			}

			// Group, post group and formatted text images are never disk cached. Formatted text
			// keeps its own format when none is requested.
			if ("ggrp".Equals(funcModule))
			{
				fileProvider =  PortalController.GetService<FENDANIA.Shop.IGoodsGroupImageFileProvider>() as IQIFileProvider;
				cacheImages = false;
			}
			else if ("pgrp".Equals(funcModule))
			{
				fileProvider =  PortalController.GetService<FENDANIA.Publish.IPostGroupImageFileProvider>() as IQIFileProvider;
				cacheImages = false;
			}
			else if ("ft".Equals(funcModule))
			{
				fileProvider = PortalController.GetService<IQIFormattedTextImageFileProvider>();
				cacheImages = false;
				if (string.IsNullOrEmpty(format))
					convertFormat = false;
			}
			else
			{
				// Numeric modules are mapped as follows: 0 or below is goods, 1 is help desk
				// (uncached), and 2 is posts, whose cache lives in the publish module directory.
				// Any other number leaves fileProvider null and writes no response here.
				if (functionModuleID <= 0)
				{
					fileProvider =  PortalController.GetService<FENDANIA.Shop.IGoodsFileProvider>() as IQIFileProvider;
				}
				else if (functionModuleID == 1)
				{
					fileProvider = PortalController.GetService<FENDANIA.HelpDesk.IHelpDeskFileProvider>() as IQIFileProvider;
					cacheImages = false;
				}
				else if (functionModuleID == 2)
				{
					fileProvider = PortalController.GetService<FENDANIA.Publish.IPostFileProvider>() as IQIFileProvider;
					fm = FunctionModule.QIPublish;
				}
			}

			if (fileProvider != null)
			{
				byte[] blob = null;
				string fileName = null;
				string fileId = null;
				bool cacheLoaded = false;
				string cacheFile = string.Empty;


				// Picture "0" has no stored file. The name is resolved to a template or image
				// file, which is read through the cache-reading path below.
				if (picture == "0")
				{
					//nema data
					//mozna obrazek z portails
					string urlObr = GetImageUrl(functionModuleID, imageName);
					if (!string.IsNullOrEmpty(urlObr))
					{
						cacheFile = HostingEnvironment.MapPath(urlObr);
						cacheImages = false;
					}

				}
				else if (cacheImages)
				{
					string cachePath = HostingEnvironment.MapPath(PortalController.Settings.GetModuleDirectory(fm) + "imageCache/");
					if (!Directory.Exists(cachePath)) Directory.CreateDirectory(cachePath);

					// The "*" is a wildcard for Directory.GetFiles and is replaced by the
					// provider's file id when writing. Example: pic 15, pu 3, no name, w 100, no h
					// gives "15_3__100__*.jpg".
					if (!string.IsNullOrEmpty(imageId))
						cacheFile = cachePath + imageId + @"_" + w + @"_" + h + @"_*." + extension;
					else
						cacheFile = cachePath + picture + @"_" + portalUrl + @"_" + imageName + @"_" + w + @"_" + h + @"_*." + extension;
					//tzv cachovani
					if (!IsInDirectory(cacheFile, cachePath))
					{
						cacheFile = string.Empty;
						cacheImages = false;
					}
				}
				if (!string.IsNullOrEmpty(cacheFile))
				{
					string cacheDirectory = Path.GetDirectoryName(cacheFile);
					string searchPattern = Path.GetFileName(cacheFile);
					// When several file ids match the pattern, only the first one is used.
					string[] filesInCache = Directory.GetFiles(cacheDirectory, searchPattern);
					if (filesInCache!= null && filesInCache.Length>0)
					{
						fileName = filesInCache[0];
						DateTime modified = File.GetLastWriteTimeUtc(fileName);
						response.Cache.SetLastModified(modified);
						response.Cache.SetCacheability(HttpCacheability.Public);

						// A client copy at least as new as the cached file gets 304 with no body.
						if (IsClientCached(request, modified))
						{
							response.StatusCode = (int)HttpStatusCode.NotModified;
							response.SuppressContent = true;
							cacheLoaded = true;
							fileName = null;
						}
						else
						{
							response.Cache.SetAllowResponseInBrowserHistory(true);
							response.AppendHeader("X-QIShop-ImageCache", "1");
							int retryCount = 0;
							// Up to three reads 100 ms apart cover a file that is still being
							// written; the third IOException propagates.
							while (true)
							{
								try
								{
									using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
									{
										blob = StreamHelper.ReadFully(fs, -1);
									}
								}
								catch (IOException)
								{
									++retryCount;
									if (retryCount==3)
									{
										throw;
									}
									System.Threading.Thread.Sleep(100);
									continue;
								}
								break;
							}
							FileInfo fi = new FileInfo(fileName);
							if (!string.IsNullOrEmpty(fi.Extension) && !fi.Extension.Equals(".")) mimeType = MimeTypes.GetMimeType(fi.Extension);
						}
						
						// For picture "0", cacheLoaded stays false, so the bytes already read
						// still go through resizing and conversion, and the provider is skipped
						// because blob is set.
						if (picture != "0") cacheLoaded = true;
					}
				}

				bool imageFile = false;
				DateTime wasModify = DateTime.MaxValue;
				if (!cacheLoaded)
				{
					try
					{
						if (blob == null)
						{
							if (!string.IsNullOrEmpty(imageId))
								blob = fileProvider.GetFile(imageId, out mimeType, out fileName, out fileId, out wasModify);
							else
							{
								if (!string.IsNullOrEmpty(picture))
								{
									long pictureLong;
									int portalUrlInt;

									if (long.TryParse(picture, out pictureLong) && int.TryParse(portalUrl, out portalUrlInt))
										blob = fileProvider.GetFile(pictureLong, portalUrlInt, imageName, out mimeType, out fileName, out fileId, out wasModify);
								}
							}
						}
					}
					catch (Exception ex)
					{
						PortalController.Logging.LogException(ex,"GetFile");
					}
					// Only MIME types starting with image/, or containing metafile or emf, count
					// as images to resize, convert or cache.
					imageFile = mimeType != null && 
						(mimeType.StartsWith("image/", StringComparison.InvariantCultureIgnoreCase) ||
						mimeType.IndexOf("metafile",StringComparison.InvariantCultureIgnoreCase)>-1 ||
						mimeType.IndexOf("emf",StringComparison.InvariantCultureIgnoreCase)>-1
						);

					if (blob == null)
					{
						response.StatusCode = 404;
						response.ContentType = MimeTypes.GetMimeType("htm");
						response.Write("<html><head><title>Resource not found</title></head><body>" + PortalController.Globalization.GetText("Text.AttachmentNotFound", "Příloha nenalezena") + "</body></html>");
					}
					else
					{
						if (imageFile && (!string.IsNullOrEmpty(w) || !string.IsNullOrEmpty(h)))
						{
							int iW;
							// An unparsable width or height becomes 0.
							int.TryParse(w, out iW);

							int iH;
							int.TryParse(h, out iH);

							// FromArgb(-1) is opaque white, used unless bgColor converts, for
							// example "Red" or "#FF0000".
							Color bgColor = Color.FromArgb(-1);
							if (!string.IsNullOrEmpty(color))
							{
								System.ComponentModel.TypeConverter convertColor = new ColorConverter();
								object chalColor = convertColor.ConvertFromInvariantString(color);
								if (chalColor is Color)
								{
									bgColor = (Color)chalColor;
								}
							}

							try
							{							
								// Progressive and WebP output go through the Magick helper. If
								// that throws, WebP drops to JPEG and a plain thumbnail is made.
								if (progressive || imgFormat == ImageHelper.WebPImageFormat)
								{
									try
									{
										blob = GetProgressiveThumbnail(blob, iW, iH, fitToSize, bgColor, imgFormat);
									}
									catch (Exception)
									{
										if (imgFormat.Equals(ImageHelper.WebPImageFormat))
										{
											imgFormat = ImageFormat.Jpeg;
											extension = "jpg";
										}
										//fallback bez progressive
										blob = ImageHelper.GetThumbnail(blob, iW, iH, fitToSize, bgColor, imgFormat);
									}
								}
								else
								{
									blob = ImageHelper.GetThumbnail(blob, iW, iH, fitToSize, bgColor, imgFormat);
								}
							}
							catch (Exception ex)
							{												
								// A failed thumbnail leaves a non-200 status, which keeps the
								// bytes out of the cache and out of the body. The finally block
								// still sets the MIME type.
								response.StatusCode = 404;
								response.ContentType = MimeTypes.GetMimeType("htm");
								response.Write("<html><head><title>Invalid resource</title></head><body>Invalid image data<br/><br/>" + ex.Message + "</body></html>");
							}
							finally
							{
								mimeType = MimeTypes.GetMimeType(extension);
							}
						}
						else
						{
							// While fileChanged is true the bytes are the provider's own, so its
							// modification time can answer a conditional request; converted bytes
							// are always sent in full.
							bool fileChanged = true;//tridit pouze pokud doslo ke zmene
							//blob je jiz k dispozici,prevest prip. portnout na pozadovany format
							if (imageFile && (convertFormat || originalMime != mimeType))
							{
								bool realyChanged;
								
								byte[] blob2 = imgFormat==ImageHelper.WebPImageFormat ? ConvertToProgressive(blob, imgFormat, out realyChanged) :  ImageHelper.ChangeImageFormat(blob, imgFormat, out realyChanged );

								// Unconverted bytes are not cached, because the cache holds only
								// derived images.
								if (realyChanged && !ReferenceEquals( blob2, blob))
								{
									blob = blob2;
									mimeType = MimeTypes.GetMimeType(extension);
									fileChanged = false;
								}
								else
								{
									//zrejme stejny format
									cacheImages = false;
								}
							}
							else
							{
								cacheImages = false;
							}

							// When the provider was not called, wasModify stays DateTime.MaxValue,
							// which no header date reaches, so the full content is sent.
							if (fileChanged && IsClientCached(request, wasModify))
							{
								response.StatusCode = (int)HttpStatusCode.NotModified;
								response.SuppressContent = true;
								cacheLoaded = true;
								fileName = null;
								blob = null;
							}
						}

						if ((imageFile && response.StatusCode == (int)HttpStatusCode.OK && blob != null) && cacheImages && !cacheLoaded)
						{
							try
							{								
								lock (fileProvider.SyncRoot)
								{
									// The provider's SyncRoot serializes cache writes; write
									// errors are ignored so the response still goes out.
									File.WriteAllBytes(cacheFile.Replace(@"*", fileId), blob);
								}
							}							
							catch (Exception)
							{
							}
						}
					}
				} 

				// Content is sent on a cache hit (including 304), or on a 200 with bytes, or with
				// an empty blob that has a file name.
				if (cacheLoaded || (response.StatusCode == (int)HttpStatusCode.OK && blob != null && (blob.Length >0 || !string.IsNullOrEmpty(fileName)) ))
				{
					response.Cache.SetCacheability(HttpCacheability.Public);
					if (!cacheLoaded) response.Cache.SetLastModified(DateTime.UtcNow);
					if (!string.IsNullOrEmpty(fileName))
					{
						bool noContentDisp = Tools.StringToBool(request.Params["noContentDisp"]);
						if (!noContentDisp)
						{
							// Extensions in this semicolon list may be written with or without a
							// dot: ".pdf;jpg" matches both "a.pdf" and "b.jpg".
							string exts = PortalController.Configuration.GetConfigurationValue(null, "Attachment.NoContentDispositionExts");
							if (!string.IsNullOrEmpty(exts))
							{
								string ext = Path.GetExtension(fileName).ToLowerInvariant();
								string[] allExts = exts.Split(';');
								foreach (string iext in allExts)
								{
									if (iext.StartsWith(".") && iext.Equals(ext) || ext.Equals("." + iext))
									{
										noContentDisp = true;
										break;
									}
								}								
							}
						}
						if (!noContentDisp) response.AddHeader("Content-Disposition", "attachment;filename=\"" + Path.GetFileName(fileName) + @"""");
					}
					// Clear empties buffered body output only; headers set above stay.
					response.Clear();
					response.ContentType = mimeType;
					if (blob != null && blob.Length > 0)
					{
						response.BinaryWrite(blob);
					}
				}

				string expiresString = PortalController.Configuration.GetConfigurationValue("ImageExpiresHttpHeader");
				int iExpires;
				// HttpResponse.Expires is in minutes; the default is 60 when
				// ImageExpiresHttpHeader is missing or not a number.
				if (!int.TryParse(expiresString, out iExpires)) iExpires = 60;
				response.Expires = iExpires;
				response.AppendHeader("X-QIShop-Time-GetFile", (DateTime.UtcNow - beginProcessing).TotalMilliseconds.ToString());
                response.End();
            }
		}

		/// <summary>
		/// The image is resized first, then encoded by the Magick helper in the requested format.
		/// </summary>
		private byte[] GetProgressiveThumbnail(byte[] byteImg, int w, int h, bool fitToSize, Color color, System.Drawing.Imaging.ImageFormat imageFormat)
		{
			Image image = ImageHelper.GetThumbnailImage(byteImg, w, h, fitToSize, color);
			return MagickImageHelper.ConvertToProgressive(image, imageFormat);
		}

		public static byte[] ConvertToProgressive(byte[] byteData, System.Drawing.Imaging.ImageFormat format, out bool reallyChaged)
		{
			// A change is reported only when the helper returns a different array than the one it
			// was given.
			byte[] originalData = MagickImageHelper.ConvertToProgressive(byteData, format);
			reallyChaged = !ReferenceEquals(originalData, byteData);
			return originalData;
		}




		#region internal utils


		private string GetImageUrl(int? functionModuleID, string imgName)
		{
			// Null, empty, "~" or "/" names are returned unchanged. Otherwise the template's
			// Images folder under TemplatesDir is searched first, then the module images
			// directory. An empty result means neither folder holds the file.
			if (string.IsNullOrEmpty(imgName) || (imgName[0] == '~') || imgName[0]=='/') return imgName; //predana url
			string url = string.Empty;
			//je treba urcit jestli se jedna o obrazek, video. obrazek muze byt i zdrojove zadany[xxxx/obr.jpg] nebo v cache obrazku - name = pic_Integer_String prip. _Integer_Integer
			try
			{
				//prohledat vlastni templatu
				string templatesDirectoryName =  PortalController.Configuration.GetConfigurationValue("TemplatesDir");
				if (File.Exists(HostingEnvironment.MapPath(string.Format("{0}{1}/Images/{2}", PortalController.Settings.GetTemplatesDirectory(functionModuleID), templatesDirectoryName, imgName))))
					url = string.Format("{0}{1}/Images/{2}", PortalController.Settings.GetTemplatesDirectory(functionModuleID), templatesDirectoryName, imgName);

				if (string.IsNullOrEmpty(url) && File.Exists(HostingEnvironment.MapPath(string.Format("{0}{1}", PortalController.Settings.GetImagesDirectory(functionModuleID), imgName))))
					url = string.Format("{0}{1}", PortalController.Settings.GetImagesDirectory(functionModuleID), imgName);


			}
			catch (Exception ex)
			{
				PortalController.Logging.LogException(ex,"GetImageUrl",imgName);
			}
			
			return url;
		}

		
		
		/// <summary>
		/// The check passes only when the file's folder equals the directory itself, ignoring case
		/// and trailing separators, so subfolders fail too. Any path error counts as outside.
		/// </summary>
		private static bool IsInDirectory(string filePath, string directory)
		{
			try
			{
				string fileDir = Path.GetFullPath(Path.GetDirectoryName(filePath)).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				string baseDir = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				return string.Equals(fileDir, baseDir, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}

		private bool IsClientCached(HttpRequest req, DateTime contentModified)
		{
			// Milliseconds are dropped because the header date has whole seconds; otherwise a file
			// written at 10:00:00.5 would never match a header of 10:00:00.
			DateTime localCMod = new DateTime(contentModified.Year, contentModified.Month, contentModified.Day,  contentModified.Hour,  contentModified.Minute, contentModified.Second);
            string cc = req.Headers["If-Modified-Since"];
            if (cc!= null)
			{
				DateTime ip; 
				// Only RFC 1123 dates are accepted; a missing or unparsable header means the
				// client copy is not current.
				if (DateTime.TryParseExact(cc, System.Globalization.DateTimeFormatInfo.InvariantInfo.RFC1123Pattern, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None , out ip))
				{
					return ip>= localCMod;				
				}
			}
            return false;
        }

		#endregion
	}
	
}
