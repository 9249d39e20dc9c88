/*
 * Main shop user control. In OnInit it applies a currency chosen through a postback of the
 * currency selector, resets the selected goods group unless the action is GoodsList or
 * GoodsDetail, and adds a hidden field. That field carries the goods sorting across postbacks.
 * OnPreRender writes the current sorting into it as Base64, and OnLoad restores it before the base
 * Load when the stored sorting is empty. The field is added in OnInit so its posted value is
 * loaded by the time OnLoad reads it.
 */
using System;
using System.Text;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Controls;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Events;
using System.Web.UI.WebControls;
using FENDANIA.Portal.Security;
using System.Web.UI;

namespace FENDANIA.Shop.Controls
{
	public class ShopMain : System.Web.UI.UserControl
	{
		protected HiddenField currentGoodsSorting;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			IInstanceTicket ticket = PortalController.GetTicket();

			if (ticket == null) return;

			// Turns the stored client id into the '$'-separated form posted in __EVENTTARGET;
			// "a_b" becomes "a$b".
			string currencySelectorId = (ticket.Items["System.CurrencySelectorID"] as string)
				?.Replace("_", "$");

			// With no stored selector id this matches only when no __EVENTTARGET is posted. The
			// value is then read by the control-relative key "currencySelector".
			if (currencySelectorId == this.Request.Form["__EVENTTARGET"])
			{
				string selected;
				if (currencySelectorId == null)
					selected = GetRequestValueByControlId("currencySelector");
				else
					selected = this.Request[currencySelectorId];

				// Redirects only when the posted currency differs from the current one, so the
				// reloaded page does not reapply it.
				if (selected != null && selected != ShopController.Currency.GetUserISOCurrency())
				{
					ShopController.Currency.SetUserISOCurrency(selected);
					PortalController.Navigation.RedirectToCurrentUrl(this.Request);
				}
			}

			// A missing action becomes "" and so also resets the goods group.
			string action = (Request["QIShopAction"] ?? "").Trim();
			if (!("GoodsList".Equals(action, StringComparison.InvariantCultureIgnoreCase) ||
				"GoodsDetail".Equals(action, StringComparison.InvariantCultureIgnoreCase)))
				// Reset aktualni skupiny, pokud se netvori katalog.
				ShopController.GoodsGroups.SetSelectedGoodsGroup(ShopController.GoodsGroups.GetDefaultGoodsGroup());

			currentGoodsSorting = new HiddenField();
			this.Controls.Add(currentGoodsSorting);
		}

		protected override void OnLoad(EventArgs e)
		{
			handleSorting();
			base.OnLoad(e);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			if (currentGoodsSorting != null)
			{
				currentGoodsSorting.Value = ShopController.GoodsList.GetSelectedGoodsSorting();
				// Encoded with Encoding.Default, which handleSorting also uses to decode; "Name"
				// becomes "TmFtZQ==".
				if (!String.IsNullOrEmpty(currentGoodsSorting.Value)) currentGoodsSorting.Value = Convert.ToBase64String(Encoding.Default.GetBytes(currentGoodsSorting.Value));
			}
		}

		protected virtual string GetRequestValueByControlId(string controlId)
		{
			// Builds the posted key from this control's client id; "ctl00_shop" with
			// "currencySelector" gives "ctl00$shop$currencySelector".
			return Request[this.ClientID.Replace("_", "$") + "$" + controlId];
		}

		// Don't destroy the sorting while postbacks in the catalog.
		private void handleSorting()
		{
			// The posted value is used only when no sorting is currently stored, so an existing
			// selection always wins.
			string selectedSorting = ShopController.GoodsList.GetSelectedGoodsSorting();
			if (String.IsNullOrEmpty(selectedSorting) && currentGoodsSorting != null && !String.IsNullOrEmpty(currentGoodsSorting.Value))
			{
				try
				{
					ShopController.GoodsList.SetSelectedGoodsSorting(
						Encoding.Default.GetString(Convert.FromBase64String(currentGoodsSorting.Value)));
				}
				catch (FormatException)
				{
				}
			}
		}
	}
}
