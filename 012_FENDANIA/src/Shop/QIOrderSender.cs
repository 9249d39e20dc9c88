/*
 * Selects shop orders that still need sending to an external system, sends each as an XML document
 * through a web-service proxy created by reflection, and writes the reply or the error back onto
 * the order. SendOrders runs one pass: it queries candidate order IDs, re-reads each order, skips
 * orders whose user registration is still pending, and calls sendOrder, counting repeated failures
 * in memory. sendOrder first re-checks open online payments through CheckOnlineStatus, which may
 * cancel the order and return it to the basket. It then marks the order as in processing, builds
 * the XML, and raises a before-sync event that can cancel the send. After the remote call it
 * stores the returned numbers, or an error status: 2 on success, 3 to 6 for the error kinds, 99
 * for cancelled. File logging through Log happens only when a configuration value or a marker file
 * turns it on.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Threading;
using FENDANIA.Portal;
using FENDANIA.Portal.Common;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Events;
using FENDANIA.Portal.Payments;
using FENDANIA.Portal.Security;
using TELVINIA.Utils.Logging;
using TELVINIA.Web;
using TELVINIA.Utils.Data;
using System.Reflection;
using System.Collections.Specialized;
using TELVINIA.Utils;
using TELVINIA.Utils.Reflection;
using TELVINIA.Utils.Events;
using System.Globalization;
using TELVINIA.Utils.Xml;
using System.Linq;
using System.Web.Services.Protocols;
using System.IO;
using TELVINIA.Utils.Security;
using Newtonsoft.Json;


namespace FENDANIA.Shop
{
  /// <summary>
  /// Instance gives one shared sender, but the public constructor allows more. Each instance keeps
  /// its own failure counts, while the terminate flag is static and shared by all of them.
  /// </summary>
  public class QIOrderSender : SyncBase
  {
    /// <summary>
    /// Keyed by the order's InternalID as a string, with the number of consecutive failed sends as
    /// the value. An entry is removed on a successful send or when the count reaches 5. Counts live
    /// only in memory and start from zero again when the process restarts.
    /// </summary>
    private IDictionary<string, int> _OrdersWithError = new Dictionary<string, int>();
    public static QIOrderSender Instance { get; } = new QIOrderSender();
    public QIOrderSender() { }

    // EH van QIOrderSender
    private readonly Guid _objectUID = new Guid("{9FF40980-C33C-4a22-90CD-DC3301F2CE9B}");

    /// <summary>
    /// ze synchronizacni vlakno objednavek/faktur
    /// </summary>
    public void SendOrders()
    {
      // Global switch: when this configuration value reads as true, the pass ends before touching
      // any order.
      if (Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("DisableSynchronizations"))) return;

      // No pass starts while the portal is about to update or is updating; the loop repeats this
      // check before each order.
      if (QIPortalController.Instance.Status == PortalStatus.ProposedToUpdate || QIPortalController.Instance.Status == PortalStatus.Updating)
        return;

      // Error-state orders, as the base class condition selects them, limited to those not yet
      // tried MaxSyncRetryCount times.
      Condition condError = GetStatusCondition(false, true).And(GetSyncRetryCountCondition());
      Condition condPaymentStatus = new SqlEntityCondition("PaymentStatus", null, ComparsionOperator.IsNull); // nema jeste nastaven platebni stav
      condPaymentStatus = condPaymentStatus.Or("PaymentStatus", 3, ComparsionOperator.Equal); // uhrazena
      condPaymentStatus = condPaymentStatus.Or("PaymentStatus", 2, ComparsionOperator.Equal); // zrusena
      condPaymentStatus = condPaymentStatus.Or("PaymentStatus", 0, ComparsionOperator.Equal); // pending
      // Orders with a payment number are picked up whatever their ProcessStatus while the payment
      // status is empty, pending, paid or cancelled. This lets sendOrder re-check the payment and
      // then send or stop them.
      Condition condCancelled = new SqlEntityCondition("PaymentNumber", null, ComparsionOperator.IsNotNull).And(condPaymentStatus); // jako hlavni podminka
      Condition condWaiting = new SqlEntityCondition("ProcessStatus", 2, ComparsionOperator.Equal).And("SyncLastCallDate", null, ComparsionOperator.IsNull);
      // Any order with ProcessStatus up to 2 matches; the OR'd groups add orders in other
      // statuses, and an order matching any group is read.
      Condition cond = new SqlEntityCondition("ProcessStatus", 2, ComparsionOperator.LessThanOrEqual);
      cond = cond.Or(condWaiting).Or(condCancelled).Or(condError);

      try
      {
        // Only InternalID is loaded, ordered by RegistrationDate so older orders are handled
        // first; each order is read in full later in the loop.
        SelectQueryArgs args = new EntitySelectQueryArgs();
        args.AddColumn("InternalID");
        args.AddOrderBy("RegistrationDate");
        args.Where = cond;
        IOrder[] orderList = null;
        orderList = EntityHelper.GetEntities<IOrder>(args);
        // An empty or null result ends the pass with nothing logged.
        if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(orderList))
        {
          Log((IQIOrder)null, $"Orders read: {orderList.Length}");
          for (int i = 0; i < orderList.Length; i++)
          {
            // Re-evaluated before every order, so shutdown or a pending update stops the loop
            // between orders and never in the middle of one. The flag is static, so sleep() sees
            // the same value.
            _terminateThread = (PortalController.ThreadAbortRequested(true) || QIPortalController.Instance.Status == PortalStatus.ProposedToUpdate || QIPortalController.Instance.Status == PortalStatus.Updating) || QIPortalController.Instance.IsShuttingDown; // ukonceni vlakna v pripade ukonceni aplikace nebo provadeni upgrade
            if (_terminateThread) { break; }

            // The partial entity from the query only supplies InternalID for the fresh read below.
            IQIOrder orderLoaded = orderList[i] as IQIOrder;
            IQIOrder order = EntityHelper.GetEntity<IOrder>("InternalID", orderLoaded.InternalID) as IQIOrder; // znovu nahrat, aby se mi nestalo, ze mezitim byla objednavka sesynchrovana

            // Orders with no user number (LoginU 0 or negative) are left unchanged and not sent.
            if (order == null || order.LoginU < 1) { continue; }

            Condition condAcc = PortalUtils.AddICUCondition(order.LoginIC, order.LoginU);
            IQIUser user = EntityHelper.GetEntity<IUser>(condAcc) as IQIUser;
            // A missing user does not skip the order: sendOrder looks the user up again and, if it
            // finds none, sets ProcessStatus 6.
            if (user != null)
            {
              if (!user.IsAnonymous)
              {
                object o = user["ProcessStatus"];
                // The registration test applies only when the user's ProcessStatus holds a boxed
                // int; a null or other type lets the order through.
                if (o != null && o is int)
                {
                  int stav = (int)o;
                  if (!user.IsPropertyEmpty("XMLRegistrationData") || user.U == 0)
                  {
                    // 0 - zapsany, 1 - odeslany, 2 - zpracovany, < 0 - chyba, 9999 - je jen XML - tzn nepouzity
                    // pokud neni odeslana registrace, tak neodesilam ani objednavku
                    // 20150209 - test na ICU = 0 - PortalController.Settings.OrganizationUnitType == 2 - tzn. eshop(u), kazdy uzivatel je pod IC = 0
                    continue;
                  }
                }
              }
            }

            try
            {
              // Exceptions that reach this catch are the ones sendOrder does not catch itself,
              // such as from the payment check or the status update made before its inner try
              // block.
              sendOrder(order);

              // odstranit z listu chyb
              if (_OrdersWithError.ContainsKey(order.InternalID.ToString()))
                _OrdersWithError.Remove(order.InternalID.ToString());
            }
            catch (Exception exc)
            {
              // Unwraps nested TargetInvocationException layers so the log and the error counter
              // see the real exception.
              for (; exc is TargetInvocationException; exc = exc.InnerException) { }

              Log(order, "Exception (" + exc.GetType().Name + "): " + exc.Message);
              // zahodit data v pripade, ze se to opakuje 5 krat za sebou
              int pom;
              // TryGetValue leaves pom at 0 for an unknown order, so the first failure stores 1.
              // The fifth consecutive failure stores 5 and triggers the block below. A success in
              // between removes the entry, so only unbroken runs count.
              _OrdersWithError.TryGetValue(order.InternalID.ToString(), out pom);
              pom++;
              _OrdersWithError[order.InternalID.ToString()] = pom;
              if (pom == 5)
              {
                // On the fifth failure the exception is logged once, the counter is cleared, and
                // the order is saved with ProcessStatus 3 and the message appended. A later
                // failure starts again at 1.
                PortalController.Logging.LogException(exc, "Portal.Order (threadedSync)", order.InternalID.ToString());
                _OrdersWithError.Remove(order.InternalID.ToString());
                // pokud to nevyresim, musim to nastavit jako error
                order["ProcessStatus"] = 3;
                AppendErrorMessage(order, exc.Message);
                EntityHelper.SaveEntity(order);
              }
            } // end: catch()
          } // end foreach


        } // end: if (!Collections.Tools.IsNullOrEmpty(orderList)) {
      } // end: try
      catch (Exception exc)
      {
        // pokud je to deadlock, nezaznamenavat
        bool logException = true;
        // A deadlock while reading the order list is not logged. The method pauses 200 ms and
        // returns, leaving the orders for a later pass.
        if (SqlHelper.IsDeadLockException(exc))
        {
          logException = false;
          Thread.Sleep(200);
        }
        if (logException)
          PortalController.Logging.LogException(exc, "Portal.Order (threadedSync)");
      } // end: catch

    }// end: SendOrders()

    /// <summary>
    /// Waits up to 100 × 50 ms = 5 seconds, returning early within about 50 ms once
    /// _terminateThread is set.
    /// </summary>
    private void sleep()
    {
      for (int i = 0; i < 100; i++)
      {
        if (_terminateThread) return;
        Thread.Sleep(50);
      }
    }

    /// <summary>
    /// Static, so every instance and thread shares one value; SendOrders sets it before each order.
    /// </summary>
    private static bool _terminateThread = false;

    // Attempts of a failed order before it waits for a resend command, as many as the consecutive failures after which it is marked failed.
    private const int MaxSyncRetryCount = 5;

    /// <summary>
    /// Orders not yet tried MaxSyncRetryCount times (no count yet included).
    /// </summary>
    private static Condition GetSyncRetryCountCondition()
    {
      // A null count means no attempts yet. With the limit at 5, a count of 4 still matches: the
      // fifth attempt raises it to 5, and after that condError no longer selects the order.
      return new SqlEntityCondition("SyncRetryCount", null, ComparsionOperator.IsNull).Or("SyncRetryCount", MaxSyncRetryCount, ComparsionOperator.LessThan);
    }

    private void sendOrder(IQIOrder order)
    {
      // Debug entry with current memory usage, written before any work on the order.
      PortalController.Logging.LogItem(LogItemTypes.Debug, "QIOrderSender.sendOrder", order.InternalID?.ToString(), "Preparing order to send. Memory: " + PortalController.Diagnostics.GetMemoryInfoString(), null);

      // Without a configured service URL the method returns before changing anything on the order.
      string serviceURL = PortalController.Configuration.GetConfigurationValue(null, "UrlWSIS");
      if (string.IsNullOrEmpty(serviceURL))
        return;

      Log(null, string.Format("Sending order: {0}", order.InternalID));

      // The payment check applies only to orders that have both a payment number and an order
      // number.
      if (!order.IsPropertyEmpty("PaymentNumber") && (!order.IsPropertyEmpty("OrderNumber"))) // st 23.10.2020
      {
        // online platba - pokud je pouze incomplete, unknown nebo pending, zjistit stav platby
        PaymentStatus paymentStatus = (PaymentStatus)order.PaymentStatus;
        // An empty PaymentStatus is treated like Incomplete, Unknown or Pending, so the payment is
        // checked before the order is sent.
        if (paymentStatus == PaymentStatus.Incomplete || paymentStatus == PaymentStatus.Unknown || paymentStatus == PaymentStatus.Pending || order.IsPropertyEmpty("PaymentStatus"))
        {

          Log(null, string.Format("Checking online payment status. Current: {0}. PaymentNumber: {1}", paymentStatus, order.PaymentNumber));
          // A false result means no provider check was run, because it was too early, not
          // supported, or the order was just cancelled for its age. The order is then not sent in
          // this pass.
          if (!CheckOnlineStatus(order))
          {
            Log(order, string.Format("Not checked, last check {0} minutes ago", (DateTime.Now - order.PaymentStatusChangeDate).TotalMinutes));
            return;
          }

          // order je zase v puvodnim stavu (nactenem) -> proto nacitam cerstvou instanci
          order = EntityHelper.GetEntity<IOrder>("InternalID", order.InternalID) as IQIOrder;
          // 99 is the cancelled status, the same value CancelOrderAndPutToBasketAgain writes.
          bool cancelled = order.ProcessStatus == 99;
          paymentStatus = (PaymentStatus)order.PaymentStatus;
          Log(order, string.Format("New payment status: {0}", paymentStatus));

          TimeSpan tLastChange = (DateTime.Now - order.PaymentStatusChangeDate);
          // Stamps the change date when it is over 9 minutes old. CheckOnlineStatus re-checks a
          // non-initial status only 10 minutes after that date, so the stamp spaces checks about
          // 10 minutes apart. For example, a date 12 minutes old is reset to now, and the next
          // pass within 10 minutes skips the check and the send.
          if (tLastChange.TotalMinutes > 9)
          {
            order["PaymentStatusChangeDate"] = DateTime.Now;
            EntityHelper.UpdateEntity(order);
          }

          // pokud byla objednavka zrusena, tady ji hned zastavim
          if (cancelled)
            return;
        }
      }
      // The order is marked as in processing and saved before the XML is built, so these values
      // persist even if building or sending fails later.
      order["ProcessStatus"] = 1; // poznacit, ze je to ve zpracovani
      order["SyncLastCallDate"] = DateTime.Now;
      order["SyncEndDate"] = null;
      // SyncStartDate keeps the time of the first attempt; SyncLastCallDate and SyncEndDate are
      // reset on every attempt.
      if (order.IsPropertyEmpty("SyncStartDate"))
        order["SyncStartDate"] = DateTime.Now;
      // Every attempt is counted; failed orders are sent again only below MaxSyncRetryCount (a resend command resets it).
      order["SyncRetryCount"] = (order.IsPropertyEmpty("SyncRetryCount") ? 0 : Convert.ToInt32(order["SyncRetryCount"])) + 1;
      // Saves the retry count computed above: an empty count becomes 1 and a count of 4 becomes 5.
      EntityHelper.UpdateEntity(order);

      Log(null, "Preparing XML");

      try
      {
        // The user is read again by the order's IC and U pair; its organization numbers go into
        // the XML.
        IQIUser user = PortalController.Entity.GetEntityByICU<IUser>(order.LoginIC, order.LoginU) as IQIUser;
        if (user == null)
        {
          string msg = string.Format("User account does not exist. IC,U = {0},{1}", order.LoginIC, order.LoginU);
          order["ProcessStatus"] = 6;
          AppendErrorMessage(order, msg);
          EntityHelper.SaveEntity(order);
          PortalController.Logging.LogItem(LogItemTypes.ProcessError, "QIOrderSender.sendOrder", order.InternalID.ToString(), msg);
          return;
        }

        XmlDocument doc = new XmlDocument();
        // The document root is NewOrder, tagged with the portal's ExtAppID; a single Order element
        // holds the order fields as attributes.
        doc.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><NewOrder />");
        doc.DocumentElement.SetAttribute("ExtAppID", PortalController.Settings.ExtAppID);
        XmlElement element = doc.DocumentElement.AppendChild(doc.CreateElement("Order")) as XmlElement;
        element.SetAttribute("InternalID", order.InternalID.ToString());
        element.SetAttribute("LoginIC", order.LoginIC.ToString());
        element.SetAttribute("LoginU", order.LoginU.ToString());
        // Quoted separators in the format string keep the date text the same in every culture.
        element.SetAttribute("RegistrationDate", order.RegistrationDate.ToString("yyyy'-'MM'-'dd HH':'mm':'ss.fff"));
        setAttributeIfNotEmpty(element, "ShopOrderNumber", order.ShopOrderNumber);
        // A negative OrderStatus is sent as OrderCancelled="1"; otherwise the attribute is left
        // out.
        if (order.OrderStatus < 0)
          element.SetAttribute("OrderCancelled", "1");
        // DeliveryDate is written as a date only, and only when the property is neither null nor
        // DBNull.
        if (order["DeliveryDate"] != null && order["DeliveryDate"] != DBNull.Value)
          element.SetAttribute("DeliveryDate", order.DeliveryDate.ToString("yyyy'-'MM'-'dd"));
        element.SetAttribute("Note", TELVINIA.Utils.Xml.Utils.StripNonValidXMLCharacters(order.Note));
        element.SetAttribute("CustomerOrderNumber", order.CustomerOrderNumber);
        element.SetAttribute("Currency", order.Currency);
        // An empty accounting rate or coefficient is sent as "1".
        element.SetAttribute("AccountingRate", order.IsPropertyEmpty("AccountingRate") ? "1" : order.AccountingRate.ToString(NumberFormatInfo.InvariantInfo));
        element.SetAttribute("AccountingRateCoef", order.IsPropertyEmpty("AccountingRateCoef") ? "1" : order.AccountingRateCoef.ToString());

        // Prices use the invariant culture so the decimal separator is always a point; the final
        // prices and VAT are read through GetEntityProperty as decimals.
        element.SetAttribute("TotalPriceExclVAT", order.TotalPriceExclVAT.ToString(System.Globalization.CultureInfo.InvariantCulture));
        element.SetAttribute("TotalPriceInclVAT", order.TotalPriceInclVAT.ToString(System.Globalization.CultureInfo.InvariantCulture));
        element.SetAttribute("FinalPriceExclVAT", EntityHelper.GetEntityProperty<decimal>(order, "FinalPriceExclVAT").ToString(System.Globalization.CultureInfo.InvariantCulture));
        element.SetAttribute("FinalPriceInclVAT", EntityHelper.GetEntityProperty<decimal>(order, "FinalPriceInclVAT").ToString(System.Globalization.CultureInfo.InvariantCulture));

        element.SetAttribute("FinalVAT", EntityHelper.GetEntityProperty<decimal>(order, "FinalVAT").ToString(System.Globalization.CultureInfo.InvariantCulture));

        if (!order.IsPropertyEmpty("PricesStated"))
        {
          element.SetAttribute("PricesStated", order.PricesStated.ToString());
        }

        if (!order.IsPropertyEmpty("VolumeDiscountPct")) element.SetAttribute("VolumeDiscountPct", order.VolumeDiscountPct.ToString(NumberFormatInfo.InvariantInfo));
        if (!order.IsPropertyEmpty("OrderDiscountPct")) element.SetAttribute("OrderDiscountPct", order.OrderDiscountPct.ToString(NumberFormatInfo.InvariantInfo));

        // Organization IC and U are sent only when nonzero.
        if (user.OrganizationIC != 0)
          element.SetAttribute("OrganizationIC", user.OrganizationIC.ToString());
        if (user.OrganizationU != 0)
          element.SetAttribute("OrganizationU", user.OrganizationU.ToString());

        // nesynchronizuju adresu, pokud je to tichy login!
        if (!order.IsPropertyEmpty("CustomerName"))
        {
          // An empty-string CustomerName is replaced by first name, last name and organization
          // name joined with spaces. For example, first "A", last "B" and an empty organization
          // give "A B " with a trailing space.
          element.SetAttribute("CustomerName", String.IsNullOrEmpty(order.CustomerName) ? order.CustomerFirstName + " " + order.CustomerLastName + " " + order.CustomerOrganizationName : order.CustomerName);
          element.SetAttribute("CustomerVATNumber", order.CustomerVATNumber);
          element.SetAttribute("CustomerRegNumber", order.CustomerRegNumber);
          element.SetAttribute("CustomerStreet", order.CustomerStreet);
          element.SetAttribute("CustomerCity", order.CustomerCity);
          element.SetAttribute("CustomerZIPCode", order.CustomerZIPCode);
          element.SetAttribute("CustomerCountry", order.CustomerCountry);
        }

        // The string overload drops null, empty and whitespace-only values, so these attributes
        // may be absent from the XML.
        setAttributeIfNotEmpty(element, "CustomerPhone", order.CustomerPhone);
        setAttributeIfNotEmpty(element, "CustomerEmail", order.CustomerEmail);
        setAttributeIfNotEmpty(element, "RecipientName", order.RecipientName);
        setAttributeIfNotEmpty(element, "RecipientStreet", order.RecipientStreet);
        setAttributeIfNotEmpty(element, "RecipientCity", order.RecipientCity);
        setAttributeIfNotEmpty(element, "RecipientZIPCode", order.RecipientZIPCode);
        setAttributeIfNotEmpty(element, "RecipientCountry", order.RecipientCountry);

        element.SetAttribute("ShipmentMethodIC", order.ShipmentMethodIC.ToString(System.Globalization.CultureInfo.InvariantCulture));
        element.SetAttribute("ShipmentMethodU", order.ShipmentMethodU.ToString(System.Globalization.CultureInfo.InvariantCulture));
        element.SetAttribute("PaymentMethodIC", order.PaymentMethodIC.ToString(System.Globalization.CultureInfo.InvariantCulture));
        element.SetAttribute("PaymentMethodU", order.PaymentMethodU.ToString(System.Globalization.CultureInfo.InvariantCulture));

        // The transport location pair is sent only when its IC is nonzero; U is not checked on its
        // own.
        if (order.TransportLocationIC != 0)
        {
          element.SetAttribute("TransportLocationIC", order.TransportLocationIC.ToString(System.Globalization.CultureInfo.InvariantCulture));
          element.SetAttribute("TransportLocationU", order.TransportLocationU.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        setAttributeIfNotEmpty(element, "LocationName", order.LocationName);
        setAttributeIfNotEmpty(element, "LocationCode", order.LocationCode);

        // Free text travels in CDATA child elements. ExtendedNote has invalid XML characters
        // stripped; CustomData is written as stored.
        if (!string.IsNullOrEmpty(order.ExtendedNote))
        {
          XmlElement extendElem = doc.CreateElement("ExtendedNote");
          extendElem.AppendChild(doc.CreateCDataSection(TELVINIA.Utils.Xml.Utils.StripNonValidXMLCharacters(order.ExtendedNote)));
          element.AppendChild(extendElem);
        }
        if (!string.IsNullOrEmpty(order.CustomData))
        {
          XmlElement extendElem = doc.CreateElement("CustomData");
          extendElem.AppendChild(doc.CreateCDataSection(order.CustomData));
          element.AppendChild(extendElem);
        }

        // Each entry of the dictionary becomes a child element of UserValues, named after the key,
        // with the value's ToString text in CDATA.
        if (order["System.UserOrderValues"] != null)
        {
          IDictionary<string, object> dict = order["System.UserOrderValues"] as IDictionary<string, object>;
          if (dict != null && dict.Count > 0)
          {
            XmlElement userValues = doc.CreateElement("UserValues");
            element.AppendChild(userValues);
            foreach (KeyValuePair<string, object> pair in dict)
            {
              string key = pair.Key;
              object value = pair.Value;
              XmlElement userValueElement = doc.CreateElement(key);
              userValueElement.AppendChild(doc.CreateCDataSection(value.ToString()));
              userValues.AppendChild(userValueElement);
            }
          }
        }

        if (!order.IsPropertyEmpty("PaymentNumber"))
        {
          XmlElement paymentElement = doc.CreateElement("Payment");
          paymentElement.SetAttribute("PaymentNumber", order.PaymentNumber);
          // The status is sent as an absolute value: -3 becomes "3", -1 is mapped to "2" by the
          // next line, and an empty status becomes "0".
          string paymentStatus = order.IsPropertyEmpty("PaymentStatus") ? "0" : System.Math.Abs(order.PaymentStatus).ToString();
          if (order.PaymentStatus == -1)
            paymentStatus = "2"; //? server nezna cancelled (=-1)
          paymentElement.SetAttribute("PaymentStatus", paymentStatus);
          setAttributeIfNotEmpty(paymentElement, order, "PaymentExternalStatus");
          setAttributeIfNotEmpty(paymentElement, order, "PaymentStatusChangeDate");
          // If PaymentLog parses as XML, only the last child of its root element is copied, deep,
          // into PaymentLog. If it does not parse, the whole text is stored as element text
          // instead.
          if (!string.IsNullOrEmpty(order.PaymentLog))
          {
            XmlElement logElement = doc.CreateElement("PaymentLog");
            XmlDocument logDoc = new XmlDocument();
            try
            {
              logDoc.LoadXml(order.PaymentLog);
              logElement.AppendChild(doc.ImportNode(logDoc.DocumentElement.LastChild, true));
            }
            catch (XmlException)
            {
              logElement.InnerText = order.PaymentLog;
            }
            paymentElement.AppendChild(logElement);
          }
          setAttributeIfNotEmpty(paymentElement, order, "PaymentStatusChangeDate");
          setAttributeIfNotEmpty(paymentElement, order, "PaymentInstrument");

          // Stored EET data is deserialized and its three codes are sent as attributes of an EET
          // element inside Payment.
          if (!string.IsNullOrEmpty(order.EETInfo))
          {
            EETInfo eetInfo = EETInfo.Deserialize(order.EETInfo);
            XmlElement eetElemnet = doc.CreateElement("EET");
            eetElemnet.SetAttribute("FIK", eetInfo.Fik);
            eetElemnet.SetAttribute("BKP", eetInfo.Bkp);
            eetElemnet.SetAttribute("PKP", eetInfo.Pkp);
            paymentElement.AppendChild(eetElemnet);
          }

          element.AppendChild(paymentElement);
        }

        //orderItems
        IOrderItem[] items = order.Items;
        // Items not already loaded on the order are read by the order's InternalID.
        if (items == null)
        {
          items = ShopController.Order.GetOrderItemsList(order.InternalID);
        }
        if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(items))
        {
          // Two passes write items without a ParentInternalID first, then items that have one. For
          // example, items P, C (child of P) and Q are written as P, Q, C.
          for (int n = 0; n < 2; n++)  // zaradit parent polozky a otevreti sady ve spravnem poradi (najdrive prazdne ParentInternalId)
          {
            List<IOrderItem> normalItems = n == 0 ?
            items.Where(x => x.ParentInternalID is null).ToList() : items.Where(x => !(x.ParentInternalID is null)).ToList();

            for (int i = 0; i < normalItems.Count; i++)
            {
              IQIOrderItem item = normalItems[i] as IQIOrderItem;
              XmlElement itemNode = element.AppendChild(doc.CreateElement("OrderItem")) as XmlElement;
              itemNode.SetAttribute("InternalID", item.InternalID.ToString());
              if (!(item.ParentInternalID is null))
                itemNode.SetAttribute("ParentInternalID", item.ParentInternalID.ToString());
              itemNode.SetAttribute("SetItemOrder", item.SetItemOrder.ToString());
              itemNode.SetAttribute("GoodsIC", item.GoodsIC.ToString());
              itemNode.SetAttribute("GoodsU", item.GoodsU.ToString());
              itemNode.SetAttribute("GoodsType", item.GoodsType.ToString());
              // Quantities, price type, prices and VAT use the invariant format; IC, U and type
              // values use the default ToString.
              itemNode.SetAttribute("Quantity", item.Quantity.ToString(NumberFormatInfo.InvariantInfo));
              itemNode.SetAttribute("MeasurementUnitIC", item.MeasurementUnitIC.ToString());
              itemNode.SetAttribute("MeasurementUnitU", item.MeasurementUnitU.ToString());
              itemNode.SetAttribute("PriceType", item.PriceType.ToString(NumberFormatInfo.InvariantInfo));
              itemNode.SetAttribute("PriceExclVAT", item.PriceExclVAT.ToString(NumberFormatInfo.InvariantInfo));
              itemNode.SetAttribute("PriceInclVAT", item.PriceInclVAT.ToString(NumberFormatInfo.InvariantInfo));
              itemNode.SetAttribute("VATPct", item.VATPct.ToString(NumberFormatInfo.InvariantInfo));
              if (!string.IsNullOrEmpty(item.ItemNote))
              {
                XmlElement noteElement = doc.CreateElement("ItemNote");
                noteElement.AppendChild(doc.CreateCDataSection(item.ItemNote));
                itemNode.AppendChild(noteElement);
              }
              // Each distinguishing attribute value of the item becomes a DistingAttr child
              // carrying both the attribute's and the value's IC and U.
              if (item.DistingAttrValues != null && item.DistingAttrValues.Count > 0)
              {
                for (int j = 0; j < item.DistingAttrValues.Count; j++)
                {
                  IQIGoodsDistingAttrValue attrValue = item.DistingAttrValues[j];
                  XmlElement distAttrElem = doc.CreateElement("DistingAttr");
                  distAttrElem.SetAttribute("AttributeIC", attrValue.AttributeIC.ToString());
                  distAttrElem.SetAttribute("AttributeU", attrValue.AttributeU.ToString());
                  distAttrElem.SetAttribute("ValueIC", attrValue.IC.ToString());
                  distAttrElem.SetAttribute("ValueU", attrValue.U.ToString());
                  distAttrElem.SetAttribute("Value", attrValue.Value);
                  itemNode.AppendChild(distAttrElem);
                }
              }

            }
          }
        }

        //Zavolat udalost pro provedeni akci pred odeslanim dokladu do systemu
        BeforeOrderSyncEvent evt = new BeforeOrderSyncEvent(null, PortalController.GetTicket(), (IOrder)order, doc);
        // Handlers receive the finished XML document before it is sent.
        PortalController.Events.Invoke<IBeforeOrderSyncEvent>(evt);
        // A cancelled event leaves the order at ProcessStatus 1 with its retry count raised, so
        // the status condition selects it again in the next pass.
        if (evt.Cancel)
          return;

        // REMOTE CALL INIT

        NameValueCollection configDetails = PortalController.Configuration.GetConfigurationManager().GetConfiguration(_objectUID) as NameValueCollection;
        // The proxy type name and the remote method name both come from this object's
        // configuration section.
        string proxy = configDetails["FENDANIA.Proxy"];
        string method = configDetails["FENDANIA.Method"];

        // The proxy type is resolved by name and built with its parameterless constructor. It must
        // expose Url and Timeout properties, which are set next through reflection.
        Type renoteType = TypeResolver.CommonTypeResolver.GetType(proxy);
        object renoteObj = Activator.CreateInstance(renoteType);

        // pouzite Reflection API
        PropertyInfo rp = renoteType.GetProperty("Url");
        rp.SetValue(renoteObj, serviceURL, null);
        rp = renoteType.GetProperty("Timeout");
        // 300000 ms is 5 minutes.
        rp.SetValue(renoteObj, 300000, null); // 5 minut

        // The invoked method is the configured name with the suffix "_ex".
        MethodInfo rm = renoteType.GetMethod(method + "_ex");

        // ziskani externiho hesla
        string password;
        // The stored password is first decrypted with AES. If that throws FormatException, the
        // older decoder is tried on the same value.
        try
        {
          AesQI aesCrypt = new AesQI();
          password = aesCrypt.Decrypt(PortalController.Configuration.GetConfigurationValue(null, "PasswordIS"));
        }
        catch (FormatException)
        {
          RC6_QI internalCrypt = new RC6_QI(RC6_QI.RC6Key, true);
          password = internalCrypt.DecodeQIText(PortalController.Configuration.GetConfigurationValue(null, "PasswordIS"));
        }

        string retDoc = "";
        string extAppVersion = PortalController.Settings.PortalVersion;

        // Argument order is login, password, application ID, portal version, order XML, reply. The
        // reply is read back from partArgs[5] afterwards, so the remote method must deliver it
        // through that sixth argument.
        object[] partArgs = new object[] { PortalController.Configuration.GetConfigurationValue(null, "LoginIS"), password, PortalController.Settings.ExtAppID, extAppVersion, doc.OuterXml, retDoc };

        // The lambda overload builds the XML string only when file logging is on.
        Log(order, () => "Order XML: " + doc.OuterXml);
        try
        {
          FastInvoker.InvokeMethod(rm, renoteObj, partArgs);
        }
        catch (TargetInvocationException tiExc)
        {
          // Rethrowing the inner exception lets a SoapException from the remote call reach its own
          // catch below instead of the general one.
          throw tiExc.InnerException;
        }
        Log(order, "Order sent successfully");

        retDoc = partArgs[5] as string;
        XmlDocument retXml = new XmlDocument();
        retXml.LoadXml(retDoc);
        XmlElement retElem = retXml.DocumentElement["Order"];
        // The reply's Order element carries the number pair the remote system assigned; an empty
        // IC means the order was refused.
        string IC = retElem.GetAttribute("IC");
        string U = retElem.GetAttribute("U");
        if (IC == "") // nastala chyba
        {
          // During a portal update the order is reset to ProcessStatus 0, with no error and no
          // SyncLastCallDate, so it is sent again later. Outside an update, an Error element gives
          // ProcessStatus 4 with its text appended.
          if (PortalController.IsUpdating)
          {
            order["ProcessStatus"] = 0;
            order["ErrorMessage"] = "";
            order["SyncLastCallDate"] = null;
          }
          else
          {
            if (retElem["Error"] != null)
            {
              string errMsg = retElem["Error"].InnerText;
              PortalController.Logging.LogItem(LogItemTypes.Error, "QIOrderSender.sendOrder", order.InternalID.ToString(), errMsg);
              order["ProcessStatus"] = 4;
              AppendErrorMessage(order, errMsg);
            }
          }
          EntityHelper.SaveEntity(order);
          return;
        }
        // On success the remote order number, statuses and IC/U pair are stored, and the order is
        // saved with ProcessStatus 2 and SyncEndDate.
        order["OrderNumber"] = retElem.GetAttribute("OrderNumber");
        order["OrderStatus"] = retElem.GetAttribute("OrderStatus");
        order["CoverStatus"] = retElem.GetAttribute("CoverStatus");
        order["IC"] = IC;
        order["U"] = U;
        order["ConfirmationDate"] = DateTime.Now;
        order["ProcessStatus"] = 2;
        order["SyncEndDate"] = DateTime.Now;
        EntityHelper.SaveEntity(order);

        // Handlers are notified only after the synchronized order has been saved.
        PortalController.Events.Invoke<IOrderSynchronizedEvent>(new OrderSynchronizedEvent(null, null, order));
        if (PortalController.Logging.LogLevel == LogLevel.Detail)
          PortalController.Logging.LogItem(LogItemTypes.Information, "QIOrderSender.sendOrder", order.InternalID.ToString(), "Successfuly sent.");
      }
      catch (SoapException soapExc)
      {
        Log(order, "SoapException: " + soapExc.Message);
        // During a portal update a SOAP fault resets the order for another try, as above.
        // Otherwise the order gets ProcessStatus 5, and the admin is mailed when both an SMTP
        // server and an admin email are configured.
        if (PortalController.IsUpdating)
        {
          order["ProcessStatus"] = 0;
          order["ErrorMessage"] = "";
          order["SyncLastCallDate"] = null;
        }
        else
        {
          PortalController.Logging.LogException(soapExc, "OrderList", order.InternalID.ToString());
          order["ProcessStatus"] = 5;
          AppendErrorMessage(order, soapExc.Message);

          string smtpServer = PortalController.Configuration.GetConfigurationValue(null, "SMTPServer") as string;
          string EMail = PortalController.Configuration.GetConfigurationValue(null, "AdminEmail") as string;
          if (!string.IsNullOrEmpty(smtpServer) && !string.IsNullOrEmpty(EMail))
          {
            PortalController.Mail.Controller.SendMail(EMail, EMail, "OrderCompleted", string.Format("Error sending order {0}: {1}", order.InternalID, soapExc.Message));
          }
        }
        EntityHelper.SaveEntity(order);
      }
      catch (Exception exc)
      {
        // Any other failure sets ProcessStatus 3. The error text holds a short note for a thread
        // abort, or the exception type, message and stack trace for anything else.
        for (; exc is TargetInvocationException; exc = exc.InnerException) { }

        Log(order, "Exception (" + exc.GetType().Name + "): " + exc.Message);

        PortalController.Logging.LogException(exc, "OrderList", order.InternalID.ToString());
        order["ProcessStatus"] = 3;
        if (exc is ThreadAbortException)
        {
          AppendErrorMessage(order, "----------------------------\nThread (Application) aborted.");
        }
        else
        {
          AppendErrorMessage(order, String.Format("----------------------------\n{0}: {1}\n------\n{2}\n", exc.GetType().ToString(), exc.Message, exc.StackTrace));
        }
        // A failure while saving is only logged, so this catch never throws and SendOrders does
        // not count the attempt as a failure.
        try
        {
          EntityHelper.SaveEntity(order);
        }
        catch (Exception exc1)
        {
          PortalController.Logging.LogException(exc1, "OrderCompleted - Error saving Order Entity", order.InternalID.ToString());
        }
      }
    }//end: sendOrder()

    /// <summary>
    /// Only sets the ErrorMessage property; the caller must save the order. Messages longer than
    /// maxLen are cut from the start. For example, with maxLen 10, old text of 8 and new text of 5,
    /// the total is 13, so the first 3 old characters are dropped and 5 + 5 = 10 remain.
    /// </summary>
    private void AppendErrorMessage(IQIOrder order, string errorMessage, int maxLen = 1000000)
    {

      // Null or empty messages leave ErrorMessage unchanged.
      if (string.IsNullOrEmpty(errorMessage))
        return;
      string sErrMsg;
      try
      {
        if (order.IsPropertyEmpty("ErrorMessage"))
        {
          sErrMsg = errorMessage.Length > maxLen ? errorMessage.Substring(0, maxLen) : errorMessage;
        }
        else
        {
          string orgEM = order.ErrorMessage;
          int len = orgEM.Length + errorMessage.Length;
          if (len > maxLen)
          {
            if (orgEM.Length > len - maxLen)
            {
              sErrMsg = orgEM.Substring(len - maxLen) + errorMessage;
            }
            else
            {
              sErrMsg = errorMessage.Substring(0, len - maxLen);
            }
          }
          else
            sErrMsg = order.ErrorMessage + errorMessage;
        }
      }
      catch (Exception exc)
      {
        // If trimming throws, the failure is logged and plain concatenation is used.
        PortalController.Logging.LogException(exc, "QIOrderSender.AppendErrorMessage");
        sErrMsg = order.ErrorMessage + errorMessage;
      }
      order["ErrorMessage"] = sErrMsg;
    }

    private void Log(IQIOrder order, Func<string> callback)
    {
      // Logging is on when OrderSenderLog reads as true or ~/OrderSenderLog.txt exists. Outside a
      // hosted app MapPath returns null, "" is tested instead, and only the configuration value
      // counts.
      if (Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("OrderSenderLog")) || File.Exists(System.Web.Hosting.HostingEnvironment.MapPath("~/OrderSenderLog.txt") ?? ""))
      {
        Log(order, callback.Invoke());
      }
    }

    private void Log(IQIOrder order, string logItem)
    {
      if (Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("OrderSenderLog")) || File.Exists(System.Web.Hosting.HostingEnvironment.MapPath("~/OrderSenderLog.txt") ?? ""))
      {
        try
        {
          string logDir = System.Web.Hosting.HostingEnvironment.MapPath(@"~/logs");
          if (!Directory.Exists(logDir))
          {
            Directory.CreateDirectory(logDir);
          }
          // Writes one file per day under ~/logs, with each line prefixed by a timestamp to the
          // second.
          File.AppendAllText(String.Format(@"{0}/OrderSender_{1:yyyy-MM-dd}.log", logDir, DateTime.Now.Date), String.Format("{0:yyyy-MM-dd HH:mm:ss} - {1}\n", DateTime.Now, logItem));
        }
        catch
        {
          // pokud nastane jakakoliv chyba, proste ji nechat zaniknout, aby nedochazelo k preruseni
        }
      }
    }

    private bool CheckOnlineStatus(IQIOrder order)
    {
      PaymentStatus paymentStatus = (PaymentStatus)order.PaymentStatus;
      // A completed payment on an order already at ProcessStatus 2 that was never sent counts as
      // checked without calling the provider.
      if (paymentStatus == PaymentStatus.Completed &&
        order.ProcessStatus == 2 && order.IsPropertyEmpty("SyncLastCallDate"))
        return true;

      bool ret = false;
      IOnlinePaymentProvider provider = ShopController.PaymentShipment.OnlinePaymentController?.GetProvider(order);
      bool onlinePayment = provider?.SupportsStatusCheck == true;
      TimeSpan t;
      // Elapsed time runs from the last payment status change, or from registration when no change
      // date has been set.
      if (order.PaymentStatusChangeDate == DateTime.MinValue)
      {
        t = DateTime.Now - order.RegistrationDate;
      }
      else
      {
        t = DateTime.Now - order.PaymentStatusChangeDate;
      }

      // A change date in the future gives a non-positive time, and the method returns false
      // without doing anything.
      if (t.Ticks > 0)
      {
        if (onlinePayment && !string.IsNullOrEmpty(order.PaymentTransactionID))
        {
          // v pripade, ze je v pocatecnim stavu nebo je uz 10 minut v tomto stavu, znovu zjistit info o objednavce
          bool pending = (int)paymentStatus == 0 || t.TotalMinutes >= 10;
          if (pending)
          {
            PortalController.Logging.LogItem(LogItemTypes.Debug, "QIOrderSender.CheckOnlineStatus", order.InternalID.ToString(), $"Checking payment status, change date: {order.PaymentStatusChangeDate:yyyy-MM-dd HH:mm:ss}, status: {order.PaymentStatus}, external status: {order.PaymentExternalStatus}");
            Log(order, $"Checking payment status, change date: {order.PaymentStatusChangeDate:yyyy-MM-dd HH:mm:ss}, status: {order.PaymentStatus}, external status: {order.PaymentExternalStatus}");
            provider.CheckPaymentStatus(order);
            ret = true;
          }
        }
        else // jednoducha objednavka - po 3 dnech od registrace zrusit
        {

          // Without a status-checking provider or a transaction ID, age is measured from
          // registration. At 3 days or more the order is cancelled and returned to the basket, and
          // the result is still false.
          t = DateTime.Now - order.RegistrationDate;
          if (t.TotalDays >= 3)
          {
            // timeout, zrusit objednavku a presunout ji nazpet do kosiku
            CancelOrderAndPutToBasketAgain(order);
          }
        }
      }

      return ret;
    }

    private void CancelOrderAndPutToBasketAgain(IQIOrder order)
    {
      Log(order, "Cancelling and putting back to basket");

      PortalController.Logging.LogItem(LogItemTypes.Debug, "QIOrderSender.CancelOrderAnd...", order.InternalID.ToString(), "Online order cancelled.", Environment.StackTrace);
      // The shop-side cancel runs only for orders whose OrderStatus is not already negative.
      // ProcessStatus 99 and the Cancelled payment status are written in every case.
      if (order.OrderStatus >= 0) ShopController.Order.CancelOrderAndPutToBasketAgain(order);
      order["ProcessStatus"] = 99;
      order["PaymentStatus"] = PaymentStatus.Cancelled;
      order["PaymentStatusChangeDate"] = DateTime.Now;
      EntityHelper.UpdateEntity(order);
    }

    //////////////////////////////////////////////////////////////////////////////
    // utils metody

    private void setAttributeIfNotEmpty(XmlElement elem, IEntity entity, string attributeName)
    {
      // Skips properties the entity reports as empty; other values go through the object overload
      // for formatting.
      if (entity.IsPropertyEmpty(attributeName))
        return;
      object value = EntityHelper.GetEntityProperty(entity, attributeName);
      setAttributeIfNotEmpty(elem, attributeName, value);
    }

    private void setAttributeIfNotEmpty(XmlElement elem, string attributeName, object value)
    {
      // Null and DBNull add nothing. Dates use the same fixed format as RegistrationDate, booleans
      // become "1" or "0", and other values use their own ToString.
      if (value == null || value is DBNull)
        return;
      string val;
      if (value is DateTime)
        val = ((DateTime)value).ToString("yyyy'-'MM'-'dd HH':'mm':'ss.fff");
      else if (value is bool)
        val = (bool)value ? "1" : "0";
      else
        val = value.ToString();
      setAttributeIfNotEmpty(elem, attributeName, val);
    }

    private void setAttributeIfNotEmpty(XmlElement elem, string attributeName, string value)
    {
      // Whitespace-only strings are skipped like empty ones, but non-empty values are written
      // untrimmed.
      if (String.IsNullOrEmpty(value) || value.Trim().Length == 0)
        return;
      elem.SetAttribute(attributeName, value);
    }

  }
}
