using System;
using System.Globalization;
using System.Web.UI.WebControls;
namespace TELVINIA.Utils
{
    public static class TypeConverter
    {
        #region Private Declarations

        /// <summary>
        /// Indexed by TypeCode value, so _convertTypes[16] is DateTime and _convertTypes[18] is
        /// String. Slot 17 has no TypeCode of its own and only keeps String at position 18.
        /// </summary>
        private static readonly Type[] _convertTypes = {
            null,
            typeof(object),
            typeof(DBNull),
            typeof(Boolean),
            typeof(Char),
            typeof(SByte),
            typeof(Byte),
            typeof(Int16),
            typeof(UInt16),
            typeof (Int32), 
            typeof(UInt32),
            typeof(Int64),
            typeof(UInt64),
            typeof(Single),
            typeof(Double),
            typeof(Decimal),
            typeof(DateTime),
            typeof(Object),
            typeof(String),
        };

        #endregion

        #region Conversion Methods

        /// <summary>
        /// Converts a value from the current type to the type specified
        /// as a generic type value. The method determines the underlying
        /// type automatically.
        /// </summary>
        /// <typeparam name="T">The type to convert to. Pass this type
        /// as a generic type parameter.</typeparam>
        /// <param name="value">The value that is to be converted to the
        /// new type</param>
        public static T ChangeType<T>(object value)
        {
            // The boxed result is unboxed to T, so for a value type T the returned object must be
            // exactly a T.
            return (T)ChangeType(value, typeof(T), null);
        }

        public static object ChangeType(object value, Type conversionType)
        {
            return ChangeType(value, conversionType, null);
        }

        /// <summary>
        /// Converts the value to a specific type.
        /// </summary>
        /// <param name="value">Value to encode.</param>
        /// <param name="conversionType">Type to convert to.</param>
        /// <param name="provider">Any implementation of <see cref="System.IFormatProvider"/>. (<see cref="CultureInfo.CurrentCulture"/>, for example.)</param>
        public static object ChangeType(object value, Type conversionType, IFormatProvider provider)
        {
            if (conversionType == null)
            {
                throw new ArgumentNullException("conversionType");
            }
            // Nullable<T> is a value type too, so converting null to int? throws here as well.
            // Only reference targets get null back.
            if (value == null)
            {
                if (conversionType.IsValueType)
                {
                    throw new InvalidCastException("Cannot cast null to value type");
                }
                else
                {
                    return null;
                }
            }
            Object v = value;
            Type tv = v.GetType();
            

            // A value already of the target type is returned as is, with no copy or conversion.
            if (!tv.Equals(conversionType))
            {
                if (conversionType.Equals(typeof(Guid)))
                {
                    // Only string sources work here; any other type reaches the Guid constructor
                    // as null.
                    v = new Guid(v as string);
                }
                else if (conversionType.Equals(typeof(byte[])))
                {
                    // Expects Base64 text; a non-string source reaches FromBase64String as null.
                    v = Convert.FromBase64String(v as string);
                }
                else if (conversionType.Equals(typeof(bool)))
                {
                    v = v.ToBool();
                }
                else if (conversionType.Equals(typeof(Unit)))
                {
                    // Parses web control units such as "10px" or "50%".
                    UnitConverter c = new UnitConverter();
                    v = c.ConvertFrom(v);
                }
                else if (typeof(Enum).IsAssignableFrom(conversionType))
                {
                    // Numeric text is taken as the underlying value, so "2" gives the member with
                    // value 2 even if none is defined. Other text goes to Enum.Parse as a member
                    // name.
                    int ival = 0;
                    if (int.TryParse(v.ToString(), out ival))
                        v = Enum.ToObject(conversionType, ival);
                    else
                        v = Enum.Parse(conversionType, v.ToString());
                }
                else if (!conversionType.IsAssignableFrom(tv))
                {
                    // Assignable sources, such as a derived type going to its base, skip
                    // conversion and are returned unchanged.
                    v = changeTypeInternal(v, conversionType, provider);
                }
            }

            return v;
        }

        /// <summary>
        /// Private helper method that performs the actual conversion
        /// </summary>
        /// <param name="value">Value to convert as an object</param>
        /// <param name="conversionType">Type instance of the object to convert to</param>
        /// <param name="provider">A valid IFormatProvider interface. In most cases CultureInfo.CurrentCulture can be passed.</param>
        private static object changeTypeInternal(object value, Type conversionType, IFormatProvider provider)
        {
            // check for null target type
            if (conversionType == null)
            {
                throw new ArgumentNullException("conversionType");
            }

            // short circuit if the value passed in is null
            if (value == null)
            {
                if (conversionType.IsValueType)
                {
                    throw new InvalidCastException("Cannot cast null to value type");
                }
                else
                {
                    return null;
                }
            }

            IConvertible convertible = value as IConvertible;

            // see if we can let the object do the conversion itself
            if (convertible != null)
            {
                object result = null;

                try
                {
                    // A null provider lets Convert use the current culture.
                    result = Convert.ChangeType(value, conversionType, provider);
                }
                catch (FormatException)
                {
                    // Only DateTime targets get the extra parsing; every other type is retried
                    // once with invariant number formats.
                    if (conversionType == _convertTypes[16])
                    {
                        var str = value as string;
                        if (str != null)
                        {
                            DateTime result1;
                            // Dotted day-month-year text is tried with the Czech format first. Any
                            // other text, or a failed Czech parse, goes to the invariant parse,
                            // which throws if it also fails.
                            if (str.IndexOf(".", StringComparison.Ordinal) > -1 && DateTime.TryParse(str, new CultureInfo("cs-CZ").DateTimeFormat, DateTimeStyles.None, out result1))
                                result = result1;
                            else
                                result = DateTime.Parse(str, DateTimeFormatInfo.InvariantInfo);
                        }
                    }
                    else
                        result = Convert.ChangeType(value, conversionType, NumberFormatInfo.InvariantInfo);
                }

                // A non-string value that failed to become a DateTime leaves result null.
                return result;
            }

            // otherwise convert based on the source type
            else
            {
                Type sourceType = value.GetType();

                if (sourceType == _convertTypes[1])
                    return value;
                if (sourceType == _convertTypes[3])
                    return Convert.ToBoolean(value);
                if (sourceType == _convertTypes[4])
                    return Convert.ToChar(value);
                if (sourceType == _convertTypes[5])
                    return Convert.ToSByte(value);
                if (sourceType == _convertTypes[6])
                    return Convert.ToByte(value);
                if (sourceType == _convertTypes[7])
                    return Convert.ToInt16(value);
                if (sourceType == _convertTypes[8])
                    return Convert.ToUInt16(value);
                if (sourceType == _convertTypes[9])
                    return Convert.ToInt32(value);
                if (sourceType == _convertTypes[10])
                    return Convert.ToUInt32(value);
                if (sourceType == _convertTypes[11])
                    return Convert.ToInt64(value);
                if (sourceType == _convertTypes[12])
                    return Convert.ToUInt64(value);
                if (sourceType == _convertTypes[13])
                    return Convert.ToSingle(value);
                if (sourceType == _convertTypes[14])
                    return Convert.ToDouble(value);
                if (sourceType == _convertTypes[15])
                    return Convert.ToDecimal(value);
                if (sourceType == _convertTypes[16])
                    return Convert.ToDateTime(value);
                if (sourceType == _convertTypes[18])
                    return Convert.ToString(value);
            }

            // A non-IConvertible value that is not a plain object yields null, not an exception.
            return null;
        }
        #endregion
    }
}
