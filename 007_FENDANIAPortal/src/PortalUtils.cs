/*
 * Static helpers for the portal web layer: reading a QI identifier from the request, parsing
 * "IC_U" composite keys, building SQL entity conditions that match IC/U pairs, resolving image and
 * user-control paths through fallback directories, naming attachment files on disk, and turning
 * text filter operators into comparison conditions. Most helpers read settings and configuration
 * through PortalController and map paths with HostingEnvironment, so they need a running portal
 * application. The AddICUCondition overloads funnel into three workers: a single pair, a list of
 * IQIObjectBase and a list of EntityBase. SetFilterCondition relies on operator tables that are
 * matched by index.
 */
using System;
using System.Configuration;
using System.IO;
using System.Collections;
using System.Web;
using System.Resources;
using System.Security;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Hosting;
using System.Web.Security;
using System.Web.UI;

using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Security;
using TELVINIA.Web;
using FENDANIA.Portal.Data;

namespace FENDANIA.Portal
{
	public class PortalUtils
	{
        #region Request utils

        /// <summary>
        /// The request indexer is tried first with the exact key; after that the query string and
        /// then the form are scanned in order for the first key ending in "_QI_QIID", so a prefixed
        /// name such as "grid_QI_QIID" also matches. Returns null when nothing is found.
        /// </summary>
        public static string GetQIID(HttpContext context)
        {
            var req = context.Request;

            string qiID = (string)req["_QI_QIID"];

            if (qiID != null)
                return qiID;

            NameValueCollection nv = req.QueryString;

            for (int i = 0; i < nv.Count; i++)
            {
                if (nv.GetKey(i).EndsWith("_QI_QIID"))
                    return nv[i];
            }

            nv = req.Form;

            for (int i = 0; i < nv.Count; i++)
            {
                if (nv.GetKey(i).EndsWith("_QI_QIID"))
                    return nv[i];
            }

            return null;
        }

        /// <summary>
        /// Uses '_' and ',' as separators; null or empty input returns false with both outputs 0.
        /// </summary>
        public static bool SplitICU(string icu, out long ic, out int u)
        {
            if (String.IsNullOrEmpty(icu))
            {
                ic = 0;
                u = 0;
                return false;
            }

            return SplitICU(icu, new char[] { '_', ',' }, out ic, out u);
        }
        /// <summary>
        /// Splits ICU.
        /// </summary>
        /// <param name="icu">The icu. [example: 1234_1]</param>
        /// <param name="ic">The IC.</param>
        /// <param name="u">The U.</param>
        /// <returns></returns>
        public static bool SplitICU(string icu, char[] separators, out long ic, out int u)
        {
            if (String.IsNullOrEmpty(icu))
            {
                ic = 0;
                u = 0;
                return false;
            }

            // Assigned up front so u has a value on the early return of the ic parse failure.
            u = 0;
            string u_str;
            int pos = icu.IndexOfAny(separators);

            if (pos == -1)
            {
                // TryParse leaves ic at 0 on failure, so both outputs are 0 when false is returned
                // here.
                if (!long.TryParse(icu, out ic))
                    return false;

                // With no separator the whole text is the IC part and the U part comes from the
                // configured default node, which must itself parse as an int.
                u_str = PortalController.Settings.GetDefaultNode();
            }
            else
            {
                if (!long.TryParse(icu.Substring(0, pos).Trim(), out ic))
                    return false;

                u_str = icu.Substring(pos + 1).Trim();
            }

            // ic is reset so a caller never sees a parsed IC paired with an unparsed U.
            if (!int.TryParse(u_str, out u))
            {
                ic = 0;
                return false;
            }

            return true;
        }

        #endregion

        #region Condition Utils

        /// <summary>
        /// Adds the ICU condition.
        /// </summary>
        /// <param name="qiObject">The qi object.</param>
        /// <returns></returns>
        public static Condition AddICUCondition(IQIObjectBase qiObject)
        {
            // Defaults to the "IC" and "U" columns and calls the pair worker directly, so unlike
            // the column-named object overload the clause is added even when IC is 0.
            return AddICUCondition(null, "IC", "U", qiObject.IC, qiObject.U);
        }

        /// <summary>
        /// Adds the ICU condition.
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <param name="qiObject">The qi object.</param>
        /// <returns></returns>
        public static Condition AddICUCondition(Condition condition, IQIObjectBase qiObject)
        {
            return AddICUCondition(condition, "IC", "U", qiObject.IC, qiObject.U);
        }

        /// <summary>
        /// Adds the ICU condition.
        /// </summary>
        /// <param name="qiObjects">The qi objects.</param>
        /// <returns></returns>
        public static Condition AddICUCondition(IList<IQIObjectBase> qiObjects)
        {
            // Within the list the U groups are always joined by OR; the operator passed here only
            // matters for joining to an existing condition, and that condition is null.
            return AddICUCondition(null, "IC", "U", qiObjects, LogicalOperator.Or);
        }

        /// <summary>
        /// Adds the ICU condition.
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <param name="qiObjects">The qi objects.</param>
        /// <returns></returns>
        public static Condition AddICUCondition(Condition condition, IList<IQIObjectBase> qiObjects)
        {
            return AddICUCondition(condition, "IC", "U", qiObjects, LogicalOperator.Or);
        }

        /// <summary>
        /// Adds the ICU condition.
        /// </summary>
        /// <param name="icColumn">The ic column.</param>
        /// <param name="uColumn">The U column.</param>
        /// <param name="qiObject">The qi object.</param>
        /// <returns></returns>
        public static Condition AddICUCondition(string icColumn, string uColumn, IQIObjectBase qiObject)
        {
            return AddICUCondition(null, icColumn, uColumn, qiObject);
        }

        /// <summary>
        /// Adds the ICU condition.
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <param name="icColumn">The ic column.</param>
        /// <param name="uColumn">The U column.</param>
        /// <param name="qiObject">The qi object.</param>
        /// <returns></returns>
        public static Condition AddICUCondition(Condition condition, string icColumn, string uColumn, IQIObjectBase qiObject)
        {
            // Objects with IC 0 add nothing, and the incoming condition is returned unchanged,
            // which may still be null.
            if (qiObject.IC != 0)
                condition = AddICUCondition(condition, icColumn, uColumn, qiObject.IC, qiObject.U);

            return condition;
        }

        /// <summary>
        /// Adds the ICU condition.
        /// </summary>
        /// <param name="icColumn">The ic column.</param>
        /// <param name="uColumn">The U column.</param>
        /// <param name="qiObjects">The qi objects.</param>
        /// <returns></returns>
        public static Condition AddICUCondition(string icColumn, string uColumn, IList<IQIObjectBase> qiObjects)
        {
            return AddICUCondition(null, icColumn, uColumn, qiObjects, LogicalOperator.Or);
        }

        /// <summary>
        /// Adds the ICU condition.
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <param name="icColumn">The ic column.</param>
        /// <param name="uColumn">The U column.</param>
        /// <param name="qiObjects">The qi objects.</param>
        /// <returns></returns>
        public static Condition AddICUCondition(Condition condition, string icColumn, string uColumn, IList<IQIObjectBase> qiObjects, LogicalOperator logicalOperator = LogicalOperator.Or)
        {
            if (qiObjects == null || qiObjects.Count == 0)
                return condition;

            IDictionary<int, List<long>> icUMap = new Dictionary<int, List<long>>();
            List<long> icList;

            for (int i = 0; i < qiObjects.Count; i++)
            {
                IQIObjectBase qiObject = qiObjects[i];

                if (!icUMap.TryGetValue(qiObject.U, out icList))
                {
                    icList = new List<long>();
                    icUMap.Add(qiObject.U, icList);
                }

                icList.Add(qiObject.IC);
            }

            Condition orCond = null;

            // Groups are emitted in dictionary enumeration order; the first group seeds orCond and
            // each later one is ORed on.
            foreach (var item in icUMap)
            {
                var uCondition = new SqlEntityCondition(uColumn, item.Key);
                var icCondition = new SqlEntityCondition(icColumn, item.Value.ToArray(), ComparsionOperator.In);

                if (orCond == null)
                {
                    orCond = icCondition.And(uCondition);
                }
                else
                {
                    orCond = orCond.Or(icCondition.And(uCondition));
                }
            }

            // With no prior condition the grouped clause stands alone; otherwise it is joined to
            // the prior one by logicalOperator.
            if (condition == null)
            {
                condition = orCond;
            }
            else
            {
                condition = new SqlEntityCondition(condition, orCond, logicalOperator);
            }

            return condition;
        }


        /// <summary>
        /// Same grouping as the IQIObjectBase worker, but IC and U are read from each entity by
        /// column name.
        /// </summary>
        public static Condition AddICUCondition(Condition condition, string icColumn, string uColumn, IList<EntityBase> entities, string entityICColumn = "IC", string entityUColumn = "U", LogicalOperator logicalOperator = LogicalOperator.Or)
        {
            if (entities != null && entities.Count > 0)
            {
                IDictionary<int, List<long>> icUMap = new Dictionary<int, List<long>>();
                List<long> icList;

                for (int i = 0; i < entities.Count; i++)
                {
                    EntityBase entity = entities[i];

                    // Unboxing casts need the stored values to be exactly long and int; any other
                    // boxed type throws InvalidCastException, and a null value throws
                    // NullReferenceException.
                    long ic = (long)entity[entityICColumn];
                    int u = (int)entity[entityUColumn];

                    if (!icUMap.TryGetValue(u, out icList))
                    {
                        icList = new List<long>();
                        icUMap.Add(u, icList);
                    }

                    icList.Add(ic);
                }

                Condition orCond = null;

                foreach (var item in icUMap)
                {
                    var uCondition = new SqlEntityCondition(uColumn, item.Key);
                    var icCondition = new SqlEntityCondition(icColumn, item.Value.ToArray(), ComparsionOperator.In);

                    if (orCond == null)
                    {
                        orCond = icCondition.And(uCondition);
                    }
                    else
                    {
                        orCond = orCond.Or(icCondition.And(uCondition));
                    }
                }

                if (condition == null)
                {
                    condition = orCond;
                }
                else
                {
                    condition = new SqlEntityCondition(condition, orCond, logicalOperator);
                }
            }

            return condition;
        }


        /// <summary>
        /// Adds the ICU condition.
        /// </summary>
        /// <param name="ic">The ic.</param>
        /// <param name="u">The U.</param>
        /// <returns></returns>
        public static Condition AddICUCondition(long ic, int u)
        {
            return AddICUCondition(null, "IC", "U", ic, u, LogicalOperator.Or);
        }

        /// <summary>
        /// Adds the ICU condition.
        /// </summary>
        /// <param name="ic">The ic.</param>
        /// <param name="u">The U.</param>
        /// <param name="logicalOperator">The logical operator.</param>
        /// <returns></returns>
        public static Condition AddICUCondition(long ic, int u, LogicalOperator logicalOperator)
        {
            return AddICUCondition(null, "IC", "U", ic, u, logicalOperator);
        }

        /// <summary>
        /// Adds the ICU condition.
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <param name="ic">The ic.</param>
        /// <param name="u">The U.</param>
        /// <returns></returns>
        public static Condition AddICUCondition(Condition condition, long ic, int u)
        {
            return AddICUCondition(condition, "IC", "U", ic, u, LogicalOperator.Or);
        }

        /// <summary>
        /// Adds the ICU condition.
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <param name="icu">The ICU.</param>
        /// <param name="logicalOperator">The logical operator.</param>
        /// <returns></returns>
        public static Condition AddICUCondition(Condition condition, string icu, LogicalOperator logicalOperator)
        {
            // The SplitICU result is ignored, so unparsable text still adds a clause, with ic 0
            // and u 0.
            SplitICU(icu, out long ic, out int u);
            return AddICUCondition(condition, ic, u, logicalOperator);
        }

        /// <summary>
        /// Adds the ICU condition.
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <param name="ic">The ic.</param>
        /// <param name="u">The U.</param>
        /// <param name="logicalOperator">The logical operator.</param>
        /// <returns></returns>
        public static Condition AddICUCondition(Condition condition, long ic, int u, LogicalOperator logicalOperator)
        {
            return AddICUCondition(condition, "IC", "U", ic, u, logicalOperator);
        }

        /// <summary>
        /// Adds the ICU condition.
        /// </summary>
        /// <param name="icColumn">The ic column.</param>
        /// <param name="uColumn">The U column.</param>
        /// <param name="ic">The ic.</param>
        /// <param name="u">The U.</param>
        /// <returns></returns>
        public static Condition AddICUCondition(string icColumn, string uColumn, long ic, int u)
        {
            return AddICUCondition(null, icColumn, uColumn, ic, u);
        }

        /// <summary>
        /// Adds the ICU condition.
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <param name="icColumn">The ic column.</param>
        /// <param name="uColumn">The U column.</param>
        /// <param name="ic">The ic.</param>
        /// <param name="u">The U.</param>
        /// <returns></returns>
        public static Condition AddICUCondition(Condition condition, string icColumn, string uColumn, long ic, int u)
        {
            return AddICUCondition(condition, icColumn, uColumn, ic, u, LogicalOperator.Or);
        }

        /// <summary>
        /// As above, parse failures still add a clause with ic 0 and u 0, against the given column
        /// names.
        /// </summary>
        public static Condition AddICUCondition(Condition condition, string icColumn, string uColumn, string icu, LogicalOperator logicalOperator)
        {
            SplitICU(icu, out long ic, out int u);
            return AddICUCondition(condition, icColumn, uColumn, ic, u, logicalOperator);
        }

        /// <summary>
        /// Adds the ICU condition.
        /// </summary>
        /// <param name="icColumn">The ic column.</param>
        /// <param name="uColumn">The U column.</param>
        /// <param name="ic">The ic.</param>
        /// <param name="u">The U.</param>
        /// <param name="logicalOperator">The logical operator.</param>
        /// <returns></returns>
        public static Condition AddICUCondition(string icColumn, string uColumn, long ic, int u, LogicalOperator logicalOperator)
        {
            return AddICUCondition(null, icColumn, uColumn, ic, u, logicalOperator);
        }

        /// <summary>
        /// Adds the ICU condition.
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <param name="icColumn">The ic column.</param>
        /// <param name="uColumn">The U column.</param>
        /// <param name="ic">The ic.</param>
        /// <param name="u">The U.</param>
        /// <param name="logicalOperator">The logical operator.</param>
        /// <returns></returns>
        public static Condition AddICUCondition(Condition condition, string icColumn, string uColumn, long ic, int u, LogicalOperator logicalOperator)
        {
            var icCondition = SqlEntityCondition.CreateExpression(icColumn, ic, ComparsionOperator.Equals);
            var uCondition = SqlEntityCondition.CreateExpression(uColumn, u, ComparsionOperator.Equals);

            if (condition == null)
                condition = new SqlEntityCondition(icCondition, uCondition, LogicalOperator.And);
            else
            {
                condition = new SqlEntityCondition(condition, new SqlEntityCondition(icCondition, uCondition, LogicalOperator.And), logicalOperator);
            }

            return condition;
        }

        #endregion /Condition Utils

        #region Images

        /// <summary>
        /// QIPortal and Unknown go straight to the portal lookup; any other module tries its own
        /// folders first and falls back to the portal folders when its result is empty.
        /// </summary>
        public static string GetImageUrl(string imgName)
        {
            FunctionModule fm = PortalController.Functions.GetCurrentFunctionModule();

            if (fm == FunctionModule.QIPortal || fm == FunctionModule.Unknown)
            {
                return GetImageUrl(imgName, FunctionModule.QIPortal);
            }
            else
            {
                var result = GetImageUrl(imgName, fm);

                if (string.IsNullOrEmpty(result))
                    result = GetImageUrl(imgName, FunctionModule.QIPortal);

                return result;
            }
        }

        /// <summary>
        /// Null, empty, "~"- and "/"-prefixed names are treated as ready paths and returned
        /// untouched. Otherwise the first existing file wins: template folder + TemplatesDir
        /// setting + "/images/", then the module images folder, then "Images/" next to the current
        /// skin. The result is an empty string when none exists. Exceptions are logged and
        /// swallowed, returning whatever was found before the failure.
        /// </summary>
        public static string GetImageUrl(string imgName, FunctionModule functionModule)
        {
            if (string.IsNullOrEmpty(imgName) || imgName[0] == '~' || imgName[0] == '/')
                return imgName;

            string result = string.Empty;

            try
            {
                string baseDir = PortalController.Settings.GetTemplatesDirectory(functionModule);
                string imagesDir = PortalController.Settings.GetImagesDirectory(functionModule);

                string templateDir = PortalController.Configuration.GetConfigurationValue("TemplatesDir");

                // The template candidate is only tried when the TemplatesDir setting is present.
                if (!string.IsNullOrEmpty(templateDir))
                {
                    if (System.IO.File.Exists(HostingEnvironment.MapPath(
                        string.Format("{0}{1}/images/{2}",
                            baseDir, templateDir, imgName)))
                        )
                    {
                        result = string.Format("{0}{1}/images/{2}",
                            baseDir, templateDir, imgName);
                    }
                }

                if (string.IsNullOrEmpty(result) && System.IO.File.Exists(
                    HostingEnvironment.MapPath(string.Format("{0}{1}",
                        imagesDir, imgName)))
                    )
                {
                    result = string.Format("{0}{1}",
                        imagesDir, imgName);
                }

                if (string.IsNullOrEmpty(result))
                {
                    string skinImageDir = VirtualPathUtility.GetDirectory(PortalController.WebPage.GetSkinPath()) + "Images/";

                    if (System.IO.File.Exists(HostingEnvironment.MapPath(
                        string.Format("{0}{1}", skinImageDir, imgName)))
                        )
                    {
                        result = string.Format("{0}{1}", skinImageDir, imgName);
                    }
                }
            }
            catch (Exception ex)
            {
                PortalController.Logging.LogException(ex, "GetImageUrl", imgName);
            }

            return result;
        }

        #endregion

        #region Link utils

        /// <summary>
        /// Lowercases with the invariant culture only when LowerCaseLinks is true; the setting
        /// defaults to "false". With the setting on, a null url throws.
        /// </summary>
        public static string PrepareUrl(string url)
        {
            return Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null,
                "LowerCaseLinks", "false")) ? url.ToLowerInvariant() : url;
        }

        #endregion

        #region Control utils

        /// <summary>
        /// A throwaway UserControl is created only to reach TemplateControl.LoadControl, which
        /// loads the control from a virtual path. The control is not added to any page; that is
        /// left to the caller.
        /// </summary>
        public static Control LoadControl(string controlName)
        {
            UserControl tempControl = new UserControl();
            return tempControl.LoadControl(controlName);
        }

        public static Control GetControl(FunctionModule functionModule, string controlName)
        {
            return GetControl(PortalController.Settings.GetControlsDirectory(functionModule), controlName, null);
        }

        public static Control GetControl(string controlName, IUser user)
        {
            return GetControl(PortalController.Settings.GetControlsDirectory(), controlName, user);
        }

        public static Control GetControl(FunctionModule functionModule, string controlName, IUser user)
        {
            return GetControl(PortalController.Settings.GetControlsDirectory(functionModule), controlName, user);
        }

        /// <summary>
        /// User defaults to the registered IUser service. With Templates.IgnoreUser true only the
        /// plain name is tried. Otherwise an anonymous user first tries "anonymous_" + name, then
        /// everyone tries "user_" + name, then the plain name. Example: dir D, "Menu.ascx" and an
        /// anonymous user check D + "anonymous_Menu.ascx", D + "user_Menu.ascx", then D +
        /// "Menu.ascx". Returns null when none exists.
        /// </summary>
        public static Control GetControl(string dir, string controlName, IUser user)
        {
            Control control = null;

            if (user == null)
            {
                user = PortalController.GetService<IUser>();
            }

            bool ignoreUser = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null,
                "Templates.IgnoreUser"));

            if (ignoreUser)
            {
                if (System.IO.File.Exists(HostingEnvironment.MapPath(string.Format("{0}{1}",
                    dir, controlName)))
                    )
                {
					control = LoadControl(string.Format("{0}{1}", dir, controlName));
				}
            }
            else
            {
                if (user != null && user.IsAnonymous && System.IO.File.Exists(HostingEnvironment.MapPath(
                    string.Format("{0}anonymous_{1}", dir, controlName)))
                    )
                {
					control = LoadControl(string.Format("{0}anonymous_{1}", dir, controlName));
				}

                if (control == null)
                {
                    if (System.IO.File.Exists(HostingEnvironment.MapPath(
                        string.Format("{0}user_{1}", dir, controlName)))
                        )
                    {
						control = LoadControl(string.Format("{0}user_{1}", dir, controlName));
					}
					else if (System.IO.File.Exists(HostingEnvironment.MapPath(
                        string.Format("{0}{1}", dir, controlName)))
                        )
                    {
						control = LoadControl(string.Format("{0}{1}", dir, controlName));
					}
                }
            }

            return control;
        }
		#endregion /Control utils

		#region public static string GetAttachmentOnDiskFileName(IAttachment attachment)

		/// <summary>
		/// Tri-state cache: null means the setting has not been read yet. Once read, it is kept for
		/// the life of the application domain; concurrent first calls may each read the
		/// configuration.
		/// </summary>
		private static bool? _fileNameAsICUOnly = null;

		/// <summary>
		/// With the ICU-only setting an IQIObjectBase is named "IC_U". Otherwise the base name
		/// comes from the file part of FileName, else Name, else the SearchCode field, and an
		/// IQIObjectBase gets an "IC_U_" prefix. Example: IC 1234, U 1, FileName "C:\docs\a.pdf"
		/// give "1234_1_a.pdf". Characters invalid in file names then become '_'.
		/// </summary>
		public static string GetAttachmentOnDiskFileName(IAttachment attachment)
		{
			if (attachment == null)
				return null;

			if (_fileNameAsICUOnly == null)
			{
				// AttachmentsFileNameICU wins when present; only when it is null is
				// GoodsAttachmentsFileNameICU read, and that defaults to "false".
				_fileNameAsICUOnly = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(
					null, "AttachmentsFileNameICU") ?? PortalController.Configuration.GetConfigurationValue(
					null, "GoodsAttachmentsFileNameICU", "false"));
			}

			IQIObjectBase qiObject = attachment as IQIObjectBase;

			string fileName = null;

			if (_fileNameAsICUOnly.Value)
			{
				if (qiObject != null)
					fileName = string.Format("{0}_{1}", qiObject.IC, qiObject.U);
			}

			if (string.IsNullOrEmpty(fileName))
			{
				if (string.IsNullOrEmpty(attachment.FileName))
				{
					// This cast requires the attachment to implement IEntity whenever Name is
					// null.
					fileName = attachment.Name ?? ((IEntity)attachment)["SearchCode"] as string;
				}
				else
				{
					string src = attachment.FileName;

					// Only the file part is kept, so directory components of the stored FileName
					// never reach the disk name.
					fileName = Path.GetFileName(src);
				}

				if (qiObject != null)
					fileName = string.Format("{0}_{1}_{2}", qiObject.IC, qiObject.U, fileName);
			}

			foreach (char c in Path.GetInvalidFileNameChars())
			{
				fileName = fileName.Replace(c, '_');
			}

			return fileName;
		}

		#endregion

		/// <summary>
		/// The attachment's module interface picks the directory, defaulting to QIPortal, and the
		/// directory and name are joined by plain concatenation with no separator added. A null
		/// attachment gives the QIPortal directory followed by a null name.
		/// </summary>
		public static string GetAttachmentOnDiskFullFileName(IEntity attachment)
        {
            FunctionModule functionModule = FunctionModule.QIPortal;

            if (attachment is FENDANIA.Shop.IQIGoodsAttachment)
                functionModule = FunctionModule.QIShop;
            else if (attachment is FENDANIA.HelpDesk.IQIHelpDeskAttachment)
                functionModule = FunctionModule.QIHelpDesk;
            else if (attachment is FENDANIA.Publish.IQIPublishPostAttachment)
                functionModule = FunctionModule.QIPublish;

            return PortalController.Settings.GetAttachmentOnDiskDirectory(functionModule) + GetAttachmentOnDiskFileName(attachment as IAttachment);
        }

        #region SetFilterCondition

        /// <summary>
        /// Parallel to _compOps: the index of an operator text here selects the operator at the
        /// same index there, and both hold 18 entries. Example: "lte" is index 7, which maps to
        /// LessThanOrEqual. A new operator needs an entry at the same position in both arrays. "in"
        /// is absent because SetFilterCondition handles it first.
        /// </summary>
        static string[] _stringOps = new string[] {
            "=", "eq",
            "<", "lt",
            ">", "gt",
            "<=", "lte",
            ">=", "gte",
            "<>", "!=", "ne",
            "like",
            "is null",
            "is not null",
            "not null",
            "not like",
        };

        /// <summary>
        /// GetSqlOperator indexes this table by the numeric ComparsionOperator value, so its order
        /// must follow that enum's declaration order.
        /// </summary>
        static string[] _sqlOps = new string[] {
            "=",
            ">",
            ">=",
            "<",
            "<=",
            "<>",
            "IN",
            "LIKE",
            "IS NULL",
            "IS NOT NULL",
            "NOT LIKE",
        };

        static ComparsionOperator[] _compOps = new ComparsionOperator[] {
            ComparsionOperator.Equals, ComparsionOperator.Equals,
            ComparsionOperator.LessThan, ComparsionOperator.LessThan,
            ComparsionOperator.GreaterThan, ComparsionOperator.GreaterThan,
            ComparsionOperator.LessThanOrEqual, ComparsionOperator.LessThanOrEqual,
            ComparsionOperator.GreaterThanOrEqual, ComparsionOperator.GreaterThanOrEqual,
            ComparsionOperator.Unequal, ComparsionOperator.Unequal, ComparsionOperator.Unequal,
            ComparsionOperator.Like,
            ComparsionOperator.IsNull,
            ComparsionOperator.IsNotNull,
            ComparsionOperator.IsNotNull,
            ComparsionOperator.NotLike,
        };

        /// <summary>
        /// Passes no factory, so one is chosen from the attribute prefix.
        /// </summary>
        public static void SetFilterCondition(ref Condition condition, string attribute, string attrOperator, string attrValue)
        {
            SetFilterCondition(null, ref condition, attribute, attrOperator, attrValue);
        }

		/// <summary>
		/// Empty attributes add nothing, but the value check still runs first. An attribute without
		/// a dot uses the goods factory. "goods.", "ticket." and "post." prefixes are stripped and
		/// select their factory. Other dotted names keep their text and any factory passed in. A
		/// supplied factory is never replaced.
		/// </summary>
		public static void SetFilterCondition(IEntityFactory entityFactory, ref Condition condition, string attribute, string attrOperator, string attrValue)
		{
			checkValueForSqlInjection(attrValue);

			if (!string.IsNullOrEmpty(attribute))
            {
                if (attribute.IndexOf(".", StringComparison.Ordinal) == -1)
                {
                    if (entityFactory == null)
                        entityFactory = EntityHelper.GetEntityFactory<FENDANIA.Shop.IGoods>();
                }
                else if (attribute.StartsWith("goods.", StringComparison.InvariantCultureIgnoreCase))
                {
                    attribute = attribute.Remove(0, 6);
                    if (entityFactory == null)
                        entityFactory = EntityHelper.GetEntityFactory<FENDANIA.Shop.IGoods>();
                }
                else if (attribute.StartsWith("ticket.", StringComparison.InvariantCultureIgnoreCase))
                {
                    attribute = attribute.Remove(0, 7);
                    if (entityFactory == null)
                        entityFactory = EntityHelper.GetEntityFactory<FENDANIA.HelpDesk.IQIHelpDeskTicket>();
                }
                else if (attribute.StartsWith("post.", StringComparison.InvariantCultureIgnoreCase))
                {
                    attribute = attribute.Remove(0, 5);
                    if (entityFactory == null)
                        entityFactory = EntityHelper.GetEntityFactory<FENDANIA.Publish.IQIPublishPost>();
                }

                string prop = attribute;
                string s_value = attrValue;
                object value = null;

                if (s_value != null)
                    s_value = s_value.Replace("_", "[_]").Replace('*', '%').Replace('?', '_');

                string oper = attrOperator;

                if (string.IsNullOrEmpty(oper)) oper = "=";

                if ("in".Equals(oper, StringComparison.InvariantCultureIgnoreCase))
                {
                    int val = int.Parse(attrValue);
                    int bitVal = 1 << val;

                    if (entityFactory != null)
                    {
                        prop = entityFactory.MapEntityToFactoryProperty(prop);
                    }

                    LiteralCondition lc = new LiteralCondition(string.Format("/*ALIAS*/{0} & {1} = {1}", SqlHelper.MakeColumnName(prop), bitVal));
                    condition = (condition == null) ? lc : condition.And(lc);

                    return;
                }

                // Lookup is case-insensitive through the invariant lowercase; an unknown text
                // raises a DisplayableException.
                int i = Array.IndexOf(_stringOps, oper.ToLowerInvariant());
                if (i == -1) throw new DisplayableException(string.Format("FilterOperator \"{0}\" is not valid.", oper));

                if (entityFactory != null)
                {
                    prop = entityFactory.MapEntityToFactoryProperty(prop);
                }

                // The factory mapping can yield an empty name, which is reported as an unknown
                // attribute.
                if (string.IsNullOrEmpty(prop))
                {
                    throw new DisplayableException(string.Format("Filter attribute \"{0}\" not found.", attribute));
                }

                ComparsionOperator cOp = _compOps[i];

                // A null value turns = into IS NULL and <> into IS NOT NULL; other operators keep
                // their meaning.
                if (s_value == null)
                {
                    if (cOp == ComparsionOperator.Equals)
                        cOp = ComparsionOperator.IsNull;
                    else if (cOp == ComparsionOperator.Unequal)
                        cOp = ComparsionOperator.IsNotNull;
                }
                else
                {
                    if (entityFactory != null)
                    {
                        value = s_value;

                        IEntityPropertyMapper epm = EntityHelper.GetEntityPropertyMapper(entityFactory.EntityType);

                        if (epm != null)
                        {
                            try
                            {
                                // The type is looked up by the prefix-stripped attribute name
                                // rather than the mapped column, and the escaped wildcard text is
                                // what gets converted.
                                Type type = epm.GetPropertyType(attribute);
                                value = EntityHelper.ConvertValue(s_value, type);
                            }
                            catch (Exception ex)
                            {
                                // On format, overflow or cast errors the caller's condition is
                                // replaced by one that matches no rows before rethrowing; any
                                // other exception leaves it untouched. Every exception is
                                // rethrown.
                                if (ex is FormatException || ex is OverflowException || ex is InvalidCastException)
                                {
                                    Condition noRecs = new NonMatchingCondition();
                                    condition = noRecs;
                                }
                                throw;
                            }
                        }
                    }
                }

                ConditionExpression ce;

                // A "description" column always uses LIKE, whatever operator was requested.
                if (prop.Equals("description", StringComparison.InvariantCultureIgnoreCase))
                    ce = SqlEntityCondition.CreateExpression(prop, value, ComparsionOperator.Like);
                else
                    ce = SqlEntityCondition.CreateExpression(prop, value, cOp);

                // New expressions are ANDed onto any existing condition.
                if (condition == null)
                    condition = new SqlEntityCondition(ce);
                else
                    condition = condition.And(ce);
            }
        }

        /// <summary>
        /// Null or empty means Equals; otherwise the same table lookup as the filter applies, so
        /// "in" is rejected here.
        /// </summary>
        public static ComparsionOperator GetComparsionOperator(string @operator)
        {
            if (string.IsNullOrEmpty(@operator))
                return ComparsionOperator.Equals;

            int i = Array.IndexOf(_stringOps, @operator.ToLowerInvariant());
            if (i == -1) throw new DisplayableException(string.Format("FilterOperator \"{0}\" is not valid.", @operator));

            return _compOps[i];
        }

        /// <summary>
        /// An enum value beyond the table's 11 entries throws IndexOutOfRangeException.
        /// </summary>
        public static string GetSqlOperator(ComparsionOperator op)
        {
            return _sqlOps[(int)op];
        }

        /// <summary>
        /// Runs on the raw value, before wildcard escaping.
        /// </summary>
        private static void checkValueForSqlInjection(string value)
        {
            SqlHelper.ValidateColumnValueForInjection(value);
        }

		#endregion


	}
}
