using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;

namespace FENDANIA.Portal
{
    /// <summary>
    /// One token of a template: its name, properties ("Name=value") and what its handler decided.
    /// </summary>
    public class TokenInfo
    {
        private List<string> _properties;
        private IDictionary<string, object> _userValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <param name="tokenDefinition">the token as written, e.g. [Link Text="..."]</param>
        /// <param name="parsedToken">name and properties, see <see cref="TextTemplateController.ParseToken"/></param>
        /// <param name="controller">the controller processing the template (null outside a template)</param>
        /// <param name="page">page the controls are made for</param>
        /// <param name="entities">entities of the template by name</param>
        public TokenInfo(string tokenDefinition, string[] parsedToken, TextTemplateController controller, Page page, IDictionary<string, IEntity> entities)
        {
            TokenDefinition = tokenDefinition;
            Controller = controller;
            Page = page ?? controller?.Page;
            Entities = entities;
            FormatValues = true;
            string name = parsedToken != null && parsedToken.Length > 0 ? parsedToken[0] : "";
            if (name.StartsWith("$"))
            {
                IsValueToken = true;
                name = name.Substring(1);
            }
            TokenName = name;
            _properties = parsedToken != null && parsedToken.Length > 1 ? parsedToken.Skip(1).ToList() : new List<string>();
            if (controller is TemplateHelper helper)
            {
                FunctionModule = helper.FunctionModule;
                foreach (var pair in helper.UserValues) _userValues[pair.Key] = pair.Value;
            }
        }

        public string TokenDefinition { get; }
        public string TokenName { get; set; }
        /// <summary>
        /// A value [$Entity.Prop] (the name without "$").
        /// </summary>
        public bool IsValueToken { get; }
        public TextTemplateController Controller { get; }
        public Page Page { get; set; }
        public FunctionModule? FunctionModule { get; set; }
        public IDictionary<string, IEntity> Entities { get; set; }
        public IDictionary<string, object> UserValues { get => _userValues; }

        /// <summary>
        /// The handler dealt with the token: no other handler is asked.
        /// </summary>
        public bool Handled { get; set; }
        /// <summary>
        /// The handler applied the properties itself: they are not set on its control.
        /// </summary>
        public bool IgnoreProperties { get; set; }
        public TokenPairType PairType { get; set; }
        /// <summary>
        /// The value the token stands for (e.g. the text of a literal) where a handler tells it.
        /// </summary>
        public object Value { get; set; }
        /// <summary>
        /// The control of the result that takes the properties, when it is not the result itself.
        /// </summary>
        public Control MainControl { get; set; }
        /// <summary>
        /// Values are formatted by the template's format handler.
        /// </summary>
        public bool FormatValues { get; set; }

        /// <summary>
        /// The properties as "Name=value".
        /// </summary>
        public string[] Properties { get => _properties.ToArray(); }

        private int indexOf(string name)
        {
            for (int i = 0; i < _properties.Count; i++)
            {
                string p = _properties[i];
                int eq = p.IndexOf('=');
                string pName = eq == -1 ? p : p.Substring(0, eq);
                if (string.Equals(pName, name, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }

        public bool HasProperty(string name)
        {
            return indexOf(name) > -1;
        }

        public string GetPropertyName(int index)
        {
            string p = _properties[index];
            int eq = p.IndexOf('=');
            return eq == -1 ? p : p.Substring(0, eq);
        }

        public string GetPropertyValue(int index)
        {
            return GetPropertyValue(index, false);
        }

        /// <param name="evaluate">tokens inside the value are processed and their text returned</param>
        public string GetPropertyValue(int index, bool evaluate)
        {
            string p = _properties[index];
            int eq = p.IndexOf('=');
            string value = eq == -1 ? "" : p.Substring(eq + 1);
            if (evaluate && value.IndexOf('[') > -1) value = TemplateHelper.GetControlTexts(ParseTemplate(value), true);
            return value;
        }

        /// <summary>
        /// Value of the property, null when the token has none of that name (names compare without case).
        /// </summary>
        public string GetPropertyValue(string name)
        {
            return GetPropertyValue(name, false);
        }

        public string GetPropertyValue(string name, bool evaluate)
        {
            int i = indexOf(name);
            return i == -1 ? null : GetPropertyValue(i, evaluate);
        }

        public void SetProperty(string name, string value)
        {
            int i = indexOf(name);
            if (i == -1) _properties.Add(name + "=" + value);
            else _properties[i] = name + "=" + value;
        }

        public void AddProperty(string name, string value)
        {
            SetProperty(name, value);
        }

        public void RemoveProperty(string name)
        {
            int i;
            while ((i = indexOf(name)) > -1) _properties.RemoveAt(i);
        }

        public IEntity GetEntity(string name)
        {
            if (Entities == null || name == null) return null;
            return Entities.TryGetValue(name, out IEntity entity) ? entity : null;
        }

        public void AddEntity(string name, IEntity entity)
        {
            if (Entities == null) Entities = new Dictionary<string, IEntity>(StringComparer.OrdinalIgnoreCase);
            Entities[name] = entity;
        }

        /// <summary>
        /// Processes template text in the context of this token (its template's entities and handlers).
        /// </summary>
        public Control ParseTemplate(string content)
        {
            if (string.IsNullOrEmpty(content)) return new LiteralControl(content ?? "");
            if (Controller != null) return Controller.ParseTemplate(content);
            return new TextTemplateController().ParseTemplate(content, null, Page, Entities);
        }

        public TokenInfo Clone()
        {
            TokenInfo clone = (TokenInfo)MemberwiseClone();
            clone._properties = new List<string>(_properties);
            clone._userValues = new Dictionary<string, object>(_userValues, StringComparer.OrdinalIgnoreCase);
            if (Entities != null) clone.Entities = new Dictionary<string, IEntity>(Entities, StringComparer.OrdinalIgnoreCase);
            return clone;
        }

        public override string ToString()
        {
            return TokenDefinition;
        }
    }
}
