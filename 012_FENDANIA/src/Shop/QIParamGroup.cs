using System;
using System.Collections.Generic;
using System.Linq;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Skupina parametrů zboží; skupiny tvoří strom (nadřazená skupina, podskupiny) a drží své parametry.
    /// </summary>
    public class QIParamGroup : EntityBase, IQIParamGroup
    {
        public static readonly string[] EntityProperties = { "ParamGroupName", "ParentGroupOrder" };

        private IQIParamGroup _parentGroup;
        private readonly List<IQIParamGroup> _childGroups = new List<IQIParamGroup>();
        private readonly List<IQIParam> _params = new List<IQIParam>();

        public QIParamGroup()
        {
            propertiesList.Clear();
            propertiesList.AddRange(QIEntityHelper.QICommonEntityProperties);
            propertiesList.AddRange(EntityProperties);
        }

        public long IC { get { return GetPropertyWithNoCheck<long>("IC"); } set { SetPropertyWithNoCheck("IC", value); } }
        public int U { get { return GetPropertyWithNoCheck<int>("U"); } set { SetPropertyWithNoCheck("U", value); } }
        public DateTime LastUpdate { get { return GetPropertyWithNoCheck<DateTime>("LastUpdate"); } set { SetPropertyWithNoCheck("LastUpdate", value); } }
        public string ParamGroupName { get { return GetPropertyWithNoCheck<string>("ParamGroupName"); } set { SetPropertyWithNoCheck("ParamGroupName", value); } }
        public int ParentGroupOrder { get { return GetPropertyWithNoCheck<int>("ParentGroupOrder"); } set { SetPropertyWithNoCheck("ParentGroupOrder", value); } }

        /// <summary>
        /// Nadřazená skupina; nastavení přesune skupinu mezi podskupiny nové nadřazené skupiny.
        /// </summary>
        public IQIParamGroup ParentGroup
        {
            get { return _parentGroup; }
            set
            {
                if (ReferenceEquals(_parentGroup, value))
                    return;
                if (_parentGroup != null)
                    _parentGroup.ChildGroups.Remove(this);
                _parentGroup = value;
                if (value != null && !value.ChildGroups.Contains(this))
                    value.ChildGroups.Add(this);
            }
        }

        public IList<IQIParamGroup> ChildGroups { get { return _childGroups; } }

        public IList<IQIParam> Params { get { return _params; } }

        /// <summary>
        /// Podskupiny podle pořadí v nadřazené skupině.
        /// </summary>
        public IList<IQIParamGroup> GetOrderedChildGroups()
        {
            return _childGroups.OrderBy(g => g.ParentGroupOrder).ToList();
        }

        /// <summary>
        /// Parametry podle pořadí ve skupině.
        /// </summary>
        public IList<IQIParam> GetOrderedParams()
        {
            return _params.OrderBy(p => p.ParamGroupOrder).ToList();
        }

        public bool Equals(long ic, int u)
        {
            return IC == ic && U == u;
        }

        public override bool Equals(IEntity entity)
        {
            IQIParamGroup other = entity as IQIParamGroup;
            return other != null && Equals(other.IC, other.U);
        }

        public override object Clone()
        {
            QIParamGroup entity = new QIParamGroup();
            CloneTo(entity);
            return entity;
        }
    }
}
