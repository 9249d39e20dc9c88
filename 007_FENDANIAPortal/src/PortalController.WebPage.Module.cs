using System;
using System.Collections.Generic;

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
