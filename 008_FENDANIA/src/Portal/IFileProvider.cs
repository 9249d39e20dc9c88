/*
 * A file source that returns a file's raw bytes for a path, gives its type as an out value, and
 * exposes a SyncRoot object to lock on.
 */
namespace FENDANIA.Portal
{
	public interface IFileProvider
	{
		object SyncRoot { get; }
		byte[] GetFile(string path, out string fileType);
	}
}
