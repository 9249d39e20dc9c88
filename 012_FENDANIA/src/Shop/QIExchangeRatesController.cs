/*
 * Converts amounts between currencies using a lazily loaded in-memory array of exchange-rate
 * entities. The first read through checkCache loads the array from PortalController.Entity and
 * subscribes to sync-status events. When the ExchangeRates synchronization reports status 2, the
 * handler unsubscribes and Refresh clears the array, so the next read reloads it and subscribes
 * again. Lookups scan the array under a reader lock, and Refresh clears it under a writer lock.
 * ConvertValue resolves the currency aliases main, selected and dual, finds a rate through
 * GetRate, then divides or multiplies by it and rounds the result.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Threading;

using TELVINIA.Utils.Data;
using FENDANIA.Portal;


#endregion

namespace FENDANIA.Shop
{
    /// <summary>
    /// Slouží pro měnový přepočet. V cache drží informaci o aktuální cachovací době. Čili nemusím dotáhnout celou tabulku.
    /// </summary>
    public class QIExchangeRatesController : IQIExchangeRatesController
    {
        #region Privates
            #region Properties
                /// <summary>
                /// Cache kurzů
                /// </summary>
                private IExchangeRate[] _cache;
                /// <summary>
                /// ReaderWriter lock
                /// </summary>
                private ReaderWriterLock _lock = new ReaderWriterLock();
            #endregion

            #region Methods
            /// <summary>
            /// zkontroluje cache a v pripade potreby ji aktualizuje
            /// </summary>
            /// <returns></returns>
            private IExchangeRate[] checkCache()
            {
                // Double-checked loading: the outer test skips the monitor once the array is
                // loaded, and the inner test stops a thread that waited on the monitor from
                // loading and subscribing a second time.
                if (_cache == null)
                {

                    lock (this)
                    {
                        if (_cache == null)
                        {
                            _cache = PortalController.Entity.GetEntities<IExchangeRate>(null);

                            // Subscription happens only together with a load, so after each
                            // Refresh the handler is attached again once.
                            PortalController.Events.AddHandler<FENDANIA.Portal.Events.ISyncStatusChangedEvent>(synchronizationFinished);
                        }
                    }
                }
               
                // Can be null if the entity layer returned null; the lookups then return null, and
                // ConvertValue returns false unless both currencies are equal.
                return _cache;
            }


            /// <summary>
            /// Událost informující o tom, že synchronizace skončila. 
            /// </summary>
            /// <remarks>Resetuje cache.</remarks>
            /// <param name="eventArgs"></param>
            /// <returns></returns>
            private void synchronizationFinished(FENDANIA.Portal.Events.ISyncStatusChangedEvent eventArgs)
            {
                // Reacts only to the ExchangeRates synchronization with process status 2. The
                // handler removes itself before clearing the cache, so the reload in checkCache
                // can subscribe again without adding a duplicate.
                if ("ExchangeRates".Equals(eventArgs.SyncName) && eventArgs.ProcessStatus == 2)
                {
                    PortalController.Events.RemoveHandler<FENDANIA.Portal.Events.ISyncStatusChangedEvent>(synchronizationFinished);
                    this.Refresh();
                }
            }
            #endregion



            #endregion

        #region Implementation of IExchangeRatesController

        /// <summary>
        /// Přehled všech kurzů
        /// </summary>
        IExchangeRate[] IExchangeRatesController.AllRates
        {
            get
            {
                return AllRates;
            }
        }

        public IQIExchangeRate[] AllRates
        {
            get
            {
                // Builds a fresh array on each call, so callers can overwrite it without touching
                // the cache; elements that are not IQIExchangeRate become null through the as
                // cast.
                if (checkCache() == null) return null;
                IQIExchangeRate[] rates = new IQIExchangeRate[this._cache.Length];
                for (int i = 0;i < this._cache.Length;i++)
                {
                    rates[i] = this._cache[i] as IQIExchangeRate;

                }
                return rates;
            }
        }

        /// <summary>
        /// Metoda pro získání všech měnových kurzů, pro které je vstupní měna výchozí.
        /// </summary>
        /// <param name="initialCurrency"></param>
        /// <returns></returns>
        IExchangeRate[] IExchangeRatesController.GetAllTargetRates(string initialCurrency)
        {
            // Delegates to the one-argument overload, which returns rates of every rate type, not
            // only Default.
            return GetAllTargetRates(initialCurrency);
           
        }

        public IQIExchangeRate[] GetAllTargetRates(string initialCurrency,ExchangeRateTypes rateType)
        {
            if (checkCache() == null) return null;
            List<IQIExchangeRate> rates = new List<IQIExchangeRate>();
            try
            {
                // The reader lock lets several lookups scan together while Refresh, which needs
                // the writer lock, waits; the finally block releases it even if the scan throws.
                _lock.AcquireReaderLock(Timeout.Infinite);

                for (int i = 0; i < this._cache.Length; i++)
                {
                    IQIExchangeRate rate = this._cache[i] as IQIExchangeRate;
                    // Both conditions must hold; the currency test ignores case, so eur matches
                    // EUR.
                    if (rate.InitialCurrency.Equals(initialCurrency, StringComparison.InvariantCultureIgnoreCase)
                        && rate.RateType.Equals((short)rateType)) rates.Add(rate);
                }
                return rates.ToArray();

            }
            finally
            {
                _lock.ReleaseReaderLock();
            }
        }

        public IQIExchangeRate[] GetAllTargetRates(string initialCurrency)
        {
            if (checkCache() == null) return null;
            List<IQIExchangeRate> rates = new List<IQIExchangeRate>();
            try
            {
                _lock.AcquireReaderLock(Timeout.Infinite);

                for (int i = 0; i < this._cache.Length; i++)
                {
                    IQIExchangeRate rate = this._cache[i] as IQIExchangeRate;
                    // Filters on initial currency only, so the result can hold rates of several
                    // rate types for the same target currency.
                    if(rate.InitialCurrency.Equals(initialCurrency,StringComparison.InvariantCultureIgnoreCase)) rates.Add(rate);   
                }
                return rates.ToArray();

            }
            finally
            {
                _lock.ReleaseReaderLock();
            }

        }
        /// <summary>
        /// Metoda pro měnový přepočet. Vrací false v případě, že kurz nebude nalezen.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="initialCurrency"></param>
        /// <param name="targetCurrency"></param>
        /// <param name="convertedValue"></param>
        /// <returns></returns>
        public bool ConvertValue(decimal value, string initialCurrency, string targetCurrency, out decimal convertedValue)
        {
            // Uses the Default rate type; the dual alias in targetCurrency can still switch it to
            // Dual.
            return ConvertValue(value, initialCurrency, targetCurrency, ExchangeRateTypes.Default, out convertedValue);
        }

        /// <summary>
        /// Metoda pro měnový přepočet. Vrací false v případě, že kurz nebude nalezen.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="initialCurrency"></param>
        /// <param name="targetCurrency"></param>
        /// <param name="rateType"></param>
        /// <param name="convertedValue"></param>
        /// <returns></returns>
        public bool ConvertValue(decimal value, string initialCurrency, string targetCurrency, ExchangeRateTypes rateType, out decimal convertedValue)
        {
            //pokud je tam main nebo selected tak ekvivalentu polozek najdu cislo, se kterym porovnavam a pripadne menu přepočítám pomocí kurzu. 

          

            if ("main".Equals(initialCurrency,StringComparison.InvariantCultureIgnoreCase)) initialCurrency = ShopController.Currency.GetShopISOCurrency();
            // main on either side becomes the shop's ISO currency. These substitutions run before
            // the equality test below, so converting main to the shop currency needs no rate.
            if ("main".Equals(targetCurrency, StringComparison.InvariantCultureIgnoreCase)) targetCurrency = ShopController.Currency.GetShopISOCurrency();

            // A null, empty or selected target becomes the currently selected ISO currency.
            if (string.IsNullOrEmpty(targetCurrency) || "selected".Equals(targetCurrency, StringComparison.InvariantCultureIgnoreCase))
                targetCurrency = ShopController.Currency.GetISOCurrency();

            // dual only switches the rate type; targetCurrency keeps the text dual, which GetRate
            // treats as matching any target currency.
            if ("dual".Equals(targetCurrency, StringComparison.InvariantCultureIgnoreCase))
                rateType = ExchangeRateTypes.Dual;

            //pokud jsou obe menu stejne nebo nejsou zadany, nemusim nic prepocitavat kurzem. 
            if (initialCurrency == null || targetCurrency == null || initialCurrency.Equals(targetCurrency, StringComparison.InvariantCultureIgnoreCase))
            {
                // Same currency or a missing side returns the value unchanged and unrounded, e.g.
                // 100 from EUR to eur gives 100 and true.
                convertedValue = value;
                return true;
            }

            // The out parameter must be assigned before the false return below, so callers get 0
            // when no rate is found.
            convertedValue = default(decimal);

            // GetRate repeats the alias substitutions; on values already resolved here they change
            // nothing.
            IQIExchangeRate rate = this.GetRate(initialCurrency, targetCurrency,rateType);
            if (rate == null) return false;


            // The rounding type starts as Math and stays that way for any RoundingMethod value the
            // switch does not list.
            TELVINIA.Utils.Math.RoundType rt = TELVINIA.Utils.Math.RoundType.Math;
            decimal precision = (decimal)rate.RoundingPrecisionExclVAT;

            switch (rate.RoundingMethod)
            {
                case (int)QIRoundingMethods.Math:
                    rt = TELVINIA.Utils.Math.RoundType.Math;
                    break;
                case (int)QIRoundingMethods.Hi:
                    rt = TELVINIA.Utils.Math.RoundType.Hi;
                    break;
                case (int)QIRoundingMethods.Lo:
                    rt = TELVINIA.Utils.Math.RoundType.Lo;
                    break;
            }
            // A precision of exactly 0.5 overrides the switch: MathQuarterly is used with
            // precision 1.0 instead of 0.5.
            if ((decimal)rate.RoundingPrecisionExclVAT == 0.5M)
            {
                //special pro pul haléře
                rt = TELVINIA.Utils.Math.RoundType.MathQuarterly;
                precision = 1.0M;
            }


            // Division computes value / ExchangeRate * units, e.g. 100 with rate 25 and 1 unit
            // gives 4. Otherwise it multiplies: 4 * 25 / 1 gives 100. A zero divisor throws
            // DivideByZeroException.
            if (rate.CalculationMethod == (int)ExchangeRateCalculationMethods.Division) convertedValue = value / rate.ExchangeRate * rate.NumberTargetCurrUnits;
            else convertedValue = value * rate.ExchangeRate / rate.NumberTargetCurrUnits;

            //precision máš -99 pokud se to nemá používat a nemělo by se to vůbec používat. 
            if (precision == -99)
            {
                // -99 falls back to the shop-wide price rounding precision; the 0.5 case has
                // already set precision to 1, so it never reaches this branch.
                precision = (decimal)ShopController.Settings.GetPriceRoundingPrecision();
            }


            // Precision is appended to the text argument with current-culture formatting, e.g. 1.0
            // gives min, max, 1.0 where the decimal separator is a dot.
            convertedValue = TELVINIA.Utils.Math.RoundEx(convertedValue, rt, "min, max, " + precision);

            return true;
        }




        public IQIExchangeRate GetRate(string initialCurrency, string targetCurrency, ExchangeRateTypes rateType)
        {
            if (checkCache() == null) return null;
            try
            {
                _lock.AcquireReaderLock(Timeout.Infinite);

                // These are the same alias substitutions as in ConvertValue, done here so that
                // direct callers of GetRate get them too.
                if ("main".Equals(initialCurrency, StringComparison.InvariantCultureIgnoreCase)) initialCurrency = ShopController.Currency.GetShopISOCurrency();
                if ("main".Equals(targetCurrency, StringComparison.InvariantCultureIgnoreCase)) targetCurrency = ShopController.Currency.GetShopISOCurrency();

                if (string.IsNullOrEmpty(targetCurrency) || "selected".Equals(targetCurrency, StringComparison.InvariantCultureIgnoreCase))
                    targetCurrency = ShopController.Currency.GetISOCurrency();

                if ("dual".Equals(targetCurrency, StringComparison.InvariantCultureIgnoreCase))
                    rateType = ExchangeRateTypes.Dual;

                for (int i = 0; i < this._cache.Length; i++)
                {
                    IQIExchangeRate rate = this._cache[i] as IQIExchangeRate;
                    // Returns the first match in cache order. Initial currency and rate type must
                    // match, and so must the target, unless it is dual; then any Dual rate for the
                    // initial currency qualifies.
                    if (rate.InitialCurrency.Equals(initialCurrency, StringComparison.InvariantCultureIgnoreCase) &&
                        (rate.TargetCurrency.Equals(targetCurrency, StringComparison.InvariantCultureIgnoreCase) || targetCurrency.Equals("dual", StringComparison.InvariantCultureIgnoreCase) || string.IsNullOrEmpty(targetCurrency))
                        && rate.RateType.Equals((short)rateType)) return rate;
                }
            }
            finally
            {
                _lock.ReleaseReaderLock();
            }
            // Reached when no entry matches; the finally block has already released the reader
            // lock.
            return null;
        }

        IExchangeRate IExchangeRatesController.GetRate(string initialCurrency, string targetCurrency)
        {
            // Interface callers get the Default rate type unless the target is dual.
            return this.GetRate(initialCurrency, targetCurrency, ExchangeRateTypes.Default);
        }

        /// <summary>
        /// Metoda pro obnovení cache
        /// </summary>
        public void Refresh()
        {
            try
            {
                _lock.AcquireWriterLock(Timeout.Infinite);
                // Only drops the reference; the next checkCache call reloads the array.
                this._cache = null;
            }
            finally
            {
                _lock.ReleaseWriterLock();
            }
        }

        public void Dispose()
        {
            // Detaches the sync handler that checkCache subscribed, so sync events stop reaching
            // this instance.
            PortalController.Events.RemoveHandler<FENDANIA.Portal.Events.ISyncStatusChangedEvent>(synchronizationFinished);
        }
        #endregion
    }


}
