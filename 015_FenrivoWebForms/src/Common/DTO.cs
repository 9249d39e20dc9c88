using System.Collections.Generic;
using Fenrivo.WebForms.Common.DataModel;

namespace Fenrivo.WebForms.Common.DTO
{
    /// <summary>
    /// Answer of GetData to the browser (JSON, null members left out).
    /// </summary>
    public class DataDTO
    {
        public string Type { get; set; }
        public string SSID { get; set; }
        public string LoginType { get; set; }
        public object Data { get; set; }
        public Form FormData { get; set; }
        public string TemplateHtml { get; set; }
        public string TemplateCss { get; set; }
        public Dictionary<string, string> Texts { get; set; }
        public List<FavouriteItem> FavouriteItems { get; set; }
    }

    /// <summary>
    /// What the browser posts to GetData (JSON). Ids in it come encrypted when Config.EncryptIDs is set.
    /// </summary>
    public class QIDataDTO
    {
        public Screen Screen { get; set; }
        public List<DTOParam> DTOParams { get; set; }
        public global::QI.DataModel.Form FormData { get; set; }
        public global::QI.DataModel.Record Record { get; set; }
        public SelectionParams SelectionParams { get; set; }
        public List<FavouriteItem> FavouriteItems { get; set; }
        public object Data { get; set; }
    }

    public class DTOParam
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Arguments of ExecuteSelectFunction and ExecuteFunction.
    /// </summary>
    public class SelectionParams
    {
        public string PFPFID { get; set; }
        public string DSPFID { get; set; }
        public string FieldName { get; set; }
        public global::QI.DataModel.Form DataForm { get; set; }
        public global::QI.DataModel.Form SelectionForm { get; set; }
        public string CurrentDSPFID { get; set; }
        public global::QI.DataModel.Record CurrentRecord { get; set; }
        public global::QI.DataModel.Record OriginalRecord { get; set; }
    }

    /// <summary>
    /// A form (and its master record) the user keeps among the favourites.
    /// </summary>
    public class FavouriteItem
    {
        public string FormID { get; set; }
        public string FormCaption { get; set; }
        public string MasterID { get; set; }
        public string MasterCaption { get; set; }
    }

    /// <summary>
    /// The browser's screen, as the client reports it with SessionState.
    /// </summary>
    public class Screen
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }
}

namespace Fenrivo.WebForms.Common.DataModel
{
    /// <summary>
    /// A QI form as the browser gets it: ids encrypted (Converters.CreateWebForm), plus how to show it.
    /// </summary>
    public class Form
    {
        public string PFID { get; set; }
        public string PFPFID { get; set; }
        public string Caption { get; set; }
        public string TimeStamp { get; set; }
        public string TemplateName { get; set; }
        public bool IsF4 { get; set; }
        public bool IsMainMenu { get; set; }
        public global::QI.DataModel.DataModule DataModule { get; set; }
    }
}
