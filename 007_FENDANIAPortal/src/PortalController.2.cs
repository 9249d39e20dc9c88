/*
 * Static helpers for the portal controller: they remove per-user services, look up the current
 * call's ticket and services, and keep per-call exception slots in the ticket's items. They also
 * format numbers, prices and dates from configuration, resolve config template tags, import
 * formatted-text images, check memory, validate SSL certificates, gzip text, throttle IP addresses
 * and shut the portal down. The ticket-based helpers go through GetTicket, which needs
 * HttpCallContext.Current, so outside a call they do nothing or return null. Values read from
 * configuration, such as masks, the formatting culture, the memory limit and the events
 * controller, are resolved once and then kept in static fields shared by all threads.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;
using TELVINIA;
using TELVINIA.Utils;
using TELVINIA.Utils.Caching;
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Diagnostics;
using TELVINIA.Utils.Events;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Net;
using TELVINIA.Utils.Security;
using TELVINIA.Utils.Threading;
using TELVINIA.Utils.Web;
using TELVINIA.Web;
using FENDANIA.Portal.Events;
using FENDANIA.Shop;

using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Security;
using System.Web;
using ICSharpCode.SharpZipLib.GZip;

namespace FENDANIA.Portal
{
    /// <summary>
    ///     Předmět portálového řízení.
    /// - Rozšiřuje funkcionalnitu TELVINIA portálu a to převážně inicializací uživatelských služeb a obsluhou daného portálu.
    /// </summary>
    public partial class PortalController : IDisposable
    {
        #region initialization

        /// <summary>
        /// Disposes and unregisters the basket, user, organization and person services of the
        /// current container. The container must be a QIUserServiceContainer; the check is only a
        /// Debug.Assert, which does not run in release builds.
        /// </summary>
        public static void RemoveBasicUserServices()
        {
            QIUserServiceContainer sc = GetServiceContainer() as QIUserServiceContainer;
            Debug.Assert( sc != null, "sc != null" );

            sc.RemoveServiceWithDispose( typeof( IBasket ) );
            sc.RemoveServiceWithDispose( typeof( IUser ) );
            sc.RemoveServiceWithDispose( typeof( IOrganization ) );
            sc.RemoveServiceWithDispose( typeof( IPerson ) );
        }

        /// <summary>
        /// Remove all currently-held registered user services.
        /// </summary>
        public static void RemoveUserServices()
        {
            // The four basic services go first; the loop below then removes the configured entity
            // services that were registered per user.
            RemoveBasicUserServices();

            QIUserServiceContainer sc = GetServiceContainer() as QIUserServiceContainer;
            Debug.Assert( sc != null, "sc != null" );

            // Only definitions flagged RegisterAsUserService are removed from the user container;
            // other entity types stay registered.
            for ( int i = 0; i < _entityConfigs.Length; i++ )
            {
                EntityDefinition def = _entityConfigs[i];
                
                if ( def.RegisterAsUserService )
                {
                    sc.RemoveServiceWithDispose( def.EntityType );
                }
            }

            // Removing System.UserServicesInitialized means the ticket no longer marks user
            // services as initialized after they were disposed. Without a call context there is no
            // ticket, and this step is skipped.
            IInstanceTicket ticket = GetTicket();
            if ( ticket != null )
                ticket.Items.Remove( "System.UserServicesInitialized" );
        }


        /// <summary>
        /// Same removal as the parameterless overload, but against the container held by the given
        /// ticket instead of the current call's container. A null ticket, or a container that is
        /// not a ServiceContainer, makes it return without changing anything.
        /// </summary>
        public static void RemoveUserServices( IInstanceTicket ticket )
        {
            ServiceContainer sc = ticket?.ServiceContainer as ServiceContainer;
            if ( sc == null ) return;

            sc.RemoveServiceWithDispose( typeof( IBasket ) );
            sc.RemoveServiceWithDispose( typeof( IUser ) );
            sc.RemoveServiceWithDispose( typeof( IOrganization ) );
            sc.RemoveServiceWithDispose( typeof( IPerson ) );

            for ( int i = 0; i < _entityConfigs.Length; i++ )
            {
                EntityDefinition def = _entityConfigs[i];
                if ( def.RegisterAsUserService )
                {
                    sc.RemoveServiceWithDispose( def.EntityType );
                }
            }

            // The ticket cannot be null here, because a non-null sc was read from it.
            ticket.Items.Remove( "System.UserServicesInitialized" );
        }

        #endregion

        #region common services



        /// <summary>
        ///     Returns the portal cache store.
        /// </summary>
        public static ICacheStore GetCache()
        {
            return GetService<ICacheStore>();
        }

        /// <summary>
        /// Reads CurrentUser from the controller's User member on each call; nothing is cached
        /// here.
        /// </summary>
        public static IUser GetUser()
        {
            return PortalController.User.CurrentUser;
        }


        #endregion

        #region tickets & services

        /// <summary>
        ///     Returns the host item from the call context object.
        /// </summary>
        /// <returns></returns>
        public static IInstanceTicket GetTicket()
        {
            // Without an HTTP call context, for example on a background thread, there is no
            // ticket, and every caller must handle null.
            if ( HttpCallContext.Current == null ) return null;

            // The ticket lives in the per-call items under System.Ticket; the as-cast gives null
            // when the item is missing or of another type.
            IInstanceTicket ticket =
                HttpCallContext.Current.Items["System.Ticket"] as IInstanceTicket;

            return ticket;
        }

        /// <summary>
        ///     Returns the associated service instance for the specific service type, from the
        ///     currently associated service container (either application container or current user service container)
        /// </summary>
        public static object GetService(Type serviceType)
        {
            // GetServiceContainer decides which container answers the request, the user or the
            // application container.
            return GetServiceContainer().GetService(serviceType);
        }

        /// <summary>
        ///     Returns the associated service instance for the specific service type, from the
        ///     currently associated service container - either application container or current user service container.
        /// </summary>
        public static T GetService<T>()
        {
            return GetServiceContainer().GetService<T>();
        }


        /// <summary>
        /// Handler for synchronization status changes. When the sync named UITexts reaches
        /// Finished, the cached UI texts are cleared so they are no longer served from the old
        /// cache. Other syncs and other statuses are ignored.
        /// </summary>
        private static void synchronizationFinished( ISyncStatusChangedEvent eventArgs )
        {
            // Comparing from the literal side avoids a null reference when SyncName is null.
            if ( "UITexts".Equals( eventArgs.SyncName ) && eventArgs.ProcessStatus == ProcessStatus.Finished )
            {
                Globalization.ClearCachedTexts();
            }
        }

        #endregion

        #region call exceptions

        /// <summary>
        /// Returns last exception that occured on this call.
        /// </summary>
        /// <returns>Object describing the exception, null if no exception occured.</returns>
        public static Exception GetException()
        {
            // LastException is the default slot, shared by the unnamed overloads of SetException
            // and ClearException.
            return GetException("LastException");
        }

        /// <summary>
        /// Returns exception stored under specified name on this call;
        /// </summary>
        /// <param name="internalName">Internal exception identificator</param>
        /// <returns>Object describing the exception, null if no exception was stored under specified name</returns>
        public static Exception GetException(string internalName)
        {
            return GetException(internalName, false);
        }

        /// <summary>
        /// Returns exception stored under specified name on this call  and clears the baton.
        /// </summary>
        /// <param name="internalName">Internal exception identificator</param>
        /// <returns>Object describing the exception, null if not present of baton is already taken</returns>
        public static Exception GetException(string internalName, bool clear)
        {
            // Without a ticket this returns null. With clear set, the slot is removed after it is
            // read, so a second read returns null.
            IInstanceTicket ticket = GetTicket();
            if (ticket != null && ticket.Items != null)
            {
                // The as-cast returns null when the slot is empty or holds something other than an
                // Exception.
                Exception ex = ticket.Items[internalName] as Exception;
                // The clear comes after the read, so the caller still gets the exception that was
                // just removed.
                if (clear) ClearException(internalName);
                return ex;
            }
            else return null;
        }

        /// <summary>
        /// Sets exception on this call under its unique name.
        /// </summary>
        /// <param name="ex"></param>
        public static void SetException(Exception ex)
        {
            SetException("LastException", ex);
        }

        /// <summary>
        /// Sets exception on this call under its unique name.
        /// </summary>
        /// <param name="internalName">Internal exception identificator</param>
        /// <param name="ex">Exception</param>
        public static void SetException(string internalName, Exception ex)
        {
            // Outside a call context this does nothing, so a later GetException also returns null.
            IInstanceTicket ticket = GetTicket();
            if (ticket != null && ticket.Items != null)
            {
                // Assigning through the indexer replaces any earlier exception under the same
                // name; only the last one is kept.
                ticket.Items[internalName] = ex;
            }
        }

        /// <summary>
        /// Clears last exception that occured on this call.
        /// </summary>
        public static void ClearException()
        {
            ClearException("LastException");
        }

        /// <summary>
        /// Clears exception stored under specified name on this call; If there is no exception, operation is ignored.
        /// </summary>
        /// <param name="internalName">Unique exception name.</param>
        public static void ClearException(string internalName)
        {
            IInstanceTicket ticket = GetTicket();
            if (ticket != null && ticket.Items != null)
            {
                ticket.Items.Remove(internalName);
            }
        }

        #endregion

        #region Formatting

        /// <summary>
        /// Culture used by the formatting helpers below. It is resolved on first use from the
        /// FormattingCultureName setting, and an unknown name makes the CultureInfo constructor
        /// throw.
        /// </summary>
        public static CultureInfo FormattingCultureInfo
        {
            get
            {
                if ( _formattingCultureInfo == null )
                {
                    var config = Configuration.GetConfigurationValue( "FormattingCultureName" );

                    // An empty or missing setting falls back to
                    // Globalization.CurrentLanguageCulture. That value is cached as well, so later
                    // language changes do not reach it; a null from the fallback is resolved again
                    // on the next read.
                    _formattingCultureInfo = !string.IsNullOrEmpty( config ) ? new CultureInfo( config ) : Globalization.CurrentLanguageCulture;
                }

                return _formattingCultureInfo;
            }
        }

        /// <summary>
        /// Turns a template value into text. Null gives null and strings pass unchanged. The
        /// culture is the token's first non-null property among FormattingCultureName,
        /// FormattingCulture, CultureName and Culture, and otherwise FormattingCultureInfo. A Mask
        /// property takes priority for decimals, dates and any IFormattable. Without a mask,
        /// decimals whose field name contains Price or VAT use the price mask, and dates take a
        /// mask from the data type of the field's UI text. All other values use plain ToString.
        /// </summary>
        public static string Format( TokenInfo tokenInfo, object value, string fieldName = null )
        {
            if ( value == null )
                return null;

            if ( value is string )
                return (string)value;

            var culture = FormattingCultureInfo;
            string cultureName = null;

            if ( tokenInfo != null )
            {
                // The ?? chain takes the first property that returns non-null, so
                // FormattingCultureName wins over the more general names.
                cultureName = tokenInfo.GetPropertyValue( "FormattingCultureName" ) ?? tokenInfo.GetPropertyValue( "FormattingCulture" ) ?? tokenInfo.GetPropertyValue( "CultureName" ) ?? tokenInfo.GetPropertyValue( "Culture" );
            }

            if ( !string.IsNullOrEmpty( cultureName ) )
            {
                // A culture name that does not exist throws here.
                culture = new CultureInfo( cultureName );
            }

            string mask = tokenInfo?.GetPropertyValue( "Mask" );

            bool isInfoMask = !string.IsNullOrEmpty(mask);

            // Example: 12.5m with fieldName UnitPrice, no Mask and no culture property goes to
            // FormatPrice. The same value with Mask 0.000 gives 12.500 through FormatNumberExact.
            if ( value is decimal )
            {
                var dval = (decimal) value;
                // The price path is taken only when neither a mask nor an explicit culture was
                // given, because FormatPrice applies its own mask. The name test ignores case, so
                // BasePrice and vatAmount both match.
                if ( !isInfoMask && string.IsNullOrEmpty(cultureName) && !string.IsNullOrEmpty(fieldName) &&
                    (fieldName.IndexOf( "Price", StringComparison.InvariantCultureIgnoreCase ) > -1 ||
                        fieldName.IndexOf( "VAT", StringComparison.InvariantCultureIgnoreCase ) > -1 ) )
                {
                    return FormatPrice(dval);
                }
                // mask may be null here, and FormatNumberExact then uses the culture's general
                // decimal format.
                return FormatNumberExact( dval, mask, culture );
            }

            if ( value is DateTime )
            {
                var dateVal = (DateTime) value;
                if ( isInfoMask )
                {
                    return dateVal.ToString( mask, culture );
                }
                if ( !string.IsNullOrEmpty( fieldName ) )
                {
                    // The field's UI text, looked up with the token's Redefinition property when
                    // there is one, tells whether it holds a date, a time or both. Any other data
                    // type leaves mask null.
                    var tbText = Globalization.GetUIText( fieldName, tokenInfo?.GetPropertyValue("Redefinition", true) ) as IQIUIText;
                    if ( tbText != null )
                    {
                        if ( tbText.DataType == QIDataType.Date )
                        {
                            mask = "dd.MM.yyyy";
                        }
                        else if ( tbText.DataType == QIDataType.Time )
                        {
                            mask = "HH:mm:ss";
                        }
                        else if ( tbText.DataType == QIDataType.DateTime )
                        {
                            mask = "dd.MM.yyyy HH:mm:ss";
                        }
                    }
                }
                // FormatDateTime formats with FormattingCultureInfo, not with a culture named by
                // the token. A null mask makes it use the DateFormat setting or its defaults.
                return FormatDateTime( dateVal, mask );
            }

            // format is null for values that are not IFormattable.
            var format = value as IFormattable;

            if ( isInfoMask )
            {
                if ( format != null )
                    return format.ToString( mask, culture );

                // For values that are not formattable, the mask is used as a composite format
                // string. A Mask of Item {0} inserts the value, and a mask without braces comes
                // back as it is.
                return string.Format( culture, mask, value );
            }

            // Without a mask, ToString uses the thread's current culture, not the culture resolved
            // above.
            return value.ToString();
        }

        /// <summary>
        /// Formats the specified decimal using the decimal mask or decimal currency mask for prices depending on the object type.
        /// If the number is not decimal then default formatting is used.
        /// </summary>
        /// <param name="number">Number to be formatted</param>
        /// <returns>Formatted number</returns>
        public static string FormatDecimal(decimal number)
        {
            // DecimalMask is read once and cached, with 0.00 as the default, so 3.456m becomes
            // 3.46.
            if (_decimalFormat == null)
            {
                _decimalFormat = Configuration.GetConfigurationValue("DecimalMask") ?? "0.00";
            }
            return FormatNumber(number, _decimalFormat);
        }

        /// <summary>
        /// Formats the decimal mask or decimal currency mask using the culture settings according to the configuration.
        /// If the object is not decimal then  default formatting is used.
        /// Mask is loaded from the configuration using the specified configuration item name.
        /// If the configuration variable is NOT SET then uses the default decimal mask.
        /// </summary>
        /// <param name="number">Decimal number to be formatted</param>
        /// <param name="configItemName">Name of the configuration variable to select the mask from.</param>
        /// <returns>Formatted decimal number.</returns>
        public static string FormatDecimal(decimal number, string configItemName)
        {
            // A null or empty name falls back to the cached DecimalMask path.
            if (string.IsNullOrEmpty(configItemName)) return FormatDecimal(number);
            // Lookup order is the named setting, then DecimalMask, then 0.00. Unlike the
            // one-argument overload, nothing is cached here, so configuration is read on every
            // call.
            string decimalFormat = Configuration.GetConfigurationValue(configItemName) ?? Configuration.GetConfigurationValue("DecimalMask") ?? "0.00";
            return FormatNumber(number, decimalFormat);
        }

        /// <summary>
        /// Formats the decimal mask or decimal currency mask using the given format provider.
        /// If the object is not decimal then  default formatting is used.
        /// Mask is loaded from the configuration using the specified configuration item name.
        /// If the configuration variable is NOT SET then uses the default decimal mask.
        /// </summary>
        /// <param name="number">Decimal number to be formatted</param>
        /// <param name="configItemName">Name of the configuration variable to select the mask from.</param>
        /// <returns>Formatted decimal number.</returns>
        public static string FormatDecimal(decimal number, string configItemName, NumberFormatInfo numberFormatInfo)
        {
            if (string.IsNullOrEmpty(configItemName)) return FormatDecimal(number);
            string decimalFormat = Configuration.GetConfigurationValue(configItemName) ?? Configuration.GetConfigurationValue("DecimalMask") ?? "0.00";
            // The given provider is used directly, bypassing FormatNumber, so the
            // NumberGroupSeparator setting is not applied. The empty-name shortcut two lines above
            // ignores numberFormatInfo.
            return number.ToString(decimalFormat, numberFormatInfo);
        }

        /// <summary>
        /// Formats the price mask or price currency mask using the culture settings according to the configuration.
        /// If the object is not decimal then  default formatting is used.
        /// </summary>
        /// <param name="number">Price number to be formatted</param>
        /// <returns>Formatted price number.</returns>
        public static string FormatPrice(decimal price, IFormatProvider formatProvider = null)
        {
            // PriceMask is read once and cached. Its default C is the standard currency format, so
            // the symbol and decimal count come from the provider's NumberFormat.
            if (_priceFormat == null)
            {
                _priceFormat = Configuration.GetConfigurationValue("PriceMask") ?? "C";
            }
            return FormatNumber(price, _priceFormat, formatProvider);
        }

        /// <summary>
        /// Formats the specified number using the decimal mask or currency mask using the given format provider and default decimal or price mask if format is null.
        /// </summary>
        /// <param name="number">Number to be formatted</param>
        /// <param name="format">Optional number format. If not provided the decimal formatting is used.</param>
        /// <param name="formatProvider">Optional format provider. If not provided current culture provider is used.</param>
        /// <returns>Formatted number string</returns>
        public static string FormatNumber(decimal number, string format, IFormatProvider formatProvider = null)
        {
            // The provider is replaced by FormattingCultureInfo only when format is null; a
            // provider passed together with a null format is dropped.
            if ( format is null )
            {
                var culture = FormattingCultureInfo;
                formatProvider = (IFormatProvider)culture ?? NumberFormatInfo.CurrentInfo;
            }

            // When NumberGroupSeparator is configured, it is written into the provider's
            // NumberFormat, and that NumberFormatInfo becomes the provider. This happens only when
            // the provider is a CultureInfo; NumberFormatInfo.CurrentInfo or any other provider
            // fails the as-cast and is used unchanged. The change is made on the culture object
            // itself, so it stays on that shared instance. Example: a space separator with mask
            // #,##0.00 turns 1234.5 into 1 234.50.
            var sep = Configuration.GetConfigurationValue("NumberGroupSeparator");
            if (sep != null)
            {
                var fi = (formatProvider ?? NumberFormatInfo.CurrentInfo) as CultureInfo;
                if (fi?.NumberFormat != null)
                {
                    fi.NumberFormat.NumberGroupSeparator = sep.ToString();
                    formatProvider = fi.NumberFormat;
                }
            }
            return FormatNumberExact(number, format, formatProvider);
        }

        /// <summary>
        /// Formats the specified number using the given number format and format provider.
        /// </summary>
        /// <param name="number">Number to be formatted</param>
        /// <param name="format">Optional number format. If not provided the decimal formatting is used.</param>
        /// <param name="formatProvider">Optional format provider. If not provided current culture provider is used.</param>
        /// <returns>Formatted number string</returns>
        public static string FormatNumberExact(decimal number, string format, IFormatProvider formatProvider = null)
        {
            // A null or empty format uses the provider's general format, and a null provider means
            // the current culture.
            return string.IsNullOrEmpty(format) ? number.ToString(formatProvider) : number.ToString(format, formatProvider);
        }

        /// <summary>
        /// Formats the specified date and time using given date format or key 'DateFormat' from configuration and the current culture.
        /// </summary>
        /// <param name="dateTime">Date and time to be formatted</param>
        /// <param name="format">Optional date and time format or null</param>
        /// <returns></returns>
        public static string FormatDateTime(DateTime dateTime, string format = null)
        {
            // Format precedence is the caller's format, then the DateFormat setting, then a
            // default chosen by the time of day. A value at midnight gives dd.MM.yyyy; one at
            // 14:05:00 gives dd.MM.yyyy HH:mm:ss.
            var culture = FormattingCultureInfo;
            var formatProvider = (IFormatProvider)culture ?? DateTimeFormatInfo.CurrentInfo;

            // Milliseconds are not checked, so a value 500 ms after midnight counts as date-only.
            bool hasTime = dateTime.Hour != 0 || dateTime.Minute != 0 || dateTime.Second != 0;

            format = format ?? Configuration.GetConfigurationValue("DateFormat") ?? (hasTime ? "dd.MM.yyyy HH:mm:ss" : "dd.MM.yyyy");

            // format can be empty here only when the caller or the DateFormat setting supplies an
            // empty string, and then the provider's general format is used.
            return string.IsNullOrEmpty(format) ? dateTime.ToString(formatProvider) : dateTime.ToString(format, formatProvider);
        }

        #endregion

        #region asynchronous operations

        /// <summary>
        /// Raises a pause request for asynchronous operations through the events controller, with
        /// null as the first argument and waitFor passed on. The effect depends on the handlers
        /// subscribed to IAsyncOpStatusChangeRequest.
        /// </summary>
        public static void StopAsyncOperations(bool waitFor)
        {
            Events.Invoke<IAsyncOpStatusChangeRequest>(new AsyncOpStatusChangeRequest(null, AsyncOpStatus.Pause, waitFor));
        }

        /// <summary>
        /// Raises a start request with its third argument true. The StartSynchronizations flag is
        /// stored in the request's items for handlers to read.
        /// </summary>
        public static void StartAsyncOperations( bool startSynchronizations )
        {
            AsyncOpStatusChangeRequest request = new AsyncOpStatusChangeRequest( null, AsyncOpStatus.Start, true );
            request[ "StartSynchronizations" ] = startSynchronizations;
            Events.Invoke<IAsyncOpStatusChangeRequest>( request );
        }

        #endregion

        #region thread aborts

        /// <summary>
        /// Reports whether the named slot System.AbortRequested holds true for the current thread.
        /// Data slots belong to one thread, so a flag set on another thread is not seen. With
        /// clearFlag, a true flag is reset to null and the next call returns false; a false or
        /// missing flag is left alone.
        /// </summary>
        public static bool ThreadAbortRequested(bool clearFlag)
        {
            var data = Thread.GetData(Thread.GetNamedDataSlot("System.AbortRequested"));

            if ( data != null && (data is bool && (bool) data) )
            {
                if ( clearFlag )
                    Thread.SetData( Thread.GetNamedDataSlot( "System.AbortRequested" ), null );

                return true;
            }

            return false;
        }
        #endregion

        #region templates

        /// <summary>
        /// Resolves template tags by prefix. For config, attributeName is looked up first as
        /// namespace.name when it contains a dot, then in the user, eShop, HelpDesk and Publish
        /// namespaces, and finally with a null namespace. The tag is marked handled even when
        /// nothing is found. The global prefix and any other prefix stay unhandled and return null,
        /// and a null prefix throws.
        /// </summary>
        public static object GetGlobalTemplateValue(string prefix, string attributeName, TokenInfo tokenInfo, out bool handled)
        {
            handled = false;

            // Prefixes are compared without regard to case.
            if (prefix.Equals("global", StringComparison.InvariantCultureIgnoreCase))
            {
                //specific global tags to be handled by callee - body, style tags etc...
            }
            else if (prefix.Equals("config", StringComparison.InvariantCultureIgnoreCase))
            {
                object value = null;
                // Only the first dot splits, so a.b.c becomes namespace a and name b.c.
                int dot = attributeName.IndexOf('.');
                if (dot > -1)
                {
                    string namespaceName = attributeName.Substring(0, dot);
                    string name = attributeName.Substring(dot + 1);
                    value = Configuration.GetConfigurationValue(namespaceName, name);
                }


                // Also reached when the dotted lookup found nothing; the full dotted name is then
                // looked up in each namespace.
                if (value == null)
                    value =
                        Configuration.GetConfigurationValue("user", attributeName) ??
                        Configuration.GetConfigurationValue("eShop", attributeName) ??
                        Configuration.GetConfigurationValue("HelpDesk", attributeName) ??
                        Configuration.GetConfigurationValue("Publish", attributeName) ??
                        Configuration.GetConfigurationValue(null, attributeName);

                // PricesStated is stored as a number and is turned into the enum text under
                // Config.CurrentPricesStated, using the token's Redefinition when a token is
                // given. A value that is not numeric is returned as read.
                if (value != null &&
                    "PricesStated".Equals(attributeName, StringComparison.InvariantCultureIgnoreCase))
                {
                    //special case for 'PricesStated'
                    int iValue;
                    if (int.TryParse(value.ToString(), out iValue))
                    {
                        if (tokenInfo == null)
                            value = Globalization.GetEnumText("Config.CurrentPricesStated", iValue);
                        else
                            value = Globalization.GetEnumText("Config.CurrentPricesStated",
                                tokenInfo.GetPropertyValue("Redefinition"), iValue);
                    }
                }
                handled = true; //always - if key is not found string representation of key is generated
                return value;
            }

            return null;
        }

        #endregion

        #region aspx portal controller

        /// <summary>
        /// Static flag shared by all requests; it is read and written without synchronization.
        /// </summary>
        public static bool IsUpdating
        {
            get { return _isUpdating; }
            set { _isUpdating = value; }
        }

        #endregion

        #region data import


        /// <summary>
        /// Name of the running import, added to every line that WriteToLogFile writes. It is
        /// static, so concurrent imports share one value.
        /// </summary>
        public static string CurrentImport
        {
            get { return _currentImport; }
            set { _currentImport = value; }
        }

        /// <summary>
        /// Formatted texts on pages can contain images that might be pending for resizing so that we cannot simply copy such images
        /// to the page directory even on import stage.
        /// This method processes the formatted text property on the current entity and associated images in BASE64.
        /// For each image, the corresponding QIFormattedTextImage object is created.
        /// In the import file, the images are stored as part of System.ImportElement meta element.
        /// </summary>
        /// <param name="entity">Entity from import file.</param>
        /// <param name="propertyName">Name of the property whose text value is to be processed</param>
        /// <param name="processedHtml">Output parameter to receive the processed formatted text.</param>
        /// <returns>True if processed, false if no formatted text structure exists or the property value is empty.</returns>
        public class DataImport
        {
            /// <summary>
            /// XmlIn of an import call to the QI application server (the configured method + "_ex"): {0} ExtAppID, then what
            /// narrows the records sent ({1} LastUpdate: changed since, {2} IC, {3} U, {4} InternalID, {5} StartPosition,
            /// {6} Count), {7} the import method type (System.ImportMethodType of the records), {8} language, {9} filter; empty: not narrowed.
            /// </summary>
            public const string Query = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Import ExtAppID=\"{0}\" LastUpdate=\"{1}\" IC=\"{2}\" U=\"{3}\" InternalID=\"{4}\" StartPosition=\"{5}\" Count=\"{6}\" ImportMethodType=\"{7}\" Language=\"{8}\" Filter=\"{9}\" />";

            /// <summary>
            /// Adds a line to the data import's log of the day (~/logs/DataImport_yyyy-MM-dd.log) with the current import's name;
            /// write errors are swallowed so that logging never interrupts the import.
            /// </summary>
            public static void WriteToLogFile(string text)
            {
                try
                {
                    // Outside a hosted application MapPath can return null, and the exception that
                    // follows is swallowed like any other write error.
                    string logDir = System.Web.Hosting.HostingEnvironment.MapPath("~/logs");
                    Directory.CreateDirectory(logDir);
                    // One file per local calendar day from DateTime.Now. Each entry ends with a
                    // bare \n on every platform.
                    File.AppendAllText(string.Format("{0}/DataImport_{1:yyyy-MM-dd}.log", logDir, DateTime.Now), string.Format("{0:yyyy-MM-dd HH:mm:ss} - {1}: {2}\n", DateTime.Now, CurrentImport, text));
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Reads the import element stored on the entity, as an XmlElement or as XML text, and
            /// deletes every QIFormattedTextImage already stored for the entity's IC and U. For
            /// each FTImage whose AttributeName matches propertyName, it creates an image entity
            /// from the Base64 Image, converts formats that are not supported to PNG and points src
            /// attributes in the property HTML at the image URL. New entities are saved in one
            /// batch, and true with processedHtml is returned only when an FTImages element exists.
            /// </summary>
            public static bool HandleFormattedTextImages( IEntity entity, string objectName, string propertyName, out string processedHtml )
            {
                processedHtml = null;

                //property by name not exist on entity
                if ( entity.IsPropertyEmpty( propertyName ) )
                    return false;

                // System.ImportElement is either the import file's XmlElement or its XML text; any
                // other type leaves ftImages null.
                var resourcesParent = entity["System.ImportElement"];
                if ( resourcesParent != null )
                {
                    XmlElement ftImages = null;
                    var element = resourcesParent as XmlElement;
                    if ( element != null )
                    {
                        ftImages = element["FTImages"];
                    }
                    else
                    {
                        var s = resourcesParent as string;
                        if ( s != null )
                        {
                            var doc = new XmlDocument();
                            // Malformed XML throws here, and the method does not catch it.
                            doc.LoadXml( s );

                            ftImages = doc.DocumentElement["FTImages"];
                        }
                    }
                    // entity[IC] must be a boxed long and entity[U] a boxed int; the unboxing
                    // casts throw for other numeric types.
                    var condition = PortalUtils.AddICUCondition( "ObjectIC", "ObjectU", (long) entity["IC"], (int) entity["U"] );
                    // Earlier images are removed for all attributes of the entity, and also when
                    // the import has no FTImages, in which case the method returns false after the
                    // removal.
                    EntityHelper.RemoveEntities<IQIFormattedTextImage>( condition );

                    if (ftImages != null)
                    {
                        //construct part with image BASE64
                        StringBuilder builder = new StringBuilder(entity[propertyName] as string);
                        // GetElementsByTagName searches all descendants, not only direct children.
                        XmlNodeList nodes = ftImages.GetElementsByTagName("FTImage");
                        List<IEntity> entitiesToBeSaved = new List<IEntity>(nodes.Count);
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            var ftImage = nodes[i] as XmlElement;
                            // The attribute name is matched without regard to case; images of the
                            // entity's other formatted properties are skipped.
                            if (!propertyName.Equals(ftImage.GetAttribute("AttributeName"), StringComparison.InvariantCultureIgnoreCase)) continue;

                            // A missing or non-numeric ObjectIC or ObjectU makes Parse throw.
                            // Nothing from this call is saved then, but the earlier removal has
                            // already run.
                            long ic = long.Parse(ftImage.GetAttribute("ObjectIC"));
                            int u = int.Parse(ftImage.GetAttribute("ObjectU"));
                            string attributeName = ftImage.GetAttribute("AttributeName");
                            string fileName = ftImage.GetAttribute("FileName");

                            // The original name is kept because the HTML still refers to it; it is
                            // the text searched for when src is replaced.
                            string sourceName = fileName;
                            
                            IQIFormattedTextImage entity2 = null;
                            // Without an Image child no entity is created, but the src is still
                            // rewritten to the image URL.
                            XmlElement fileImage = ftImage["Image"];
                            if (fileImage != null)
                            {
                                entity2 = EntityHelper.CreateNewEntity<IQIFormattedTextImage>();
                                entity2.ObjectIC = ic;
                                entity2.ObjectU = u;
                                entity2.ObjectName = objectName;
                                entity2.AttributeName = attributeName;
                                entity2.FileName = fileName;
                                entity2.Image = Convert.FromBase64String(fileImage.InnerText);
                                entitiesToBeSaved.Add(entity2);
                            }

                            // Path.GetExtension returns the dotted form such as .JPG. It is
                            // lowercased and stripped to jpg for the check against
                            // Settings.SupportedImageFormats, and a name without an extension
                            // counts as png.
                            string extension = Path.GetExtension(fileName);
                            string tempExtension = extension;
                            if (string.IsNullOrEmpty(extension))
                            {
                                extension = "png";
                            }
                            else
                            {
                                extension = extension.ToLowerInvariant();
                                if (extension.StartsWith(".")) extension = extension.Substring(1);
                            }

                            // Example: for logo.bmp, if bmp is not among the supported formats,
                            // the URL name becomes logo.png and the bytes are converted to PNG. If
                            // the conversion throws, the URL name goes back to logo.bmp, and the
                            // entity keeps its original bytes and name.
                            if (Array.IndexOf(Settings.SupportedImageFormats, extension) == -1)
                            {
                                extension = "png";

                                // Replace changes every occurrence of the old extension text in
                                // the name, not just the last one.
                                fileName = fileName.Replace(tempExtension, "." + extension);
                                if ( entity2 != null )
                                {
                                    try
                                    {
                                        bool changed;
                                        entity2.Image = TELVINIA.Utils.Graphics.ImageHelper.ChangeImageFormat( entity2.Image,
                                                                                     ImageFormat.Png,
                                                                                     out changed );
                                        entity2.FileName = fileName;
                                    }
                                    catch ( Exception )
                                    {
                                        // ignored
                                        fileName = sourceName;
                                    }
                                }
                            }
                            // For IC 15, U 2, attribute Body and file a.png, this gives the
                            // encoded web name followed by -_a15_2.aspx?fm=ft&name=Body_a.png.
                            // InvariantCulture keeps IC and U free of group separators.
                            string url = string.Format(CultureInfo.InvariantCulture, "{0}-_a{1}_{2}.aspx?fm=ft&name={3}_{4}",
                                HttpUtility.UrlEncode(TELVINIA.Web.Utils.CreateWebName("FormattedTextImage", "Default")), ic, u, 
                                HttpUtility.UrlEncode(attributeName), HttpUtility.UrlEncode(fileName));

                            // Only references written exactly as src="name" with double quotes are
                            // replaced; other spellings stay as they are.
                            builder.Replace("src=\"" + sourceName + "\"", "src=\"" + PortalUtils.PrepareUrl(url) + "\"");
                        }
                        processedHtml = builder.ToString();
                        // All new image entities are saved in one call after the loop, and only
                        // when there is at least one.
                        if ( entitiesToBeSaved.Count > 0 )
                            EntityHelper.SaveEntities( entitiesToBeSaved.ToArray() );

                        return true;
                    }
                }

                return false;
            }
        }
        #endregion

        #region confiuration
        public static void RestartApplication()
        {
            // HttpRuntime.UnloadAppDomain asks ASP.NET to unload the application domain; the
            // application starts again on the next request.
            HttpRuntime.UnloadAppDomain();
        }

        #endregion

        #region diagnostics
        /// <summary>
        /// Memory diagnostics: a configured limit triggers a forced collection and a log entry, and
        /// memory figures are written to the log when configured.
        /// </summary>
        public static class Diagnostics
        {
            /// <summary>
            /// Becomes true only after the limit has been read, using the double-checked pattern
            /// under _syncObject in initializeMemoryInfo.
            /// </summary>
            private static volatile bool _memInfoInitialized;
            /// <summary>
            /// Limit in megabytes from System/PoolMemoryLimit; -1 when the value is missing or not
            /// a number, which disables CheckMemory.
            /// </summary>
            private static int _memLimitInMB;
            /// <summary>
            /// Null until LogMemoryInfo first reads the setting.
            /// </summary>
            private static bool? _logMemoryInfo;
            public static void WriteDebugLine(string message)
            {
                PortalController.Logging.LogItem(LogItemTypes.Debug, null, null, message);
            }

            /// <summary>
            /// Loads the configured limit on the first call, then checks against it.
            /// </summary>
            public static void CheckMemory()
            {
                initializeMemoryInfo();
                CheckMemory(_memLimitInMB);
            }

            /// <summary>
            /// A limit of 512 gives a threshold of 512*1024*1024 = 536,870,912 bytes. The long
            /// literal keeps the product from overflowing int for limits of 2048 MB and above.
            /// Below the threshold nothing happens; above it, a full forced collection runs and the
            /// sizes after it are logged.
            /// </summary>
            public static void CheckMemory(int memLimitInMB)
            {
                if (memLimitInMB <= 0) return;
                var total = GC.GetTotalMemory(false);
                if (total <= memLimitInMB * 1024L * 1024L) return;

                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                // GetTotalMemory(true) lets collection finish before measuring, so the logged heap
                // size is the one after the forced collection.
                var totalAfter = GC.GetTotalMemory(true);
                string msg;
                // The Process object is disposed as soon as its sizes are read.
                using (var process = System.Diagnostics.Process.GetCurrentProcess())
                {
                    msg = string.Format("Performing GC - memory limit exceeded. GC: {0}, WorkingSet: {1}, PrivateMemorySize: {2}, VMSize: {3}",
                        totalAfter.ToString(NumberFormatInfo.InvariantInfo),
                        GetWorkingSet().ToString(NumberFormatInfo.InvariantInfo),
                        process.PrivateMemorySize64.ToString(NumberFormatInfo.InvariantInfo),
                        process.VirtualMemorySize64.ToString(NumberFormatInfo.InvariantInfo));
                }

                Logging.LogItem(LogItemTypes.Debug, "Diagnostics.CheckMemory", null, msg);
            }


            /// <summary>
            /// forceWrite bypasses the LogMemoryInfo setting. Otherwise the setting is read once
            /// and cached, so later configuration changes are not seen by this process.
            /// </summary>
            public static void LogMemoryInfo(bool forceWrite = false, string functionName = null)
            {
                if (!forceWrite)
                {
                    if (_logMemoryInfo == null)
                    {
                        _logMemoryInfo = TELVINIA.Utils.Tools.ToBool(Configuration.GetConfigurationValue("LogMemoryInfo"));
                    }

                    if (_logMemoryInfo != true)
                    {
                        return;
                    }
                }

                Logging.LogItem(LogItemTypes.Debug, functionName, null, GetMemoryInfoString());
            }

            public static string GetMemoryInfoString()
            {
                return Memory.GetMemoryInfoString();                
            }


            /// <summary>
            /// Double-checked initialization: the volatile flag is read before and again inside the
            /// lock. If no configuration manager exists yet, the flag stays false and a later call
            /// retries.
            /// </summary>
            private static void initializeMemoryInfo()
            {
                var memInfoInitialized = _memInfoInitialized;
                if (memInfoInitialized) return;

                lock (_syncObject)
                {
                    memInfoInitialized = _memInfoInitialized;
                    if (memInfoInitialized) return;

                    IConfigManager configMgr = Configuration.GetConfigurationManager();
                    if (configMgr != null)
                    {
                        memInfoInitialized = true;
                        var val = configMgr.GetValue("System", "PoolMemoryLimit");
                        if (!int.TryParse(val, out _memLimitInMB))
                        {
                            _memLimitInMB = -1;
                        }
                        // The barrier and the volatile write publish _memLimitInMB to other
                        // threads before the flag that marks it ready.
                        Thread.MemoryBarrier();
                        _memInfoInitialized = memInfoInitialized;
                    }
                }

            }
            public static long GetTotalMemory()
            {
                return Memory.GetTotalMemory();
            }

            public static long GetWorkingSet()
            {
                return Memory.GetWorkingSet();
            }

        }
        #endregion

        #region SSL certificates

        /// <summary>
        /// Has the RemoteCertificateValidationCallback signature, so it can be used as a validation
        /// callback; the decision itself is made in checkCert.
        /// </summary>
        public static bool CheckCert(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslpolicyerrors)
        {
            return checkCert(sender, certificate, chain, sslpolicyerrors);
        }

        /// <summary>
        /// Accepts when there are no policy errors or AcceptAllSslCertificates is on. On chain
        /// errors, it accepts a self-signed certificate when AcceptSelfSignedSslCertificates is on
        /// and every other status is NoError. If no chain status reports an invalid signature, it
        /// also accepts when an element equals _sslCertificate or matches a local-machine
        /// certificate found by subject key identifier. Otherwise only an exact match of the
        /// presented certificate with _sslCertificate passes.
        /// </summary>
        private static bool checkCert(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // The setting defaults to false, so it must be set explicitly to accept every
            // certificate.
            if (sslPolicyErrors == SslPolicyErrors.None
                || TELVINIA.Utils.Tools.StringToBool(Configuration.GetConfigurationValue(null, "AcceptAllSslCertificates", "false")))
                return true;

            // A name mismatch or a missing certificate without chain errors skips this block and
            // reaches the final _sslCertificate comparison.
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0 && chain != null)
            {

                if (TELVINIA.Utils.Tools.StringToBool(Configuration.GetConfigurationValue(null, "AcceptSelfSignedSslCertificates", "false")))
                {
                    // An empty ChainStatus gives no self-signed acceptance here, and the chain
                    // checks below still run.
                    if ( chain.ChainStatus != null && chain.ChainStatus.Length > 0 )
                    {
                        bool isAcceptable = true;
                        foreach ( var cs in chain.ChainStatus )
                        {
                            // Status is compared by equality, so an entry that combines
                            // UntrustedRoot with another flag is not skipped. The subject test
                            // uses the presented certificate, not the chain element.
                            if (cs.Status == X509ChainStatusFlags.UntrustedRoot &&
                                certificate.Subject == certificate.Issuer )
                            {
                                continue;
                            }
                            else if (cs.Status != X509ChainStatusFlags.NoError)
                            {
                                isAcceptable = false;
                                break;
                            }
                        }
                        if ( isAcceptable ) return true;
                    }
                }
                // Any NotSignatureValid status skips the element walk.
                if (chain.ChainElements != null && !hasInvalidSignature(chain))
                {
                    var elements = chain.ChainElements.GetEnumerator();
                    while (elements.MoveNext())
                    {
                        X509ChainElement element = elements.Current;
                        var cert = element.Certificate; 

                        // A match with the stored certificate anywhere in the chain, leaf or
                        // issuer, is accepted.
                        if (_sslCertificate != null && sameCertificate(_sslCertificate, cert))
                            return true;

                        var extensions = cert.Extensions.GetEnumerator();
                        while (extensions.MoveNext())
                        {
                            var extension = extensions.Current;
                            if (extension.Oid.Value == "2.5.29.14")
                            {
                                var ext = (X509SubjectKeyIdentifierExtension)extension;
                                var keyid = ext.SubjectKeyIdentifier;

                                // Stores are tried in the order Root, AuthRoot,
                                // CertificateAuthority of the local machine, and the first hit is
                                // used; lookup errors count as no hit.
                                X509Certificate authority = findCertBySubjectKeyIdentifier(keyid, StoreName.Root, StoreLocation.LocalMachine);
                                if (authority == null) authority = findCertBySubjectKeyIdentifier(keyid, StoreName.AuthRoot, StoreLocation.LocalMachine);
                                if (authority == null) authority = findCertBySubjectKeyIdentifier(keyid, StoreName.CertificateAuthority, StoreLocation.LocalMachine);

                                // The store certificate must be byte-identical to the chain
                                // element, so another certificate with the same key identifier is
                                // rejected.
                                if (authority != null && sameCertificate(authority, cert))
                                    return true;

                                // Only the first subject key identifier extension of each element
                                // is examined.
                                break;
                            }
                        }
                    }
                }
            }
            // Every case not accepted above ends here: without a stored certificate the result is
            // false.
            if (_sslCertificate != null)
            {
                return certificate != null && sameCertificate(_sslCertificate, certificate);
            }
            return false;
        }

        private static bool sameCertificate(X509Certificate a, X509Certificate b)
        {
            // Compares the DER bytes, so two objects loaded from different sources still count as
            // the same certificate when their encodings match.
            var rawA = a.GetRawCertData();
            var rawB = b.GetRawCertData();
            return rawA != null && rawB != null && rawA.SequenceEqual(rawB);
        }

        private static bool hasInvalidSignature(X509Chain chain)
        {
            if (chain.ChainStatus == null) return false;
            foreach (var cs in chain.ChainStatus)
            {
                // This is a flag test, so NotSignatureValid combined with other flags still
                // counts.
                if ((cs.Status & X509ChainStatusFlags.NotSignatureValid) != 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first certificate in the given store whose issuer distinguished name
        /// matches. The true argument restricts the search to valid certificates.
        /// </summary>
        private static X509Certificate findCertByIssuer(string issuer, StoreName storeName, StoreLocation storeLocation )
        {
            try
            {
                // The store is closed in finally even when Find throws, and the outer catch turns
                // any failure into null.
                var store = new X509Store( storeName, storeLocation );

                try
                {
                    store.Open( OpenFlags.ReadOnly );

                    var certs = store.Certificates.Find( X509FindType.FindByIssuerDistinguishedName, issuer, true );

                    if ( certs != null && certs.Count > 0 )
                    {
                        return certs[ 0 ];
                    }
                }
                finally
                {
                    store.Close();
                }
            }
            catch ( Exception )
            {
                // intentionally ignored
            }

            return null;
        }


        /// <summary>
        /// Same lookup pattern as findCertByIssuer, but keyed by the subject key identifier as the
        /// hex string that X509SubjectKeyIdentifierExtension returns.
        /// </summary>
        private static X509Certificate findCertBySubjectKeyIdentifier(string subjectKeyIdentifier, StoreName storeName, StoreLocation storeLocation)
        {
            try
            {
                var store = new X509Store(storeName, storeLocation);

                try
                {
                    store.Open(OpenFlags.ReadOnly);

                    // validOnly is true, so expired or otherwise invalid store certificates are
                    // not returned and cannot make checkCert accept.
                    var certs = store.Certificates.Find(X509FindType.FindBySubjectKeyIdentifier, subjectKeyIdentifier, true);

                    if (certs != null && certs.Count > 0)
                    {
                        return certs[0];
                    }
                }
                finally
                {
                    store.Close();
                }
            }
            catch (Exception)
            {
                // intentionally ignored
            }

            return null;
        }

        #endregion

        #region DPortal
        /// <summary>
        /// Backed by _DPortalFileName; stored and returned without checks or locking.
        /// </summary>
        public static string DPortalPending
        {
            get { return _DPortalFileName; }
            set { _DPortalFileName = value; }
        }


        #endregion

        #region data compression

        /// <summary>
        /// Gzip helpers for text built on SharpZipLib streams; a null input gives null.
        /// </summary>
        public static class Compression
        {
            /// <summary>
            /// The StreamWriter default encoding is UTF-8, and UnzipText's StreamReader decodes
            /// UTF-8 by default, so the round trip keeps the text.
            /// </summary>
            public static byte[] ZipText(string text)
            {
                if ( text == null ) return null;

                using ( Stream destStream = new MemoryStream() )
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    using ( GZipOutputStream zipStream = new GZipOutputStream( destStream ) )
#pragma warning restore CS0618 // Type or member is obsolete
                    {
                        using ( StreamWriter writer = new StreamWriter( zipStream ) )
                        {
                            writer.Write( text );
                            writer.Flush();
                            // Finish writes the gzip trailer while the streams are still open;
                            // reading destStream before this would return incomplete data.
                            zipStream.Finish();

                            // The buffer is sized to the whole compressed stream and filled after
                            // rewinding to the start.
                            byte[] ret = new byte[ destStream.Length ];
                            destStream.Seek( 0, SeekOrigin.Begin );
                            destStream.Read( ret, 0, ret.Length );
                            return ret;
                        }
                    }
                }
            }

            /// <summary>
            /// Data that is not valid gzip makes the stream throw, and nothing here catches it.
            /// </summary>
            public static string UnzipText( byte[] bytes )
            {
                if ( bytes == null ) return null;

                using ( Stream sourceStream = new MemoryStream( bytes ) )
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    using ( GZipInputStream zipStream = new GZipInputStream( sourceStream ) )
#pragma warning restore CS0618 // Type or member is obsolete
                    {
                        using ( StreamReader reader = new StreamReader( zipStream ) )
                        {
                            string s = reader.ReadToEnd();
                            return s;
                        }
                    }
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Resolves the application events controller lazily with double-checked locking on
        /// _syncObject. When the container has none, a new AppEventsController is created only
        /// after initialization. Before that null is returned and stored, so a later call tries
        /// again.
        /// </summary>
        public static IAppEventsController Events
        {
            get
            {
                var events = _appEventsController;
                if (events == null)
                {
                    lock (_syncObject)
                    {
                        events = _appEventsController;
                        if (events == null)
                        {
                            events = GetService<IAppEventsController>();
                            if ( events == null && IsInitialized )
                                events = new AppEventsController();

                            // The barrier publishes the finished controller to other threads
                            // before the field that holds it.
                            Thread.MemoryBarrier();
                            _appEventsController = events;
                        }
                    }
                }

                return events;
            }
            
        }

        #endregion


        internal static partial class Internals
        {
            /// <summary>
            /// Refuses an address that has ten or more strikes, counted within 30 seconds of its
            /// latest strike; DevelopmentPortal turns the check off. Example: after ten AddBadIP
            /// calls the score is 10 and the address is refused. Thirty seconds after the last
            /// strike the entry is dropped and the address is allowed again.
            /// </summary>
            public static bool CheckIP(string ip)
            {
                if (TELVINIA.Utils.Tools.StringToBool(Configuration.GetConfigurationValue(null, "DevelopmentPortal"))) return true;
                var found = false;
                (int Score, long timeStamp) badIPInfo = default;
                _sync.Read(o => { found = _badIPList.TryGetValue(ip, out badIPInfo); });

                if (found)
                {
                    long now = System.Diagnostics.Stopwatch.GetTimestamp();
                    // The elapsed Stopwatch ticks are passed through TimestampToMilliseconds and
                    // compared with 30000.
                    if ( TimestampToMilliseconds( now - badIPInfo.timeStamp ) > 30000)
                    {
                        // Deleting the expired entry means the next strike starts again at score
                        // 1.
                        _badIPList.Remove(ip);
                        return true;
                    }

                    // A score of 9 or lower is still allowed.
                    return (badIPInfo.Score < 10);
                }

                return true;
            }

            public static void AddBadIP(string ip)
            {
                if (TELVINIA.Utils.Tools.StringToBool(Configuration.GetConfigurationValue("DisableSecurityIPBan"))) return;

                var allowedIPs = Configuration.GetConfigurationValue(null, "AllowedIPAddresses", "127.0.0.1");
                // This is an ordinal substring search over the raw setting text.
                if (allowedIPs.IndexOf(ip, StringComparison.Ordinal) > -1) return;

                _sync.Write(o =>
                {
                    if (_badIPList.TryGetValue(ip, out var badIPInfo))
                    {
                        // The increment raises the score before it is stored, and Sleep uses the
                        // new score.
                        _badIPList[ip] = (++badIPInfo.Score, System.Diagnostics.Stopwatch.GetTimestamp());
                        Thread.Sleep(badIPInfo.Score * 1000);
                    }
                    else
                    {
                        _badIPList.Add(ip, (1, System.Diagnostics.Stopwatch.GetTimestamp()));
                    }
                } );
            }

            /// <summary>
            /// Scans the lowercased raw URL for each entry of _badContent. It returns false when an
            /// entry appears and no fulltext= comes before it, and true when every hit follows
            /// fulltext= or no entry appears. It also returns false when there is no HTTP request.
            /// </summary>
            public static bool CheckQueryString()
            {
                var request = HttpContext.Current?.Request;
                if (request == null) return false;
                var url = request.RawUrl.ToLowerInvariant();
                for (var i = 0; i < _badContent.Length; i++)
                {
                    var bi = url.IndexOf(_badContent[i], StringComparison.Ordinal);
                    if (bi <= -1) continue;
                    // fulltext= before the hit means the match lies inside a full-text search
                    // value; only the first occurrence of fulltext= is considered.
                    var ind = url.IndexOf("fulltext=", StringComparison.InvariantCultureIgnoreCase);
                    if (ind == -1 || ind > bi) return false;
                }

                return true;
            }

        }


        /// <summary>
        /// Releases the stored certificate and logs shutdown details: memory, thread, shutdown
        /// reason and both stacks. Errors there are swallowed so the remaining steps still run. It
        /// then sets the disposing flag, disposes the timer, pauses async operations while waiting
        /// for them, and removes all application services.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_sslCertificate != null)
                {
                    // Reset releases the certificate's resources before the object is disposed.
                    _sslCertificate.Reset();
                    _sslCertificate.Dispose();
                }

                string message, stack;
                TELVINIA.Web.Utils.GetShutdownReason(out message, out stack);
                var currentStack = new StackTrace(true);
                Logging.LogItem(LogItemTypes.Debug, "QIPortal",null, 
                    $"Portal shutdown - disposing. Memory: {Diagnostics.GetMemoryInfoString()}\nThread id: {Thread.CurrentThread.ManagedThreadId}\nMessage: {message}\n---------\nShutdown stack: {stack}\n---------\nCurrent Stack: {currentStack}");

            }
            catch
            {
                // ignored
            }


            _isDisposing = true;

            if (_timer != null) _timer.Dispose();

            // waitFor is true here, and the application services are removed only after this call
            // returns.
            StopAsyncOperations(true);

            // Services are removed last, so the events controller and other services are still
            // registered while the pause request is handled.
            TELVINIA.Utils.ServiceContainer.ApplicationServiceContainer.RemoveAllServices();
        }

    }
}
