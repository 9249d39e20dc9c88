/*
 * Maps a file extension to a MIME type string using a built-in table. The table is filled lazily
 * on the first call to GetMimeType, under a lock with a second check so that concurrent first
 * callers build it once. Lookups lowercase the extension and drop one leading dot, then return the
 * stored type, or null when the extension is not listed.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace TELVINIA.Utils.Web
{
  public class MimeTypes
  {
    /// <summary>
    /// Stays null until initialize runs; every read goes through GetMimeType, which ensures the
    /// table is filled first.
    /// </summary>
    static Dictionary<string,string> types = null;
    /// <summary>
    /// Volatile so that a thread that sees true also sees the finished dictionary, since the flag
    /// is written only after the last entry.
    /// </summary>
    static volatile bool initialized = false;
    static readonly object syncObject = new object();

    public static string GetMimeType(string extension)
    {
      // Fast path: after the first call no lock is taken.
      if (!initialized) initialize();

      // A null extension throws here. Lowercasing matters because every table key is lowercase:
      // ".PDF" becomes ".pdf".
      extension = extension.ToLowerInvariant();
      // Only one leading dot is removed: ".pdf" becomes "pdf" and matches, while "..pdf" becomes
      // ".pdf" and returns null.
      if(extension.StartsWith("."))
        extension = extension.Substring(1);

      // Matching is exact, so a compound extension like "tar.gz" is not found; passing only the
      // last part, "gz", does match.
      if (types.ContainsKey(extension))
        return types[extension];
      
      // Unknown extensions return null, not the octet-stream value held under the empty key.
      return null;
    }

    /// <summary>
    /// Builds the table once; it is called only from GetMimeType while the flag is still false.
    /// </summary>
    static void initialize()
    {
      // Second check inside the lock: a thread that waited here while another built the table
      // finds initialized true and skips rebuilding it.
      lock (syncObject) {
        if (!initialized) {
          // Entries are assigned through the indexer, so a repeated key would silently replace the
          // earlier value instead of throwing as Add would.
          types = new Dictionary<string, string>();
          
          // The empty key is reached by an empty extension or by a lone ".", which strips to an
          // empty key; both return application/octet-stream.
          types[""] = "application/octet-stream";
          types["323"] = "text/h323";
          types["7z"] = "application/x-7z-Compressed";
          types["acx"] = "application/internet-property-stream";
          types["ai"] = "application/postscript";
          types["aif"] = "audio/x-aiff";
          types["aifc"] = "audio/x-aiff";
          types["aiff"] = "audio/x-aiff";
          types["asf"] = "video/x-ms-asf";
          types["asr"] = "video/x-ms-asf";
          types["asx"] = "video/x-ms-asf";
          types["au"] = "audio/basic";
          types["avi"] = "video/x-msvideo";
          types["axs"] = "application/olescript";
          types["bas"] = "text/plain";
          types["bcpio"] = "application/x-bcpio";
          // Several unrelated extensions share the generic binary type (bin, class, dms, exe, lha
          // and lzh), so the result cannot be used to tell them apart.
          types["bin"] = "application/octet-stream";
          types["bmp"] = "image/bmp";
          types["c"] = "text/plain";
          types["cat"] = "application/vnd.ms-pkiseccat";
          types["cdf"] = "application/x-cdf";
          types["cer"] = "application/x-x509-ca-cert";
          types["class"] = "application/octet-stream";
          types["clp"] = "application/x-msclip";
          types["cmx"] = "image/x-cmx";
          types["cod"] = "image/cis-cod";
          types["cpio"] = "application/x-cpio";
          types["crd"] = "application/x-mscardfile";
          types["crl"] = "application/pkix-crl";
          types["crt"] = "application/x-x509-ca-cert";
          types["csh"] = "application/x-csh";
          types["css"] = "text/css";
          types["dcr"] = "application/x-director";
          types["der"] = "application/x-x509-ca-cert";
          types["dir"] = "application/x-director";
          types["dll"] = "application/x-msdownload";
          types["dms"] = "application/octet-stream";
          types["doc"] = "application/msword";
          // Four-letter variants are separate keys: "docx" never falls back to "doc", and the two
          // return different types.
          types["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
          types["dot"] = "application/msword";
          types["dotx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.template";
          types["dvi"] = "application/x-dvi";
          types["dxr"] = "application/x-director";
          types["emf"] = "application/x-xemf";
          types["eps"] = "application/postscript";
          types["etx"] = "text/x-setext";
          types["evy"] = "application/envoy";
          types["exe"] = "application/octet-stream";
          types["fif"] = "application/fractals";
          types["flr"] = "x-world/x-vrml";
          types["gif"] = "image/gif";
          types["gtar"] = "application/x-gtar";
          types["gz"] = "application/x-gzip";
          types["h"] = "text/plain";
          types["hdf"] = "application/x-hdf";
          types["hlp"] = "application/winhlp";
          types["hqx"] = "application/mac-binhex40";
          types["hta"] = "application/hta";
          types["htc"] = "text/x-component";
          // Each spelling of an extension needs its own key because lookup is exact: htm and html
          // both give text/html.
          types["htm"] = "text/html";
          types["html"] = "text/html";
          types["htt"] = "text/webviewhtml";
          types["ico"] = "image/x-icon";
          types["ief"] = "image/ief";
          types["iii"] = "application/x-iphone";
          types["ins"] = "application/x-internet-signup";
          types["isp"] = "application/x-internet-signup";
          types["jfif"] = "image/pipeg";
          // jpe, jpeg and jpg all give image/jpeg, while jfif above maps to a different string.
          types["jpe"] = "image/jpeg";
          types["jpeg"] = "image/jpeg";
          types["jpg"] = "image/jpeg";
          types["js"] = "application/x-javascript";
          types["latex"] = "application/x-latex";
          types["lha"] = "application/octet-stream";
          types["lsf"] = "video/x-la-asf";
          types["lsx"] = "video/x-la-asf";
          types["lzh"] = "application/octet-stream";
          types["m13"] = "application/x-msmediaview";
          types["m14"] = "application/x-msmediaview";
          types["m3u"] = "audio/x-mpegurl";
          types["man"] = "application/x-troff-man";
          types["mdb"] = "application/x-msaccess";
          types["me"] = "application/x-troff-me";
          types["mht"] = "message/rfc822";
          types["mhtml"] = "message/rfc822";
          types["mid"] = "audio/mid";
          types["mny"] = "application/x-msmoney";
          types["mov"] = "video/quicktime";
          types["movie"] = "video/x-sgi-movie";
          // Similar-looking keys are independent: mp2 gives video/mpeg while mp3 gives audio/mpeg.
          types["mp2"] = "video/mpeg";
          types["mp3"] = "audio/mpeg";
          types["mpa"] = "video/mpeg";
          types["mpe"] = "video/mpeg";
          types["mpeg"] = "video/mpeg";
          types["mpg"] = "video/mpeg";
          types["mpp"] = "application/vnd.ms-project";
          types["mpv2"] = "video/mpeg";
          types["ms"] = "application/x-troff-ms";
          types["mvb"] = "application/x-msmediaview";
          types["nws"] = "message/rfc822";
          types["oda"] = "application/oda";
          types["p10"] = "application/pkcs10";
          types["p12"] = "application/x-pkcs12";
          types["p7b"] = "application/x-pkcs7-certificates";
          types["p7c"] = "application/x-pkcs7-mime";
          types["p7m"] = "application/x-pkcs7-mime";
          types["p7r"] = "application/x-pkcs7-certreqresp";
          types["p7s"] = "application/x-pkcs7-signature";
          types["pbm"] = "image/x-portable-bitmap";
          // Pass only the extension, not a file name. GetMimeType("Report.PDF") lowercases to
          // "report.pdf", which is not a key, so it returns null.
          types["pdf"] = "application/pdf";
          types["pfx"] = "application/x-pkcs12";
          types["pgm"] = "image/x-portable-graymap";
          types["pko"] = "application/ynd.ms-pkipko";
          types["pma"] = "application/x-perfmon";
          types["pmc"] = "application/x-perfmon";
          types["pml"] = "application/x-perfmon";
          types["pmr"] = "application/x-perfmon";
          types["pmw"] = "application/x-perfmon";
          types["png"] = "image/png";
          types["pnm"] = "image/x-portable-anymap";
          types["pot"] = "application/vnd.ms-powerpoint";
          types["potx"] = "application/vnd.openxmlformats-officedocument.presentationml.template";
          types["ppm"] = "image/x-portable-pixmap";
          types["pps"] = "application/vnd.ms-powerpoint";
          types["ppsx"] = "application/vnd.openxmlformats-officedocument.presentationml.slideshow";
          types["ppt"] = "application/vnd.ms-powerpoint";
          types["pptx"] = "application/vnd.openxmlformats-officedocument.presentationml.presentation";
          types["prf"] = "application/pics-rules";
          types["ps"] = "application/postscript";
          types["pub"] = "application/x-mspublisher";
          types["qt"] = "video/quicktime";
          types["ra"] = "audio/x-pn-realaudio";
          types["ram"] = "audio/x-pn-realaudio";
          types["rar"] = "application/x-rar-compressed";
          types["ras"] = "image/x-cmu-raster";
          types["rgb"] = "image/x-rgb";
          types["rmi"] = "audio/mid";
          types["roff"] = "application/x-troff";
          types["rtf"] = "application/rtf";
          types["rtx"] = "text/richtext";
          types["scd"] = "application/x-msschedule";
          types["sct"] = "text/scriptlet";
          types["setpay"] = "application/set-payment-initiation";
          types["setreg"] = "application/set-registration-initiation";
          types["sh"] = "application/x-sh";
          types["shar"] = "application/x-shar";
          types["sit"] = "application/x-stuffit";
          types["snd"] = "audio/basic";
          types["spc"] = "application/x-pkcs7-certificates";
          types["spl"] = "application/futuresplash";
          types["src"] = "application/x-wais-source";
          types["sst"] = "application/vnd.ms-pkicertstore";
          types["stl"] = "application/vnd.ms-pkistl";
          types["stm"] = "text/html";
          // svg returns image/svg+xml; the plus sign is part of the stored value and is returned
          // as is.
          types["svg"] = "image/svg+xml";
          types["sv4cpio"] = "application/x-sv4cpio";
          types["sv4crc"] = "application/x-sv4crc";
          types["swf"] = "application/x-shockwave-flash";
          types["t"] = "application/x-troff";
          types["tar"] = "application/x-tar";
          types["tcl"] = "application/x-tcl";
          types["tex"] = "application/x-tex";
          types["texi"] = "application/x-texinfo";
          types["texinfo"] = "application/x-texinfo";
          // tgz has its own entry, distinct from gz, because only the exact extension is matched.
          types["tgz"] = "application/x-compressed";
          types["tif"] = "image/tiff";
          types["tiff"] = "image/tiff";
          types["tr"] = "application/x-troff";
          types["trm"] = "application/x-msterminal";
          types["tsv"] = "text/tab-separated-values";
          // txt returns text/plain, as do bas, c and h above.
          types["txt"] = "text/plain";
          types["uls"] = "text/iuls";
          types["ustar"] = "application/x-ustar";
          types["vcf"] = "text/x-vcard";
          types["vrml"] = "x-world/x-vrml";
          types["wav"] = "audio/x-wav";
          types["wcm"] = "application/vnd.ms-works";
          types["wdb"] = "application/vnd.ms-works";
          types["webp"] = "image/webp";
          types["wks"] = "application/vnd.ms-works";
          types["wmf"] = "application/x-msmetafile";
          types["wps"] = "application/vnd.ms-works";
          types["wri"] = "application/x-mswrite";
          types["wrl"] = "x-world/x-vrml";
          types["wrz"] = "x-world/x-vrml";
          types["xaf"] = "x-world/x-vrml";
          types["xbm"] = "image/x-xbitmap";
          types["xht"] = "application/xhtml+xml";
          types["xhtml"] = "application/xhtml+xml";
          types["xla"] = "application/vnd.ms-excel";
          types["xlc"] = "application/vnd.ms-excel";
          types["xlm"] = "application/vnd.ms-excel";
          types["xls"] = "application/vnd.ms-excel";
          types["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
          types["xlt"] = "application/vnd.ms-excel";
          types["xltx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.template";
          types["xlw"] = "application/vnd.ms-excel";
          // xml returns text/xml, while xht and xhtml above return application/xhtml+xml.
          types["xml"] = "text/xml";
          types["xof"] = "x-world/x-vrml";
          types["xpm"] = "image/x-xpixmap";
          types["xwd"] = "image/x-xwindowdump";
          // Single-letter keys work too: ".Z" lowercases to "z" and returns
          // application/x-compress.
          types["z"] = "application/x-compress";
          // The table has no wildcard or prefix matching, so an extension missing from this list
          // always returns null.
          types["zip"] = "application/zip";
          
          // Set last, after every entry, so the unlocked check in GetMimeType never lets a caller
          // read a partly filled table.
          initialized = true;
        }
      }
    }
  }
}
