/*
 * Country entity whose properties live by name in the base entity's store and are read and written
 * through the no-check accessors. The constructor builds the property list from the shared QI
 * properties plus EntityProperties, and QICountriesSQLFactory uses the same array as the column
 * list of the Countries table. The IC/U pair is what AddressAutocompleteCountryDataInclude matches
 * on and writes into its input value.
 */
using System;
using System.Collections.Generic;

using TELVINIA.Utils.Data;
using TELVINIA.XmlScriptEngine;

namespace FENDANIA.Portal {
    /// <summary>
    /// Country class entity
    /// </summary>
    public class QICountry: EntityBase, IQICountry {
        /// <summary>
        /// Initializes a new instance of the <see cref="QICountry"/> class.
        /// </summary>
        public QICountry() {
            // The property list has to be filled before any property is read or written.
            Initialize();
        }

        //--------------------------------------
        private void Initialize()
        {
            // Clearing first makes the list hold exactly the shared properties followed by this
            // type's own, whatever the base constructor put there.
            propertiesList.Clear();

            propertiesList.AddRange(QIEntityHelper.QICommonEntityProperties);
            propertiesList.AddRange(EntityProperties);
        }

        // QICountry

        /// <summary>Dvojznakový kód země</summary>
        public string CodeA2 { get { return GetPropertyWithNoCheck<string>("CodeA2"); } set { SetPropertyWithNoCheck("CodeA2", value); } }

        /// <summary>Trojznakový kód země</summary>
        public string CodeA3 { get { return GetPropertyWithNoCheck<string>("CodeA3"); } set { SetPropertyWithNoCheck("CodeA3", value); } }

        /// <summary>Oficiální název země podle normy ISO</summary>
        public string ISOName { get { return GetPropertyWithNoCheck<string>("ISOName"); } set { SetPropertyWithNoCheck("ISOName", value); } }

        /// <summary>Krátký název země</summary>
        public string ShortName { get { return GetPropertyWithNoCheck<string>("ShortName"); } set { SetPropertyWithNoCheck("ShortName", value); } }
        
        /// <summary>Dlouhý název země</summary>
        public string FullName { get { return GetPropertyWithNoCheck<string>("FullName"); } set { SetPropertyWithNoCheck("FullName", value); } }

        /// <summary>Jméno základního uživatele</summary>
        public string UserName { get { return GetPropertyWithNoCheck<string>("UserName"); } set { SetPropertyWithNoCheck("UserName", value); } }

        /// <summary>Znači, zda je země výchozí</summary>
        public byte Default { get { return GetPropertyWithNoCheck<byte>("Default"); } set { SetPropertyWithNoCheck("Default", value); } }

        /// <summary>Datum poslední aktualizace.</summary>
        public DateTime LastUpdate { get { return GetPropertyWithNoCheck<DateTime>("LastUpdate"); } set { SetPropertyWithNoCheck("LastUpdate", value); } }

        /// <summary>Identifikátor vlastníka</summary>
        public long IC { get { return GetPropertyWithNoCheck<long>("IC"); } set { SetPropertyWithNoCheck("IC", value); } }

        /// <summary>Identifikátor uživatele</summary>
        public int U { get { return GetPropertyWithNoCheck<int>("U"); } set { SetPropertyWithNoCheck("U", value); } }

        /// <summary>Identifikátor instance těchto objektů</summary>
        public override Guid ObjectUID {
            // The same fixed GUID comes back for every QICountry, so it identifies the type rather
            // than a single object.
            get { return new Guid("{D6FA5F59-B9C2-4735-AF15-00D60F862BF9}"); }
        } // ObjectUID

        //--------------------------------------
        /// <summary>Vrací klon</summary>
        public override object Clone()
        {
            // The new object builds its own property list in its constructor before CloneTo fills
            // in the values.
            var clone = new QICountry();
            CloneTo(clone);
            return clone;
        } // Clone

        //--------------------------------------
        public bool Equals(long ic, int u)
        {
            // An overload for the IC/U pair, not an override of object.Equals; it makes the same
            // test FindCountryByICU makes inline.
            return IC.Equals(ic) && U.Equals(u);
        } // Equals

        /// <summary>Entity properties</summary>
        public static readonly string[] EntityProperties = new string[]{
            "CodeA2", "CodeA3", "ISOName", "ShortName", "FullName", "UserName", "Default"
        };

        
    } // QICountry
} // FENDANIA.Portal
