using System;
using System.Collections.Generic;
using FENDANIA.Portal;
using FENDANIA.Shop;
using TELVINIA.Utils.Collections;
using Xunit;

namespace QIPortal.Tests.Entities
{
	public class EntityBaseTests
	{
		private static BasketItem loadedItem(Guid id)
		{
			var row = new NameObjectCollection();
			row.Add("InternalID", id);
			row.Add("GoodsID", "G1");
			row.Add("Quantity", 2);
			row.Add("PriceExclVAT", 100m);
			row.Add("ItemNote", DBNull.Value);
			var item = new BasketItem();
			item.Initialize(row);
			return item;
		}

		[Fact]
		public void BasketItem_PropertyBag_TracksChangesAndState()
		{
			BasketItem item = loadedItem(Guid.NewGuid());

			Assert.Equal(EntityState.Loaded, item.State);
			Assert.False(item.IsModified);
			Assert.Equal(2m, item.Quantity);
			Assert.True(item.IsPropertyEmpty("ItemNote"));

			var changed = new List<string>();
			item.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
			item.Quantity = 5;

			Assert.Equal(EntityState.Loaded | EntityState.Modified, item.State);
			Assert.True(item.IsPropertyModified("Quantity"));
			Assert.False(item.IsPropertyModified("PriceExclVAT"));
			Assert.Equal(new[] { "Quantity" }, changed);

			var clone = (BasketItem)item.Clone();
			Assert.True(clone.Equals((IEntity)item));
			Assert.True(clone.IsPropertyModified("Quantity"));
			clone.Quantity = 7;
			Assert.Equal(5m, item.Quantity);
		}

		[Fact]
		public void SameValueOrRuntimeValue_IsNoChange()
		{
			BasketItem item = loadedItem(Guid.NewGuid());
			int events = 0;
			item.PropertyChanged += (s, e) => events++;

			item.PriceExclVAT = 100m;
			item["System.PriceType"] = PriceType.Partner;

			Assert.False(item.IsModified);
			Assert.Equal(1, events);
			Assert.Equal(PriceType.Partner, item["System.PriceType"]);
		}

		[Fact]
		public void StateWithoutModified_ForgetsModifiedProperties()
		{
			BasketItem item = loadedItem(Guid.NewGuid());
			item.Quantity = 3;
			item.State = EntityState.Unchanged;
			Assert.False(item.IsModified);
			Assert.False(item.IsPropertyModified("Quantity"));

			item.ItemNote = "note";
			item.IsModified = false;
			Assert.False(item.IsPropertyModified("ItemNote"));
			Assert.Equal("note", item.ItemNote);
		}

		[Fact]
		public void NewItemWithValues_IsModifiedForThem()
		{
			var item = new BasketItem("G1", 1m, 10m, 12.1m, 21m, null);
			Assert.True(item.IsModified);
			Assert.True(item.IsPropertyModified("ItemNote"));
			Assert.False(item.IsPropertyModified("SessionID"));
			Assert.Contains("Quantity", item.PersistablePropertyNames);
		}

		[Fact]
		public void Equality_GoesByInternalID()
		{
			Guid id = Guid.NewGuid();
			BasketItem a = loadedItem(id), b = loadedItem(id);
			b.Quantity = 9;
			Assert.True(a.Equals((object)b));
			Assert.Equal(a.GetHashCode(), b.GetHashCode());
			Assert.False(a.Equals((IEntity)loadedItem(Guid.NewGuid())));
			Assert.False(new BasketItem().Equals((IEntity)new BasketItem()));
		}
	}
}
