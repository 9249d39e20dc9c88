using System;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Trida sledujici hodnoceni produktu zakaznikem.
    /// </summary>
    public class QIGoodsRating : EntityBase, IQIGoodsRating
	{

		#region Constructors

		/// <summary>
        /// (nemelo by se pouzivat) Konstruktor <see cref="QIGoodsRating"/> tridy.
		/// </summary>
		public QIGoodsRating()
		{
			Initialize();
		}

		#endregion

		#region Initialize

		/// <summary>
		/// Clearing first keeps the property list free of duplicates when the object is rebuilt by
		/// deserialization.
		/// </summary>
		private void Initialize()
		{
			// clear property list for case of de-serialization
			propertiesList.Clear();

			// add system parameters
			propertiesList.AddRange(EntityProperties);
		}

		#endregion

		#region Properties
				
		/// <summary>
		/// Internal jednoznacny identifikator tridy, ktera tuto instanci vytvorila.
		/// </summary>
		public override Guid ObjectUID
		{
			// This constant identifies the entity type, so changing it breaks the link to stored
			// or cached data of this type.
			get { return new Guid("{431436C6-F010-40A5-BE47-A3A7AACA7244}"); }
		}

        /// <summary>
        /// Identifikator ucetu. Klic ciziho klice k QILogins.LoginIC.
        /// </summary>
        public long LoginIC
        {
            get { return GetPropertyWithNoCheck<long>("LoginIC"); }
            set { SetPropertyWithNoCheck("LoginIC", value); }
        }

        /// <summary>
        /// Verze ucetu. Klic ciziho klice k QILogins.LoginU
        /// </summary>
        public int LoginU
        {
            get { return GetPropertyWithNoCheck<int>("LoginU"); }
            set { SetPropertyWithNoCheck("LoginU", value); }
        }

        /// <summary>
        /// Identifikator produktu. Klic ciziho klice k QIGoods.GoodsIC.
        /// </summary>
        public long GoodsIC
        {
            get { return GetPropertyWithNoCheck<long>("GoodsIC"); }
            set { SetPropertyWithNoCheck("GoodsIC", value); }
        }

        /// <summary>
        /// Verze produktu. Klic ciziho klice k QIGoods.GoodsU.
        /// </summary>
        public int GoodsU
        {
            get { return GetPropertyWithNoCheck<int>("GoodsU"); }
            set { SetPropertyWithNoCheck("GoodsU", value); }
        }


        /// <summary>
        /// Hodnoceni produktu.
        /// </summary>
        public int RatingValue
        {
            get { return GetPropertyWithNoCheck<int>("RatingValue"); }
            set { SetPropertyWithNoCheck("RatingValue", value); }
        }

        /// <summary>
        /// Datum hodnoceni produktu.
        /// </summary>
        public DateTime RatingDate
        {
            get { return GetPropertyWithNoCheck<DateTime>("RatingDate"); }
            set { SetPropertyWithNoCheck("RatingDate", value); }
        }
		#endregion

		///<summary>Provede porovnani instance s dpdanou instanci tride <see cref="QIGoodsRating"/> podle prirozeneho ID.</summary>
		///<param name="entity"> Instance tridy <see cref="QIGoodsRating"/>, se kterou bude provadeno porovnani.</param>
		///<returns> Je-li instance dana parametrem rovna teto instanci, je navratova hodnota true, v opacnem pripade false.
		///          Vraci false, je-li parametr null, nebo parametr neni instanci tridy <see cref="QIGoodsRating"/>.</returns>
		public override bool Equals(IEntity entity)
		{
            QIGoodsRating le = entity as QIGoodsRating;            
            // Any entity that is not a QIGoodsRating, including null, compares as unequal.
            if (le == null) return false;

            // Identity is the account plus product pair, each with its version, so RatingValue and
            // RatingDate never affect equality.
            return
                LoginIC == le.LoginIC &&
                LoginU == le.LoginU &&
                GoodsIC == le.GoodsIC &&
                GoodsU == le.GoodsU;
        }

		/// <summary>
		/// Vytvori kopii teto instance.
		/// </summary>
		/// <returns>Kopie teto instance.</returns>
		public override object Clone()
		{
            QIGoodsRating t = new QIGoodsRating();
			CloneTo(t);
			return t;
		}

		/// <summary>
		/// Pole se vsemi persistovatelnymi vlastnostmi teto tridy.
		/// </summary>
		public static readonly string[] EntityProperties = {"LoginIC", "LoginU", "GoodsIC", "GoodsU", "RatingValue", "RatingDate" };
	}
	
	#region Entity factory support

	public class QIGoodsRatingSQLFactory : QIEntitySQLFactoryBase<QIGoodsRating>
	{
		private string _sqlTableName = "GoodsRatings";
	
		public QIGoodsRatingSQLFactory()
		{
			initialize();
		}
		public QIGoodsRatingSQLFactory(System.Data.SqlClient.SqlConnection connection)
	 : base(connection)
		{
			initialize();
		}
		public QIGoodsRatingSQLFactory(string connectionString)
	 : base(connectionString)
		{
			initialize();
		}
		private void initialize(){
			// The composite key matches the natural ID used in Equals, so each account can keep
			// only one rating per product version.
			identityColumnName = "LoginIC,LoginU,GoodsIC,GoodsU";
			// Key columns have to be written on insert, because the key is made of foreign keys
			// and is not generated by the database.
			alwaysUseIdentityColumns = true;
			base.initialize(_sqlTableName, QIGoodsRating.EntityProperties);
		}
    }
    
    #endregion
}
