using System;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Entity without declared properties: every name a value is set under becomes one of its
    /// properties (e.g. the fields of a form or of a web service answer). With
    /// checkForPropertyExistence a name that was never set can't be read.
    /// </summary>
    public class GenericEntity : EntityBase
    {
        protected bool checkForPropertyExistence = true;

        /// <summary>
        /// Sets the property, converted to the type when one is given.
        /// </summary>
        public void SetValue(string propertyName, object value, Type type)
        {
            this[propertyName] = type == null ? value : convertValue(value, type);
        }

        public override object InternalID
        {
            get { return base.GetPropertyWithNoCheck("InternalID"); }
        }

        protected override object GetPropertyWithNoCheck(string propertyName)
        {
            if (checkForPropertyExistence && !HasProperty(propertyName))
                throw new ArgumentException(string.Format("Entity {0} has no property {1}.", GetType().Name, propertyName), "propertyName");
            return base.GetPropertyWithNoCheck(propertyName);
        }

        protected override void SetPropertyWithNoCheck(string propertyName, object value)
        {
            if (!propertiesList.Exists(n => string.Equals(n, propertyName, StringComparison.OrdinalIgnoreCase)))
                propertiesList.Add(propertyName);
            base.SetPropertyWithNoCheck(propertyName, value);
        }
    }
}
