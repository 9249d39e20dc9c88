/*
 * Defines the JSON shape that describes a goods set for output. A Root holds set-level price and
 * stock data, an embedded selection, lists of incompatible items and a list of Groups. Each Group
 * holds Items, each Item holds Variants, and both carry distinguishing attributes whose values can
 * point to parent values. Most nodes keep a numeric IC and U pair out of the JSON and write a
 * string ID "IC,U" instead. The constructors compute that ID once and create the child lists, so
 * code building the tree can call Add straight away.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FENDANIA.Shop
{
    public class GoodsSetDataSerializer
    {
        /// <summary>
        /// Every price is a nullable decimal, so a price that was never set is written as null,
        /// which keeps it apart from a real zero. There are six price kinds, each as plain,
        /// including-VAT and excluding-VAT values, 18 properties in all.
        /// </summary>
        public class PriceBase
        {
            [JsonProperty("price")]
            public decimal? Price { get; set; }

            [JsonProperty("priceInclVat")]
            public decimal? PriceInclVat { get; set; }

            [JsonProperty("priceExclVat")]
            public decimal? PriceExclVat { get; set; }

            [JsonProperty("basicPrice")]
            public decimal? BasicPrice { get; set; }

            [JsonProperty("basicPriceInclVat")]
            public decimal? BasicPriceInclVat { get; set; }

            [JsonProperty("basicPriceExclVat")]
            public decimal? BasicPriceExclVat { get; set; }


            [JsonProperty("dealerPrice")]
            public decimal? DealerPrice { get; set; }

            [JsonProperty("dealerPriceInclVat")]
            public decimal? DealerPriceInclVat { get; set; }

            [JsonProperty("dealerPriceExclVat")]
            public decimal? DealerPriceExclVat { get; set; }

            [JsonProperty("promotionPrice")]
            public decimal? PromotionPrice { get; set; }

            [JsonProperty("promotionPriceInclVat")]
            public decimal? PromotionPriceInclVat { get; set; }

            [JsonProperty("promotionPriceExclVat")]
            public decimal? PromotionPriceExclVat { get; set; }

            [JsonProperty("partnerPrice")]
            public decimal? PartnerPrice { get; set; }

            [JsonProperty("partnerPriceInclVat")]
            public decimal? PartnerPriceInclVat { get; set; }

            [JsonProperty("partnerPriceExclVat")]
            public decimal? PartnerPriceExclVat { get; set; }

            [JsonProperty("partnerPromotionPrice")]
            public decimal? PartnerPromotionPrice { get; set; }

            [JsonProperty("partnerPromotionPriceInclVat")]
            public decimal? PartnerPromotionPriceInclVat { get; set; }

            [JsonProperty("partnerPromotionPriceExclVat")]
            public decimal? PartnerPromotionPriceExclVat { get; set; }
        }

        /// <summary>
        /// Adds nothing to PriceBase. It gives the set-level prices in Root.setPrice a type of
        /// their own.
        /// </summary>
        public class SetPrice : PriceBase
        {
        }

        public class Attribute
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("type")]
            public string Type { get; set; }

            [JsonProperty("value")]
            public string Value { get; set; }

            [JsonProperty("url")]
            public string Url { get; set; }

            /// <summary>
            /// Nullable, so the JSON can leave it unset rather than forcing false.
            /// </summary>
            [JsonProperty("isDetail")]
            public bool? IsDetail { get; set; }
        }

        public class DistingAttrValue
        {
            /// <summary>
            /// The ID is fixed from the arguments here, so assigning IC or U later does not change
            /// Id. For example, (15, 2) gives "15,2".
            /// </summary>
            public DistingAttrValue(long ic, int u)
            {
                this.IC = ic;
                this.U = u;
                this.Id = String.Format("{0},{1}", this.IC, this.U);
            }

            [JsonIgnore()]
            public long IC { get; set; }

            [JsonIgnore()]
            public int U { get; set; }

            [JsonProperty("ID")]
            public string Id { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            /// <summary>
            /// Kept on the object for code use but never written to JSON. Only ID and name describe
            /// the value there.
            /// </summary>
            [JsonIgnore()]
            public string Value { get; set; }

            /// <summary>
            /// Stays null until AddParentValueID is first called, so a value without parents is
            /// written with a null list, not an empty one.
            /// </summary>
            [JsonProperty("parentValueID")]
            public List<string> ParentValueID { get; set; }

            /// <summary>
            /// Each call appends one parent reference in the same "IC,U" form used for IDs.
            /// Duplicates are not filtered, so adding the same pair twice stores it twice.
            /// </summary>
            public void AddParentValueID(long ic, int u)
            {
                if (ParentValueID == null)
                    ParentValueID = new List<string>();

                ParentValueID.Add(String.Format("{0},{1}", ic, u));
            }
        }

        public class DistingAttr
        {
            public DistingAttr(long ic, int u)
            {
                this.IC = ic;
                this.U = u;
                this.Id = String.Format("{0},{1}", this.IC, this.U);
                // Starts empty so values can be added at once and an attribute with no values is
                // written as [].
                this.Values = new List<DistingAttrValue>();
            }

            [JsonIgnore()]
            public long IC { get; set; }

            [JsonIgnore()]
            public int U { get; set; }

            [JsonProperty("ID")]
            public string Id { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("value")]
            public string Value { get; set; }

            /// <summary>
            /// Non-nullable, so both flags are always written and default to false.
            /// </summary>
            [JsonProperty("hidden")]
            public bool Hidden { get; set; }

            [JsonProperty("affectsSetPicture")]
            public bool AffectsSetPicture { get; set; }

            [JsonProperty("defaultValueID")]
            public string DefaultValueID { get; set; }

            /// <summary>
            /// A null ic leaves any earlier value untouched. A null u is formatted as an empty
            /// string, so (15, null) gives "15,".
            /// </summary>
            public void SetDefaultValueID(long? ic, int? u)
            {
                if (ic == null)
                    return;

                this.DefaultValueID = String.Format("{0},{1}", ic, u);
            }

            [JsonProperty("parentID")]
            public string ParentID { get; set; }

            /// <summary>
            /// Follows the same rules as SetDefaultValueID: a null ic returns early, otherwise the
            /// pair is joined as "ic,u".
            /// </summary>
            public void SetParentID(long? ic, int? u)
            {
                if (ic == null)
                    return;

                this.ParentID = String.Format("{0},{1}", ic, u);
            }

            [JsonProperty("values")]
            public List<DistingAttrValue> Values { get; set; }
        }

        /// <summary>
        /// Inherits all the PriceBase prices, so each variant can carry its own full price set next
        /// to its stock and quantity data.
        /// </summary>
        public class Variant : PriceBase
        {
            public Variant(long ic, int u)
            {
                this.IC = ic;
                this.U = u;
                // Unlike Item, the constructor does not create DistingAttrs, so the list is null
                // until something assigns it.
                this.Id = String.Format("{0},{1}", this.IC, this.U);
            }

            [JsonIgnore()]
            public long IC { get; set; }

            [JsonIgnore()]
            public int U { get; set; }

            [JsonProperty("ID")]
            public string Id { get; set; }

            [JsonProperty("goodsType")]
            public int GoodsType { get; set; }

            /// <summary>
            /// Stored as a byte and written as a number.
            /// </summary>
            [JsonProperty("stockItem")]
            public byte StockItem { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("setItemOrder")]
            public int SetItemOrder { get; set; }

            [JsonProperty("shortDetail")]
            public string ShortDetail { get; set; }

            [JsonProperty("url")]
            public string Url { get; set; }

            [JsonProperty("pictureUrl")]
            public string PictureUrl { get; set; }

            [JsonProperty("attributes")]
            public Attribute[] Attributes { get; set; }

            /// <summary>
            /// All quantity limits are nullable, so missing limits are written as null rather than
            /// as 0.
            /// </summary>
            [JsonProperty("quantity")]
            public decimal? Quantity { get; set; }

            [JsonProperty("minQuantity")]
            public decimal? MinQuantity { get; set; }

            [JsonProperty("maxQuantity")]
            public decimal? MaxQuantity { get; set; }

            [JsonProperty("defaultQuantity")]
            public decimal? DefaultQuantity { get; set; }

            [JsonProperty("individualQuantity")]
            public bool? IndividualQuantity { get; set; }

            [JsonProperty("priceType")]
            public string PriceType { get; set; }

            [JsonProperty("stockLevel")]
            public decimal? StockLevel { get; set; }

            [JsonProperty("stockLevelDisp")]
            public string StockLevelDisp { get; set; }

            [JsonProperty("availability")]
            public int? Availability { get; set; }

            [JsonProperty("availabilityDisp")]
            public string AvailabilityDisp { get; set; }

            [JsonProperty("availabilityDate")]
            public string AvailabilityDate { get; set; }

            [JsonProperty("quantityReserved")]
            public decimal? QuantityReserved { get; set; }

            [JsonProperty("quantityOnWay")]
            public decimal? QuantityOnWay { get; set; }

            [JsonProperty("recyclingFee")]
            public decimal? RecyclingFee { get; set; }

            /// <summary>
            /// The C# name is Default, but the JSON key is "isDefault".
            /// </summary>
            [JsonProperty("isDefault")]
            public bool? Default { get; set; }

            [JsonProperty("distingAttrs")]
            public List<DistingAttr> DistingAttrs { get; set; }
        }

        /// <summary>
        /// Pairs a set position with a goods object. It has no JSON attributes and is not part of
        /// the Root tree.
        /// </summary>
        public class SetGoods
        {
            public SetGoods(int setItemOrder, IQIGoods goods)
            {
                this.SetItemOrder = setItemOrder;
                this.Goods = goods;
            }

            #region Properties

            public int SetItemOrder { get; set; }

            public IQIGoods Goods { get; set; }

            #endregion
        }

        /// <summary>
        /// One selectable entry inside a Group. It carries its own prices and stock fields, plus
        /// Variants to choose from and distinguishing attributes.
        /// </summary>
        public class Item : PriceBase
        {
            public Item(long ic, int u)
            {
                this.IC = ic;
                this.U = u;
                this.Id = String.Format("{0},{1}", this.IC, this.U);
                // Both lists start empty, so an item without variants or attributes is written
                // with [] instead of null.
                this.Variants = new List<Variant>();
                this.DistingAttrs = new List<DistingAttr>();
            }

            [JsonIgnore()]
            public long IC { get; set; }

            [JsonIgnore()]
            public int U { get; set; }

            [JsonProperty("ID")]
            public string Id { get; set; }

            [JsonProperty("goodsType")]
            public int GoodsType { get; set; }

            [JsonProperty("stockItem")]
            public byte StockItem { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("setItemOrder")]
            public int SetItemOrder { get; set; }

            [JsonProperty("displayStyle")]
            public string DisplayStyle { get; set; }

            /// <summary>
            /// Non-nullable flags such as this one, Required and ShowOnlyOptionalItems are always
            /// written and default to false.
            /// </summary>
            [JsonProperty("affectsSetPicture")]
            public bool AffectsSetPicture { get; set; }

            [JsonProperty("required")]
            public bool Required { get; set; }

            [JsonProperty("pictureUrl")]
            public string PictureUrl { get; set; }

            [JsonProperty("url")]
            public string Url { get; set; }

            [JsonProperty("quantity")]
            public decimal? Quantity { get; set; }

            [JsonProperty("minQuantity")]
            public decimal? MinQuantity { get; set; }

            [JsonProperty("maxQuantity")]
            public decimal? MaxQuantity { get; set; }

            [JsonProperty("defaultQuantity")]
            public decimal? DefaultQuantity { get; set; }

            [JsonProperty("individualQuantity")]
            public bool? IndividualQuantity { get; set; }

            [JsonProperty("showOnlyOptionalItems")]
            public bool ShowOnlyOptionalItems { get; set; }

            [JsonProperty("variants")]
            public List<Variant> Variants { get; set; }

            // Stock info for fixed variant goods:

            [JsonProperty("shortDetail")]
            public string ShortDetail { get; set; }

            /// <summary>
            /// These stock and availability fields repeat the ones on Variant, so the same keys
            /// appear at item level.
            /// </summary>
            [JsonProperty("priceType")]
            public string PriceType { get; set; }

            [JsonProperty("stockLevel")]
            public decimal? StockLevel { get; set; }

            [JsonProperty("stockLevelDisp")]
            public string StockLevelDisp { get; set; }

            [JsonProperty("availability")]
            public int? Availability { get; set; }

            [JsonProperty("availabilityDisp")]
            public string AvailabilityDisp { get; set; }

            [JsonProperty("availabilityDate")]
            public string AvailabilityDate { get; set; }

            [JsonProperty("quantityReserved")]
            public decimal? QuantityReserved { get; set; }

            [JsonProperty("quantityOnWay")]
            public decimal? QuantityOnWay { get; set; }

            [JsonProperty("recyclingFee")]
            public decimal? RecyclingFee { get; set; }


            [JsonProperty("distingAttrs")]
            public List<DistingAttr> DistingAttrs { get; set; }


            [JsonProperty("isDefault")]
            public bool? Default { get; set; }

            /// <summary>
            /// Written under the key "isFixedPriceItem". It is null unless set.
            /// </summary>
            [JsonProperty("isFixedPriceItem")]
            public bool? FixedPriceItem { get; set; }
        }

        /// <summary>
        /// The ID also includes setItemOrder, so the same IC and U at two set positions give two
        /// different group IDs.
        /// </summary>
        public class Group
        {
            public Group(long ic, int u, int setItemOrder, string name)
            {
                this.IC = ic;
                this.U = u;
                this.SetItemOrder = setItemOrder;
                this.Name = name;
                // For example, (7, 1, 2, "Colors") gives Id "7,1,2".
                this.Id = String.Format("{0},{1},{2}", ic, u, setItemOrder);

                // An ic of 0 marks the group as "noGroup". Otherwise NoGroup stays null and is
                // written as null under the serializer's default settings.
                if (ic == 0)
                    this.NoGroup = true;

                this.Items = new List<Item>();
            }

            [JsonIgnore()]
            public long IC { get; set; }

            [JsonIgnore()]
            public int U { get; set; }

            /// <summary>
            /// Ignored in JSON because it is already part of Id.
            /// </summary>
            [JsonIgnore()]
            public int SetItemOrder { get; set; }

            [JsonProperty("ID")]
            public string Id { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("items")]
            public List<Item> Items { get; set; }

            [JsonProperty("noGroup")]
            public bool? NoGroup { get; set; }

            /// <summary>
            /// Nullable and not set by the constructor, so it stays null unless assigned.
            /// </summary>
            [JsonProperty("singleItemSelection")]
            public bool? SingleItemSelection { get; set; }
        }


        public class Root
        {
            public Root()
            {
                // Only Groups is created here. SetPrice and SelectedValues stay null until
                // assigned.
                this.Groups = new List<Group>();
            }

            [JsonProperty("setPrice")]
            public SetPrice SetPrice { get; set; }

            /// <summary>
            /// Non-nullable, so it is always written and is 0 when no discount was set.
            /// </summary>
            [JsonProperty("indDiscountPct")]
            public decimal IndDiscountPct { get; set; }

            /// <summary>
            /// Held as a string, so whatever text is assigned is passed through as-is.
            /// </summary>
            [JsonProperty("priceRoundingPrecision")]
            public string PriceRoundingPrecision { get; set; }

            /// <summary>
            /// Always written, unlike the nullable set-level fields that follow.
            /// </summary>
            [JsonProperty("setStockLevel")]
            public decimal SetStockLevel { get; set; }

            [JsonProperty("setStockLevelDisp")]
            public string SetStockLevelDisp { get; set; }

            [JsonProperty("setAvailability")]
            public int? SetAvailability { get; set; }

            [JsonProperty("setAvailabilityDisp")]
            public string SetAvailabilityDisp { get; set; }

            [JsonProperty("setAvailabilityDate")]
            public string SetAvailabilityDate { get; set; }

            [JsonProperty("setQuantityReserved")]
            public decimal? SetQuantityReserved { get; set; }

            [JsonProperty("setQuantityOnWay")]
            public decimal? SetQuantityOnWay { get; set; }

            [JsonProperty("setRecyclingFee")]
            public decimal? SetRecyclingFee { get; set; }

            [JsonProperty("setID")]
            public string SetID { get; set; }


            /// <summary>
            /// Uses GoodsSetOrderSerializer.SelectedValues, so the selection embedded here has the
            /// same JSON shape as the one that serializer's RootObject wraps.
            /// </summary>
            [JsonProperty("selectedValues")]
            public GoodsSetOrderSerializer.SelectedValues SelectedValues { get; set; }

            /// <summary>
            /// Each entry is an array of ID strings. The C# name is lower-case, but the JSON key is
            /// set by the attribute.
            /// </summary>
            [JsonProperty("incompatibleItems")]
            public List<string[]> incompatibleItems { get; set; }


            [JsonProperty("groups")]
            public List<Group> Groups { get; set; }
        }
    }
}
