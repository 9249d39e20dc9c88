/*
 * Turns a boxed primitive into its culture-independent XML Schema text by switching on its
 * TypeCode and calling the matching XmlConvert.ToString overload. Byte arrays become Base64, and
 * anything else falls back to ToString.
 */
using System;
using System.Xml;

namespace TELVINIA.Utils.Xml
{
    /// <summary>
    /// Хелпер для работы с XML конвертированием
    /// </summary>
    public class XmlConvertEx
    {
        /// <summary>
        /// Convert object to string using invariant culture
        /// </summary>
        public static string ToString(object o)
        {
            // o must not be null, since GetType is called on it first.
            var typeCode = Type.GetTypeCode(o.GetType());
            switch (typeCode)
            {
                // For example, 1.5 becomes "1.5" and true becomes "true", even under a culture
                // that writes decimal commas.
                case TypeCode.Boolean:
                    return XmlConvert.ToString((Boolean)o);
                case TypeCode.Byte:
                    return XmlConvert.ToString((Byte)o);
                case TypeCode.DateTime:
                    // Unspecified mode writes the date and time without any time zone offset,
                    // whatever the Kind.
                    return XmlConvert.ToString((DateTime) o, XmlDateTimeSerializationMode.Unspecified);
                case TypeCode.Decimal:
                    return XmlConvert.ToString((Decimal)o);
                case TypeCode.Double:
                    return XmlConvert.ToString((Double)o);
                case TypeCode.Int16:
                    return XmlConvert.ToString((Int16)o);
                case TypeCode.Int32:
                    return XmlConvert.ToString((Int32)o);
                case TypeCode.Int64:
                    return XmlConvert.ToString((Int64)o);
                case TypeCode.SByte:
                    return XmlConvert.ToString((SByte)o);
                case TypeCode.Single:
                    return XmlConvert.ToString((Single)o);
                case TypeCode.Char:
                    return XmlConvert.ToString((Char)o);
                case TypeCode.UInt16:
                    return XmlConvert.ToString((UInt16)o);
                case TypeCode.UInt32:
                    return XmlConvert.ToString((UInt32)o);
                case TypeCode.UInt64:
                    return XmlConvert.ToString((UInt64)o);
                default:
                    // String and other unlisted types, such as Guid, reach this branch.
                    if(o is byte[]) return System.Convert.ToBase64String(o as byte[]);
                    return o.ToString();
            }
        }
    }
}
