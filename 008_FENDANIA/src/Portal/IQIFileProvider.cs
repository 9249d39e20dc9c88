/*
 * Extends IFileProvider so files can be fetched by IC and U pair, by that pair plus a name, or by
 * an internal id. Each call also returns the file type, file name, hash and modification time
 * through out parameters.
 */
using System;

namespace FENDANIA.Portal
{
	public interface IQIFileProvider : IFileProvider
	{
		byte[] GetFile(long ic, int u, out string fileType, out string fileName, out string hash, out DateTime modified);
		byte[] GetFile(long ic, int u, string name, out string fileType, out string fileName, out string hash, out DateTime modified);
		byte[] GetFile(object internalID, out string fileType, out string fileName, out string hash, out DateTime modified);
	}
}
