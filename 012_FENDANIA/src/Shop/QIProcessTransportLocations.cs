using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Výdejní místo přiřazené přepravnímu procesu.
    /// </summary>
    public class QIProcessTransportLocations : EntityBase, IQIProcessTransportLocations
    {
        /// <summary>
        /// Persistable properties (the columns of the table); the common QI properties are added
        /// to the property list by the constructor.
        /// </summary>
        public static readonly string[] EntityProperties = { "TransportProcessIC", "TransportProcessU", "TransportLocationIC", "TransportLocationU" };

        public QIProcessTransportLocations()
        {
            initialize();
        }

        private void initialize()
        {
            propertiesList.Clear();
            propertiesList.AddRange(EntityProperties);
        }

        public long TransportProcessIC
        {
            get { return GetPropertyWithNoCheck<long>("TransportProcessIC"); }
            set { SetPropertyWithNoCheck("TransportProcessIC", value); }
        }
        public int TransportProcessU
        {
            get { return GetPropertyWithNoCheck<int>("TransportProcessU"); }
            set { SetPropertyWithNoCheck("TransportProcessU", value); }
        }
        public long TransportLocationIC
        {
            get { return GetPropertyWithNoCheck<long>("TransportLocationIC"); }
            set { SetPropertyWithNoCheck("TransportLocationIC", value); }
        }
        public int TransportLocationU
        {
            get { return GetPropertyWithNoCheck<int>("TransportLocationU"); }
            set { SetPropertyWithNoCheck("TransportLocationU", value); }
        }

        /// <summary>
        /// Equal when the key (TransportProcessIC, TransportProcessU, TransportLocationIC, TransportLocationU) is.
        /// </summary>
        public override bool Equals(IEntity entity)
        {
            QIProcessTransportLocations other = entity as QIProcessTransportLocations;
            if (other == null)
                return false;
            return TransportProcessIC.Equals(other.TransportProcessIC) &&
                TransportProcessU.Equals(other.TransportProcessU) &&
                TransportLocationIC.Equals(other.TransportLocationIC) &&
                TransportLocationU.Equals(other.TransportLocationU);
        }

        public override object Clone()
        {
            QIProcessTransportLocations entity = new QIProcessTransportLocations();
            CloneTo(entity);
            return entity;
        }
    }
}
