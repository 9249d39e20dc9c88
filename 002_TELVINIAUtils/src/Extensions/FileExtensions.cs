/*
 * Tries to delete each file in the top level of a directory that matches a search pattern, all
 * files by default. A file that raises an IOException gets up to three attempts 100 ms apart. Any
 * other exception skips the file at once, and no failure reaches the caller.
 */
using System.IO;
using System.Threading;

namespace TELVINIA.Utils.Extensions
{
    public static class FileExtensions
    {
        public static void DeleteFiles(this DirectoryInfo dirInfo, string searchPattern="*.*")
        {
            foreach (var file in dirInfo.GetFiles(searchPattern))
            {
                var attempts = 0;
                while (true)
                {
                    try
                    {
                        attempts++;
                        file.Delete();
                        break;
                    }
                    catch (IOException)
                    {
                        // attempts is counted before Delete, so the third IOException ends the
                        // retries after two waits.
                        if (attempts == 3)
                        {
                            break;
                        }
                        Thread.Sleep(100);
                    }
                    catch
                    {
                        // ignored
                        break;
                    }
                }
            }
        }
    }
}
