using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
	/// <summary>
	/// Describes keyword assigned to goods.
	/// </summary>
	public class QIGoodsKeywords : EntityBase, IQIGoodsKeywords
	{
		/// <summary>
		/// This is here to make it easier to add more entity properties in the loaded version
		/// </summary>
		public static string[] EntityProperties
		{
			// A new array is returned on each call, so callers cannot change the shared list.
			get { return new string[] {"GoodsIC", "GoodsU", "KeywordIC", "KeywordU", "Order"}; }
		}
		
		private readonly Guid _objectUID = new Guid("{EACBF090-0034-4106-931C-84187AC41F1A}");
		
		/// <summary>
		/// Construct new empty instance of <see cref="QIGoodsKeywords"/>.
		/// </summary>
		public QIGoodsKeywords()
		{
			initialize();
		}
		
		private void initialize()
		{
			propertiesList.AddRange(EntityProperties);
		}
		
		/// <summary>Gets the unique identfier of the impemented object type. This is used in object mapper for mapping default entity to some custom type.</summary>
		public override Guid ObjectUID
		{
			get { return _objectUID; }
		}
		
		
		public long GoodsIC
		{
			get { return GetPropertyWithNoCheck<long>("GoodsIC"); }
			set { SetPropertyWithNoCheck("GoodsIC", value); }
		}
		
		public int GoodsU
		{
			get { return GetPropertyWithNoCheck<int>("GoodsU"); }
			set { SetPropertyWithNoCheck("GoodsU", value); }
		}
		
		public long KeywordIC
		{
			get { return GetPropertyWithNoCheck<long>("KeywordIC"); }
			set { SetPropertyWithNoCheck("KeywordIC", value); }
		}
		
		public int KeywordU
		{
			get { return GetPropertyWithNoCheck<int>("KeywordU"); }
			set { SetPropertyWithNoCheck("KeywordU", value); }
		}
		
		/// <summary>
        /// Gets or sets the order.
        /// </summary>
		public int Order
		{
			get { return GetPropertyWithNoCheck<int>("Order"); }
			set { SetPropertyWithNoCheck("Order", value); }
		}

        

        #region IEntity Members

        /// <summary>
        /// Checks the same entity type and IC, U.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>True if all properties are the same.</returns>
        public override bool Equals(FENDANIA.Portal.IEntity entity)
        {
            IQIGoodsKeywords gk = entity as IQIGoodsKeywords;
            if (gk == null)
                return false;
            
            return this.GoodsIC == gk.GoodsIC && this.GoodsU == gk.GoodsU
                && this.KeywordIC == gk.KeywordIC && this.KeywordU == gk.KeywordU;
        }
        #endregion

        #region ICloneable Members
        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public override object Clone()
        {
            QIGoodsKeywords entity = new QIGoodsKeywords();
            CloneTo(entity);
            return entity;
        }
        #endregion
	}

    /// <summary>
	/// Provides manipulation methods for <see cref="QIGoodsKeywords"/>.
	/// </summary>
	public class QIGoodsKeywordsSQLFactory : QIEntitySQLFactoryBase<QIGoodsKeywords>
	{
		private string _sqlTableName = "GoodsKeywords";
		
		public QIGoodsKeywordsSQLFactory()
		{
			initialize();
		}

		public QIGoodsKeywordsSQLFactory(SqlConnection connection)
			: base(connection)
		{
			initialize();
		}

		public QIGoodsKeywordsSQLFactory(string connectionString)
			: base(connectionString)
		{
			initialize();
		}
		
		/// <summary>
		/// A link row is identified by all five columns. Rows are only inserted and checked for
		/// existence first, so an existing link is not updated.
		/// </summary>
		private void initialize()
		{
			base.initialize(_sqlTableName, QIGoodsKeywords.EntityProperties);
			
			// Order is part of the identity, so the same goods-keyword pair with a different Order
			// is a separate row.
			base.identityColumnName = "GoodsIC, GoodsU, KeywordIC, KeywordU, Order";
			base.insertOnly = true;
            base.checkForExistenceOnSave = true;
			base.pagingSupported = false;
		}
	}
}
