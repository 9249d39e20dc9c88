using System;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using Moq;
using TELVINIA.Utils.Data;
using Xunit;

namespace QIPortal.Tests.Entities
{
	[Collection("EntityServices")]
	public class EntityHelperTests : EntityServicesTestBase
	{
		private static User newUser(string login)
		{
			var user = new User();
			user["InternalID"] = Guid.NewGuid();
			user["Login"] = login;
			user["FirstName"] = "Jan";
			user["LastName"] = "Novak";
			return user;
		}

		/// <summary>
		/// Maps the computed FullName; the rest comes from the entity.
		/// </summary>
		private class UserMapper : EntityPropertyMapperBase
		{
			public UserMapper() { entityInstance = new User(); }

			protected override object getProperty(IEntity entity, string propertyName)
			{
				if (propertyName == "FullName")
					return ((IUser)entity).FirstName + " " + ((IUser)entity).LastName;
				return base.getProperty(entity, propertyName);
			}

			protected override bool hasProperty(string propertyName, out EntityPropertyOrigin propertyOrigin)
			{
				if (propertyName == "FullName")
				{
					propertyOrigin = EntityPropertyOrigin.Calculated;
					return true;
				}
				return base.hasProperty(propertyName, out propertyOrigin);
			}
		}

		[Fact]
		public void GetEntity_ComesFromRegisteredFactory()
		{
			User user = newUser("jan");
			var factory = new Mock<IEntityFactory>();
			factory.Setup(f => f.GetEntities<IUser>("Login", "jan", null, 1)).Returns(new IUser[] { user });
			Factories.AddFactory(typeof(IUser), factory.Object);

			Assert.Same(user, EntityHelper.GetEntity<IUser>("Login", "jan"));
			Assert.Null(EntityHelper.GetEntity<IUser>("Login", "petr"));
		}

		[Fact]
		public void Save_FindsFactoryOfInterface_AndKeepsSharedFactory()
		{
			User user = newUser("jan");
			var factory = new Mock<IEntityFactory>();
			factory.SetupGet(f => f.EntityType).Returns(typeof(User));
			var disposable = factory.As<IDisposable>();
			Factories.AddFactory(typeof(IUser), factory.Object);

			EntityHelper.UpdateEntity(user);

			factory.Verify(f => f.SaveEntity((object)user), Times.Once());
			disposable.Verify(d => d.Dispose(), Times.Never());
		}

		[Fact]
		public void NoRegisteredFactory_ReadsFindNothing_WritesThrow()
		{
			Assert.Null(EntityHelper.GetEntityFactory<IUser>());
			Assert.Empty(EntityHelper.GetEntities<IUser>());
			Assert.Equal(0, EntityHelper.GetEntitiesCount<IUser>(null));
			Assert.Throws<InvalidOperationException>(() => EntityHelper.SaveEntity(newUser("jan")));
		}

		[Fact]
		public void Properties_GoThroughTheMapper()
		{
			User user = newUser("jan");
			Mappers.AddMapper(typeof(IUser), new UserMapper());

			Assert.Equal("Jan Novak", EntityHelper.GetEntityProperty(user, "FullName"));
			Assert.Equal("jan", user.GetEntityProperty("Login"));
			Assert.Null(EntityHelper.GetEntityProperty(user, "Unknown"));
			Assert.Throws<ArgumentException>(() => EntityHelper.GetEntityProperty(Services, user, "Unknown", true));

			EntityHelper.SetEntityProperty(user, "Active", "1");
			Assert.Equal(1, user["Active"]);
			Assert.Equal(1, user.GetEntityProperty<int>("Active"));
			Assert.True(user.IsPropertyModified("Active"));
		}

		[Fact]
		public void FindGroupCondition_FindsAndTakesOutTheGroupPart()
		{
			var group = new QIGroupCondition("GoodsGroupIC", 5L, ComparsionOperator.Equals);
			Condition condition = new SqlEntityCondition("Name", "x", ComparsionOperator.Equals).And(group);

			Assert.Same(group, EntityHelper.FindGroupCondition(condition, false));
			Assert.Contains("GoodsGroupIC", condition.GetAllColumns());

			Assert.Same(group, EntityHelper.FindGroupCondition(condition, true));
			Assert.Equal(new[] { "Name" }, condition.GetAllColumns());
			Assert.Null(EntityHelper.FindGroupCondition(condition, false));
		}
	}
}
