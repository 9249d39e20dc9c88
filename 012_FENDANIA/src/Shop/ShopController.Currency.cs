/*
 * Resolves which currency a shop visitor sees, both as an ISO code and as a display symbol. The
 * user's ISO code is held in the instance ticket under the "Currency" key. It is restored from
 * persisted user data and checked against exchange rates, or derived from the organization's
 * currency when a rate exists, and otherwise falls back to the shop currency from configuration. A
 * static constructor hooks request-start, login and logout events so the ticket entry is cleared
 * and resolved again at those points. Display symbols come from configuration, then from the
 * portal cache, then from installed .NET cultures.
 */
using System.Web.Caching;
using FENDANIA.Portal;
using System.Linq;
using System;
using TELVINIA.Utils;
using FENDANIA.Portal.Events;
using TELVINIA.Utils.Web;

namespace FENDANIA.Shop
{
    public partial class ShopController
    {
        public class Currency
        {
            /// <summary>
            /// The handlers are registered only when the class is first used, since this static
            /// constructor runs at that point.
            /// </summary>
            static Currency()
            {
                _currency = null;
                PortalController.Events.AddGlobalHandler<IUserAuthenticatedEvent>(userAuthenticated);
                PortalController.Events.AddGlobalHandler<IBeforeUserLogoutEvent>(userLogout);
                PortalController.Events.AddGlobalHandler<IBeginRequestEvent>(beginRequest);
            }

            private static void beginRequest(IBeginRequestEvent appevent)
            {
                // The ticket entry is cleared and resolved again at each request. Because the
                // entry was just cleared, a restored persisted code differs from the old null
                // value, so SetUserISOCurrency writes it back and raises the change event.
                IInstanceTicket ticket = PortalController.GetTicket();
                if (ticket != null) ticket.Items.Remove("Currency");
                GetISOCurrency();
            }

            private static void userAuthenticated(IUserAuthenticatedEvent appEvent)
            {
                IInstanceTicket ticket = PortalController.GetTicket();
                if (ticket != null) ticket.Items.Remove("Currency");
                // Resolves against the user carried by the event rather than
                // PortalController.User.CurrentUser.
                GetISOCurrency(appEvent.User);
            }

            private static void userLogout(IBeforeUserLogoutEvent appEvent)
            {
                IInstanceTicket ticket = PortalController.GetTicket();
                if (ticket != null) ticket.Items.Remove("Currency");

                // After logout the ticket holds the shop ISO code, which is not saved to persisted
                // user data.
                SetUserISOCurrency(GetShopISOCurrency(), false);
            }




            public static bool UserSameAsShopCurrency
            {
                get
                {
                    string userCurr = GetISOCurrency() ?? "";
                    // An empty or "main" user code means the shop currency, and the comparison
                    // ignores case, so "eur" and "EUR" count as the same.
                    if (string.IsNullOrEmpty(userCurr) || "main".Equals(userCurr, StringComparison.InvariantCultureIgnoreCase)) userCurr = GetShopISOCurrency() ?? "";
                    string shopCurr = GetShopISOCurrency() ?? "";
                    return userCurr.Equals(shopCurr, StringComparison.InvariantCultureIgnoreCase);
                }
            }

            public static bool UserSameAsShopCurrencyRecord
            {
                get
                {
                    string userCurr = GetISOCurrency();
                    if (string.IsNullOrEmpty(userCurr) || "main".Equals(userCurr, StringComparison.InvariantCultureIgnoreCase)) userCurr = GetShopISOCurrency();
                    // Compares against the "CurrencyRecord" configuration value instead of
                    // "Currency".
                    string shopCurr = GetShopISOCurrencyRecord();
                    return userCurr.Equals(shopCurr, StringComparison.InvariantCultureIgnoreCase);
                }
            }

            /// <summary>
            /// Cached display symbol of the shop currency. It is reset to null in the static
            /// constructor and filled once in GetShopCurrency, so a later change to the eShop
            /// Currency setting is not picked up here.
            /// </summary>
            internal static string _currency;
            public static string GetShopCurrency()
            {
                if(_currency == null)
                {
                    // The second null check inside the lock stops two threads that both saw null
                    // from loading the symbol twice.
                    lock (_syncObject)
                    {
                        if (_currency == null)
                        {
                            String shopCurrency = PortalController.Configuration.GetConfigurationValue("eShop", "Currency");
                            _currency = GetCurrencySymbol(shopCurrency);
                        }
                    }
                }
                return _currency;
            }

            public static string GetCurrency()
            {
                return GetCurrency(null);
            }

            /// <summary>
            /// The token's Name property selects the form: "main" or "mainiso" gives the shop
            /// symbol or code, "dual" or "dualiso" the dual currency, and "iso" the user code. Any
            /// other name is read as an ISO code, so Name "EUR" returns GetCurrencySymbol("EUR").
            /// Without a Name, ShowISOCode true returns the user's ISO code; otherwise the user's
            /// symbol is used, or the shop symbol when the ticket has none.
            /// </summary>
            public static string GetCurrency(TokenInfo tokenInfo)
            {
                string toString = tokenInfo?.GetPropertyValue("Name");
                if (!string.IsNullOrEmpty(toString)) { 
                    switch (toString.ToLowerInvariant()) {
	                    case "main":
		                    return GetShopCurrency();
	                    case "mainiso":
		                    return GetShopISOCurrency();
	                    case "dual":
		                    return GetDualCurrency();
	                    case "dualiso":
		                    return GetDualISOCurrency();
	                    case "iso":
		                    return GetISOCurrency();
	                    default:
		                    return GetCurrencySymbol(toString);
                    }
                }
                if (Tools.StringToBool(tokenInfo?.GetPropertyValue("ShowISOCode"))) return GetISOCurrency();
                string currency = GetUserCurrency();
                if (currency == null) return GetShopCurrency();
                return currency;
            }

            /// <summary>
            /// Returns null when there is no ticket, no item map or no entry, which GetCurrency
            /// treats as a signal to use the shop symbol.
            /// </summary>
            public static string GetUserCurrency()
            {
                IInstanceTicket ticket = PortalController.GetTicket();
                if (ticket == null || ticket.Items == null) return null;
                object userCurr = ticket.Items["Currency"];
                if (userCurr != null)
                {
                    return GetCurrencySymbol(userCurr.ToString());
                }
                else
                {
                    return null;
                }
            }

            public static string GetDualCurrency()
            {
                // Looks up a DateAccess rate from the shop currency to the "DUAL" target. With no
                // rate it falls back to GetCurrency(), which gives the user or shop symbol.
                IQIExchangeRate result = ExchangeRates.Controller.GetRate(GetShopISOCurrency(), "DUAL", ExchangeRateTypes.DateAccess);
                if (result == null) return GetCurrency();
                return GetCurrencySymbol(result.TargetCurrency);
            }

		    /// <summary>
		    /// Lookup order is the configuration key "Currency." plus the code, then the cache for
		    /// three-letter codes, then a scan of installed Windows cultures for a region whose ISO
		    /// currency matches exactly. A symbol found by the scan is cached under the same key.
		    /// When nothing matches, or the input is null or empty, the input is returned
		    /// unchanged.
		    /// </summary>
		    public static string GetCurrencySymbol(string ISOCurrencySymbol) {
			    if (!string.IsNullOrEmpty(ISOCurrencySymbol)) {
				    string res = PortalController.Configuration.GetConfigurationValue(null, "Currency." + ISOCurrencySymbol);
				    if (!string.IsNullOrEmpty(res)) return res;
				    // try find symbol from .NET CultureInfo
				    if (ISOCurrencySymbol.Length == 3) {
					    res = PortalController.GetCache().GetCachedItemValue("System.CurrencySymbol." + ISOCurrencySymbol) as string;
					    if (!string.IsNullOrEmpty(res)) return res;
					    var installedCultures = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.InstalledWin32Cultures);
					    for (int i = 0; i < installedCultures.Length; i++) {
						    try {
							    int lcid = installedCultures[i].LCID;
							    if (lcid == 0x7F) continue; //"Invariant Language (Invariant Country)" - this always throws exception
							    // RegionInfo throws ArgumentException for cultures it cannot map
							    // to a region; the empty catch skips those cultures.
							    var ri = new System.Globalization.RegionInfo(lcid);

							    if (ri.ISOCurrencySymbol.Equals(ISOCurrencySymbol)) {
								    res = installedCultures[i].NumberFormat.CurrencySymbol;
									    PortalController.GetCache()?.Insert("System.CurrencySymbol." + ISOCurrencySymbol, res);
									    return res;
							    }
						    }
						    catch (ArgumentException) {
						    }
					    }
				    }
			    }
			    return ISOCurrencySymbol;
		    }

		    /// <summary>Currency for shop</summary>
            public static string GetShopISOCurrency()
            {
                return PortalController.Configuration.GetConfigurationValue("eShop", "Currency");
            }

            public static string GetISOCurrency()
            {
                return GetISOCurrency(PortalController.User.CurrentUser);
            }

		    /// <summary>
		    /// Order of resolution: first the ticket or persisted code for the user. Next comes the
		    /// organization's currency when a Date rate from the shop currency to it exists; that
		    /// code is stored in the ticket without persisting. Last is the shop currency, which is
		    /// not written to the ticket.
		    /// </summary>
		    public static string GetISOCurrency(IUser user)
            {
                string userCurrency = GetUserISOCurrency(user);
                if (userCurrency == null)
                {
                    IQIUser qiuser = user as IQIUser;
                    String shopCurrency = ShopController.Currency.GetShopISOCurrency();
                    String orgCurrency = qiuser?.Organization?.Currency;
                    if (!string.IsNullOrEmpty(orgCurrency))
                    {
                        bool rateExists = ExchangeRates.Controller.GetRate(shopCurrency, orgCurrency, ExchangeRateTypes.Date) != null;
                        if (rateExists)
                        {
                            SetUserISOCurrency(orgCurrency, false);
                            return orgCurrency;
                        }
                    }
                    return shopCurrency;
                }
                else
                {
                    return userCurrency;
                }
            }

            public static string GetShopISOCurrencyRecord()
            {
                return PortalController.Configuration.GetConfigurationValue("eShop", "CurrencyRecord");
            }

            public static string GetUserISOCurrency()
            {
                return GetUserISOCurrency(PortalController.User.CurrentUser);
            }

            /// <summary>
            /// The ticket entry wins; when it is empty, the persisted "SelectedISOCurrency" value
            /// for the user is loaded. A persisted code other than the shop's is kept only if the
            /// shop currency has a Date rate targeting it, matched case-sensitively. Otherwise the
            /// persisted value is deleted and null is returned.
            /// </summary>
            public static string GetUserISOCurrency(IUser user)
            {
                IInstanceTicket ticket = PortalController.GetTicket();

                // Without a ticket nothing can be cached, so null sends callers to their
                // fallbacks.
                if (ticket == null) return null;

                string currency = ticket.Items["Currency"] as string;

                if (string.IsNullOrEmpty(currency))
                {
                    IPortalPersistence persist = PortalController.GetService<IPortalPersistence>();

                    currency = persist?.Get("SelectedISOCurrency", null, PortalController.User.GetUserId(user));
                    if (!string.IsNullOrEmpty(currency))
                    {
						string shopCurrency = ShopController.Currency.GetShopISOCurrency();
	                    if (!currency.Equals(shopCurrency, StringComparison.InvariantCultureIgnoreCase)) {
							//check if currency is in available exchange rates
							var rates = ShopController.ExchangeRates.Controller.GetAllTargetRates(shopCurrency, ExchangeRateTypes.Date);
		                    var foundRate = rates?.FirstOrDefault(x => x.TargetCurrency.Equals(currency));
		                    if (foundRate == null)
		                    {
				                persist.Remove("SelectedISOCurrency", null, PortalController.User.GetUserId(user));
				                currency = null;
		                    }
	                    }
		                if (!string.IsNullOrEmpty(currency))
		                {
			                // The kept code is written to the ticket, and also persisted, through
			                // the change-detecting setter.
			                SetUserISOCurrency(currency);
		                }
                    }
                }
                return string.IsNullOrEmpty(currency) ? null : currency;
            }

            public static void SetUserISOCurrency(string ISOCurrencySymbol)
            {
                SetUserISOCurrency(ISOCurrencySymbol, true);
            }

            /// <summary>
            /// Does nothing without a ticket, or when the code equals the stored one under
            /// case-sensitive string equality. Otherwise it updates the ticket, optionally saves
            /// the code under the current user id, and raises IUserCurrencyChangedEvent with the
            /// old and new codes. The old code is null when the entry was absent.
            /// </summary>
            public static void SetUserISOCurrency(string ISOCurrencySymbol, bool persist)
            {
                IInstanceTicket ticket = PortalController.GetTicket();
                if (ticket == null) return;
                
                string oldCurrency = ticket.Items["Currency"] as string;
                if (oldCurrency != ISOCurrencySymbol)
                {
                    ticket.Items["Currency"] = ISOCurrencySymbol;

                    if (persist)
                    {
                        IPortalPersistence persister = PortalController.GetService<IPortalPersistence>();
                        if (persister != null)
                            persister.Set("SelectedISOCurrency", null, PortalController.User.CurrentUserId, ISOCurrencySymbol);
                    }

                    PortalController.Events.Invoke<IUserCurrencyChangedEvent>(
                        new UserCurrencyChangedEvent(null, PortalController.GetTicket(), oldCurrency, ISOCurrencySymbol));
                }
            }

            /// <summary>
            /// Only the ticket entry is removed; persisted data stays, so the next
            /// GetUserISOCurrency call can restore it.
            /// </summary>
            public static void ClearUserISOCurrency()
            {
                IInstanceTicket ticket = PortalController.GetTicket();
                if (ticket != null)
                {
                    ticket.Items.Remove("Currency");
                }
            }

            /// <summary>Currency in iso4217 form at what customer buys</summary>
            /// <returns>Iso4217 currency symbol</returns>
            public static string GetDualISOCurrency()
            {
                // Same rate lookup as GetDualCurrency, but it returns ISO codes and falls back to
                // the user's ISO currency.
                IQIExchangeRate result = ExchangeRates.Controller.GetRate(GetShopISOCurrency(), "DUAL", ExchangeRateTypes.DateAccess);
                if (result == null) return GetISOCurrency();
                return result.TargetCurrency;
            }
        }
    }
}
