using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls;
using TELVINIA.Utils;

namespace FENDANIA.Portal
{
    /// <summary>
    /// The parts of the template helper that take the portal's settings: module directories, template style,
    /// formatting and redefinitions of values, expressions.
    /// </summary>
    public partial class TemplateHelper
    {
        public TemplateHelper(Control webControl, FunctionModule functionModule, string templateName)
            : this(webControl, functionModule, templateName, null, null, null)
        {
        }

        public TemplateHelper(Control webControl, FunctionModule functionModule, string templateName, ProcessTokenDelegate unknownTokenDelegate)
            : this(webControl, functionModule, templateName, unknownTokenDelegate, null, null)
        {
        }

        /// <summary>
        /// Template of the module's template folder; <see cref="FunctionModule.None"/> takes the template from the application root.
        /// </summary>
        public TemplateHelper(Control webControl, FunctionModule functionModule, string templateName, ProcessTokenDelegate unknownTokenDelegate,
            FormatFieldValueDelegate formatFieldValue, UnknownTemplateFieldValueDelegate unknownTemplateFieldValue)
            : this(webControl, functionModule == Portal.FunctionModule.None ? "~/" : PortalController.Settings.GetModuleDirectory(functionModule), templateName,
                  unknownTokenDelegate, formatFieldValue, unknownTemplateFieldValue)
        {
            FunctionModule = functionModule;
            if (functionModule == Portal.FunctionModule.None) CurrentTemplateFolder = null;
        }

        partial void applyProperties(Control control, TokenInfo tokenInfo)
        {
            if (ProcessPropertyTokenHandler != null && tokenInfo.Properties != null)
            {
                foreach (string property in tokenInfo.Properties)
                {
                    string name = property.Split('=')[0].Trim();
                    if (!tokenInfo.HasProperty(name)) continue;
                    object value = ProcessPropertyTokenHandler(tokenInfo, control, name, tokenInfo.GetPropertyValue(name, true), out bool cancel);
                    if (cancel) tokenInfo.RemoveProperty(name);
                    else tokenInfo.SetProperty(name, value?.ToString());
                }
            }
            if (control is ITokenAware tokenAware) tokenAware.SetToken(tokenInfo);
            else CommonTemplateTokenHandlers.SetControlAttributes(control, tokenInfo);
        }

        /// <summary>
        /// Adds the entity under the prefix of its definition (e.g. "Goods"), else under its type name.
        /// </summary>
        public void AddEntity(IEntity entity)
        {
            if (entity == null) return;
            AddEntity(PortalController.Entity.GetEntityDefinition(entity.GetType())?.Prefix ?? entity.GetType().Name, entity);
        }

        static partial void resolveTemplateStyleDirectory(ref string directory)
        {
            directory = PortalController.Configuration.GetConfigurationValue("TemplatesDir");
        }

        partial void evaluateExpression(string expression, TokenInfo tokenInfo, ref object result)
        {
            ExpressionEvaluator evaluator = new ExpressionEvaluator(expression);
            var variables = evaluator.Variables;
            for (int i = 0; i < variables.Count; i++)
            {
                Symbol symbol = variables[i];
                bool found;
                object value = GetTemplateFieldValue(symbol.Name, tokenInfo, false, out found);
                if (!found) value = GetVariable(symbol.Name);
                symbol.Value = value;
                symbol.ValueType = value is bool ? SymbolValueTypes.Boolean
                    : (value is string || value == null ? SymbolValueTypes.String : SymbolValueTypes.Number);
                if (symbol.ValueType == SymbolValueTypes.Number) symbol.Value = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
                variables[i] = symbol;
            }
            evaluator.Variables = variables;
            evaluator.EvaluatePostfix();
            result = evaluator.Error ? null : evaluator.Result;
        }

        /// <summary>
        /// Default formatting of template values (see <see cref="PortalController.Format"/>).
        /// </summary>
        public static object FormatFieldValue(string fieldName, object value, TokenInfo tokenInfo)
        {
            return PortalController.Format(tokenInfo, value, fieldName);
        }

        /// <summary>
        /// Virtual path of the template file (".htm" added to a name without extension) in the template folder of the
        /// token's module, the template style (setting TemplatesDir) first; a path starting with "~" or "/" is taken as
        /// it is. Null when no such file exists, unless <paramref name="returnWhenMissing"/>.
        /// </summary>
        public static string GetTemplateFileName(TokenInfo tokenInfo, string fileName, bool returnWhenMissing)
        {
            if (string.IsNullOrEmpty(fileName)) return null;
            string name = Path.HasExtension(fileName) ? fileName : fileName + ".htm";
            if (name[0] == '~' || name[0] == '/') return exists(name) || returnWhenMissing ? name : null;

            TemplateHelper helper = GetInstanceFromToken(tokenInfo);
            FunctionModule module = (FunctionModule?)tokenInfo?.FunctionModule ?? helper?.FunctionModule ?? PortalController.Functions.GetCurrentFunctionModule();
            string directory = helper != null && helper.TemplateDirectory != null && tokenInfo?.FunctionModule == null
                ? helper.TemplateDirectory + (helper.CurrentTemplateFolder ?? "")
                : PortalController.Settings.GetTemplatesDirectory(module);
            string style = PortalController.Configuration.GetConfigurationValue("TemplatesDir");
            if (!string.IsNullOrEmpty(style))
            {
                string styled = VirtualPathUtility.AppendTrailingSlash(directory + style.Trim('/')) + name;
                if (exists(styled)) return styled;
            }
            string path = directory + name;
            return exists(path) || returnWhenMissing ? path : null;
        }

        private static bool exists(string virtualPath)
        {
            string physical = TextTemplateController.GetPhysicalPath(null, virtualPath);
            return physical != null && File.Exists(physical);
        }

        /// <summary>
        /// Display value of an entity property after the redefinitions of its UI text, formatted when <paramref name="format"/>.
        /// </summary>
        public static object GetRedefinedValue(string fullName, object value, TokenInfo tokenInfo, bool format, FormatFieldValueDelegate formatFieldValue)
        {
            object redefined = PortalController.Entity.GetRedefinedValue(fullName, value, tokenInfo?.GetPropertyValue("RedefinitionID"), out object newNumValue);
            if (format && formatFieldValue != null && ReferenceEquals(redefined, value)) redefined = formatFieldValue(fullName, value, tokenInfo);
            return redefined;
        }

        public static object GetRedefinedValue(string fullName, object value, TokenInfo tokenInfo, bool format, bool htmlEncode, FormatFieldValueDelegate formatFieldValue, out object redefinedValue)
        {
            object result = PortalController.Entity.GetRedefinedValue(fullName, value, tokenInfo?.GetPropertyValue("RedefinitionID"), out redefinedValue);
            if (format && formatFieldValue != null && ReferenceEquals(result, value)) result = formatFieldValue(fullName, value, tokenInfo);
            if (htmlEncode && result is string text) result = HttpUtility.HtmlEncode(text);
            return result;
        }

        /// <summary>
        /// Scheme and host of the current request (e.g. https://www.example.com).
        /// </summary>
        public static Control CreateWebDomain(TokenInfo tokenInfo)
        {
            HttpContext context = HttpContext.Current;
            string domain = context == null ? "" : context.Request.Url.GetLeftPart(UriPartial.Authority);
            tokenInfo.Value = domain;
            return new LiteralControl(domain);
        }

        /// <summary>
        /// An identifier unique in the page, e.g. for element ids the template writes.
        /// </summary>
        public static Control CreateUniqueID(TokenInfo tokenInfo)
        {
            string id = "qiu" + Guid.NewGuid().ToString("N").Substring(0, 12);
            tokenInfo.Value = id;
            return new LiteralControl(id);
        }

        /// <summary>
        /// The Input token: the edit control of the entity property named by Attribute ("Entity.Property"), with the ID
        /// <see cref="InputFieldPrefix"/> + the attribute ("_" written "^u^", "$" "^d^", "." "_"), which the forms decode
        /// back to read and save the value. Its kind follows the Type property, else the data type of its UI text (TextID,
        /// else the attribute): Bit a check box, Text a multi-line text box (Rows), an enumeration or value set with values a
        /// drop-down list of its texts, else a text box (TextMode="Password" a password box). It shows the entity's value.
        /// A required one (Required property, else the UI text's) gets the validator "validator_" + ID in the validation
        /// group of the token or the template (InputsValidationGroup); a required check box must be ticked ("^req^" ending).
        /// </summary>
        public static Control CreateInputControl(TokenInfo tokenInfo)
        {
            string attribute = tokenInfo.GetPropertyValue("Attribute");
            if (string.IsNullOrEmpty(attribute)) return null;
            tokenInfo.Handled = true;
            string id = InputFieldPrefix + attribute.Replace("_", "^u^").Replace("$", "^d^").Replace(".", "_");
            IQIUIText uiText = PortalController.Globalization.GetUIText(tokenInfo.GetPropertyValue("TextID") ?? attribute) as IQIUIText;
            if (!Enum.TryParse(tokenInfo.GetPropertyValue("Type"), true, out QIDataType type)) type = uiText == null ? QIDataType.Undefined : uiText.DataType;
            bool required = tokenInfo.HasProperty("Required") ? Tools.StringToBool(tokenInfo.GetPropertyValue("Required")) : uiText != null && uiText.Required == 1;
            object value = GetInstanceFromToken(tokenInfo)?.GetTemplateFieldValue(attribute, tokenInfo, true);
            string text = Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture);

            WebControl input;
            if (type == QIDataType.Bit)
            {
                input = new CheckBox { Checked = value is bool ? (bool)value : Tools.StringToBool(text) };
                if (required) id += "^req^";
                required = false;
            }
            else if ((type == QIDataType.ValueSet || type == QIDataType.Enumeration) && uiText != null && uiText.EnumValues.Length > 0)
            {
                DropDownList list = new DropDownList();
                for (int i = 0; i < uiText.EnumValues.Length; i++)
                {
                    string itemValue = uiText.EnumValues[i].ToString(System.Globalization.CultureInfo.InvariantCulture);
                    list.Items.Add(new ListItem(uiText.EnumTexts != null && i < uiText.EnumTexts.Length ? uiText.EnumTexts[i] : itemValue, itemValue) { Selected = itemValue == text });
                }
                input = list;
            }
            else
            {
                TextBox textBox = new TextBox { Text = text };
                if (type == QIDataType.Text || type == QIDataType.MultilangText)
                {
                    textBox.TextMode = TextBoxMode.MultiLine;
                    if (int.TryParse(tokenInfo.GetPropertyValue("Rows"), out int rows)) textBox.Rows = rows;
                }
                else if ("Password".Equals(tokenInfo.GetPropertyValue("TextMode"), StringComparison.OrdinalIgnoreCase)) textBox.TextMode = TextBoxMode.Password;
                input = textBox;
            }
            input.ID = id;
            tokenInfo.MainControl = input;
            if (!required) return input;

            tokenInfo.UserValues.TryGetValue("InputsValidationGroup", out object group);
            Control result = new Control();
            result.Controls.Add(input);
            result.Controls.Add(new RequiredFieldValidator
            {
                ID = "validator_" + id, ControlToValidate = id, Display = ValidatorDisplay.Dynamic, ErrorMessage = " *", SetFocusOnError = true,
                ValidationGroup = tokenInfo.GetPropertyValue("ValidationGroup") ?? group as string
            });
            return result;
        }

        public static Control CreateCurrentLanguage()
        {
            return new LiteralControl(PortalController.Globalization.CurrentLanguageCultureName);
        }
    }
}
