using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using TELVINIA.Utils;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Processes a template (file or text) into controls. Values [$Entity.Prop] come from the entities added
    /// (<see cref="AddEntity"/>), else from <see cref="UnknownTemplateFieldValue"/>, else from the variables; other tokens
    /// go to <see cref="UnknownTokenDelegate"/>, then to the global token handlers. Built in: [Set Name="..." Value="..."].
    /// </summary>
    public partial class TemplateHelper : TextTemplateController
    {
        /// <summary>
        /// Start of the IDs of input controls made for entity properties: prefix + "Entity_Property".
        /// </summary>
        public const string InputFieldPrefix = "qif_";

        /// <summary>
        /// Folder of the templates inside a module directory.
        /// </summary>
        public const string TemplateFolder = "Templates/";

        private static readonly List<ProcessTokenDelegate> _globalTokenHandlers = new List<ProcessTokenDelegate>();

        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, object> _userValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Control> _relatedControls = new List<Control>();
        private TemplateInfo _templateInfo;
        private string _templateText;

        public ProcessTokenDelegate UnknownTokenDelegate { get; set; }
        public TokenProcessedDelegate TokenProcessedHandler { get; set; }
        public FormatFieldValueDelegate FormatFieldValueHandler { get; set; }
        public UnknownTemplateFieldValueDelegate UnknownTemplateFieldValue { get; set; }
        /// <summary>
        /// Called for each property of a token before the properties go on the control: the value returned replaces
        /// the property's value; cancel drops the property.
        /// </summary>
        public ProcessPropertyTokenDelegate ProcessPropertyTokenHandler { get; set; }

        /// <summary>
        /// Control (usually the page) the template is processed for.
        /// </summary>
        public Control WebControl { get; set; }
        public FunctionModule? FunctionModule { get; set; }
        /// <summary>
        /// Directory of the template (a module directory); <see cref="CurrentTemplateFolder"/> and the name follow it.
        /// </summary>
        public string TemplateDirectory { get; set; }
        public string CurrentTemplateFolder { get; set; }
        public string TemplateName { get; set; }
        public IEntity DefaultEntity { get; set; }
        public bool KeepUserValues { get; set; }
        /// <summary>
        /// Values are written as they are, without HTML encoding.
        /// </summary>
        public bool NoHtmlEscape { get; set; }
        /// <summary>
        /// The template makes text (not HTML): values are not encoded and the text is kept in <see cref="TextContent"/>.
        /// </summary>
        public bool IsTextTemplate { get; set; }
        /// <summary>
        /// The template makes XML: values are XML encoded.
        /// </summary>
        public bool IsXmlTemplate { get; set; }
        public StringBuilder TextContent { get; private set; } = new StringBuilder();
        public IDictionary<string, object> UserValues { get => _userValues; }

        #region constructors

        public TemplateHelper()
        {
        }

        /// <summary>
        /// Template given as text or file name of the directory <paramref name="templateDirectory"/>.
        /// </summary>
        public TemplateHelper(Control webControl, string templateDirectory, string templateName)
            : this(webControl, templateDirectory, templateName, null, null, null)
        {
        }

        public TemplateHelper(Control webControl, string templateDirectory, string templateName, ProcessTokenDelegate unknownTokenDelegate)
            : this(webControl, templateDirectory, templateName, unknownTokenDelegate, null, null)
        {
        }

        public TemplateHelper(Control webControl, string templateDirectory, string templateName, ProcessTokenDelegate unknownTokenDelegate,
            FormatFieldValueDelegate formatFieldValue, UnknownTemplateFieldValueDelegate unknownTemplateFieldValue)
        {
            WebControl = webControl;
            Page = webControl as Page ?? webControl?.Page;
            TemplateDirectory = templateDirectory;
            CurrentTemplateFolder = TemplateFolder;
            setTemplate(templateName);
            UnknownTokenDelegate = unknownTokenDelegate;
            FormatFieldValueHandler = formatFieldValue;
            UnknownTemplateFieldValue = unknownTemplateFieldValue;
        }

        /// <summary>
        /// Template already read (e.g. an XML feed's Header.xml), processed with the given handlers.
        /// </summary>
        public TemplateHelper(Control webControl, TemplateInfo template, ProcessTokenDelegate unknownTokenDelegate,
            FormatFieldValueDelegate formatFieldValue, UnknownTemplateFieldValueDelegate unknownTemplateFieldValue)
            : this(webControl, null, null, unknownTokenDelegate, formatFieldValue, unknownTemplateFieldValue)
        {
            _templateInfo = template;
        }

        /// <summary>
        /// Template of the same folder and entities as the template of the token.
        /// </summary>
        public TemplateHelper(TokenInfo tokenInfo) : this(tokenInfo, null)
        {
        }

        public TemplateHelper(TokenInfo tokenInfo, string templateName) : this(GetInstanceFromToken(tokenInfo), templateName)
        {
            if (tokenInfo.Page != null) Page = tokenInfo.Page;
            if (WebControl == null) WebControl = tokenInfo.Page;
            if (tokenInfo.Entities != null)
                foreach (var pair in tokenInfo.Entities) _entities[pair.Key] = pair.Value;
            if (FunctionModule == null) FunctionModule = (FunctionModule?)tokenInfo.FunctionModule;
        }

        /// <summary>
        /// Template in the folder of <paramref name="parent"/>'s template, with its entities, handlers and values.
        /// </summary>
        public TemplateHelper(TemplateHelper parent, string templateName)
        {
            if (parent != null)
            {
                WebControl = parent.WebControl;
                Page = parent.Page;
                FunctionModule = parent.FunctionModule;
                TemplateDirectory = (parent.TemplateDirectory ?? "") + (parent.CurrentTemplateFolder ?? "");
                FormatFieldValueHandler = parent.FormatFieldValueHandler;
                UnknownTemplateFieldValue = parent.UnknownTemplateFieldValue;
                TokenProcessedHandler = parent.TokenProcessedHandler;
                NoHtmlEscape = parent.NoHtmlEscape;
                IsTextTemplate = parent.IsTextTemplate;
                IsXmlTemplate = parent.IsXmlTemplate;
                DefaultEntity = parent.DefaultEntity;
                CopyEntities(parent);
                foreach (var pair in parent._userValues) _userValues[pair.Key] = pair.Value;
            }
            CurrentTemplateFolder = TemplateFolder;
            setTemplate(templateName);
        }

        private void setTemplate(string templateName)
        {
            // a text with markup or tokens is the template itself
            if (templateName != null && (templateName.IndexOf('[') > -1 || templateName.IndexOf('<') > -1 || templateName.IndexOf('\n') > -1))
                _templateText = templateName;
            else
                TemplateName = templateName;
        }

        #endregion

        #region entities, variables

        public void AddEntity(string name, IEntity entity)
        {
            _entities[name] = entity;
        }

        public void RemoveEntity(string name)
        {
            _entities.Remove(name);
        }

        public IEntity GetEntity(string name)
        {
            if (name == null) return DefaultEntity;
            return _entities.TryGetValue(name, out IEntity entity) ? entity : null;
        }

        public IDictionary<string, IEntity> Entities { get => _entities; }

        public void CopyEntities(TemplateHelper source)
        {
            if (source == null) return;
            foreach (var pair in source._entities) _entities[pair.Key] = pair.Value;
        }

        /// <summary>
        /// A control that is processed with this template's values (e.g. a header made by another helper).
        /// </summary>
        public void AddRelatedControl(Control control)
        {
            if (control != null) _relatedControls.Add(control);
        }

        public void SetVariable(string name, object value)
        {
            _variables[name] = value;
        }

        public object GetVariable(string name)
        {
            return _variables.TryGetValue(name, out object value) ? value : null;
        }

        #endregion

        #region templates

        /// <summary>
        /// The template to process, null when its file does not exist.
        /// </summary>
        public TemplateInfo GetTemplateInfo()
        {
            if (_templateInfo != null) return _templateInfo;
            if (_templateText != null) return _templateInfo = new TemplateInfo(_templateText, null);
            if (string.IsNullOrEmpty(TemplateName)) return null;
            _templateInfo = findTemplate();
            return _templateInfo;
        }

        private TemplateInfo findTemplate()
        {
            string directory = (TemplateDirectory ?? "") + (CurrentTemplateFolder ?? "");
            TemplateInfo result = null;
            string styleDirectory = null;
            resolveTemplateStyleDirectory(ref styleDirectory);
            if (!string.IsNullOrEmpty(styleDirectory))
                result = TextTemplateController.GetTemplate(directory + styleDirectory.Trim('/') + "/", TemplateName, false);
            return result ?? TextTemplateController.GetTemplate(directory, TemplateName, false);
        }

        /// <summary>
        /// Processes the template; a missing template gives an empty control.
        /// </summary>
        public Control Process()
        {
            TemplateInfo info = GetTemplateInfo();
            if (info == null) return new Control();
            return Process(info);
        }

        /// <summary>
        /// Processes <paramref name="templateText"/> with this helper's entities and handlers.
        /// </summary>
        public Control Process(string templateText)
        {
            return Process(new TemplateInfo(templateText, null));
        }

        public Control Process(TemplateInfo template)
        {
            if (!KeepUserValues)
            {
                // values a template's tokens left behind are not handed to the next processing
                foreach (string key in new List<string>(_userValues.Keys))
                    if (!key.StartsWith("System.", StringComparison.OrdinalIgnoreCase) && !key.Equals("InputsValidationGroup", StringComparison.OrdinalIgnoreCase))
                        _userValues.Remove(key);
            }
            Control root = new Control();
            TopLevelTemplateControl = root;
            build(template?.ParsedContent ?? new string[0], root);
            if (IsTextTemplate)
            {
                TextContent = new StringBuilder(GetControlTexts(root, true));
            }
            return root;
        }

        /// <summary>
        /// The template processed and rendered to HTML.
        /// </summary>
        public string ProcessAsHtml()
        {
            return GetControlHtml(Process(), true);
        }

        public override Control ParseTemplate(string content)
        {
            Control saveTop = TopLevelTemplateControl;
            Control root = new Control();
            if (saveTop == null) TopLevelTemplateControl = root;
            build(SplitContent(content), root);
            if (saveTop != null) TopLevelTemplateControl = saveTop;
            return root;
        }

        #endregion

        #region tokens

        protected override void initToken(TokenInfo tokenInfo)
        {
            tokenInfo.FunctionModule = (int?)FunctionModule;
            foreach (var pair in _userValues) tokenInfo.UserValues[pair.Key] = pair.Value;
        }

        public static TemplateHelper GetInstanceFromToken(TokenInfo tokenInfo)
        {
            return tokenInfo?.Controller as TemplateHelper;
        }

        public static void AddGlobalTokenHandler(ProcessTokenDelegate handler)
        {
            lock (_globalTokenHandlers)
            {
                if (handler != null && !_globalTokenHandlers.Contains(handler)) _globalTokenHandlers.Add(handler);
            }
        }

        public static void RemoveGlobalTokenHandler(ProcessTokenDelegate handler)
        {
            lock (_globalTokenHandlers)
            {
                _globalTokenHandlers.Remove(handler);
            }
        }

        public override Control ProcessToken(TokenInfo tokenInfo)
        {
            Control result = null;
            string name = tokenInfo.TokenName.ToLowerInvariant();

            if (!tokenInfo.IsValueToken && (name == "set" || name == "setvariable"))
            {
                tokenInfo.Handled = true;
                if (IsCurrentVisible) SetVariable(tokenInfo.GetPropertyValue("Name", true), tokenInfo.GetPropertyValue("Value", true));
                return null;
            }

            if (UnknownTokenDelegate != null) result = UnknownTokenDelegate(tokenInfo);

            if (result == null && !tokenInfo.Handled && tokenInfo.IsValueToken)
            {
                if (!IsCurrentVisible) return null;
                result = createValueControl(tokenInfo);
            }

            if (result == null && !tokenInfo.Handled)
            {
                ProcessTokenDelegate[] handlers;
                lock (_globalTokenHandlers) handlers = _globalTokenHandlers.ToArray();
                foreach (ProcessTokenDelegate handler in handlers)
                {
                    result = handler(tokenInfo);
                    if (result != null || tokenInfo.Handled) break;
                }
            }

            if (result == null && !tokenInfo.Handled)
            {
                // a token nobody knows stays in the output as written
                result = IsCurrentVisible ? new LiteralControl(tokenInfo.TokenDefinition) : null;
            }
            else if (result != null && !tokenInfo.IgnoreProperties)
            {
                applyProperties(tokenInfo.MainControl ?? result, tokenInfo);
            }

            TokenProcessedHandler?.Invoke(tokenInfo, ref result);
            return result;
        }

        /// <summary>
        /// Puts the token's properties on the control the handler made (when it did not apply them itself).
        /// </summary>
        partial void applyProperties(Control control, TokenInfo tokenInfo);

        private Control createValueControl(TokenInfo tokenInfo)
        {
            bool found;
            object value = GetTemplateFieldValue(tokenInfo.TokenName, tokenInfo, true, out found);
            if (!found) return null;
            tokenInfo.Handled = true;
            tokenInfo.Value = value;
            string text = value as string ?? Convert.ToString(value, CultureInfo.CurrentCulture) ?? "";
            if (IsXmlTemplate) text = System.Security.SecurityElement.Escape(text);
            else if (!NoHtmlEscape && !IsTextTemplate && !(value is IHtmlString)) text = HttpUtility.HtmlEncode(text);
            return new LiteralControl(text);
        }

        public object GetTemplateFieldValue(string fieldName, TokenInfo tokenInfo, bool format)
        {
            return GetTemplateFieldValue(fieldName, tokenInfo, format, out bool found);
        }

        /// <summary>
        /// Value of "Entity.Property" (or "Property" of the default entity, or a variable), formatted by
        /// <see cref="FormatFieldValueHandler"/> when <paramref name="format"/>.
        /// </summary>
        public object GetTemplateFieldValue(string fieldName, TokenInfo tokenInfo, bool format, out bool found)
        {
            found = false;
            object value = null;
            int dot = fieldName.IndexOf('.');
            string prefix = dot > -1 ? fieldName.Substring(0, dot) : null;
            string property = dot > -1 ? fieldName.Substring(dot + 1) : fieldName;

            IEntity entity = prefix != null ? (tokenInfo?.GetEntity(prefix) ?? GetEntity(prefix)) : DefaultEntity;
            if (entity != null && entity.HasProperty(property))
            {
                value = entity[property];
                found = true;
            }
            else
            {
                if (UnknownTemplateFieldValue != null)
                {
                    UnknownPropertyEventArgs args = new UnknownPropertyEventArgs(prefix, property, tokenInfo, false);
                    UnknownTemplateFieldValue(args);
                    if (args.Handled)
                    {
                        value = args.Result;
                        found = true;
                    }
                }
                if (!found && _variables.TryGetValue(fieldName, out value)) found = true;
            }

            if (found && format && FormatFieldValueHandler != null && (tokenInfo == null || tokenInfo.FormatValues))
                value = FormatFieldValueHandler(fieldName, value, tokenInfo);
            return value;
        }

        /// <summary>
        /// Evaluates the expression of the token's property (values [$...] and variable names inside it are replaced
        /// by their values); null when it can't be evaluated.
        /// </summary>
        public object EvaluateExpression(TokenInfo tokenInfo, string propertyName)
        {
            string expression = tokenInfo.GetPropertyValue(propertyName);
            if (string.IsNullOrEmpty(expression)) return null;
            if (expression.IndexOf('[') > -1)
            {
                tokenInfo.UserValues["System.EvalVariable"] = propertyName;
                try
                {
                    bool saveEscape = NoHtmlEscape;
                    NoHtmlEscape = true;
                    expression = GetControlTexts(ParseTemplate(expression), true);
                    NoHtmlEscape = saveEscape;
                }
                finally
                {
                    tokenInfo.UserValues.Remove("System.EvalVariable");
                }
            }
            object result = null;
            evaluateExpression(expression, tokenInfo, ref result);
            return result;
        }

        /// <summary>
        /// The template style of the portal (setting TemplatesDir), a subfolder of the template folder tried first.
        /// </summary>
        static partial void resolveTemplateStyleDirectory(ref string directory);

        partial void evaluateExpression(string expression, TokenInfo tokenInfo, ref object result);

        #endregion

        #region controls

        /// <summary>
        /// Texts of the literals and text controls of <paramref name="control"/> (and of its children when <paramref name="recursive"/>).
        /// </summary>
        public static string GetControlTexts(Control control, bool recursive)
        {
            if (control == null) return "";
            StringBuilder sb = new StringBuilder();
            appendTexts(control, sb, recursive, 0);
            return sb.ToString();
        }

        public static string GetControlTexts(Control control)
        {
            return GetControlTexts(control, true);
        }

        private static void appendTexts(Control control, StringBuilder sb, bool recursive, int depth)
        {
            if (!control.Visible) return;
            if (control is LiteralControl literal) sb.Append(literal.Text);
            else if (control is HiddenField hidden) sb.Append(hidden.Value);
            else if (control is ITextControl text) sb.Append(text.Text);
            else if (control is DataBoundLiteralControl bound) sb.Append(bound.Text);
            if (!recursive && depth > 0) return;
            foreach (Control child in control.Controls) appendTexts(child, sb, recursive, depth + 1);
        }

        public static string GetControlHtml(Control control)
        {
            return GetControlHtml(control, false);
        }

        /// <summary>
        /// The control rendered to HTML; with <paramref name="textOnError"/> a control that can't be rendered outside a page gives its texts.
        /// </summary>
        public static string GetControlHtml(Control control, bool textOnError)
        {
            if (control == null) return "";
            using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
            using (HtmlTextWriter writer = new HtmlTextWriter(sw))
            {
                try
                {
                    control.RenderControl(writer);
                }
                catch (Exception)
                {
                    if (!textOnError) throw;
                    return GetControlTexts(control, true);
                }
                writer.Flush();
                return sw.ToString();
            }
        }

        /// <summary>
        /// Processes template text and returns its text.
        /// </summary>
        public static string ProcessTextTemplateAsString(string templateText, ProcessTokenDelegate unknownTokenDelegate)
        {
            if (string.IsNullOrEmpty(templateText) || templateText.IndexOf('[') == -1) return templateText;
            TemplateHelper helper = new TemplateHelper { UnknownTokenDelegate = unknownTokenDelegate, IsTextTemplate = true };
            return GetControlTexts(helper.Process(templateText), true);
        }

        #endregion
    }
}
