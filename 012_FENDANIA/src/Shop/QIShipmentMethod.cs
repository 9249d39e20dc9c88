using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Způsob dopravy s omezením hmotnosti a rozměrů zásilky.
    /// </summary>
    public class QIShipmentMethod : QIEntityBase<QIShipmentMethod>, IQIShipmentMethod
    {
        /// <summary>
        /// Persistable properties (the columns of the table); the common QI properties are added
        /// to the property list by the constructor.
        /// </summary>
        public static readonly string[] EntityProperties = { "Order", "AllowedLoginType", "MaxWeight", "MaxDimension1", "MaxDimension2", "MaxDimension3", "MaxDimensionSum", "MaxCircumLength", "TransportProcessIC", "TransportProcessU", "ShipmentOrderDiscountPct", "ShipmentMethodName" };

        public QIShipmentMethod()
        {
            initialize();
        }

        private void initialize()
        {
            propertiesList.Clear();
            propertiesList.AddRange(new string[] { "IC", "U" });
            propertiesList.AddRange(EntityProperties);
        }

        public int Order
        {
            get { return GetPropertyWithNoCheck<int>("Order"); }
            set { SetPropertyWithNoCheck("Order", value); }
        }
        public int AllowedLoginType
        {
            get { return GetPropertyWithNoCheck<int>("AllowedLoginType"); }
            set { SetPropertyWithNoCheck("AllowedLoginType", value); }
        }
        public decimal MaxWeight
        {
            get { return GetPropertyWithNoCheck<decimal>("MaxWeight"); }
            set { SetPropertyWithNoCheck("MaxWeight", value); }
        }
        public decimal MaxDimension1
        {
            get { return GetPropertyWithNoCheck<decimal>("MaxDimension1"); }
            set { SetPropertyWithNoCheck("MaxDimension1", value); }
        }
        public decimal MaxDimension2
        {
            get { return GetPropertyWithNoCheck<decimal>("MaxDimension2"); }
            set { SetPropertyWithNoCheck("MaxDimension2", value); }
        }
        public decimal MaxDimension3
        {
            get { return GetPropertyWithNoCheck<decimal>("MaxDimension3"); }
            set { SetPropertyWithNoCheck("MaxDimension3", value); }
        }
        public decimal MaxDimensionSum
        {
            get { return GetPropertyWithNoCheck<decimal>("MaxDimensionSum"); }
            set { SetPropertyWithNoCheck("MaxDimensionSum", value); }
        }
        public decimal MaxCircumLength
        {
            get { return GetPropertyWithNoCheck<decimal>("MaxCircumLength"); }
            set { SetPropertyWithNoCheck("MaxCircumLength", value); }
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
        public decimal ShipmentOrderDiscountPct
        {
            get { return GetPropertyWithNoCheck<decimal>("ShipmentOrderDiscountPct"); }
            set { SetPropertyWithNoCheck("ShipmentOrderDiscountPct", value); }
        }
        public string ShipmentMethodName
        {
            get { return GetPropertyWithNoCheck<string>("ShipmentMethodName"); }
            set { SetPropertyWithNoCheck("ShipmentMethodName", value); }
        }
        /// <summary>
        /// False when the parcel (its three largest dimensions, in any order, and its weight) exceeds
        /// a limit of the method; a limit of 0 is no limit. The circumference length is the longest
        /// side plus twice the sum of the other two.
        /// </summary>
        public bool CompareMaxDimensions(decimal[] dimensionsToCompare, decimal weight)
        {
            if (MaxWeight > 0m && weight > MaxWeight)
                return false;
            if (dimensionsToCompare == null)
                return true;
            decimal[] dims = new decimal[3];
            for (int i = 0; i < dims.Length && i < dimensionsToCompare.Length; i++)
                dims[i] = dimensionsToCompare[i];
            Array.Sort(dims);
            Array.Reverse(dims);
            decimal[] max = { MaxDimension1, MaxDimension2, MaxDimension3 };
            if (max[0] > 0m || max[1] > 0m || max[2] > 0m)
            {
                Array.Sort(max);
                Array.Reverse(max);
                for (int i = 0; i < max.Length; i++)
                {
                    if (max[i] > 0m && dims[i] > max[i])
                        return false;
                }
            }
            if (MaxDimensionSum > 0m && dims[0] + dims[1] + dims[2] > MaxDimensionSum)
                return false;
            if (MaxCircumLength > 0m && dims[0] + 2m * (dims[1] + dims[2]) > MaxCircumLength)
                return false;
            return true;
        }

        public override object Clone()
        {
            QIShipmentMethod entity = new QIShipmentMethod();
            CloneTo(entity);
            return entity;
        }
    }
}
