/*
 * Extends the UI text entity with QI fields and turns the two enum columns, each stored as one
 * delimited string, into typed arrays. The property list is built once into a static cache, and
 * the constructor copies it into every instance. Reads of EnumValues and EnumTexts split the
 * stored string on the splitter char, and writes join arrays back with the same char, so both
 * directions depend on one splitter. During fast-creation import, LongTextHTML also passes through
 * image handling and the HTML filter before it is stored.
 */
using System;
using System.Collections.Generic;

using TELVINIA.Utils.Caching;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
    /// <summary>
    /// QI Implementation of UIText
    /// </summary>
    public class QIUIText : UIText, IQIUIText
    {
        /// <summary>
        /// Separator for both enum columns. It is per instance, so changing it affects only how
        /// this instance splits and joins.
        /// </summary>
        char _enumSplitterChar = ',';
        /// <summary>
        /// Filled on first access of EntityProperties and shared by all instances.
        /// </summary>
        private static string[] _propCache = null;
        #region IQIEntity implementation

        /// <summary>
        /// Returns list of entity properties
        /// </summary>
        public static new string[] EntityProperties
        {
            get
            {
                // After the base and QI names are merged, Language is removed, so the QI text
                // entity does not expose it as a property.
                if (_propCache == null)
                {
                    List<string> list = new List<string>();
                    list.AddRange(UIText.EntityProperties);
                    list.AddRange(new string[] { 
                        "IC", // entity objects identifier (primary key)
                        "U", // version (optimistic locks)
                        "EnumValues",
                        "EnumTexts",
                        "LangID",
                        "DataType",
                        "Required",
                        "FieldAccessLevel",
                        "RedefinitionID",
                        "DefaultRedefinition",
                        "LongText",
                        "LongTextHTML",
                        "ShortText"
                    });
                    list.Remove("Language");

                    _propCache = list.ToArray();
                }
                return _propCache;
            }
        }

        #endregion

        #region ctors
        public QIUIText()
        {
            initialize();
        }

        private void initialize()
        {
            // Replaces whatever the base constructor placed in propertiesList with the full QI
            // list.
            propertiesList.Clear();
            propertiesList.AddRange(QIUIText.EntityProperties);
        }

        public int[] EnumValues
        {
            // Goes through the GetPropertyWithNoCheck override below, which parses the stored
            // string into ints.
            get { return GetPropertyWithNoCheck<int[]>("EnumValues"); }
        }

        #endregion

        #region helpers
        /// <summary>
        /// A null string yields an empty array. Empty entries are dropped and each part is trimmed
        /// before int.Parse, so "1, 2,,3" gives [1, 2, 3]; a non-numeric part throws
        /// FormatException.
        /// </summary>
        private int[] getEnumValues(string enumValues)
        {
            if (enumValues == null)
                return new int[0];
            string[] ss = enumValues.Split(new char[] { _enumSplitterChar }, StringSplitOptions.RemoveEmptyEntries);
            int[] values = new int[ss.Length];
            for (int i = 0; i < ss.Length; i++)
            {
                values[i] = int.Parse(ss[i].Trim());
            }
            return values;
        }
        #endregion

        #region extended property service methods
        protected override System.Type GetPropertyType(string propertyName, bool checkValueTypeFirst)
        {
            // Both enum columns are declared as string because they are stored delimited, even
            // though their getters return arrays.
            if (propertyName.Equals("EnumValues") || propertyName.Equals("EnumTexts"))
                return typeof(string);

            return base.GetPropertyType(propertyName, checkValueTypeFirst);
        }

        protected override T GetPropertyWithNoCheck<T>(string propertyName)
        {
            if (propertyName.Equals("EnumValues"))
            {
                string enumValues = base.GetPropertyWithNoCheck<string>(propertyName);
                return (T)(object)getEnumValues(enumValues);
            }
            else if (propertyName.Equals("EnumTexts"))
            {
                string enumTexts = base.GetPropertyWithNoCheck<string>(propertyName);
                // Unlike EnumValues, empty entries are kept here: "a,,b" gives ["a", "", "b"], and
                // an empty stored string gives one empty text.
                string[] ss = (enumTexts == null) ? new string[0] : enumTexts.Split(new char[] { _enumSplitterChar });
                return (T)(object)ss;
            }
            else
            {
                T value = base.GetPropertyWithNoCheck<T>(propertyName);
                return value;
            }
        }

        protected override void SetPropertyWithNoCheck(string propertyName, object value)
        {
            // Only fast-creation writes of a string to LongTextHTML get this preprocessing;
            // ordinary edits skip it.
            if ((this.State & FENDANIA.Portal.EntityState.FastCreation) == FENDANIA.Portal.EntityState.FastCreation && value is string)
            {
                if ("LongTextHTML".Equals(propertyName))
                {
                    // The raw value is stored first, so the entity already holds it when it is
                    // passed to HandleFormattedTextImages.
                    base.SetPropertyWithNoCheck(propertyName, value);

                    string formattedText;
                    if(PortalController.DataImport.HandleFormattedTextImages(this, "UITexts", "LongTextHTML", out formattedText))
                    {
                        value = formattedText;
                    }

                    // Non-breaking spaces become plain spaces before the HTML filter runs.
                    string stringValue = (value as string).Replace('\u00A0' /* non-breaking space */, ' ');
                    FENDANIA.Portal.IHtmlFilter filter = PortalController.GetService<FENDANIA.Portal.IHtmlFilter>();
                    // When no filter service is registered, or the filter returns null, the
                    // unfiltered text is kept.
                    string filteredValue = (filter != null) ? filter.ProcessHtml(stringValue, this.PortalID) : null;
                    if (filteredValue == null)
                    {
                        filteredValue = stringValue;
                    }
                    // The processed text then falls through to the final else branch and is stored
                    // over the raw value.
                    value = filteredValue;
                }
            }

            if (propertyName.Equals("EnumValues"))
            {
                // An int array is joined with the splitter, so [1, 2, 3] becomes "1,2,3"; a string
                // is stored as given; a value of any other type is not written.
                if (value is int[])
                {
                    // converting enumValues int array to string array and
                    // joining it with splitter char
                    int[] enumValues = value as int[];
                    string[] enumStringValues = new string[enumValues.Length];
                
                    for (int i = 0; i < enumValues.Length; i++)
                    {
                        enumStringValues[i] = enumValues[i].ToString();
                    }

                    base.SetPropertyWithNoCheck(propertyName, string.Join(this.EnumSplitterChar.ToString(), enumStringValues));
                }
                else if (value is string)
                {
                    base.SetPropertyWithNoCheck(propertyName, value);
                }
            }

            else if (propertyName.Equals("EnumTexts") && value is string[])
            {
                string[] enumTexts = value as string[];
                base.SetPropertyWithNoCheck(propertyName, string.Join(this.EnumSplitterChar.ToString(), enumTexts));
            }
                        
            else
                base.SetPropertyWithNoCheck(propertyName, value);
        }
        #endregion

        #region IQIUIText Members

        public string[] EnumTexts
        {
            get { return GetPropertyWithNoCheck<string[]>("EnumTexts"); }
        }

        public string LangID
        {
            get { return GetPropertyWithNoCheck<string>("LangID"); }
        }

        public QIDataType DataType
        {
            get
            {
                // An empty column maps to Undefined rather than reading an int from a missing
                // value.
                if (IsPropertyEmpty("DataType"))
                    return QIDataType.Undefined;
                return (QIDataType)GetPropertyWithNoCheck<int>("DataType");
            }
        }

        public int Required
        {
            get { return GetPropertyWithNoCheck<int>("Required"); }
        }

        public int FieldAccessLevel
        {
            get { return GetPropertyWithNoCheck<int>("FieldAccessLevel"); }
        }

        public string RedefinitionID
        {
            get { return GetPropertyWithNoCheck<string>("RedefinitionID"); }
        }

        public bool DefaultRedefinition
        {
            get { return GetPropertyWithNoCheck<bool>("DefaultRedefinition"); }
        }

        public string LongText
        {
            get { return GetPropertyWithNoCheck<string>("LongText"); }
        }

        public string LongTextHTML
        {
            get { return GetPropertyWithNoCheck<string>("LongTextHTML"); }
        }

        public string ShortText
        {
            get
            {
                return GetPropertyWithNoCheck<string>("ShortText");
            }
        }

        #endregion

        #region IQIDataObject Members
        public char EnumSplitterChar
        {
            get { return _enumSplitterChar; }
            set { _enumSplitterChar = value; }
        }

        public long IC
        {
            get { return GetPropertyWithNoCheck<long>("IC"); }
            set { SetPropertyWithNoCheck("IC", value); }
        }

        public int U
        {
            get { return GetPropertyWithNoCheck<int>("U"); }
            set { SetPropertyWithNoCheck("U", value); }
        }
        #endregion

        #region IQIObjectBase Members

        /// <summary>
        /// Matches on identifier and version together, so the same IC with a different U is not
        /// equal.
        /// </summary>
        public bool Equals(long ic, int u)
        {
            return IC.Equals(ic) && U.Equals(u);
        }

        #endregion
    }
}
