/*
 * Defines the JSON shape of a goods-set selection: a RootObject wraps SelectedValues, which names
 * the set, a basket mode and the chosen Items. Each Item can carry one Variant and a list of
 * distinguishing-attribute choices, and every node is identified by an "IC,U" string. Each class
 * has a public parameterless constructor that Newtonsoft.Json can use when reading JSON; the (ic,
 * u) constructors build the ID and start with empty attribute lists.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FENDANIA.Shop
{
    public class GoodsSetOrderSerializer
    {
        public class DistingAttr
        {
            /// <summary>
            /// Used when reading JSON. ID and Value are filled from the keys.
            /// </summary>
            public DistingAttr()
            {
            }

            public DistingAttr(long ic, int u)
            {
                this.ID = String.Format("{0},{1}", ic, u);
            }

            [JsonProperty("ID")]
            public string ID { get; set; }

            /// <summary>
            /// The value chosen for the attribute named by ID.
            /// </summary>
            [JsonProperty("value")]
            public string Value { get; set; }
        }

        public class Variant
        {
            /// <summary>
            /// Leaves DistingAttrs null. Only the (ic, u) constructor creates an empty list.
            /// </summary>
            public Variant()
            {
            }

            public Variant(long ic, int u)
            {
                this.ID = String.Format("{0},{1}", ic, u);
                this.DistingAttrs = new List<DistingAttr>();
            }

            [JsonProperty("ID")]
            public string ID { get; set; }

            [JsonProperty("setItemOrder")]
            public int SetItemOrder { get; set; }

            /// <summary>
            /// Its key is "Quantity" with a capital Q, while Item uses "quantity". It is
            /// non-nullable, so a missing key leaves it at 0.
            /// </summary>
            [JsonProperty("Quantity")]
            public decimal Quantity { get; set; }

            [JsonProperty("distingAttrs")]
            public List<DistingAttr> DistingAttrs { get; set; }
        }

        public class Item
        {
            /// <summary>
            /// Leaves Variant and DistingAttrs null, to be filled only when the JSON supplies them.
            /// </summary>
            public Item()
            {
            }

            public Item(long ic, int u)
            {
                this.ID = String.Format("{0},{1}", ic, u);
                this.DistingAttrs = new List<DistingAttr>();
            }

            [JsonProperty("ID")]
            public string ID { get; set; }

            [JsonProperty("setItemOrder")]
            public int SetItemOrder { get; set; }

            [JsonProperty("variant")]
            public Variant Variant { get; set; }

            /// <summary>
            /// Nullable here, unlike Variant.Quantity, so an item can be sent without any quantity.
            /// </summary>
            [JsonProperty("quantity")]
            public decimal? Quantity { get; set; }

            [JsonProperty("distingAttrs")]
            public List<DistingAttr> DistingAttrs { get; set; }
        }

        public class SelectedValues
        {
            [JsonProperty("setID")]
            public string SetID { get; set; }

            /// <summary>
            /// A plain integer. This class gives its values no meaning.
            /// </summary>
            [JsonProperty("basketMode")]
            public int BasketMode { get; set; }

            [JsonProperty("items")]
            public List<Item> Items { get; set; }
        }

        public class RootObject
        {
            [JsonProperty("selectedValues")]
            public SelectedValues SelectedValues { get; set; }
        }
    }
}
