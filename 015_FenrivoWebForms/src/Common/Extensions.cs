using System.Collections.Generic;
using System.Text;
using System.Web;

namespace Fenrivo.WebForms
{
    public static class Extensions
    {
        /// <summary>
        /// A value of the request's query string, else of its posted form; null when neither has it.
        /// </summary>
        public static string GetRequestValue(this HttpContext ctx, string name)
        {
            return ctx.Request.QueryString[name] ?? ctx.Request.Form[name];
        }

        public static string GetValue(this Dictionary<string, string> dict, string key)
        {
            return dict.TryGetValue(key, out string value) ? value : null;
        }

        /// <summary>
        /// Digits only, with an optional leading minus.
        /// </summary>
        public static bool IsWholeNumber(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return false;
            int start = s[0] == '-' ? 1 : 0;
            if (start == s.Length)
                return false;
            for (int i = start; i < s.Length; i++)
                if (s[i] < '0' || s[i] > '9')
                    return false;
            return true;
        }

        /// <summary>
        /// A plain (not encrypted) QI id: a whole number, or the pair "ic,u" of whole numbers.
        /// </summary>
        public static bool IsID(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return false;
            int comma = s.IndexOf(',');
            if (comma < 0)
                return s.IsWholeNumber();
            return s.Substring(0, comma).IsWholeNumber() && s.Substring(comma + 1).IsWholeNumber();
        }

        public static string ToHexString(this byte[] bytes)
        {
            var hex = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                hex.Append(b.ToString("x2"));
            return hex.ToString();
        }
    }
}
