/*
 * Exposes File.Exists as the function exists in the file library.
 */
using System.IO;

namespace TELVINIA.XmlScriptEngine.Functions
{
    [FunctionLibrary("file")]
    public class FileFunctions
    {
        [Function("exists")]
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }
    }
}
