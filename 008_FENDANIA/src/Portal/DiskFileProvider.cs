/*
 * Reads a whole file from a disk path into memory and reports its MIME type, looked up from the
 * file extension; a missing file yields null data and a null type.
 */
using System.IO;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Web;

namespace FENDANIA.Portal
{
	public class DiskFileProvider : IFileProvider
	{
		object _syncRoot = new object();

		#region ISynchronizable members
		public object SyncRoot
		{
			get { return _syncRoot; }
		}
		#endregion	//ISynchronizable

		#region IFileProvider methods
		public byte[] GetFile(string path, out string fileType)
		{
			fileType = null;
			FileInfo fi = new FileInfo(path);
			if (!fi.Exists) return null;
			fileType = MimeTypes.GetMimeType(fi.Extension);
			byte[] data = System.IO.File.ReadAllBytes(path);
			return data;
		}
		#endregion
	}
}
