/*
 * Adds WriteProperty overloads to JsonTextWriter that write a property name and then its value in
 * a single call.
 */
using Newtonsoft.Json;

namespace FENDANIA.Portal.Extensions
{
    public static class JsonExtensions
    {
        public static void WriteProperty(this JsonTextWriter writer, string name, string value)
        {
            writer.WritePropertyName(name);
            writer.WriteValue(value);
        }
        public static void WriteProperty(this JsonTextWriter writer, string name, object value)
        {
            writer.WritePropertyName(name);
            writer.WriteValue(value);
        }
    }
}
