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
            /// ID of the label that shows the title of a module in its container.
            /// </summary>
            public const string ModuleTitleLabelName = "ModuleTitle";

            /// <summary>
            /// Query string items the ajax data requests add (taken out of the links they make).
            /// </summary>
            public static readonly string[] AjaxQueryStringProperties = { "ax_dataType", "_" };

            /// <summary>
            /// The page of the current request.
            /// </summary>
            public static Page Instance
            {
                get { return System.Web.HttpContext.Current?.Handler as Page; }
            }

            /// <summary>
            /// The request is an ajax request: a partial postback of an update panel or a request of AjaxData.aspx.
            /// </summary>
            public static bool IsAjaxRequest()
            {
                System.Web.HttpContext context = System.Web.HttpContext.Current;
                if (context == null) return false;
                Page page = context.Handler as Page;
                if (page != null && ScriptManager.GetCurrent(page)?.IsInAsyncPostBack == true) return true;
                System.Web.HttpRequest request = context.Request;
                return request.Path.EndsWith("AjaxData.aspx", StringComparison.OrdinalIgnoreCase)
                    || "XMLHttpRequest".Equals(request.Headers["X-Requested-With"], StringComparison.OrdinalIgnoreCase)
                    || request.Headers["X-MicrosoftAjax"] != null;
            }

            /// <summary>
            /// The script manager of the page (made and put first in its form when ajax is enabled); null without ajax.
            /// </summary>
            public static ScriptManager RegisterScriptManager(Page page)
            {
                ScriptManager manager = ScriptManager.GetCurrent(page);
                if (manager != null || !Settings.AjaxEnabled) return manager;
                manager = new ScriptManager { ID = "QIScriptManager", EnablePartialRendering = true, EnablePageMethods = false };
                Control form = page.Form ?? (Control)page;
                form.Controls.AddAt(0, manager);
                return manager;
            }

            /// <summary>
            /// The layout of a page: the main control, which shows the skin with the modules of the current function.
            /// </summary>
            public static Control GetLayout(Page page)
            {
                return page.LoadControl(typeof(FENDANIA.Portal.Controls.Main), null);
            }

            /// <summary>
            /// Loads the skin control; <paramref name="panes"/> are its place holders for modules (IDs ending "Pane"),
            /// <paramref name="length"/> the size of its file.
            /// </summary>
            public static Control GetSkinControl(string skinPath, out List<Control> panes, out long length)
            {
                panes = new List<Control>();
                string file = System.Web.Hosting.HostingEnvironment.MapPath(skinPath);
                length = file != null && System.IO.File.Exists(file) ? new System.IO.FileInfo(file).Length : 0;
                Page page = Instance ?? new Page();
                Control skin = page.LoadControl(skinPath);
                findPanes(skin, panes);
                return skin;
            }

            private static void findPanes(Control parent, List<Control> panes)
            {
                foreach (Control c in parent.Controls)
                {
                    if (c.ID != null && c.ID.EndsWith("Pane", StringComparison.OrdinalIgnoreCase)) panes.Add(c);
                    if (c.HasControls()) findPanes(c, panes);
                }
            }

            /// <summary>
            /// Path of the skin control of the pages (setting SkinSrc, else the layout's SkinPath under ~/Layout/, where
            /// PortalService.setLayout looks for it and which it stores).
            /// </summary>
            public static string GetSkinPath()
            {
                return Configuration.GetConfigurationValue(null, "SkinSrc") ?? "~/Layout/" + Configuration.GetConfigurationValue(null, "SkinPath");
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
                    FunctionModuleID = row[5] == null || row[5] is DBNull ? null : Convert.ToString(row[5]);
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
                /// <summary>
                /// Function module the module is shown in (name or id), empty for all.
                /// </summary>
                public string FunctionModuleID { get; }
                /// <summary>
                /// Functions (separated by ';') on whose pages the module is not shown.
                /// </summary>
                public string DeniedFunctions { get; }
                public string ContainerPath { get; }
            }
        }
    }
}
