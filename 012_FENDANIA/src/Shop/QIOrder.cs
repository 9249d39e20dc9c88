using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Objednávka QI: vzniká z košíku (BasketToOrder) s údaji, které předá dokončení objednávky (zákazník, příjemce,
    /// doprava, platba, měna a účetní kurz, čísla objednávky), s položkami a součty košíku. Klíčem je InternalID,
    /// položky nesou OrderInternalID.
    /// </summary>
    public class QIOrder : EntityBase, IQIOrder
    {
        public static readonly string[] EntityProperties = { "InternalID", "IC", "U", "LastUpdate", "LoginIC", "LoginU",
            "RegistrationDate", "DeliveryDate", "Note", "ExtendedNote", "OrderNumber", "ShopOrderNumber", "CustomerOrderNumber",
            "Currency", "AccountingRate", "AccountingRateCoef", "PricesStated",
            "TotalPriceExclVAT", "TotalPriceInclVAT", "VolumeDiscountPct", "OrderDiscountPct", "FinalPriceExclVAT", "FinalPriceInclVAT", "FinalVAT",
            "CustomerName", "CustomerFirstName", "CustomerLastName", "CustomerOrganizationName", "CustomerVATNumber", "CustomerRegNumber",
            "CustomerStreet", "CustomerHouseNumber", "CustomerCity", "CustomerZIPCode", "CustomerCountry", "CustomerCountryIC", "CustomerCountryU",
            "CustomerEmail", "CustomerPhone",
            "RecipientName", "RecipientStreet", "RecipientCity", "RecipientZIPCode", "RecipientCountry", "RecipientCountryIC", "RecipientCountryU",
            "ShipmentMethodIC", "ShipmentMethodU", "ShipmentMethodName", "PaymentMethodIC", "PaymentMethodU", "PaymentMethodName",
            "TransportLocationIC", "TransportLocationU", "LocationName", "LocationCode",
            "ProcessStatus", "OrderStatus", "CoverStatus", "ErrorMessage", "SyncLastCallDate", "SyncStartDate", "SyncEndDate", "SyncRetryCount",
            "PaymentNumber", "PaymentStatus", "PaymentExternalStatus", "PaymentTransactionID", "PaymentLog", "PaymentStatusChangeDate",
            "PaymentInstrument", "EETInfo", "ExternalConfirmationID", "ConfirmationDate", "CustomData" };

        private List<IOrderItem> _items;

        public QIOrder()
        {
            propertiesList.Clear();
            propertiesList.AddRange(EntityProperties);
        }

        #region Vlastnosti

        public long IC { get { return GetPropertyWithNoCheck<long>("IC"); } }
        public int U { get { return GetPropertyWithNoCheck<int>("U"); } }
        public long LoginIC { get { return GetPropertyWithNoCheck<long>("LoginIC"); } }
        public int LoginU { get { return GetPropertyWithNoCheck<int>("LoginU"); } }
        public DateTime RegistrationDate { get { return GetPropertyWithNoCheck<DateTime>("RegistrationDate"); } }
        public DateTime DeliveryDate { get { return GetPropertyWithNoCheck<DateTime>("DeliveryDate"); } }
        public string Note { get { return GetPropertyWithNoCheck<string>("Note"); } }
        public string ExtendedNote { get { return GetPropertyWithNoCheck<string>("ExtendedNote"); } }
        public string OrderNumber { get { return GetPropertyWithNoCheck<string>("OrderNumber"); } }
        public string ShopOrderNumber { get { return GetPropertyWithNoCheck<string>("ShopOrderNumber"); } }
        public string CustomerOrderNumber { get { return GetPropertyWithNoCheck<string>("CustomerOrderNumber"); } }
        public string Currency { get { return GetPropertyWithNoCheck<string>("Currency"); } }
        public decimal AccountingRate { get { return GetPropertyWithNoCheck<decimal>("AccountingRate"); } }
        public int AccountingRateCoef { get { return GetPropertyWithNoCheck<int>("AccountingRateCoef"); } }
        public int PricesStated { get { return GetPropertyWithNoCheck<int>("PricesStated"); } }
        public decimal TotalPriceExclVAT { get { return GetPropertyWithNoCheck<decimal>("TotalPriceExclVAT"); } }
        public decimal TotalPriceInclVAT { get { return GetPropertyWithNoCheck<decimal>("TotalPriceInclVAT"); } }
        public decimal VolumeDiscountPct { get { return GetPropertyWithNoCheck<decimal>("VolumeDiscountPct"); } }
        public decimal OrderDiscountPct { get { return GetPropertyWithNoCheck<decimal>("OrderDiscountPct"); } }
        public decimal FinalPriceExclVAT { get { return GetPropertyWithNoCheck<decimal>("FinalPriceExclVAT"); } }
        public decimal FinalPriceInclVAT { get { return GetPropertyWithNoCheck<decimal>("FinalPriceInclVAT"); } }
        public decimal FinalVAT { get { return GetPropertyWithNoCheck<decimal>("FinalVAT"); } }
        public string CustomerName { get { return GetPropertyWithNoCheck<string>("CustomerName"); } }
        public string CustomerFirstName { get { return GetPropertyWithNoCheck<string>("CustomerFirstName"); } }
        public string CustomerLastName { get { return GetPropertyWithNoCheck<string>("CustomerLastName"); } }
        public string CustomerOrganizationName { get { return GetPropertyWithNoCheck<string>("CustomerOrganizationName"); } }
        public string CustomerVATNumber { get { return GetPropertyWithNoCheck<string>("CustomerVATNumber"); } }
        public string CustomerRegNumber { get { return GetPropertyWithNoCheck<string>("CustomerRegNumber"); } }
        public string CustomerStreet { get { return GetPropertyWithNoCheck<string>("CustomerStreet"); } }
        public string CustomerHouseNumber { get { return GetPropertyWithNoCheck<string>("CustomerHouseNumber"); } }
        public string CustomerCity { get { return GetPropertyWithNoCheck<string>("CustomerCity"); } }
        public string CustomerZIPCode { get { return GetPropertyWithNoCheck<string>("CustomerZIPCode"); } }
        public string CustomerCountry { get { return GetPropertyWithNoCheck<string>("CustomerCountry"); } }
        public long CustomerCountryIC { get { return GetPropertyWithNoCheck<long>("CustomerCountryIC"); } }
        public int CustomerCountryU { get { return GetPropertyWithNoCheck<int>("CustomerCountryU"); } }
        public string CustomerEmail { get { return GetPropertyWithNoCheck<string>("CustomerEmail"); } }
        public string CustomerPhone { get { return GetPropertyWithNoCheck<string>("CustomerPhone"); } }
        public string RecipientName { get { return GetPropertyWithNoCheck<string>("RecipientName"); } }
        public string RecipientStreet { get { return GetPropertyWithNoCheck<string>("RecipientStreet"); } }
        public string RecipientCity { get { return GetPropertyWithNoCheck<string>("RecipientCity"); } }
        public string RecipientZIPCode { get { return GetPropertyWithNoCheck<string>("RecipientZIPCode"); } }
        public string RecipientCountry { get { return GetPropertyWithNoCheck<string>("RecipientCountry"); } }
        public long RecipientCountryIC { get { return GetPropertyWithNoCheck<long>("RecipientCountryIC"); } }
        public int RecipientCountryU { get { return GetPropertyWithNoCheck<int>("RecipientCountryU"); } }
        public long ShipmentMethodIC { get { return GetPropertyWithNoCheck<long>("ShipmentMethodIC"); } }
        public int ShipmentMethodU { get { return GetPropertyWithNoCheck<int>("ShipmentMethodU"); } }
        public string ShipmentMethodName { get { return GetPropertyWithNoCheck<string>("ShipmentMethodName"); } }
        public long PaymentMethodIC { get { return GetPropertyWithNoCheck<long>("PaymentMethodIC"); } }
        public int PaymentMethodU { get { return GetPropertyWithNoCheck<int>("PaymentMethodU"); } }
        public string PaymentMethodName { get { return GetPropertyWithNoCheck<string>("PaymentMethodName"); } }
        public long TransportLocationIC { get { return GetPropertyWithNoCheck<long>("TransportLocationIC"); } }
        public int TransportLocationU { get { return GetPropertyWithNoCheck<int>("TransportLocationU"); } }
        public string LocationName { get { return GetPropertyWithNoCheck<string>("LocationName"); } }
        public string LocationCode { get { return GetPropertyWithNoCheck<string>("LocationCode"); } }
        public int ProcessStatus { get { return GetPropertyWithNoCheck<int>("ProcessStatus"); } }
        public int OrderStatus { get { return GetPropertyWithNoCheck<int>("OrderStatus"); } }
        public int CoverStatus { get { return GetPropertyWithNoCheck<int>("CoverStatus"); } }
        public string ErrorMessage { get { return GetPropertyWithNoCheck<string>("ErrorMessage"); } }
        public string PaymentNumber { get { return GetPropertyWithNoCheck<string>("PaymentNumber"); } }
        public int PaymentStatus { get { return GetPropertyWithNoCheck<int>("PaymentStatus"); } }
        public string PaymentExternalStatus { get { return GetPropertyWithNoCheck<string>("PaymentExternalStatus"); } }
        public string PaymentTransactionID { get { return GetPropertyWithNoCheck<string>("PaymentTransactionID"); } }
        public string PaymentLog { get { return GetPropertyWithNoCheck<string>("PaymentLog"); } }
        public DateTime PaymentStatusChangeDate { get { return GetPropertyWithNoCheck<DateTime>("PaymentStatusChangeDate"); } }
        public int PaymentInstrument { get { return GetPropertyWithNoCheck<int>("PaymentInstrument"); } }
        public string EETInfo { get { return GetPropertyWithNoCheck<string>("EETInfo"); } }
        public string ExternalConfirmationID { get { return GetPropertyWithNoCheck<string>("ExternalConfirmationID"); } }
        public DateTime ConfirmationDate { get { return GetPropertyWithNoCheck<DateTime>("ConfirmationDate"); } }
        public string CustomData { get { return GetPropertyWithNoCheck<string>("CustomData"); } }

        /// <summary>
        /// Uživatel objednávky jako identifikátor "IC,U".
        /// </summary>
        public object UserAccountID
        {
            get { return LoginIC == 0 && LoginU == 0 ? null : new QIObjectID(LoginIC, LoginU); }
        }

        public IUser UserAccount
        {
            get { return LoginIC == 0 && LoginU == 0 ? null : PortalController.Entity.GetEntityByICU<IUser>(LoginIC, LoginU); }
        }

        /// <summary>
        /// Místo převzetí (výdejní místo) objednávky; null bez vybraného místa.
        /// </summary>
        public IQITransportLocation TransportLocation
        {
            get { return TransportLocationIC > 0 ? PortalController.Entity.GetEntityByICU<IQITransportLocation>(TransportLocationIC, TransportLocationU) : null; }
        }

        /// <summary>
        /// Položky objednávky: nové objednávky nesou své, uložené se načtou podle OrderInternalID při prvním čtení.
        /// </summary>
        public IOrderItem[] Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new List<IOrderItem>();
                    if (InternalID != null && State != EntityState.New)
                    {
                        IOrderItem[] items = EntityHelper.GetEntities<IOrderItem>(new SqlEntityCondition("OrderInternalID", InternalID, ComparsionOperator.Equals));
                        if (items != null) _items.AddRange(items);
                    }
                }
                return _items.ToArray();
            }
        }

        #endregion

        public void AddItem(IOrderItem item)
        {
            if (_items == null) _items = new List<IOrderItem>(Items);
            item.SetEntityProperty("OrderInternalID", InternalID);
            _items.Add(item);
        }

        /// <summary>
        /// Nová objednávka z košíku uživatele: předané údaje, položky košíku (v jeho pořadí, s nadřazenými položkami sad)
        /// a jeho součty se slevami; konečné ceny podle košíku QI (GetISFinalPrice), jinak součty po objemové slevě
        /// a slevě na objednávku. Stav zpracování 0: objednávka čeká na odeslání do QI.
        /// </summary>
        public IOrder BasketToOrder(NameObjectCollection properties)
        {
            IBasket basket = PortalController.GetService<IBasket>();
            QIOrder order = new QIOrder();
            order.CreateNewId();
            if (properties != null)
                foreach (string key in properties.AllKeys)
                    if (order.propertiesList.Contains(key)) order.SetPropertyWithNoCheck(key, properties[key]);
            order.SetPropertyWithNoCheck("RegistrationDate", DateTime.Now);
            order.SetPropertyWithNoCheck("ProcessStatus", OrderStatuses.JustAdded);
            if (basket == null) return order;

            if (basket.User is IQIObjectBase user)
            {
                order.SetPropertyWithNoCheck("LoginIC", user.IC);
                order.SetPropertyWithNoCheck("LoginU", user.U);
            }
            order.SetPropertyWithNoCheck("TotalPriceExclVAT", basket.TotalPriceExclVAT);
            order.SetPropertyWithNoCheck("TotalPriceInclVAT", basket.TotalPriceInclVAT);
            order.SetPropertyWithNoCheck("VolumeDiscountPct", basket.VolumeDiscountPct);
            order.SetPropertyWithNoCheck("OrderDiscountPct", basket.OrderDiscountPct);

            decimal finalExclVAT, finalInclVAT, finalVAT;
            if (basket is IQIBasket qiBasket)
            {
                qiBasket.GetISFinalPrice(out finalExclVAT, out finalInclVAT, out finalVAT, out _, out _, out _, out _);
            }
            else
            {
                decimal rest = 1 - (basket.VolumeDiscountPct + basket.OrderDiscountPct) / 100;
                finalExclVAT = basket.TotalPriceExclVAT * rest;
                finalInclVAT = basket.TotalPriceInclVAT * rest;
                finalVAT = finalInclVAT - finalExclVAT;
            }
            order.SetPropertyWithNoCheck("FinalPriceExclVAT", finalExclVAT);
            order.SetPropertyWithNoCheck("FinalPriceInclVAT", finalInclVAT);
            order.SetPropertyWithNoCheck("FinalVAT", finalVAT);

            foreach (IBasketItem basketItem in basket.Items ?? new IBasketItem[0])
                order.AddItem(createItem(basketItem));
            return order;
        }

        private static QIOrderItem createItem(IBasketItem basketItem)
        {
            QIOrderItem item = new QIOrderItem();
            // Položka si ponechá InternalID položky košíku, takže na ni dál ukazují položky sady (ParentInternalID).
            item.SetEntityProperty("InternalID", basketItem.InternalID ?? Guid.NewGuid());
            QIObjectID goodsID = basketItem.GoodsID as QIObjectID;
            if (goodsID == null && basketItem.HasProperty("GoodsIC"))
                goodsID = new QIObjectID(Convert.ToInt64(basketItem["GoodsIC"]), Convert.ToInt32(basketItem["GoodsU"]));
            if (goodsID != null)
            {
                item.SetEntityProperty("GoodsIC", goodsID.IC);
                item.SetEntityProperty("GoodsU", goodsID.U);
            }
            item.SetEntityProperty("ParentInternalID", basketItem.ParentInternalID);
            if (basketItem is IQIBasketItem qiItem && qiItem.SetItemOrder >= 0)
                item.SetEntityProperty("SetItemOrder", qiItem.SetItemOrder);
            IGoods goods = goodsID != null ? basketItem.Goods : null;
            if (goods != null)
                item.SetEntityProperty("GoodsType", goods.GoodsType);
            if (goods is IQIGoods qiGoods)
            {
                item.SetEntityProperty("MeasurementUnitIC", qiGoods.MeasurementUnitIC);
                item.SetEntityProperty("MeasurementUnitU", qiGoods.MeasurementUnitU);
            }
            if (basketItem.HasProperty("System.PriceType") && basketItem["System.PriceType"] is PriceType priceType)
                item.SetEntityProperty("PriceType", (int)priceType);
            item.SetEntityProperty("Quantity", basketItem.Quantity);
            item.SetEntityProperty("PriceExclVAT", basketItem.PriceExclVAT);
            item.SetEntityProperty("PriceInclVAT", basketItem.PriceInclVAT);
            item.SetEntityProperty("VATPct", basketItem.VATPct);
            item.SetEntityProperty("ItemNote", basketItem.ItemNote);
            item.DistingAttrValues = (basketItem as IQIBasketItem)?.DistingAttrValues;
            return item;
        }

        public void OrderToBasket()
        {
            OrderToBasket(PortalController.GetService<IBasket>());
        }

        /// <summary>
        /// Vloží zboží objednávky zpět do košíku (v množství a cenách objednávky, s poznámkami); položky bez zboží
        /// a položky sad (ty přidá jejich sada) se přeskočí.
        /// </summary>
        public void OrderToBasket(IBasket basket)
        {
            if (basket == null) return;
            foreach (IOrderItem item in Items)
            {
                if (item.GoodsID == null || item.ParentInternalID != null) continue;
                basket.AddItem(item.GoodsID, item.Quantity, item.PriceExclVAT, item.PriceInclVAT, item.VATPct, item.ItemNote);
            }
        }

        /// <summary>
        /// Konečné ceny v měně objednávky, DPH po sazbách položek (zaokrouhlené na haléře při roundVAT) a v měně obchodu
        /// přepočtené účetním kurzem objednávky (kurz na AccountingRateCoef jednotek); bez kurzu jsou ceny v měně obchodu 0.
        /// </summary>
        public void GetISFinalPrice(bool roundVAT, out decimal finalPriceExclVAT, out decimal finalPriceInclVAT, out decimal finalVAT, out decimal financialVAT,
            out decimal finalForeignPriceExclVAT, out decimal finalForeignPriceInclVAT, out decimal finalForeignVAT)
        {
            finalPriceExclVAT = FinalPriceExclVAT;
            finalPriceInclVAT = FinalPriceInclVAT;
            finalVAT = roundVAT ? Math.Round(FinalVAT, 2, MidpointRounding.AwayFromZero) : FinalVAT;
            decimal rest = 1 - (VolumeDiscountPct + OrderDiscountPct) / 100;
            financialVAT = Items.Where(i => i.ParentInternalID == null).GroupBy(i => i.VATPct)
                .Sum(g =>
                {
                    decimal vat = g.Sum(i => (i.PriceInclVAT - i.PriceExclVAT) * i.Quantity) * rest;
                    return roundVAT ? Math.Round(vat, 2, MidpointRounding.AwayFromZero) : vat;
                });
            decimal rate = AccountingRate > 0 ? AccountingRate / (AccountingRateCoef > 0 ? AccountingRateCoef : 1) : 0;
            finalForeignPriceExclVAT = finalPriceExclVAT * rate;
            finalForeignPriceInclVAT = finalPriceInclVAT * rate;
            finalForeignVAT = finalVAT * rate;
        }

        /// <summary>
        /// Hodnota položky vlastních dat objednávky (CustomData, jak ji zapsal košík).
        /// </summary>
        public string GetCustomDataItem(string name)
        {
            if (string.IsNullOrEmpty(CustomData)) return null;
            XElement item = XElement.Parse(CustomData).Elements("Item").FirstOrDefault(e => (string)e.Attribute("name") == name);
            return item?.Value;
        }

        /// <summary>
        /// Kopie objednávky s novým InternalID a kopiemi položek (položky sad ukazují na kopie svých sad).
        /// </summary>
        public IQIOrder CopyOrder()
        {
            QIOrder copy = (QIOrder)Clone();
            copy.CreateNewId();
            var ids = new Dictionary<object, object>();
            var items = Items.Select(i => (QIOrderItem)((QIOrderItem)i).Clone()).ToList();
            foreach (QIOrderItem item in items)
            {
                object newId = Guid.NewGuid();
                ids[item.InternalID] = newId;
                item.SetEntityProperty("InternalID", newId);
            }
            copy._items = new List<IOrderItem>();
            foreach (QIOrderItem item in items)
            {
                if (item.ParentInternalID != null && ids.ContainsKey(item.ParentInternalID))
                    item.SetEntityProperty("ParentInternalID", ids[item.ParentInternalID]);
                copy.AddItem(item);
            }
            return copy;
        }

        public override bool Equals(IEntity entity)
        {
            return entity is IQIOrder && InternalIDEquals(entity);
        }

        public override object Clone()
        {
            QIOrder order = new QIOrder();
            CloneTo(order);
            order._items = _items;
            return order;
        }
    }
}
