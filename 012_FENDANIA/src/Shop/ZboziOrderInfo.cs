/*
 * Data classes for the conversion JSON: ZboziKonverze serialises OrderInfo with its list of
 * OrderItemInfo lines, and ZboziResponse receives the reply. JsonProperty attributes fix the wire
 * names, so renaming a C# property does not change the JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace FENDANIA.Shop
{
    public class OrderInfo
    {
        /// <summary>
        /// Holds the address exactly as assigned, untrimmed; it is serialised as email next to the
        /// hash in eid.
        /// </summary>
        private string _email;

        public OrderInfo() {
            // Starts with an empty cart so that lines can be added without a null check.
            this.Items = new List<OrderItemInfo>();
        }


        [JsonProperty(PropertyName = "cart")]
        public List<OrderItemInfo> Items { get; set; }

        [JsonProperty(PropertyName = "deliveryDate")]
        public DateTime? DeliveryDate { get; set; }

        [JsonProperty(PropertyName = "deliveryPrice")]
        public decimal? DeliveryPrice { get; set; }

        [JsonProperty(PropertyName = "deliveryType")]
        public string DeliveryType { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email 
        {
            get { return _email; }
            set {
                // Each assignment hashes the trimmed, lower-cased address with the SHA-256 helper,
                // so " A@B " and "a@b" give the same eid. A null, empty or blank value leaves Eid
                // as it was instead of clearing it.
                _email = value;
                var email = _email?.Trim().ToLower();
                if (!String.IsNullOrEmpty(email))
                    Eid = TELVINIA.Utils.Security.SecTools.GetSHA256(email, Encoding.UTF8);
            }
        }

        [JsonProperty(PropertyName = "eid")]
        public string Eid { get; private set; }

        [JsonProperty(PropertyName = "orderId")]
        public string OrderId { get; set; }

        [JsonProperty(PropertyName = "otherCosts")]
        public decimal? OtherCosts { get; set; }

        [JsonProperty(PropertyName = "totalPrice")]
        public decimal? TotalPrice { get; set; }

        [JsonProperty(PropertyName = "paymentType")]
        public string PaymentType { get; set; }

        [JsonProperty(PropertyName = "PRIVATE_KEY")]
        public string PrivateKey { get; set; }

        [JsonIgnore]
        public bool Sandbox { get; set; }
    }

    public class OrderItemInfo
    {
        [JsonProperty(PropertyName = "itemId")]
        public string ItemId { get; set; }

        [JsonProperty(PropertyName = "productName")]
        public string ProductName { get; set; }

        [JsonProperty(PropertyName = "quantity")]
        public decimal Quantity { get; set; }

        [JsonProperty(PropertyName = "unitPrice")]
        public decimal UnitPrice { get; set; }
    }

    /// <summary>
    /// Filled from the service's JSON reply; fields missing from the reply keep their default
    /// values.
    /// </summary>
    public class ZboziResponse
    {
        [JsonProperty(PropertyName = "apiVersion")]
        public int ApiVersion { get; set; }

        [JsonProperty(PropertyName = "impressionData")]
        public string ImpressionData { get; set; }

        [JsonProperty(PropertyName = "status")]
        public int Status { get; set; }

        [JsonProperty(PropertyName = "statusMessage")]
        public string StatusMessage { get; set; }
    }
}
