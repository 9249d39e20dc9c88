using System;
using System.Collections.Generic;
using System.IO;
using System.Web.UI;

namespace FENDANIA.Portal
{
    /// <summary>
    /// The template processor a token belongs to (the TextTemplateController / TemplateHelper); a
    /// token parses nested template text through it.
    /// </summary>
    public interface ITemplateController
    {
        Page Page { get; }
        Control CurrentTemplateControl { get; }
        Control ParseTemplate(string content);
    }

    /// <summary>
    /// One template token, e.g. "[Attachment SearchCode=MainPicture Class=big]" or "[$Goods.Name]":
    /// its name, its properties ("Name=Value", matched ignoring case), the entities and values of
    /// the template it is processed in, and what its handler gives back (Handled, Value,
    /// MainControl).
    /// </summary>
    public class TokenInfo
    {
        private List<string> _properties;

        /// <summary>
        /// tokenDefinition is the token as written in the template; parsedToken its parts (the name
        /// first, then "Name=Value" properties). Without parsed parts the definition is the name.
        /// </summary>
        public TokenInfo(string tokenDefinition, string[] parsedToken, ITemplateController controller, Page page, IDictionary<string, IEntity> entities)
        {
            TokenDefinition = tokenDefinition;
            Controller = controller;
            Page = page ?? (controller != null ? controller.Page : null);
            Entities = entities;
            UserValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            FormatValues = true;
            _properties = new List<string>();

            string name;
            if (parsedToken != null && parsedToken.Length > 0)
            {
                name = parsedToken[0];
                for (int i = 1; i < parsedToken.Length; i++)
                    _properties.Add(parsedToken[i]);
            }
            else
                name = (tokenDefinition ?? string.Empty).Trim('[', ']', ' ');

            IsValueToken = name.StartsWith("$");
            TokenName = IsValueToken ? name.Substring(1) : name;
        }

        #region Token

        public string TokenDefinition { get; private set; }
        public string TokenName { get; set; }

        /// <summary>
        /// A value token ("[$Entity.Property]") shows a property of an entity.
        /// </summary>
        public bool IsValueToken { get; private set; }

        public TokenPairType PairType { get; set; }
        public int? FunctionModule { get; set; }

        public ITemplateController Controller { get; set; }
        public Page Page { get; set; }

        #endregion Token

        #region Result of the handler

        public bool Handled { get; set; }

        /// <summary>
        /// The handler applied the properties itself, so they are not put on MainControl.
        /// </summary>
        public bool IgnoreProperties { get; set; }

        public object Value { get; set; }
        public Control MainControl { get; set; }

        /// <summary>
        /// Values are shown formatted (prices, dates); false gives them raw.
        /// </summary>
        public bool FormatValues { get; set; }

        #endregion Result of the handler

        #region Properties

        /// <summary>
        /// The properties as written, "Name=Value".
        /// </summary>
        public string[] Properties
        {
            get { return _properties.ToArray(); }
        }

        public string GetPropertyName(int index)
        {
            string prop = _properties[index];
            int eq = prop.IndexOf('=');
            return (eq > -1 ? prop.Substring(0, eq) : prop).Trim();
        }

        public string GetPropertyValue(int index)
        {
            return GetPropertyValue(index, false);
        }

        /// <summary>
        /// With evaluate, tokens inside the value ("[$Goods.Name]") are processed and the value is
        /// the text they give.
        /// </summary>
        public string GetPropertyValue(int index, bool evaluate)
        {
            string prop = _properties[index];
            int eq = prop.IndexOf('=');
            string value = eq > -1 ? prop.Substring(eq + 1).Trim() : null;
            if (!evaluate || string.IsNullOrEmpty(value) || value.IndexOf('[') < 0 || Controller == null)
                return value;
            using (StringWriter writer = new StringWriter())
            {
                ParseTemplate(value).RenderControl(new HtmlTextWriter(writer));
                return writer.ToString();
            }
        }

        /// <summary>
        /// The value of the property; null when the token has none.
        /// </summary>
        public string GetPropertyValue(string propertyName)
        {
            return GetPropertyValue(propertyName, false);
        }

        public string GetPropertyValue(string propertyName, bool evaluate)
        {
            int index = indexOf(propertyName);
            return index > -1 ? GetPropertyValue(index, evaluate) : null;
        }

        /// <summary>
        /// The value of the property; defaultValue when the token has none.
        /// </summary>
        public string GetPropertyValue(string propertyName, string defaultValue)
        {
            return GetPropertyValue(propertyName, false) ?? defaultValue;
        }

        public string GetPropertyValue(string propertyName, bool evaluate, string defaultValue)
        {
            return GetPropertyValue(propertyName, evaluate) ?? defaultValue;
        }

        public bool HasProperty(string propertyName)
        {
            return indexOf(propertyName) > -1;
        }

        /// <summary>
        /// Replaces the value of the property, or adds it.
        /// </summary>
        public void SetProperty(string propertyName, string value)
        {
            int index = indexOf(propertyName);
            if (index > -1)
                _properties[index] = propertyName + "=" + value;
            else
                _properties.Add(propertyName + "=" + value);
        }

        public void AddProperty(string propertyName, string value)
        {
            SetProperty(propertyName, value);
        }

        public void RemoveProperty(string propertyName)
        {
            int index;
            while ((index = indexOf(propertyName)) > -1)
                _properties.RemoveAt(index);
        }

        private int indexOf(string propertyName)
        {
            for (int i = 0; i < _properties.Count; i++)
            {
                if (string.Equals(GetPropertyName(i), propertyName, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        #endregion Properties

        #region Entities and values

        /// <summary>
        /// The entities of the template by name ("Goods", "Ticket", ...).
        /// </summary>
        public IDictionary<string, IEntity> Entities { get; set; }

        /// <summary>
        /// Values the handlers pass on to each other by name.
        /// </summary>
        public IDictionary<string, object> UserValues { get; private set; }

        public void AddEntity(string name, IEntity entity)
        {
            if (Entities == null)
                Entities = new Dictionary<string, IEntity>(StringComparer.OrdinalIgnoreCase);
            Entities[name] = entity;
        }

        public IEntity GetEntity(string name)
        {
            IEntity entity;
            return Entities != null && name != null && Entities.TryGetValue(name, out entity) ? entity : null;
        }

        #endregion Entities and values

        /// <summary>
        /// Processes the template text with the token's template processor (its entities and
        /// handlers); without one the text stays as it is.
        /// </summary>
        public Control ParseTemplate(string content)
        {
            if (string.IsNullOrEmpty(content) || Controller == null)
                return new LiteralControl(content ?? string.Empty);
            return Controller.ParseTemplate(content);
        }

        /// <summary>
        /// A copy with its own properties, user values and entity list; the entities and controls
        /// themselves are shared.
        /// </summary>
        public TokenInfo Clone()
        {
            TokenInfo clone = (TokenInfo)MemberwiseClone();
            clone._properties = new List<string>(_properties);
            clone.UserValues = new Dictionary<string, object>(UserValues, StringComparer.OrdinalIgnoreCase);
            if (Entities != null)
                clone.Entities = new Dictionary<string, IEntity>(Entities, StringComparer.OrdinalIgnoreCase);
            return clone;
        }

        public override string ToString()
        {
            return TokenDefinition;
        }
    }
}
