namespace FENDANIA.Shop
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml.Serialization;
	using System.Globalization;
    using FENDANIA.Portal;
    using TELVINIA.Utils.Collections;
    using Newtonsoft.Json;

    /// <summary>
    /// Definice pro filtrování katalogu - položka hodnot
    /// </summary>
    public class JSONFilterItem
    {
        /// <summary>
        /// Unikátní ID hodnoty, (pokud potřeba), nebo prázdný řetězec
        /// </summary>
        public string value { get; set; }
        /// <summary>
        /// Popis hodnoty
        /// </summary>
        public string text { get; set; }
        /// <summary>
        /// Indikace, zda je hodnota vybrána
        /// </summary>
        public Boolean selected { get; set; }
        /// <summary>
        /// Počet hodnot u filtrování
        /// </summary>
        public Int32 count { get; set; }
        /// <summary>
        /// Datový typ hodnoty filtrů
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        public Int32 dataType { get; set; }

        public JSONFilterItem(string value, string text, Boolean selected, int count, int dataType)
        {
            this.value = value;
            this.text = text;
            this.selected = selected;
            this.count = count;
            this.dataType = dataType;
        }
    }

    /// <summary>
    /// Definice pro filtrování katalogu - definice statické hodnoty
    /// </summary>
    public class JSONStaticItem
    {
        /// <summary>
        /// Unikátní ID hodnoty, (pokud potřeba), nebo prázdný řetězec
        /// </summary>
        public string value { get; set; }
        /// <summary>
        /// Popis hodnoty
        /// </summary>
        public string text { get; set; }
        /// <summary>
        /// Indikace, zda je hodnota vybrána
        /// </summary>
        public Boolean selected { get; set; }

        public JSONStaticItem(long ic, int u, string value)
        {
            // The value has the form "ic_u", for example 12 and 3 give "12_3". The third argument
            // becomes the text, and selected is left false.
            this.value = string.Format("{0}_{1}", ic, u);
            text = value;
        }

        public JSONStaticItem(Tuple<long, int, string> item)
        {
            this.value = string.Format("{0}_{1}", item.Item1, item.Item2);
            this.text = item.Item3;
        }
    }

    /// <summary>
    /// Definice filtrací u kategorie katalogu
    /// </summary>
    public class JSONFilterDef
    {
        /// <summary>
        /// Typ filtrování
        /// </summary>
        public Int32 type { get; set; }
        /// <summary>
        /// Jedinečný identifikátor filtrování katalogu
        /// </summary>
        public String id { get; set; }
        /// <summary>
        /// Název filtrování katalogu
        /// </summary>
        public String caption { get; set; }
        /// <summary>
        /// Název skupiny
        /// </summary>
        public String group { get; set; }
        /// <summary>
        /// Režim výběru hodnot
        /// </summary>
        public Int32 selectionType { get; set; }
        /// <summary>
        /// Typ filtrování katalogu
        /// </summary>
        public String displayType { get; set; }

        /// <summary>
        /// Minimální hodnota filtrování na katalogu
        /// </summary>
        public String minValue { get; set; }
        /// <summary>
        /// Maximální hodnota filtrování na katalogu
        /// </summary>
        public String maxValue { get; set; }
        /// <summary>
        /// Jednotka hodnot
        /// </summary>
        public String unit { get; set; }
        /// <summary>
        /// Unikátní identifikátor, pokud se ukládají nastavení hodnot
        /// </summary>
        public string controlId { get; set; }

        /// <summary>
        /// Skupinová vlastnost
        /// </summary>
        public Boolean? isGroupAttr { get; set; }

        /// <summary>
        /// Jedná se o datum/čas
        /// </summary>
        public Boolean? isDateTime { get; set; }

        /// <summary>
        /// Null unless SetStaticValues received a non-empty array.
        /// </summary>
        public JSONStaticItem[] staticValues { get; set; }

        public JSONFilterItem[] items { get; set; }

        public JSONFilterDef(Int32 type, String id, String caption, String group, Int32 selectionType, String displayType, String minValue, String maxValue, String unit, JSONFilterItem[] items)
        {
            this.type = type;
            this.id = id;
            this.caption = caption;
            this.group = group;
            this.selectionType = selectionType;
            this.displayType = displayType;
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.unit = unit;

            this.items = items;
        }

        /// <summary>
        /// Přidá /nastaví statické hodnoty k filtrování
        /// </summary>
        public void SetStaticValues(Tuple<long, int, string>[] items)
        {
            // A null or empty input leaves any earlier staticValues in place. A non-empty one
            // replaces them whole.
            if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(items))
                return;

            var staticValues = new List<JSONStaticItem>();
            for (var cntr = 0; cntr < items.Length; cntr++)
            {
                staticValues.Add(new JSONStaticItem(items[cntr]));
            }

            this.staticValues = staticValues.ToArray();
        }

        /// <summary>
        /// Sorts items in place. The "*" value always goes first, numeric types compare by value,
        /// and everything else compares case-insensitively by text in the current language culture.
        /// </summary>
        public void SortItemsByText()
        {
            Array.Sort(items, (item1, item2) =>
            {
                // When both items are "*", this returns -1 either way, so the comparer is not
                // symmetric for duplicate "*" entries.
                if (item1.value == "*")
                    return -1;

                // When only item2 is "*", item1 sorts after it, but only inside the numeric
                // branches. Mixed or text types fall to the text comparison.
                Boolean monster = item2.value == "*";
                try
                {
                    // A numeric comparison applies only when both items share the same numeric
                    // type. Mixed types compare as text, so "10" comes before "9".
                    if (item1.dataType == (int)QIDAInstanceTypes.Integer && item2.dataType == (int)QIDAInstanceTypes.Integer)
                    {
                        return monster ? 1 : Int32.Parse(item1.text).CompareTo(Int32.Parse(item2.text));
                    }
                    else if (item1.dataType == (int)QIDAInstanceTypes.LongInteger && item2.dataType == (int)QIDAInstanceTypes.LongInteger)
                    {
                        return monster ? 1 : Int64.Parse(item1.text).CompareTo(Int64.Parse(item2.text));
                    }
                    else if (item1.dataType == (int)QIDAInstanceTypes.Float && item2.dataType == (int)QIDAInstanceTypes.Float)
                    {
                        // A comma is treated as the decimal separator and parsed invariantly, so
                        // "1,5" and "1.5" are equal. Text with thousands separators mixed in may
                        // not parse.
                        return monster ? 1 : Decimal.Parse(item1.text.Replace(",", "."), System.Globalization.NumberStyles.Number, NumberFormatInfo.InvariantInfo).CompareTo(Decimal.Parse(item2.text.Replace(",", "."), System.Globalization.NumberStyles.Number, NumberFormatInfo.InvariantInfo));
                    }
                }
                catch (System.Exception)
                {
                    // Text that cannot be parsed, or an integer that overflows, aborts the whole
                    // sort with this exception. Array.Sort wraps it in an
                    // InvalidOperationException.
                    throw new Exception("Invalid conversion of values \"" + item1.text + "\" or \"" + item2.text + "\" to numeric value.");
                }

                return  string.Compare(item1.text, item2.text, PortalController.Globalization.CurrentLanguageCulture, System.Globalization.CompareOptions.IgnoreCase);
            });
        }
    }
}
