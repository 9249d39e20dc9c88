/*
 * Declares shared contracts for data list controls: a serializable event delegate for dynamically
 * created controls, an enum of persistence choices, and three interfaces. IDataListControl extends
 * IStandaloneControl, so every data list must also support on-demand creation through
 * CreateControl, while paging state lives separately in IPagingEnabledDataList.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Caching;
using TELVINIA.Utils.IO;
using TELVINIA.Utils.Reflection;
using System.Web.UI.WebControls.WebParts;
using TELVINIA.Utils;
using System.Data.SqlTypes;
using System.Data.SqlClient;

namespace TELVINIA.Web.Controls
{
    [Serializable]
    public delegate void DynamicControlEventHandler(object sender, DynamicControlEventArgs e);

    /// <summary>
    /// Three choices for handling dynamic controls, with DontPersist as the zero value that an
    /// unset field takes.
    /// </summary>
    public enum HandleDynamicControls
    {
        DontPersist = 0,
        Persist = 1,
        ThrowException = 2,
    }

    #region IDataListControl Members
    
    /// <summary>
    /// Interface for all data list controls
    /// </summary>
    public interface IDataListControl : IStandaloneControl   
    {
        /// <summary>
        /// Gets/sets the entity prefix.
        /// </summary>
        string EntityPrefix { get; set; }

        /// <summary>
        /// Items to list per single page.
        /// </summary>
        int ItemsCount { get; set; }
        
        string HeaderTemplate { get; set; }

        string ItemsTemplate { get; set; }

        string FooterTemplate { get; set; }
        
        /// <summary>
        /// Filter settings are plain strings, and FilterAttributeIsLiteral is a separate flag
        /// paired with FilterAttribute.
        /// </summary>
        string FilterAttribute { get; set; }

        bool FilterAttributeIsLiteral { get; set; }

        string FilterValue { get; set; }

        string FilterOperator { get; set; }

        string FilterName { get; set; }

        string SortBy { get; set; }

        bool FilterByGroup { get; set; }
    }

    /// <summary>
    /// Read-only paging state kept apart from IDataListControl, so lists without paging need not
    /// implement it.
    /// </summary>
    public interface IPagingEnabledDataList
    {
        int CurrentPage { get; }

        int PageCount { get; }
    }

    public interface IStandaloneControl
    {
        /// <summary>
        /// Loads the control on demand
        /// </summary>
        void CreateControl();
    }

    #endregion


}
