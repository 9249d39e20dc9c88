using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using TELVINIA.Web.Controls;

namespace FENDANIA.Portal
{
    public partial class PortalController
    {
        /// <summary>
        /// Function module id that stands for none (searching in all modules).
        /// </summary>
        public const int InvalidFunctionModuleID = int.MinValue;

        public static partial class WebPage
        {
            private static List<Module> _modules = new List<Module>();
            private static List<string> _allPanes = new List<string>();

            /// <summary>
            /// Version in the header of a bootstrap script ("Bootstrap v4.6.0"): group 1 is the major version.
            /// </summary>
            private static readonly Regex _bsRegex = new Regex(@"Bootstrap\s+v(\d+)\.", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            /// <summary>
            /// Path of the skin control of the pages (setting SkinSrc, default ~/Skins/Default/Default.ascx).
            /// </summary>
            public static string GetSkinPath()
            {
                return Configuration.GetConfigurationValue(null, "SkinSrc") ?? "~/Skins/Default/Default.ascx";
            }

            /// <summary>
            /// Document type the pages start with (setting DocumentType, default HTML5).
            /// </summary>
            public static string GetDocumentType()
            {
                return Configuration.GetConfigurationValue(null, "DocumentType") ?? "<!DOCTYPE html>";
            }

            /// <summary>
            /// Style sheets of include tokens (ids "css-include_...") go after the others so that they override them.
            /// </summary>
            public static void MoveIncludeStyleSheetsToEnd(Page page)
            {
                Control container = page.FindControl(QIPageBase.CssContainerName) ?? page.Header;
                if (container == null) return;
                List<Control> includes = new List<Control>();
                foreach (Control c in container.Controls)
                    if (c is HtmlLink && c.ID != null && c.ID.StartsWith("css-include_", StringComparison.OrdinalIgnoreCase)) includes.Add(c);
                foreach (Control c in includes)
                {
                    container.Controls.Remove(c);
                    container.Controls.Add(c);
                }
            }

            /// <summary>
            /// Style sheet of a module, the debug file when the scripts are debugged (setting System|UseDebugJavaScripts).
            /// </summary>
            public static bool RegisterStyleSheet(FunctionModule module, Page page, string regName, string styleFileName, string styleFileNameDebug, bool ignoreUser = false)
            {
                return RegisterStyleSheet(module, page, regName, UseDebugScripts, styleFileName, styleFileNameDebug, ignoreUser);
            }

            /// <summary>
            /// An update panel (when ajax is enabled, see Settings.AjaxEnabled) holding the control; with <paramref name="conditional"/>
            /// it is updated only by its own postbacks, with <paramref name="displayProgress"/> a progress indicator goes with it.
            /// </summary>
            public static Control CreateAjaxUpdatePanelControl(Control controlToWrap, bool conditional, bool displayProgress)
            {
                if (!Settings.AjaxEnabled) return controlToWrap ?? new PlaceHolder();

                UpdatePanel panel = new UpdatePanel();
                panel.ID = "qiup" + (controlToWrap?.ID ?? Guid.NewGuid().ToString("N").Substring(0, 8));
                panel.UpdateMode = conditional ? UpdatePanelUpdateMode.Conditional : UpdatePanelUpdateMode.Always;
                panel.ChildrenAsTriggers = true;
                if (controlToWrap != null) panel.ContentTemplateContainer.Controls.Add(controlToWrap);
                if (!displayProgress) return panel;

                PlaceHolder holder = new PlaceHolder();
                holder.Controls.Add(panel);
                UpdateProgress progress = new UpdateProgress();
                progress.AssociatedUpdatePanelID = panel.ID;
                progress.ProgressTemplate = new LiteralTemplate("<div class=\"qiAjaxProgress\">" + System.Web.HttpUtility.HtmlEncode(Globalization.GetText("Text.Loading", "...")) + "</div>");
                holder.Controls.Add(progress);
                return holder;
            }

            /// <summary>
            /// A module of the page (row of qi_Modules): a control shown in a pane of the skin.
            /// </summary>
            public class Module
            {
                /// <param name="row">ModuleID, PaneName, Order, TitleTextID, ModuleType, FunctionModuleID, DeniedFunctions, ContainerPath</param>
                public Module(object[] row)
                {
                    ModuleID = Convert.ToInt32(row[0]);
                    PaneName = row[1] as string;
                    Order = row[2] == null || row[2] is DBNull ? 0 : Convert.ToInt32(row[2]);
                    TitleTextID = row[3] as string;
                    ModuleType = row[4] as string;
                    FunctionModuleID = row[5] == null || row[5] is DBNull ? (int?)null : Convert.ToInt32(row[5]);
                    DeniedFunctions = row[6] as string;
                    ContainerPath = row[7] as string;
                }

                public int ModuleID { get; }
                public string PaneName { get; }
                public int Order { get; }
                public string TitleTextID { get; }
                /// <summary>
                /// The control of the module (path of an .ascx or a type name).
                /// </summary>
                public string ModuleType { get; }
                public int? FunctionModuleID { get; }
                /// <summary>
                /// Functions (separated by ';') on whose pages the module is not shown.
                /// </summary>
                public string DeniedFunctions { get; }
                public string ContainerPath { get; }
            }
        }
    }
}
