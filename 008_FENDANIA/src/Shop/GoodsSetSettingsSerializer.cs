/*
 * Describes the settings document of a goods set as plain classes for Newtonsoft.Json, with Root
 * as the top object holding display Styles, a basket mode number and RemoteControllers. Each
 * property is tied to a fixed JSON key by its JsonProperty attribute, so renaming a C# property
 * keeps the format, while editing a key string stops existing documents from mapping onto it.
 * Nested sections are reference types, so a section missing from the JSON stays null after
 * deserialization and callers must check it before use. The only logic is the list growth in
 * RemoteControllers.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace FENDANIA.Shop
{
    public class GoodsSetSettingsSerializer
    {
        /// <summary>
        /// When a key is absent on deserialization, ShowControls stays false and the string
        /// properties stay null.
        /// </summary>
        public class TabsStyle
        {
            [JsonProperty("showControls")]
            public bool ShowControls { get; set; }

            [JsonProperty("controlsType")]
            public string ControlsType { get; set; }

            [JsonProperty("prevPictureUrl")]
            public string PrevPictureUrl { get; set; }

            [JsonProperty("nextPictureUrl")]
            public string NextPictureUrl { get; set; }
        }

        /// <summary>
        /// Both flags are plain bools, so an absent key reads as false rather than as unknown.
        /// </summary>
        public class ItemStyle
        {
            [JsonProperty("collapsible")]
            public bool Collapsible { get; set; }

            [JsonProperty("showIndividualItemHeader")]
            public bool ShowIndividualItemHeader { get; set; }
        }

        /// <summary>
        /// DisplayType, PriceType and PercentPriceType are free strings that are passed through as
        /// read, with no check against a fixed set of values.
        /// </summary>
        public class VariantStyle
        {
            [JsonProperty("horizontal")]
            public bool Horizontal { get; set; }

            [JsonProperty("displayType")]
            public string DisplayType { get; set; }

            [JsonProperty("allowIndividualAsComboBox")]
            public bool AllowIndividualAsComboBox { get; set; }

            [JsonProperty("showPrice")]
            public bool ShowPrice { get; set; }

            [JsonProperty("showStock")]
            public bool ShowStock { get; set; }

            [JsonProperty("priceType")]
            public string PriceType { get; set; }

            [JsonProperty("percentPriceType")]
            public string PercentPriceType { get; set; }
        }

        /// <summary>
        /// Its displayType key has the same name as the one in VariantStyle, but it is read into
        /// this separate section and does not affect VariantStyle.
        /// </summary>
        public class DAStyle
        {
            [JsonProperty("displayType")]
            public string DisplayType { get; set; }

            [JsonProperty("allowEmptyValue")]
            public bool AllowEmptyValue { get; set; }
        }

        public class ItemQuantityStyle
        {
            [JsonProperty("showAlways")]
            public bool ShowAlways { get; set; }
        }

        public class Styles
        {
            [JsonProperty("renderType")]
            public string RenderType { get; set; }

            [JsonProperty("tabsStyle")]
            public TabsStyle TabsStyle { get; set; }

            [JsonProperty("itemStyle")]
            public ItemStyle ItemStyle { get; set; }

            [JsonProperty("variantStyle")]
            public VariantStyle VariantStyle { get; set; }

            /// <summary>
            /// Unlike its sibling keys, this one starts with capitals. Newtonsoft falls back to a
            /// case-insensitive match when reading, but it always writes exactly this spelling.
            /// </summary>
            [JsonProperty("DAStyle")]
            public DAStyle DAStyle { get; set; }

            [JsonProperty("detailStyle")]
            public string DetailStyle { get; set; }

            [JsonProperty("itemQuantityStyle")]
            public ItemQuantityStyle ItemQuantityStyle { get; set; }

            [JsonProperty("labelSeparator")]
            public string LabelSeparator { get; set; }

            /// <summary>
            /// Held as text, not as a number, so any numeric use is left to the code that reads it.
            /// </summary>
            [JsonProperty("shortDetailDelay")]
            public string ShortDetailDelay { get; set; }

            /// <summary>
            /// Declared nullable, so a missing or null key stays distinguishable from an explicit
            /// 0.
            /// </summary>
            [JsonProperty("goodsDecimalCount")]
            public int? GoodsDecimalCount { get; set; }

            [JsonProperty("setClassItemID")]
            public bool SetClassItemID { get; set; }

            [JsonProperty("unavailableDisp")]
            public string UnavailableDisp { get; set; }
        }

        /// <summary>
        /// The JSON key is the upper-case "ID", while the C# property is Id.
        /// </summary>
        public class SetSummary
        {
            [JsonProperty("ID")]
            public string Id { get; set; }

            [JsonProperty("priceType")]
            public string PriceType { get; set; }
        }

        /// <summary>
        /// Uses the same upper-case "ID" key as SetSummary, alongside a picture URL.
        /// </summary>
        public class SetPicture
        {
            [JsonProperty("ID")]
            public string Id { get; set; }

            [JsonProperty("pictureUrl")]
            public string PictureUrl { get; set; }
        }

        /// <summary>
        /// Every reference here is an optional string or nested object that stays null unless the
        /// JSON supplies it.
        /// </summary>
        public class RemoteControllers
        {
            /// <summary>
            /// Stays null until it is deserialized or AddCompleteOrder is first called. With
            /// default serializer settings, a null list is written out as null.
            /// </summary>
            [JsonProperty("completeOrder")]
            public List<string> CompleteOrder { get; set; }

            /// <summary>
            /// Creates the list on first use, so an instance built in code can collect ids without
            /// assigning CompleteOrder first. Repeated ids are appended again rather than merged.
            /// </summary>
            public void AddCompleteOrder(string id)
            {
                if (CompleteOrder == null)
                    CompleteOrder = new List<string>();

                CompleteOrder.Add(id);
            }

            [JsonProperty("stockLevelRefresh")]
            public string StockLevelRefresh { get; set; }

            [JsonProperty("stockLevel")]
            public string StockLevel { get; set; }

            [JsonProperty("availability")]
            public string Availability { get; set; }

            [JsonProperty("availabilityDate")]
            public string AvailabilityDate { get; set; }

            [JsonProperty("quantityReserved")]
            public string QuantityReserved { get; set; }

            [JsonProperty("quantityOnWay")]
            public string QuantityOnWay { get; set; }

            [JsonProperty("recyclingFee")]
            public string RecyclingFee { get; set; }

            [JsonProperty("price")]
            public string Price { get; set; }

            [JsonProperty("priceInclVat")]
            public string PriceInclVat { get; set; }

            [JsonProperty("priceExclVat")]
            public string PriceExclVat { get; set; }

            [JsonProperty("basicPrice")]
            public string BasicPrice { get; set; }

            [JsonProperty("basicPriceInclVat")]
            public string BasicPriceInclVat { get; set; }

            [JsonProperty("basicPriceExclVat")]
            public string BasicPriceExclVat { get; set; }

            [JsonProperty("dealerPrice")]
            public string DealerPrice { get; set; }

            [JsonProperty("dealerPriceInclVat")]
            public string DealerPriceInclVat { get; set; }

            [JsonProperty("dealerPriceExclVat")]
            public string DealerPriceExclVat { get; set; }

            [JsonProperty("promotionPrice")]
            public string PromotionPrice { get; set; }

            [JsonProperty("promotionPriceInclVat")]
            public string PromotionPriceInclVat { get; set; }

            [JsonProperty("promotionPriceExclVat")]
            public string PromotionPriceExclVat { get; set; }

            [JsonProperty("partnerPrice")]
            public string PartnerPrice { get; set; }

            [JsonProperty("partnerPriceInclVat")]
            public string PartnerPriceInclVat { get; set; }

            [JsonProperty("partnerPriceExclVat")]
            public string PartnerPriceExclVat { get; set; }

            [JsonProperty("partnerPromotionPrice")]
            public string PartnerPromotionPrice { get; set; }

            [JsonProperty("partnerPromotionPriceInclVat")]
            public string PartnerPromotionPriceInclVat { get; set; }

            [JsonProperty("partnerPromotionPriceExclVat")]
            public string PartnerPromotionPriceExclVat { get; set; }

            [JsonProperty("setSummary")]
            public SetSummary SetSummary { get; set; }

            [JsonProperty("setPicture")]
            public SetPicture SetPicture { get; set; }
        }

        public class Root
        {
            [JsonProperty("styles")]
            public Styles Styles { get; set; }

            /// <summary>
            /// A plain int, so a document without this key reads as 0.
            /// </summary>
            [JsonProperty("basketMode")]
            public int BasketMode { get; set; }

            /// <summary>
            /// May be null when the document has no remoteControllers section.
            /// </summary>
            [JsonProperty("remoteControllers")]
            public RemoteControllers RemoteControllers { get; set; }
        }
    }
}
