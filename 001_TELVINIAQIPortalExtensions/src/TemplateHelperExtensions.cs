using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace FENDANIA.Portal
{
    /// <summary>
    /// What the form, data list and mail tokens ask of a TemplateHelper beyond its single entities: lists of
    /// entities by name (the records of a web service answer), copying named entities to another helper, and
    /// the type and UI text of an Input token.
    /// </summary>
    public static class TemplateHelperExtensions
    {
        private static readonly ConditionalWeakTable<TemplateHelper, Dictionary<string, IList<IEntity>>> _lists =
            new ConditionalWeakTable<TemplateHelper, Dictionary<string, IList<IEntity>>>();

        private static Dictionary<string, IList<IEntity>> listsOf(TemplateHelper th)
        {
            return _lists.GetValue(th, x => new Dictionary<string, IList<IEntity>>(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Adds (or replaces) a list of entities under the name.
        /// </summary>
        public static void AddEntity(this TemplateHelper th, string name, IList<IEntity> entities)
        {
            listsOf(th)[name] = entities;
        }

        /// <summary>
        /// The list of entities added under the name, null when there is none.
        /// </summary>
        public static IList<IEntity> GetEntities(this TemplateHelper th, string name)
        {
            IList<IEntity> entities;
            return name != null && listsOf(th).TryGetValue(name, out entities) ? entities : null;
        }

        /// <summary>
        /// Copies the entities and entity lists of the given names (blank names skipped) to the target.
        /// </summary>
        public static void CopyEntities(this TemplateHelper th, string[] names, TemplateHelper target)
        {
            if (names == null || target == null) return;
            foreach (string n in names)
            {
                string name = n.Trim();
                if (name.Length == 0) continue;
                IEntity entity = th.GetEntity(name);
                if (entity != null) target.AddEntity(name, entity);
                IList<IEntity> entities = th.GetEntities(name);
                if (entities != null) target.AddEntity(name, entities);
            }
        }

        /// <summary>
        /// Data type of an Input token: its Type property, else the type of its UI text (TextID, else the
        /// Attribute), which is returned in <paramref name="uiText"/> (null when the text is not defined).
        /// </summary>
        public static QIDataType GetInputType(this TemplateHelper th, TokenInfo tokenInfo, out IQIUIText uiText)
        {
            string textId = tokenInfo.GetPropertyValue("TextID") ?? tokenInfo.GetPropertyValue("Attribute");
            uiText = string.IsNullOrEmpty(textId) ? null : PortalController.Globalization.GetUIText(textId) as IQIUIText;
            QIDataType type;
            if (Enum.TryParse(tokenInfo.GetPropertyValue("Type"), true, out type))
                return type;
            return uiText == null ? QIDataType.Undefined : uiText.DataType;
        }
    }
}
