using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace TELVINIA.Web
{
    /// <summary>
    /// Helpers for controls, URLs and the running web application.
    /// </summary>
    public static class Utils
    {
        private static readonly string[] _botMarks = { "bot", "crawl", "spider", "slurp", "mediapartners", "facebookexternalhit" };

        /// <summary>
        /// Virtual root of the application, always ending with "/".
        /// </summary>
        public static string GetApplicationRoot()
        {
            string root = HttpRuntime.AppDomainAppVirtualPath ?? HostingEnvironment.ApplicationVirtualPath;
            if (string.IsNullOrEmpty(root) && HttpContext.Current != null) root = HttpContext.Current.Request.ApplicationPath;
            if (string.IsNullOrEmpty(root)) root = "/";
            return root.EndsWith("/") ? root : root + "/";
        }

        /// <summary>
        /// Makes a name usable in an URL: no diacritics, letters and digits kept, other characters joined into single "-".
        /// An empty result gives <paramref name="defaultName"/>.
        /// </summary>
        public static string CreateWebName(this string name, string defaultName)
        {
            if (string.IsNullOrEmpty(name)) return defaultName;
            string decomposed = name.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder(decomposed.Length);
            bool dash = false;
            foreach (char c in decomposed)
            {
                UnicodeCategory cat = CharUnicodeInfo.GetUnicodeCategory(c);
                if (cat == UnicodeCategory.NonSpacingMark) continue;
                if (c < 128 && char.IsLetterOrDigit(c) || c == '_')
                {
                    sb.Append(c);
                    dash = false;
                }
                else if (!dash && sb.Length > 0)
                {
                    sb.Append('-');
                    dash = true;
                }
            }
            string result = sb.ToString().TrimEnd('-');
            return result.Length == 0 ? defaultName : result;
        }

        public static string CreateWebName(this string name)
        {
            return CreateWebName(name, "");
        }

        #region controls

        public static Control FindControlByID(this Control parent, string id)
        {
            return FindControlByID(parent, id, true);
        }

        /// <summary>
        /// Finds the control with the given ID (case-insensitive) among the children of <paramref name="parent"/>, in all depths when <paramref name="recursive"/>.
        /// </summary>
        public static Control FindControlByID(this Control parent, string id, bool recursive)
        {
            if (parent == null || string.IsNullOrEmpty(id)) return null;
            foreach (Control c in parent.Controls)
            {
                if (string.Equals(c.ID, id, StringComparison.OrdinalIgnoreCase)) return c;
            }
            if (!recursive) return null;
            foreach (Control c in parent.Controls)
            {
                Control found = FindControlByID(c, id, true);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Adds to <paramref name="found"/> all controls with the ID (case-insensitive), in all depths.
        /// </summary>
        public static void FindControlsByID(Control parent, string id, IList<Control> found)
        {
            if (parent == null || id == null) return;
            foreach (Control c in parent.Controls)
            {
                if (string.Equals(c.ID, id, StringComparison.OrdinalIgnoreCase)) found.Add(c);
                if (c.HasControls()) FindControlsByID(c, id, found);
            }
        }

        /// <summary>
        /// As <see cref="FindControlsByID(Control, string, IList{Control})"/>; with <paramref name="idIsPrefix"/> the controls whose
        /// ID starts with <paramref name="id"/> (e.g. "quantity_" of every basket line), case-insensitive, in all depths.
        /// </summary>
        public static void FindControlsByID(Control parent, string id, IList<Control> found, bool idIsPrefix)
        {
            if (idIsPrefix) FindControlsByIDStarting(parent, id, found, true, true);
            else FindControlsByID(parent, id, found);
        }

        public static Control FindControlByIDStarting(this Control parent, string idStart, bool recursive, bool ignoreCase)
        {
            List<Control> found = new List<Control>();
            FindControlsByIDStarting(parent, idStart, found, recursive, ignoreCase, 1);
            return found.Count > 0 ? found[0] : null;
        }

        /// <summary>
        /// First control whose ID ends with <paramref name="idEnd"/>.
        /// </summary>
        public static Control FindControlByIDEnding(Control parent, string idEnd, bool recursive, bool ignoreCase)
        {
            if (parent == null || idEnd == null) return null;
            StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (Control c in parent.Controls)
            {
                if (c.ID != null && c.ID.EndsWith(idEnd, comparison)) return c;
                if (recursive && c.HasControls())
                {
                    Control found = FindControlByIDEnding(c, idEnd, true, ignoreCase);
                    if (found != null) return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds to <paramref name="found"/> the controls whose ID ends with <paramref name="idEnd"/>.
        /// </summary>
        public static void FindControlsByIDEnding(Control parent, string idEnd, IList<Control> found, bool recursive, bool ignoreCase)
        {
            if (parent == null || idEnd == null) return;
            StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (Control c in parent.Controls)
            {
                if (c.ID != null && c.ID.EndsWith(idEnd, comparison)) found.Add(c);
                if (recursive && c.HasControls()) FindControlsByIDEnding(c, idEnd, found, true, ignoreCase);
            }
        }

        public static void FindControlsByIDStarting(Control parent, string idStart, IList<Control> found, bool recursive, bool ignoreCase)
        {
            FindControlsByIDStarting(parent, idStart, found, recursive, ignoreCase, 0);
        }

        /// <summary>
        /// Adds to <paramref name="found"/> the controls whose ID starts with <paramref name="idStart"/>, at most <paramref name="maxCount"/> of them (0 = all).
        /// </summary>
        public static void FindControlsByIDStarting(Control parent, string idStart, IList<Control> found, bool recursive, bool ignoreCase, int maxCount)
        {
            if (parent == null || idStart == null) return;
            StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (Control c in parent.Controls)
            {
                if (maxCount > 0 && found.Count >= maxCount) return;
                if (c.ID != null && c.ID.StartsWith(idStart, comparison)) found.Add(c);
                if (recursive && c.HasControls()) FindControlsByIDStarting(c, idStart, found, true, ignoreCase, maxCount);
            }
        }

        public static T FindControlByType<T>(this Control parent, bool recursive) where T : Control
        {
            if (parent == null) return null;
            foreach (Control c in parent.Controls)
            {
                if (c is T) return (T)c;
                if (recursive)
                {
                    T found = FindControlByType<T>(c, true);
                    if (found != null) return found;
                }
            }
            return null;
        }

        public static void FindControlsByType<T>(Control parent, IList<T> found, bool recursive) where T : Control
        {
            if (parent == null) return;
            foreach (Control c in parent.Controls)
            {
                if (c is T) found.Add((T)c);
                if (recursive && c.HasControls()) FindControlsByType<T>(c, found, true);
            }
        }

        /// <summary>
        /// Finds the text input controls (TextBox, HtmlInputText, HtmlTextArea).
        /// </summary>
        public static void FindTextBoxControls(Control parent, IList<Control> found, bool recursive)
        {
            if (parent == null) return;
            foreach (Control c in parent.Controls)
            {
                if (c is TextBox || c is HtmlInputText || c is HtmlTextArea) found.Add(c);
                if (recursive && c.HasControls()) FindTextBoxControls(c, found, true);
            }
        }

        public static Control FindParentControlByType<T>(Control control) where T : Control
        {
            Control parent = control?.Parent;
            while (parent != null && !(parent is T)) parent = parent.Parent;
            return parent;
        }

        /// <summary>
        /// The value a user enters or sees in the control.
        /// </summary>
        public static string GetControlValue(this Control control)
        {
            switch (control)
            {
                case null: return null;
                case ListControl list: return list.SelectedValue;
                case CheckBox check: return check.Checked.ToString();
                case HiddenField hidden: return hidden.Value;
                case ITextControl text: return text.Text;
                case HtmlInputCheckBox htmlCheck: return htmlCheck.Checked.ToString();
                case HtmlInputControl input: return input.Value;
                case HtmlTextArea area: return area.Value;
                case HtmlSelect select: return select.Value;
                case HtmlContainerControl container: return container.InnerText;
                default: return null;
            }
        }

        /// <summary>
        /// The value of the control; with <paramref name="recursive"/> a control without own value gives the first value of its children
        /// (e.g. the url a literal inside an attachment control holds).
        /// </summary>
        public static string GetControlValue(this Control control, bool recursive)
        {
            string value = GetControlValue(control);
            if (!string.IsNullOrEmpty(value) || !recursive || control == null) return value;
            if (control is LiteralControl literal) return literal.Text;
            foreach (Control child in control.Controls)
            {
                value = child is LiteralControl childLiteral ? childLiteral.Text : GetControlValue(child, true);
                if (!string.IsNullOrEmpty(value)) return value;
            }
            return value;
        }

        public static void SetControlValue(this Control control, object value)
        {
            string text = value == null ? "" : Convert.ToString(value, CultureInfo.CurrentCulture);
            switch (control)
            {
                case null: return;
                case ListControl list:
                    ListItem item = list.Items.FindByValue(text);
                    if (item != null) list.SelectedValue = text;
                    break;
                case CheckBox check: check.Checked = toBool(value); break;
                case HiddenField hidden: hidden.Value = text; break;
                case ITextControl textControl: textControl.Text = text; break;
                case HtmlInputCheckBox htmlCheck: htmlCheck.Checked = toBool(value); break;
                case HtmlInputControl input: input.Value = text; break;
                case HtmlTextArea area: area.Value = text; break;
                case HtmlSelect select: select.Value = text; break;
                case HtmlContainerControl container: container.InnerText = text; break;
            }
        }

        private static bool toBool(object value)
        {
            if (value is bool b) return b;
            string s = Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim().ToLowerInvariant();
            return s == "true" || s == "1" || s == "on" || s == "yes";
        }

        public static string GetControlAttributeValue(Control control, string attributeName)
        {
            return (control as IAttributeAccessor)?.GetAttribute(attributeName);
        }

        public static void SetControlAttributeValue(Control control, string attributeName, string attributeValue)
        {
            (control as IAttributeAccessor)?.SetAttribute(attributeName, attributeValue);
        }

        #endregion

        #region query strings

        /// <summary>
        /// Items of the query string as "name=value" (URL encoded), without those named in <paramref name="remove"/>.
        /// </summary>
        public static List<string> GetQueryStringItemsWithRemove(NameValueCollection queryString, string[] remove)
        {
            List<string> result = new List<string>();
            foreach (string key in queryString.AllKeys)
            {
                if (key != null && remove != null && Array.Exists(remove, r => string.Equals(r, key, StringComparison.OrdinalIgnoreCase))) continue;
                foreach (string value in queryString.GetValues(key) ?? new string[0])
                {
                    result.Add(key == null ? HttpUtility.UrlEncode(value) : HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(value));
                }
            }
            return result;
        }

        /// <summary>
        /// Appends "name=value" to the query string of the url (before any #fragment).
        /// </summary>
        public static string AddQueryString(string url, string queryItem)
        {
            if (string.IsNullOrEmpty(queryItem)) return url;
            url = url ?? "";
            string fragment = "";
            int hash = url.IndexOf('#');
            if (hash > -1)
            {
                fragment = url.Substring(hash);
                url = url.Substring(0, hash);
            }
            string separator = url.IndexOf('?') == -1 ? "?" : (url.EndsWith("?") || url.EndsWith("&") ? "" : "&");
            return url + separator + queryItem.TrimStart('?', '&') + fragment;
        }

        /// <summary>
        /// Removes every item named <paramref name="name"/> from the query string of the url.
        /// </summary>
        public static string RemoveQueryStringFromUrl(string url, string name)
        {
            if (string.IsNullOrEmpty(url)) return url;
            int q = url.IndexOf('?');
            if (q == -1) return url;
            string fragment = "";
            string query = url.Substring(q + 1);
            int hash = query.IndexOf('#');
            if (hash > -1)
            {
                fragment = query.Substring(hash);
                query = query.Substring(0, hash);
            }
            List<string> kept = new List<string>();
            foreach (string item in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = item.IndexOf('=');
                string key = HttpUtility.UrlDecode(eq == -1 ? item : item.Substring(0, eq));
                if (!string.Equals(key, name, StringComparison.OrdinalIgnoreCase)) kept.Add(item);
            }
            return url.Substring(0, q) + (kept.Count > 0 ? "?" + string.Join("&", kept) : "") + fragment;
        }

        #endregion

        #region request and runtime

        public static bool IsCrawlByBot()
        {
            HttpContext context = HttpContext.Current;
            if (context == null) return false;
            try
            {
                HttpRequest request = context.Request;
                if (request.Browser != null && request.Browser.Crawler) return true;
                string agent = request.UserAgent;
                if (string.IsNullOrEmpty(agent)) return false;
                agent = agent.ToLowerInvariant();
                return Array.Exists(_botMarks, m => agent.Contains(m));
            }
            catch (HttpException)
            {
                return false;
            }
        }

        public static bool IsClientConnected()
        {
            HttpContext context = HttpContext.Current;
            return context == null || context.Response.IsClientConnected;
        }

        /// <summary>
        /// Request validation failures (potentially dangerous values in the request), also when wrapped.
        /// </summary>
        public static bool IsValidationException(Exception ex)
        {
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (e is HttpRequestValidationException) return true;
            }
            return false;
        }

        /// <summary>
        /// Why the application is shutting down: the runtime's message and stack where it keeps them, else the shutdown reason.
        /// </summary>
        public static void GetShutdownReason(out string message, out string stack)
        {
            message = null;
            stack = null;
            try
            {
                object runtime = typeof(HttpRuntime).InvokeMember("_theRuntime", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.GetField, null, null, null);
                if (runtime != null)
                {
                    message = runtime.GetType().InvokeMember("_shutDownMessage", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, null, runtime, null) as string;
                    stack = runtime.GetType().InvokeMember("_shutDownStack", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, null, runtime, null) as string;
                }
            }
            catch (Exception)
            {
                // the runtime (e.g. Mono) keeps no such fields
            }
            if (message == null) message = HostingEnvironment.ShutdownReason.ToString();
            if (stack == null) stack = "";
        }

        #endregion
    }
}
