/*
 * Appends an item to a log file laid out as a single Root element. When Tools.IsEmptyString
 * rejects the file name, nothing is written. Otherwise the item is written, then a WritingLog
 * marker, then the closing tag again.
 */
using System.IO;

namespace TELVINIA.Utils.Diagnostics
{
    internal class Helper
    {
        public static void WriteToFile(string FileName, string item)
        {
            if (Tools.IsEmptyString(FileName)) return;
            using (FileStream fs = new FileStream(FileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    if (sw.BaseStream.Length == 0)
                        sw.WriteLine("<Root>");
                    else
                        sw.BaseStream.Seek(-9, SeekOrigin.End);

                    sw.WriteLine(item);
                    sw.WriteLine("<WritingLog />");

                    sw.WriteLine("</Root>");
                }
            }
        }

    }
}
