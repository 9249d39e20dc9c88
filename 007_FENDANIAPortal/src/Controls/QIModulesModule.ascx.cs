#region Using Directives

using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using FENDANIA.Portal.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;

#endregion Using Directives

namespace FENDANIA.Portal.Controls
{
	/// <summary>
	///	Shows the selected functions in the defined order.
	/// </summary>
	public class QIModulesModule : QIModuleBase
	{
		/// <summary>
		/// Cached so isVisible can compare exact runtime types; subclasses of Control or
		/// PlaceHolder do not match and count as visible content.
		/// </summary>
		private static Type _controlType = typeof(Control);
		private static Type _placeHolderType = typeof(System.Web.UI.WebControls.PlaceHolder);

		protected System.Web.UI.WebControls.Label lbl_err;
		protected System.Web.UI.WebControls.Panel contentPanel;

		#region Protected Members

		/// <summary>
		///	Raises the <see cref="Control.Load"/> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
		protected override void OnLoad(System.EventArgs e)
		{
			// ak je vyvolane vypinanie, tak nie je mozne poklada funkcie

            if (QIPortalController.Instance.IsShuttingDown)
                return;

			// Once any check sets hide, the later checks are skipped and the module is hidden at
			// the end.
			bool hide = false;
			int? functionModuleID = null;

			// ak je modul umieysteny v panely separatneho funkcneho modulu, nie je mozne
			// skryt modul, pretoze by bol skryty aj samotny funkcny modul

			IQIFunction currentFunction = PortalController.Functions.GetCurrentFunction(false);

			// A sole function shown in a pane other than ContentPane hides this module; in
			// ContentPane the module still renders.
			if ((currentFunction != null && currentFunction.IsSole &&
				(!"ContentPane".Equals(PaneName, StringComparison.InvariantCultureIgnoreCase)))) //ak je to plugin a panel nie je ContentPane, prebiehaju v takom plugine aj dalsie moduly
			{
				hide = true;
			}

			if (!hide)
			{
				FunctionModule functionModule = PortalController.Functions.GetCurrentFunctionModule();
				// A negative module value falls back to the configured default function module ID.
				functionModuleID = (int)functionModule;
				if (functionModuleID < 0)
				{
					functionModuleID = PortalController.Functions.GetFunctionModuleID(PortalController.Configuration.GetConfigurationValue("DefaultFunctionModuleID"));
				}

				// Moduly s nastavenou kontrolou funkcie treba zobrazi, ak pouzivatel ma
				// pravo na zobrazovanie tejto funkcie
				string functionToCheck = getCoreFunction(functionModule);

				// The user needs the core function of the current function module, e.g.
				// "Shop.Core" for QIShop, or the module is hidden.
				if (!PortalController.Security.CheckAllowedFunction(functionToCheck))
				{
					hide = true;
				}
				else
				{
					// Skontroluje, ci modul nie je urceny do ineho funkcneho modulu
					string functionModuleID_original = currentModule.FunctionModuleID;
					// A module assigned to a different function module is hidden; an empty
					// assignment matches any module.
					if (!string.IsNullOrEmpty(functionModuleID_original) && PortalController.Functions.GetFunctionModuleID(functionModuleID_original) != functionModuleID)
					{
						hide = true;
					}
				}
			}

			if (!hide)
			{
				// Moduly s nastavenou kontrolou funkcie treba skryt, ak sa na
				// vykreslovanej aktualnej funkcii nachadzaju
				string deniedFunction = currentModule.DeniedFunctions;
				if (!string.IsNullOrEmpty(deniedFunction) && currentFunction != null)
				{
					// DeniedFunctions is a '|'-separated list of function IDs matched exactly and
					// case-sensitively, e.g. "A|B" hides the module on function "B" but not "b".
					string[] deniedFunctions = deniedFunction.Split('|');
					if (Array.IndexOf(deniedFunctions, currentFunction.FunctionID) > -1)
					{
						hide = true;
					}
				}
			}

			if (!hide)
			{
				// Wyszukaj funkcje skonfigurowane dla modulu #1
				ArrayList arModuleFunctions = PortalController.GetCache().Get("QIModulesModule." + currentModule.ModuleID) as ArrayList;
				if (arModuleFunctions == null)
				{
					// Funkcje nie byty wczytane do cache, wczytaj je z bazy
					// danych i zapamietaj w cache
					String sqlStmt = String.Format(
					  "SELECT FunctionID, [Order], [SoleView] FROM {0} WHERE ModuleID = {1} ORDER BY [Order]",
					  SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_ModuleDefinitions"),
					  SqlHelper.MakeSQLValue(currentModule.ModuleID));
					using (SqlHelper sqlHelper = new SqlHelper(PortalController.Settings.ConnectionString))
					{
						System.Collections.ArrayList results = sqlHelper.ExecSqlReaderToArrayList(sqlStmt);
						arModuleFunctions = results;
					}

					PortalController.GetCache().Insert("QIModulesModule." + currentModule.ModuleID, arModuleFunctions);
				}

				// Vykresli funkcie
				int controlsAdded = 0;
				if (arModuleFunctions != null && arModuleFunctions.Count > 0)
				{
					for (int i = 0; i < arModuleFunctions.Count; i++)
					{
						object[] record = arModuleFunctions[i] as object[];
						Control control = null;

						string funcID = (record[0] as string);
						IQIFunction function = PortalController.Functions.GetFunction(funcID);
						if (function == null)
						{
							// An unknown function ID renders an error block and counts as added,
							// so the module stays visible.
							control = new LiteralControl(String.Format("<div class=\"error\">Function \"{0}\" not found.</div>", funcID));
							controlsAdded++;

							if (contentPanel != null)
								contentPanel.Controls.Add(control);
							else
								this.Controls.Add(control);

							continue;
						}

						// Skontroluj funkcne moduly
						int? functionFunctionModuleID = function.FunctionModuleID;
						// Only classic functions are filtered by function module; a function
						// without a module is skipped when the current module is known to be null
						// and the function has one.
						if (function.FunctionType == FunctionType.Function)
						{
							// classic function => check, if module is appropriate, if not, skip it
							if (functionModuleID == null && functionFunctionModuleID != null)
								continue;
							if (functionModuleID != null && functionFunctionModuleID != null && functionModuleID != functionFunctionModuleID)
								continue;
						}

						// Skontroluj, ci je modul dostupny pre daneho pouzivatela
						string functionToCheck = getCoreFunction((FunctionModule)(functionFunctionModuleID == null ? -1 : functionFunctionModuleID.Value));

						if (!PortalController.Security.CheckAllowedFunction(functionToCheck))
							continue;

						// Vykresli funkciu
						control = PortalController.Functions.GetFunctionContent(this.Page, funcID);
						// Controls that render nothing are left out, so they do not keep the
						// module visible.
						if (control != null && isVisible(control))
						{
							controlsAdded++;
							if (contentPanel != null)
								contentPanel.Controls.Add(control);
							else
								this.Controls.Add(control);
						}
					}
				}

				// Ak sa neekvykreslila ziadna funkcia, skryj modul
				if (controlsAdded == 0)
					hide = true;
			}

			if (hide)
			{
				this.Visible = false;
				Control containerControl = this.ContainerControl;
				if (containerControl != null)
				{
					// The surrounding container is hidden too, so no empty frame is drawn.
					containerControl.Visible = false;

					// Find link for this container
					int index = containerControl.Parent.Controls.IndexOf(containerControl);
					if (index > 0)
					{
						// The anchor for this module is the literal directly before the container
						// whose text starts with its name tag; it is hidden with the container.
						LiteralControl anchor = (containerControl.Parent.Controls[index - 1] as LiteralControl);
						if (anchor != null && anchor.Text.StartsWith(string.Format("<a name=\"{0}\"", currentModule.ModuleID)))
						{
							//remove anchor div from container
							anchor.Visible = false;
						}
					}

					string parentID = containerControl.Parent.ID;
					// Only parents whose ID ends with "Pane" are recorded as emptied panes, once
					// per ID, in a request-wide list.
					if (parentID.EndsWith("Pane"))
					{
						// Oznam, ze kontajner je prazdny
						Dictionary<string, Control> dict = this.Context.Items["System.PanesList"] as Dictionary<string, Control>;
						if (dict == null)
						{
							dict = new Dictionary<string, Control>();
							this.Context.Items["System.PanesList"] = dict;
						}

						if (!dict.ContainsKey(parentID))
							dict.Add(parentID, containerControl.Parent);
					}
				}
			}
			else
			{
				if (string.IsNullOrEmpty(currentModule.TitleTextID))
					SetLabel("");
				else
					SetLabel(PortalController.Globalization.GetText(currentModule.TitleTextID, currentModule.TitleTextID));
			}

			base.OnLoad(e);
		}

		/// <summary>
		/// A control is visible if it is visible and either is not a plain Control or PlaceHolder,
		/// or holds at least one visible descendant; an empty plain container is not visible.
		/// </summary>
		private bool isVisible(Control ctrl)
		{
			if (!ctrl.Visible)
				return false;
			else
			{
				Type ctrlType = ctrl.GetType();
				if (ctrlType != _controlType && ctrlType != _placeHolderType)
					return true;
				else
				{
					if (ctrl.Controls.Count == 0)
						return false;

					foreach (Control child in ctrl.Controls)
					{
						bool childVisible = isVisible(child);
						if (childVisible)
							return true;
					}

					return false;
				}
			}
		}

		#endregion Protected Members

		#region Private Members

		/// <summary>
		/// Any module other than Shop, HelpDesk or WebForms, including Unknown and QIPublish, maps
		/// to "Portal.Core".
		/// </summary>
		private string getCoreFunction(FunctionModule functionModule)
		{
			string functionToCheck = "Portal.Core";
			if (functionModule == FunctionModule.QIShop)
				functionToCheck = "Shop.Core";
			else if (functionModule == FunctionModule.QIHelpDesk)
				functionToCheck = "HelpDesk.Core";
			else if (functionModule == FunctionModule.QIWebForms)
				functionToCheck = "WebForms.Core";
			return functionToCheck;
		}

		#endregion Private Members
	}
}
