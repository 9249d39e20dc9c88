/*
 * Holds filter state. ParseFilters reads filters from a NameValueCollection, FilterCondition
 * exposes them as a Condition, and IsParamSelected tests one id and value pair. It implements
 * IDisposable, its three reset-style methods clear state, and its Refresh methods receive lists of
 * web controls to update.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.UI;
using TELVINIA.Utils.Data;


namespace FENDANIA.Portal
{
    public interface IFilterController : IDisposable
    {
        Condition FilterCondition { get; }
        Condition FilterItemsSubCondition { get; set; }

        int SequenceType { get; }
        bool ExactAttributeValueMatch { get; set; }
        

        bool IsParamSelected(string paramID, string paramValue);

        void Clear();
        void ClearFilters();
        void Reset();

        void ParseFilters(NameValueCollection filters);

        void RefreshGlobalAttrControls(IList<Control> controls);
        void RefreshLocalAttrControls(IList<Control> controls);

        string GetLastFilterUrlParams();
    }
}
