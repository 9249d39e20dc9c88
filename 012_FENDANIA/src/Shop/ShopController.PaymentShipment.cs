/*
 * Looks up the shop's shipment and payment methods, filtered by login type, by organization, and
 * by shipment-payment relations. Each lookup starts from the full method list returned by
 * GetAllShipmentMethods or GetAllPaymentMethods and matches methods by their IC and U pair. The
 * static constructor subscribes to sync status events, so when a synchronization of shipment or
 * payment methods completes, the related QIShop cache entries are removed. An empty source list
 * gives null, while a filter that matches nothing gives an empty array.
 */
namespace FENDANIA.Shop
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using TELVINIA.Utils;
    using TELVINIA.Utils.Caching;
    using TELVINIA.Utils.Collections;
    using TELVINIA.Utils.Data;
    using TELVINIA.Utils.Events;
    using TELVINIA.Utils.Logging;
    using FENDANIA.Portal;
    using FENDANIA.Portal.Events;

    public partial class ShopController
    {
        public static partial class PaymentShipment
        {
            /// <summary>
            /// Names of the six transport location fields, exposed as a shared public array in this
            /// order.
            /// </summary>
            public static readonly string[] TransportLocationNames = new string[] {
                            "TransportLocationLocationName",
                            "TransportLocationLocationCode",
                            "TransportLocationCity",
                            "TransportLocationStreet",
                            "TransportLocationZIPCode",
                            "TransportLocationCountry",
                        };

            /// <summary>
            /// Runs once, before the first use of PaymentShipment, so the sync handler is
            /// registered only from then on; sync events raised earlier are not seen by it.
            /// </summary>
            static PaymentShipment()
            {
                PortalController.Events.AddGlobalHandler<ISyncStatusChangedEvent>(syncFinished);
            }

            private static void syncFinished(ISyncStatusChangedEvent appEvent)
            {
                // Only a finished synchronization clears the cache; other statuses are ignored.
                // The sync name chooses which group of entries is removed.
                if (appEvent.ProcessStatus == SyncProcessStatuses.Synchronized)
                {
                    ICacheStore cache = PortalController.GetCache();
                    if (cache != null)
                    {
                        // A shipment method sync clears three entries, including the
                        // shipment-payment relations; a payment method sync clears two.
                        if ("ShipmentMethods".Equals(appEvent.SyncName))
                        {
                            CacheItem item = cache.GetCachedItem("QIShop.ShipmentMethods");
                            if (item != null)
                                cache.Remove("QIShop.ShipmentMethods");
                            item = cache.GetCachedItem("QIShop.ShipmentServices");
                            if(item != null)
                                cache.Remove("QIShop.ShipmentServices");
                            item = cache.GetCachedItem("QIShop.RelatedPaymentShipmentMethods");
                            if(item != null)
                                cache.Remove("QIShop.RelatedPaymentShipmentMethods");
                        }
                        else if ("PaymentMethods".Equals(appEvent.SyncName))
                        {
                            CacheItem item = cache.GetCachedItem("QIShop.PaymentMethods");
                            if (item != null)
                                cache.Remove("QIShop.PaymentMethods");
                            item = cache.GetCachedItem("QIShop.PaymentServices");
                            if (item != null)
                                cache.Remove("QIShop.PaymentServices");
                        }
                    }
                }
            }

            /// <summary>
            /// Linear search by IC and U. Returns null when the list is empty or no method matches,
            /// and each entry is cast to IQIShipmentMethod.
            /// </summary>
            public static IShipmentMethod GetShipmentMethod(long ic, int u)
            {
                IShipmentMethod[] methods = GetAllShipmentMethods();
                if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(methods))
                    return null;
                for (int j = 0; j < methods.Length; j++)
                {
                    IQIShipmentMethod m = methods[j] as IQIShipmentMethod;
                    if (m.IC == ic && m.U == u)
                        return m;
                }
                return null;
            }

            public static IShipmentMethod[] GetShipmentMethods()
            {
                return GetShipmentMethods(AllowedLoginType.Any);
            }
            /// <summary>
            /// Any returns the full list unfiltered. Otherwise AllowedLoginType is treated as a bit
            /// mask, and a method is kept only if it has every bit of the requested type. For a
            /// requested value of 2, a method mask of 3 passes (3 &amp; 2 = 2), while a mask of 4
            /// fails (4 &amp; 2 = 0). No match gives an empty array, but an empty source list gives
            /// null.
            /// </summary>
            public static IShipmentMethod[] GetShipmentMethods(AllowedLoginType allowedLoginType)
            {
                IShipmentMethod[] methods = GetAllShipmentMethods();

                if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(methods))
                    return null;
                if (allowedLoginType == AllowedLoginType.Any)
                    return methods;
                List<IShipmentMethod> shipmentMethods = new List<IShipmentMethod>();
                for (int i = 0; i < methods.Length; i++)
                {
                    int alt = (int)allowedLoginType;
                    var m = methods[i] as IQIShipmentMethod;
                    if ((m.AllowedLoginType & alt) == alt)
                        shipmentMethods.Add(m);
                }
                return shipmentMethods.ToArray();
            }

            /// <summary>
            /// Starts from the methods open to organization login, then narrows them to the
            /// organization's own list when it has one.
            /// </summary>
            public static IShipmentMethod[] GetShipmentMethods(IOrganization organization)
            {
                IQIOrganization o = organization as IQIOrganization;
                var cond = PortalUtils.AddICUCondition("OrganizationIC", "OrganizationU", o.IC, o.U);
                var arrOrgShipMethods = EntityHelper.GetEntities<IQIOrganizationShipmentMethod>(cond);
                var methods = GetShipmentMethods(AllowedLoginType.Organization);


                if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(arrOrgShipMethods))
                {
                    // Pokud neni v OrganizationShipmentMethod pro organizaci nic, pak se pouzije default = shopshipmentmethods pro organizaci => GetAllShipmentMethods ber to v uvahu!!!
                    return methods;
                }
                else
                {
                    // Keeps the order of the general list and adds each method at most once. The
                    // break stops at the first matching organization row, so duplicate rows do not
                    // duplicate results. Organization rows with no matching general method are
                    // dropped.
                    var result = new List<IShipmentMethod>();
                    for (int i = 0; i < methods.Length; i++)
                    {
                        IQIShipmentMethod sm = methods[i] as IQIShipmentMethod;
                        for (int j = 0; j < arrOrgShipMethods.Length; j++)
                        {
                            var pm = arrOrgShipMethods[j];
                            if (sm.IC == pm.ShipmentMethodIC && sm.U == pm.ShipmentMethodU)
                            {
                                result.Add(sm);
                                break;
                            }
                        }
                    }

                    return result.ToArray();
                }
            }


            /// <summary>
            /// Returns available payment methods for given shipment in format "IC,U"
            /// </summary>
            /// <param name="shipment">Shipment</param>
            /// <returns>Array of "IC,U" format of payment as string</returns>
            public static string[] GetRelatedShipmentPayments(IQIShipmentMethod shipment)
            {
                // Returns null when there are no relations at all.
                var arrRelated = getAllRelatedPaymentShipmentMethods();

                if(TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(arrRelated))
                    return null;

                List<string> result = new List<string>();
                // A related payment method is listed only if GetPaymentMethod still finds it, so
                // relations pointing to methods absent from the payment list are skipped. The
                // result holds "IC,U" strings; for example, IC 7 and U 1 give "7,1". An empty
                // array means the shipment has no usable payment.
                for (int i = 0; i < arrRelated.Length; i++)
                {
                    var rel = arrRelated[i];
                    if (rel.ShipmentMethodIC == shipment.IC && rel.ShipmentMethodU == shipment.U)
                    {
                        IPaymentMethod pm = GetPaymentMethod(rel.PaymentMethodIC, rel.PaymentMethodU);
                        if(pm != null)
                            result.Add(string.Format("{0},{1}", rel.PaymentMethodIC, rel.PaymentMethodU));
                    }
                }

                return result.ToArray();
            }

            /// <summary>
            /// Same IC and U search as GetShipmentMethod, run over the payment list; returns null
            /// when the list is empty or nothing matches.
            /// </summary>
            public static IPaymentMethod GetPaymentMethod(long ic, int u)
            {
                IPaymentMethod[] methods = GetAllPaymentMethods();
                if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(methods))
                    return null;
                for (int i = 0; i < methods.Length; i++)
                {
                    IQIPaymentMethod m = methods[i] as IQIPaymentMethod;
                    if (m.IC == ic && m.U == u)
                        return m;
                }
                return null;
            }

            public static IPaymentMethod[] GetPaymentMethods()
            {
                return GetPaymentMethods(AllowedLoginType.Any);
            }
            /// <summary>
            /// Same bit-mask rule as for shipment methods: a payment method passes only if it
            /// carries all bits of the requested login type.
            /// </summary>
            public static IPaymentMethod[] GetPaymentMethods(AllowedLoginType allowedLoginType)
            {
                IPaymentMethod[] methods = GetAllPaymentMethods();

                if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(methods))
                    return null;
                if (allowedLoginType == AllowedLoginType.Any)
                    return methods;
                List<IPaymentMethod> paymentMethods = new List<IPaymentMethod>();
                for (int i = 0; i < methods.Length; i++)
                {
                    int alt = (int)allowedLoginType;
                    var m = methods[i] as IQIPaymentMethod;
                    if ((m.AllowedLoginType & alt) == alt)
                        paymentMethods.Add(m);
                }
                return paymentMethods.ToArray();
            }

            /// <summary>
            /// Same narrowing as for shipment methods: payment methods open to organization login,
            /// restricted to the organization's own list when that list is non-empty. Here the
            /// condition is built from the organization object rather than from its IC and U
            /// values.
            /// </summary>
            public static IPaymentMethod[] GetPaymentMethods(IOrganization organization)
            {
                IQIOrganization o = organization as IQIOrganization;
                var cond = PortalUtils.AddICUCondition("OrganizationIC", "OrganizationU", o);
                var arrOrgPaymentMethods = EntityHelper.GetEntities<IQIOrganizationPaymentMethod>(cond);
                var methods = GetPaymentMethods(AllowedLoginType.Organization);
                if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(arrOrgPaymentMethods))
                {
                    // Pokud neni v OrganizationPaymentMethod pro organizaci nic, pak se pouzije default = shoppaymentmethods pro organizaci => GetAllPaymentMethods ber to v uvahu!!!
                    return methods;
                }
                else
                {
                    // The result follows the general list's order and holds each method at most
                    // once.
                    var result = new List<IPaymentMethod>();
                    for (int i = 0; i < methods.Length; i++)
                    {
                        IQIPaymentMethod pm = methods[i] as IQIPaymentMethod;
                        for (int j = 0; j < arrOrgPaymentMethods.Length; j++)
                        {
                            var opm = arrOrgPaymentMethods[j];
                            if (pm.IC == opm.PaymentMethodIC && pm.U == opm.PaymentMethodU)
                            {
                                result.Add(pm);
                                break;
                            }
                        }
                    }

                    return result.ToArray();
                }
            }
        }
    }
}
