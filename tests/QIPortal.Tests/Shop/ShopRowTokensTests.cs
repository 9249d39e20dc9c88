using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using FENDANIA.Portal;
using FENDANIA.Shop;
using Moq;
using Xunit;

namespace QIPortal.Tests.Shop
{
	/// <summary>
	/// Tokens of a goods or basket row in the shop's lists: the basket button named after its row,
	/// the row's fields the templates ask for, and one parameter of the goods.
	/// </summary>
	public class ShopRowTokensTests
	{
		private static TokenInfo token(string name, params string[] properties)
		{
			var parts = new string[properties.Length + 1];
			parts[0] = name;
			Array.Copy(properties, 0, parts, 1, properties.Length);
			return new TokenInfo("[" + string.Join(" ", parts) + "]", parts, null, null, null);
		}

		private static RepeaterItemEventArgs rowOf(int index, object dataItem)
		{
			return new RepeaterItemEventArgs(new RepeaterItem(index, ListItemType.Item) { DataItem = dataItem });
		}

		[Fact]
		public void BasketButton_IsNamedAfterItsRow_AndItsClickReachesTheList()
		{
			TokenInfo cart = token("ShoppingCart", "Text=Koupit");
			object clicked = null;

			Control holder = ShopUtils.ProcessShoppingCartControl(cart, rowOf(3, null), (sender, e) => clicked = sender);

			var button = Assert.IsType<LinkButton>(holder.Controls[0]);
			Assert.Equal("cart_3", button.ID); // the lists find the row by the part after "_"
			Assert.Equal("Koupit", button.Text);
			Assert.Same(button, cart.MainControl);
			Assert.True(cart.Handled);
			button.CausesValidation = false;
			((IPostBackEventHandler)button).RaisePostBackEvent(null);
			Assert.Same(button, clicked);

			// a goods' own token names the button by the goods' IC_U
			Assert.Equal("cart_101_1", ShopUtils.ProcessShoppingCartControl(token("ShoppingCart", "Text=Koupit"), "101_1", null).Controls[0].ID);
		}

		[Fact]
		public void RowFields_ComeFromTheRow_ThenFromItsGoods_UnknownOnesStayUnhandled()
		{
			var goods = new Mock<IGoods>();
			goods.Setup(g => g.HasProperty("Name")).Returns(true);
			goods.Setup(g => g["Name"]).Returns("Stůl");
			var basketItem = new Mock<IBasketItem>();
			basketItem.Setup(b => b.HasProperty("Quantity")).Returns(true);
			basketItem.Setup(b => b["Quantity"]).Returns(2m);
			basketItem.SetupGet(b => b.Goods).Returns(goods.Object);
			var row = rowOf(4, basketItem.Object);

			var name = new UnknownPropertyEventArgs("BasketItem", "Name", null, false);
			ShopUtils.UnknownTemplateFieldValue(row, name);
			Assert.True(name.Handled);
			Assert.Equal("Stůl", name.Result);

			var quantity = new UnknownPropertyEventArgs(null, "Quantity", null, false);
			ShopUtils.UnknownTemplateFieldValue(row, quantity);
			Assert.Equal(2m, quantity.Result);

			var number = new UnknownPropertyEventArgs(null, "RowNumber", null, false);
			ShopUtils.UnknownTemplateFieldValue(row, number);
			Assert.Equal(5, number.Result);

			var unknown = new UnknownPropertyEventArgs("Goods", "Colour", null, false);
			ShopUtils.UnknownTemplateFieldValue(row, unknown);
			Assert.False(unknown.Handled);
		}

		private static IQIGoodsParamValue paramValue(string code, string name, string value, string note)
		{
			var param = new Mock<IQIParam>();
			param.SetupGet(p => p.ParamCode).Returns(code);
			var pv = new Mock<IQIGoodsParamValue>();
			pv.SetupGet(v => v.Param).Returns(param.Object);
			pv.SetupGet(v => v.ParamName).Returns(name);
			pv.SetupGet(v => v.CurrentValue).Returns(value);
			pv.SetupGet(v => v.Note).Returns(note);
			return pv.Object;
		}

		[Fact]
		public void GoodsParamItem_ByCodeOrName_ShowsValueNameOrNote_NothingForAnotherParam()
		{
			var values = new[] { paramValue("W", "Width", "80 cm", "without top"), paramValue("C", "Colour", "oak & white", null) };

			TokenInfo byCode = token("GoodsParamItem", "ParamCode=w");
			var value = Assert.IsType<LiteralControl>(ShopUtils.CreateGoodsParamItem(byCode, values, null));
			Assert.Equal("80 cm", value.Text);
			Assert.Equal("80 cm", byCode.Value);

			Assert.Equal("oak &amp; white", ((LiteralControl)ShopUtils.CreateGoodsParamItem(token("GoodsParamItem", "ParamName=colour"), values, null)).Text);
			Assert.Equal("Width", ((LiteralControl)ShopUtils.CreateGoodsParamItem(token("GoodsParamItem", "ParamCode=W", "Display=Name"), values, null)).Text);
			Assert.Equal("without top", ((LiteralControl)ShopUtils.CreateGoodsParamItem(token("GoodsParamItem", "ParamCode=W", "Display=Note"), values, null)).Text);
			Assert.Null(ShopUtils.CreateGoodsParamItem(token("GoodsParamItem", "ParamCode=H"), values, null));
		}
	}
}
