using System;
using System.Globalization;
using System.Text;

namespace Fenrivo.WebForms
{
    public static class MomentJSHelpers
    {
        /// <summary>
        /// Turns a .NET custom date/time format into the Moment.js one (dd.MM.yyyy HH:mm:ss -> DD.MM.YYYY HH:mm:ss).
        /// Quoted and escaped text becomes [text]. Parts Moment.js has no token for (era) are left out when
        /// tolerant, otherwise they throw FormatException.
        /// </summary>
        public static string GenerateMomentJSFormatString(string format, bool tolerant)
        {
            var dtf = CultureInfo.CurrentCulture.DateTimeFormat;
            var sb = new StringBuilder();
            int i = 0;
            while (i < format.Length)
            {
                char c = format[i];
                int n = 1;
                while (i + n < format.Length && format[i + n] == c)
                    n++;
                switch (c)
                {
                    case 'd': sb.Append(n == 1 ? "D" : n == 2 ? "DD" : n == 3 ? "ddd" : "dddd"); break;
                    case 'M': sb.Append(new string('M', Math.Min(n, 4))); break;
                    case 'y': sb.Append(n <= 2 ? "YY" : "YYYY"); break;
                    case 'h':
                    case 'H':
                    case 'm':
                    case 's': sb.Append(new string(c, Math.Min(n, 2))); break;
                    case 'f':
                    case 'F': sb.Append(new string('S', n)); break;
                    case 't': sb.Append("A"); break;
                    case 'z':
                    case 'K': sb.Append("Z"); break;
                    case ':': sb.Append(new string(':', n).Replace(":", dtf.TimeSeparator)); break;
                    case '/': sb.Append(new string('/', n).Replace("/", dtf.DateSeparator)); break;
                    case '%': break;
                    case '\'':
                    case '"':
                        {
                            int end = format.IndexOf(c, i + 1);
                            if (end < 0)
                                throw new FormatException("Unterminated quote in date format \"" + format + "\".");
                            if (end > i + 1)
                                sb.Append('[').Append(format, i + 1, end - i - 1).Append(']');
                            n = end - i + 1;
                            break;
                        }
                    case '\\':
                        if (i + 1 < format.Length)
                            sb.Append('[').Append(format[i + 1]).Append(']');
                        n = 2;
                        break;
                    case 'g':
                        if (!tolerant)
                            throw new FormatException("Moment.js has no era token (date format \"" + format + "\").");
                        break;
                    default:
                        // letters are tokens in Moment.js: other text stays text
                        if (char.IsLetter(c))
                            sb.Append('[').Append(c, n).Append(']');
                        else
                            sb.Append(c, n);
                        break;
                }
                i += n;
            }
            return sb.ToString();
        }
    }
}
