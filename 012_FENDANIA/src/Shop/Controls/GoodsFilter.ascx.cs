/*
 * Builds a row of goods filter lists: a group list (by name, falling back to code), a VAT percent
 * list and a code list, plus local attribute lists supplied by a controller taken from the portal
 * services or created directly. Every list posts back on change. A global change refreshes the
 * global lists and rebuilds the local ones, while a local change refreshes only the local lists.
 * Before rendering, empty lists at the end of each set are hidden.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using FENDANIA.Portal;
using FENDANIA.Portal.Controls;
using Lucene.Net.Index;
using Lucene.Net.Documents;
using Label = System.Web.UI.WebControls.Label;

#endregion

namespace FENDANIA.Shop.Controls
{
	#region GoodsFilter

	
	public class GoodsFilter : QIUserControl
	{
		private GoodsFilterController _controller;
		protected PlaceHolder filterTemplate;
		protected PlaceHolder localFilters;

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			_controller = PortalController.GetService<IGoodsFilterController>() as GoodsFilterController;
			if (_controller == null)
			{
				_controller = new GoodsFilterController();
			}
			
			// The global lists are refreshed before any of them is fetched below.
			_controller.RefreshGlobalAttrControls(null);

			if (filterTemplate == null)
			{
				filterTemplate = new PlaceHolder();
				filterTemplate.ID = "filterTemplate";
			} 

			// If no group-name list is returned, the group-code list is used instead.
			ListControl listControl = _controller.GetGlobalAttributeControl("Goods.GroupName") as ListControl;
			if (listControl == null)
				listControl = _controller.GetGlobalAttributeControl("Goods.GroupCode") as ListControl;
			listControl.AutoPostBack = true;
			listControl.SelectedIndexChanged +=new EventHandler(filterChanged);
			// Each list is wrapped in a labelled span and kept in _globalFilterControls for later
			// refreshes and visibility checks.
			Controls.Add(createFilterItem(listControl));
			_globalFilterControls.Add(listControl);


			listControl = _controller.GetGlobalAttributeControl("Goods.VATPct") as ListControl;
			listControl.AutoPostBack = true;
			listControl.SelectedIndexChanged +=new EventHandler(filterChanged);
			Controls.Add(createFilterItem(listControl));
			_globalFilterControls.Add(listControl);


			listControl = _controller.GetGlobalAttributeControl("Goods.Code") as ListControl;
			listControl.AutoPostBack = true;
			listControl.SelectedIndexChanged +=new EventHandler(filterChanged);
			Controls.Add(createFilterItem(listControl));
			_globalFilterControls.Add(listControl);


			if (localFilters == null)
			{
				localFilters = new PlaceHolder();
				localFilters.ID = "localFilters";
				Controls.Add(localFilters);
			}

			// The local lists are refreshed before the controller's local controls are read and
			// rebuilt.
			_controller.RefreshLocalAttrControls(null);
			createLocalFilterControls();
			
		}

		private void createLocalFilterControls()
		{
			// Both the tracking list and the placeholder are cleared first, so a rebuild after a
			// global change does not add duplicates.
			_localFilterControls.Clear();
			localFilters.Controls.Clear();
			Control[] localFilterControls = _controller.GetLocalFilterControls();
			for (int i=0;i<localFilterControls.Length;i++)
			{
				ListControl attribCtrl = localFilterControls[i] as ListControl;
				attribCtrl.EnableViewState = false;
				attribCtrl.CssClass = "Normal FilterSelection";
				attribCtrl.AutoPostBack = true;
				attribCtrl.SelectedIndexChanged += new EventHandler(localFilterChanged);
				_localFilterControls.Add(attribCtrl);
				localFilters.Controls.Add(createFilterItem(attribCtrl));
			}
		}

		private Control createFilterItem(WebControl filter)
		{
			HtmlGenericControl item1 = new HtmlGenericControl("span");
			// IDs come from the filter's ID. For "VATPct" this gives "item_VATPct" and
			// "lbl_VATPct", and the label text is looked up under "Goods.VATPct", falling back to
			// "VATPct", with ":" appended.
			item1.ID = "item_" + filter.ID;
			item1.Attributes.Add("class", "Normal FilterItem");
			Label label1 = new Label();
			label1.ID = "lbl_" + filter.ID;
			label1.Text = PortalController.Globalization.GetText("Goods." + filter.ID, ("GroupName".Equals(filter.ID) ? "Skupiny zboží" : filter.ID)) + ":";
			label1.CssClass = "Normal FilterLabel";
			item1.Controls.Add(label1);          

			filter.CssClass = "Normal FilterSelection";
			filter.EnableViewState = false;
			item1.Controls.Add(filter);
			return item1;
		}

		private void checkControls(IList<Control> controls) 
		{
			// The list is walked from the end, hiding each empty list's wrapper until the first
			// non-empty list is shown. For [A(3 items), B(0), C(0)], C and B are hidden and A is
			// shown. Reaching a non-list stops the walk.
			for (int i=controls.Count-1;i>=0;i--)
			{
				ListControl list = controls[i] as ListControl;
				if (list == null)
					return;
				if (list.Items.Count == 0)
					list.Parent.Visible = false;
				else 
				{
					list.Parent.Visible = true;
					return;
				}
			}
		}
		
		protected override void OnUnload(EventArgs e)
		{
			base.OnUnload(e);
		}

		/// <summary>
		/// Runs after the change handlers, so visibility reflects the refreshed items.
		/// </summary>
		protected override void preRender(System.EventArgs e)
		{
			base.preRender (e);
			checkControls(_globalFilterControls);
			checkControls(_localFilterControls);
		}

		#region Event handlers
		private List<Control> _globalFilterControls = new List<Control>();
		private List<Control> _localFilterControls = new List<Control>();

		private void filterChanged(object sender, EventArgs e)
		{
			ListControl ddl = sender as ListControl;
			// The global lists are refreshed with their current controls, then the local lists are
			// rebuilt from the controller.
			_controller.RefreshGlobalAttrControls(_globalFilterControls);
			createLocalFilterControls();
		}

		private void localFilterChanged(object sender, EventArgs e)
		{
			ListControl ddl = sender as ListControl;
			// Only the local lists are refreshed, then their visibility is checked again.
			_controller.RefreshLocalAttrControls(_localFilterControls);
			checkControls(_localFilterControls);
		}
		#endregion
	}
#endregion
}
