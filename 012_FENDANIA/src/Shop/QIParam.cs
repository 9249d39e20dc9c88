using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Parametr zboží (název, typ, měrná jednotka, filtrování) zařazený do skupiny parametrů.
    /// </summary>
    public class QIParam : EntityBase, IQIParam
    {
        public static readonly string[] EntityProperties = { "ParamCode", "ParamName", "ParamType", "MeasurementUnitIC", "MeasurementUnitU",
            "EnableFiltering", "ValuesSelectionType", "ValuesDisplayType", "ParamGroupOrder" };

        private IQIParamGroup _paramGroup;

        public QIParam()
        {
            propertiesList.Clear();
            propertiesList.AddRange(QIEntityHelper.QICommonEntityProperties);
            propertiesList.AddRange(EntityProperties);
        }

        public long IC { get { return GetPropertyWithNoCheck<long>("IC"); } set { SetPropertyWithNoCheck("IC", value); } }
        public int U { get { return GetPropertyWithNoCheck<int>("U"); } set { SetPropertyWithNoCheck("U", value); } }
        public DateTime LastUpdate { get { return GetPropertyWithNoCheck<DateTime>("LastUpdate"); } set { SetPropertyWithNoCheck("LastUpdate", value); } }
        public string ParamCode { get { return GetPropertyWithNoCheck<string>("ParamCode"); } set { SetPropertyWithNoCheck("ParamCode", value); } }
        public string ParamName { get { return GetPropertyWithNoCheck<string>("ParamName"); } set { SetPropertyWithNoCheck("ParamName", value); } }
        public int ParamType { get { return GetPropertyWithNoCheck<int>("ParamType"); } set { SetPropertyWithNoCheck("ParamType", value); } }
        public long MeasurementUnitIC { get { return GetPropertyWithNoCheck<long>("MeasurementUnitIC"); } set { SetPropertyWithNoCheck("MeasurementUnitIC", value); } }
        public int MeasurementUnitU { get { return GetPropertyWithNoCheck<int>("MeasurementUnitU"); } set { SetPropertyWithNoCheck("MeasurementUnitU", value); } }
        public bool EnableFiltering { get { return GetPropertyWithNoCheck<bool>("EnableFiltering"); } set { SetPropertyWithNoCheck("EnableFiltering", value); } }
        public int ValuesSelectionType { get { return GetPropertyWithNoCheck<int>("ValuesSelectionType"); } set { SetPropertyWithNoCheck("ValuesSelectionType", value); } }
        public int ValuesDisplayType { get { return GetPropertyWithNoCheck<int>("ValuesDisplayType"); } set { SetPropertyWithNoCheck("ValuesDisplayType", value); } }
        public int ParamGroupOrder { get { return GetPropertyWithNoCheck<int>("ParamGroupOrder"); } set { SetPropertyWithNoCheck("ParamGroupOrder", value); } }

        /// <summary>
        /// Skupina parametru; nastavení přesune parametr mezi parametry nové skupiny.
        /// </summary>
        public IQIParamGroup ParamGroup
        {
            get { return _paramGroup; }
            set
            {
                if (ReferenceEquals(_paramGroup, value))
                    return;
                if (_paramGroup != null)
                    _paramGroup.Params.Remove(this);
                _paramGroup = value;
                if (value != null && !value.Params.Contains(this))
                    value.Params.Add(this);
            }
        }

        public bool Equals(long ic, int u)
        {
            return IC == ic && U == u;
        }

        public override bool Equals(IEntity entity)
        {
            IQIParam other = entity as IQIParam;
            return other != null && Equals(other.IC, other.U);
        }

        public override object Clone()
        {
            QIParam entity = new QIParam();
            CloneTo(entity);
            entity._paramGroup = _paramGroup;
            return entity;
        }
    }
}
