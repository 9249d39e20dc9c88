using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using System.Web.UI;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Reads templates and turns them into controls: plain text becomes literals, each token
    /// <c>[Name Prop="value" ...]</c> (also <c>[Name::Prop=value::...]</c>, values <c>[$Entity.Prop]</c>, ends <c>[/Name]</c>)
    /// is handed to the token handler. A token handled as <see cref="TokenPairType.Starting"/> holds what follows up to
    /// its <see cref="TokenPairType.Ending"/> token.
    /// </summary>
    public class TextTemplateController : ITemplateController
    {
        private static readonly Dictionary<string, TemplateInfo> _templateCache = new Dictionary<string, TemplateInfo>(StringComparer.OrdinalIgnoreCase);

        private ProcessTokenDelegate _tokenHandler;
        private readonly Stack<bool> _visibility = new Stack<bool>();
        protected IDictionary<string, IEntity> _entities = new Dictionary<string, IEntity>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Root control of the template being processed.
        /// </summary>
        public Control TopLevelTemplateControl { get; protected set; }

        public Page Page { get; set; }

        public Control CurrentTemplateControl { get => TopLevelTemplateControl; }

        #region parsing

        /// <summary>
        /// Splits template text into plain text and tokens ("[...]" with nested brackets).
        /// </summary>
        public static string[] SplitContent(string content)
        {
            List<string> parts = new List<string>();
            if (string.IsNullOrEmpty(content)) return parts.ToArray();
            StringBuilder text = new StringBuilder();
            int i = 0;
            while (i < content.Length)
            {
                char c = content[i];
                if (c == '[')
                {
                    int end = findTokenEnd(content, i);
                    if (end > i && IsToken(content.Substring(i, end - i + 1)))
                    {
                        if (text.Length > 0)
                        {
                            parts.Add(text.ToString());
                            text.Length = 0;
                        }
                        parts.Add(content.Substring(i, end - i + 1));
                        i = end + 1;
                        continue;
                    }
                }
                text.Append(c);
                i++;
            }
            if (text.Length > 0) parts.Add(text.ToString());
            return parts.ToArray();
        }

        private static int findTokenEnd(string content, int start)
        {
            int depth = 0;
            char quote = '\0';
            for (int i = start; i < content.Length; i++)
            {
                char c = content[i];
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                    else if (c == '[') depth++;
                    else if (c == ']') depth--;
                    if (depth == 0) return i;
                    continue;
                }
                if ((c == '"' || c == '\'') && depth == 1 && i > start && content[i - 1] == '=') quote = c;
                else if (c == '[') depth++;
                else if (c == ']')
                {
                    depth--;
                    if (depth == 0) return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// True for "[Name ...]", "[$Entity.Prop ...]" and "[/Name]": a name of letters, digits, '_', '.', ':', '-' starting with a letter.
        /// </summary>
        public static bool IsToken(string part)
        {
            if (part == null || part.Length < 3 || part[0] != '[' || part[part.Length - 1] != ']') return false;
            int i = 1;
            if (part[i] == '$' || part[i] == '/') i++;
            if (i >= part.Length - 1 || !(char.IsLetter(part[i]) || part[i] == '_')) return false;
            for (; i < part.Length - 1; i++)
            {
                char c = part[i];
                if (char.IsWhiteSpace(c)) return true;
                if (!(char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == ':' || c == '-' || c == '=')) return false;
            }
            return true;
        }

        /// <summary>
        /// Splits the inside of a token into its name and its properties ("Name=value", quotes removed, a property
        /// without value stays as its name).
        /// </summary>
        public static string[] ParseToken(string token)
        {
            if (token == null) return null;
            token = token.Trim();
            if (token.StartsWith("[") && token.EndsWith("]")) token = token.Substring(1, token.Length - 2).Trim();
            List<string> items = new List<string>();
            if (token.Length == 0) return items.ToArray();

            int firstSpace = indexOfWhiteSpace(token);
            string head = firstSpace == -1 ? token : token.Substring(0, firstSpace);
            if (head.Contains("::"))
            {
                // Name::Prop=value::Prop2=value
                foreach (string item in token.Split(new[] { "::" }, StringSplitOptions.None))
                {
                    if (items.Count == 0 || item.Length > 0) items.Add(items.Count == 0 ? item.Trim() : item);
                }
                return items.ToArray();
            }

            items.Add(head);
            int i = head.Length;
            while (i < token.Length)
            {
                while (i < token.Length && char.IsWhiteSpace(token[i])) i++;
                if (i >= token.Length) break;
                int nameStart = i;
                while (i < token.Length && token[i] != '=' && !char.IsWhiteSpace(token[i])) i++;
                string name = token.Substring(nameStart, i - nameStart);
                if (i >= token.Length || token[i] != '=')
                {
                    items.Add(name);
                    continue;
                }
                i++; // '='
                StringBuilder value = new StringBuilder();
                if (i < token.Length && (token[i] == '"' || token[i] == '\''))
                {
                    char quote = token[i++];
                    int depth = 0;
                    while (i < token.Length && !(token[i] == quote && depth == 0))
                    {
                        if (token[i] == '[') depth++;
                        else if (token[i] == ']' && depth > 0) depth--;
                        value.Append(token[i++]);
                    }
                    i++; // closing quote
                }
                else
                {
                    int depth = 0;
                    while (i < token.Length && !(char.IsWhiteSpace(token[i]) && depth == 0))
                    {
                        if (token[i] == '[') depth++;
                        else if (token[i] == ']' && depth > 0) depth--;
                        value.Append(token[i++]);
                    }
                }
                items.Add(name + "=" + value);
            }
            return items.ToArray();
        }

        private static int indexOfWhiteSpace(string s)
        {
            for (int i = 0; i < s.Length; i++)
                if (char.IsWhiteSpace(s[i])) return i;
            return -1;
        }

        #endregion

        #region template files

        /// <summary>
        /// Reads the template <paramref name="fileName"/> of the (virtual or physical) <paramref name="directory"/>;
        /// a missing file gives null, or an exception when <paramref name="throwIfMissing"/>. Files are kept until they change.
        /// </summary>
        public static TemplateInfo GetTemplate(string directory, string fileName, bool throwIfMissing)
        {
            string path = GetPhysicalPath(directory, fileName);
            if (path == null || !File.Exists(path))
            {
                if (throwIfMissing) throw new FileNotFoundException("Template not found.", path ?? fileName);
                return null;
            }
            DateTime lastWrite = File.GetLastWriteTimeUtc(path);
            lock (_templateCache)
            {
                if (_templateCache.TryGetValue(path, out TemplateInfo cached) && cached.LastWriteTime == lastWrite)
                    return new TemplateInfo(cached.Content, path) { LastWriteTime = lastWrite };
            }
            TemplateInfo info = new TemplateInfo(File.ReadAllText(path, Encoding.UTF8), path) { LastWriteTime = lastWrite };
            lock (_templateCache)
            {
                _templateCache[path] = info;
            }
            return new TemplateInfo(info.Content, path) { LastWriteTime = lastWrite };
        }

        /// <summary>
        /// Physical path of a file in a virtual ("~/", "/") or physical directory.
        /// </summary>
        public static string GetPhysicalPath(string directory, string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return null;
            string path = string.IsNullOrEmpty(directory) ? fileName
                : (directory.EndsWith("/") || directory.EndsWith("\\") ? directory + fileName : directory + "/" + fileName);
            if (HostingEnvironment.IsHosted && (path.StartsWith("~") || path.StartsWith("/"))) return HostingEnvironment.MapPath(path);
            if (path.StartsWith("~"))
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.Substring(1).TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
            return path;
        }

        #endregion

        #region processing

        /// <summary>
        /// True while no enclosing pair token hides its content.
        /// </summary>
        public bool IsCurrentVisible
        {
            get
            {
                foreach (bool visible in _visibility)
                    if (!visible) return false;
                return true;
            }
        }

        /// <summary>
        /// A pair token opens: what follows up to <see cref="UnregisterPairToken"/> is visible when <paramref name="visible"/>.
        /// </summary>
        public void RegisterPairToken(bool visible)
        {
            _visibility.Push(visible);
        }

        public void UnregisterPairToken()
        {
            if (_visibility.Count > 0) _visibility.Pop();
        }

        /// <summary>
        /// Processes template text with <paramref name="tokenHandler"/> for its tokens.
        /// </summary>
        public Control ParseTemplate(string content, ProcessTokenDelegate tokenHandler, Page page, IDictionary<string, IEntity> entities)
        {
            _tokenHandler = tokenHandler;
            if (page != null) Page = page;
            if (entities != null) _entities = entities;
            Control root = new Control();
            TopLevelTemplateControl = root;
            build(SplitContent(content), root);
            return root;
        }

        /// <summary>
        /// Processes text inside the template being processed (e.g. a token's property), with its entities and handlers.
        /// </summary>
        public virtual Control ParseTemplate(string content)
        {
            Control root = new Control();
            if (TopLevelTemplateControl == null) TopLevelTemplateControl = root;
            build(SplitContent(content), root);
            return root;
        }

        protected void build(string[] parts, Control root)
        {
            Stack<Control> containers = new Stack<Control>();
            Control current = root;
            int visibilityDepth = _visibility.Count;
            foreach (string part in parts)
            {
                if (part.Length > 2 && part[0] == '[' && IsToken(part))
                {
                    TokenInfo tokenInfo = new TokenInfo(part, ParseToken(part.Substring(1, part.Length - 2)), this, Page, _entities);
                    initToken(tokenInfo);
                    Control result = ProcessToken(tokenInfo);
                    if (tokenInfo.PairType == TokenPairType.Ending)
                    {
                        if (containers.Count > 0) current = containers.Pop();
                        if (result != null) current.Controls.Add(result);
                        continue;
                    }
                    if (result != null) current.Controls.Add(result);
                    if (tokenInfo.PairType == TokenPairType.Starting && result != null)
                    {
                        containers.Push(current);
                        current = result;
                    }
                }
                else
                {
                    current.Controls.Add(new LiteralControl(part));
                }
            }
            // pair tokens left open by the template close with it
            while (_visibility.Count > visibilityDepth) _visibility.Pop();
        }

        /// <summary>
        /// Gives a new token what the controller knows (values, module).
        /// </summary>
        protected virtual void initToken(TokenInfo tokenInfo)
        {
        }

        /// <summary>
        /// Control for one token; an unhandled token stays in the output as it was written.
        /// </summary>
        public virtual Control ProcessToken(TokenInfo tokenInfo)
        {
            Control result = _tokenHandler?.Invoke(tokenInfo);
            if (result == null && !tokenInfo.Handled) return new LiteralControl(tokenInfo.TokenDefinition);
            return result;
        }

        #endregion
    }
}
