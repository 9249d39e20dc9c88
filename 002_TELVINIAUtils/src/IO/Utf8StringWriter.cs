using System.IO;
using System.Text;

namespace TELVINIA.Utils.IO
{
    /// <summary>
    /// This class should be used in all stringwriter containers that will be used as a xml stream,
    /// so that the stream reports UTF-8 encoding
    /// </summary>
    public class Utf8StringWriter : StringWriter
    {
        /// <summary>
        /// StringWriter reports UTF-16 by default; XmlWriter writes that value into the XML
        /// declaration, and this override makes it say UTF-8.
        /// </summary>
        public override Encoding Encoding
        {
            get  { return  Encoding.UTF8;  }
        }
    }
}
