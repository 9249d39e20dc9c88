#region Usings

using System;
using System.Collections.Generic;

using FENDANIA.Portal;

#endregion

namespace FENDANIA.Shop
{
    /// <summary>
    /// Portálový produkt
    /// </summary>
    public class QIGoods : Goods, IQIGoods
    {

        #region Privates
            #region Properties

                /// <summary>
                /// Seznam vlastností rozšířeného zboží
                /// </summary>
                public static string[] EntityProperties
                {
                    get
                    {
                        // Lazily built once and shared by all instances; two threads may build it
                        // at the same time, but both build the same list.
                        if (_propCache == null)
                        {
                            // Common properties first, then base goods ones, then these;
                            // duplicates are not removed.
                            List<string> propList = new List<string>(QIEntityHelper.QICommonEntityProperties);
                            propList.AddRange(Goods.EntityProperties);
                            propList.AddRange(new string[] { "Code", "MeasurementUnitIC", "MeasurementUnitU", "SalesStatus", "Color",
                                                                "BarCode", "ShortName", "Dimension1", "Dimension2", "Dimension3",
                                                                "Weight", "Volume", "Warranty", "ResponsiblePerson",
                                                                "StockLevel", "StockLevelValidity", "Availability", "AvailabilityDate", "SaleabilityOrder",
                                                                "RecommendedPriceInclVAT", "RecommendedPriceExclVAT",
                                                                "RepresentativeIC", "RepresentativeU", "DistingAttrGroupIC", "DistingAttrGroupU",
                                                                "DistingAttrGroupValueIC", "DistingAttrGroupValueU",
                                                                "HasMainPicture", "RepresentativeName", "RepresentativeGoodsType", "RepresentativeDisplayInLists",
                                                                "VariantsCount", "DependentsCount", "ParamValuesCount",
                                                                "Keywords", "ShortDescription", "ParamGroupIC", "ParamGroupU", "IntegerMU",
                                                                "DisplayInLists", "StockItem", "QuantityReserved","QuantityOnWay","RecyclingFee","AverageRating","RatingsCount",
                                                                "IsVariant","IsRepresentative","IsGoodsSet","IsGoodsSetItem","GoodsSetIC","GoodsSetU"}
                                                                );
                            //nezapisují se tady tyto vlastnosti
                            propList.Remove("InternalID");
                            // These base properties are dropped from the list and so are never
                            // read or written through this type.
                            propList.Remove("SupplierID");
                            propList.Remove("SupplierPrice");
                            //vlastnost je prepsana vlastnosti IntegerMU, kterou pouziva jen 
                            //eshop ve vnitrnim systemu a eshop (ne ostatni scompo komponenty)
                            propList.Remove("MeasurementUnitId");
                            // After the first call the array is fixed; changes to
                            // Goods.EntityProperties later are not picked up.
                            _propCache = propList.ToArray();
                        }
                        return _propCache;
                    }
                }
                /// <summary>
                /// seznam všech skupin zboží, ve kterých je produkt zařazen
                /// </summary>
                private IList<GoodsGroupRelation> _goodsGroupRelations = new List<GoodsGroupRelation>();
                /// <summary>
                /// IC primární skupiny
                /// </summary>
                private long _primaryGroupIC = 0;

                /// <summary>
                /// IC
                /// </summary>
                private long _ic = 0;
                /// <summary>
                /// Uživatelské ID
                /// </summary>
                private int _primaryGroupU = 0;
                /// <summary>
                /// Uživatelské ID
                /// </summary>
                private int _u = 0;
                /// <summary>
                /// Hodnoty rozlišovacích atributů
                /// </summary>
                private IList<IQIGoodsDistingAttrValue> _distingAttrValues;
                /// <summary>
                /// Instance zastupitelského zboží
                /// </summary>
                private IQIGoods _representative = null;
                /// <summary>
                /// Seznam persistovatelných vlastností
                /// </summary>
                private string[] _persistPropertiesList = null;
            #endregion
            #region Contructors

        /// <summary>
            /// Konstruktor
            /// </summary>
            public QIGoods()
                : base()
            {
                // Replaces the base property list with this type's full list, so the base getters
                // and setters know the extra names.
                initialize();
            }


            #endregion
            #region Methods
                /// <summary>
                /// Metoda pro počáteční inicializaci instance
                /// </summary>
                private void initialize()
                {
                    //nastaví se reference na vlastnosti (místo kopírování hodnot)
                    this.propertiesList.Clear();
                    // The shared array is copied into propertiesList, so changes to this
                    // instance's list do not alter the static cache.
                    this.propertiesList.AddRange(EntityProperties);
                }
                /// <summary>
                /// Metoda pro získání IC a U primární skupiny
                /// </summary>
                /// <param name="groupIC"></param>
                /// <param name="groupU"></param>
                private void getPrimaryGroupICU(out long groupIC, out int groupU)
                {
                    // With no primary relation both stay 0.
                    groupIC = 0;
                    groupU = 0;
                    for (int i = 0; i < this._goodsGroupRelations.Count; i++)
                    {
                        GoodsGroupRelation rel = this._goodsGroupRelations[i];
                        if (rel.Primary)
                        {
                            groupIC = rel.GoodsGroupIC;
                            groupU = rel.GoodsGroupU;
                            // Only the first primary relation counts if several are marked
                            // primary.
                            break;
                        }
                    }
                }
            #endregion
        #endregion

        #region Implementation of IQIGoods

        /// <summary>
        /// IC
        /// </summary>
        public long IC
        {
            get
            {
                return _ic;
            }
            set { _ic = value; }
        }

        /// <summary>
        /// Uživatelské ID
        /// </summary>
        public int U
        {
            get
            {
                return _u;
            }
            set { _u = value; }
        }

        /// <summary>
        /// Datum kdy byla dle QI.del naposledy úprávěna entita.
        /// </summary>
        public DateTime LastUpdate
        {
            get
            {
                return this.GetPropertyWithNoCheck<DateTime>("LastUpdate");
            }
            set
            {
                this.SetPropertyWithNoCheck("LastUpdate", value);
            }
        }
        /// <summary>
        /// Kód zboží
        /// </summary>
        public string Code
        {
            get
            {
                return this.GetPropertyWithNoCheck<string>("Code");
            }
            set
            {
                this.SetPropertyWithNoCheck("Code", value);
            }
        }
        /// <summary>
        /// IC měrné jednotky
        /// </summary>
        public long MeasurementUnitIC
        {
            get
            {
                return this.GetPropertyWithNoCheck<long>("MeasurementUnitIC");
            }
            set
            {
                this.SetPropertyWithNoCheck("MeasurementUnitIC", value);
            }
        }
        /// <summary>
        /// Uživatelské ID měrné jednotky
        /// </summary>
        public int MeasurementUnitU
        {
            get { return this.GetPropertyWithNoCheck<int>("MeasurementUnitU"); }
            set
            {
                this.SetPropertyWithNoCheck("MeasurementUnitU", value);
            }
        }
        /// <summary>
        /// Prodejní status
        /// </summary>
        public int SalesStatus
        {
            get
            {
                return this.GetPropertyWithNoCheck<int>("SalesStatus");
            }
            set
            {
                this.SetPropertyWithNoCheck("SalesStatus", value);
            }
        }
        /// <summary>
        /// Barva
        /// </summary>
        public string Color
        {
            get
            {
                return this.GetPropertyWithNoCheck<string>("Color");
            }
            set
            {
                this.SetPropertyWithNoCheck("Color", value);
            }
        }
        /// <summary>
        /// Čárový kód
        /// </summary>
        public string BarCode
        {
            get
            {
                return this.GetPropertyWithNoCheck<string>("BarCode");
            }
            set
            {
                this.SetPropertyWithNoCheck("BarCode", value);
            }
        }
        /// <summary>
        /// Zkrácený název
        /// </summary>
        public string ShortName
        {
            get
            {
                return this.GetPropertyWithNoCheck<string>("ShortName");
            }
            set
            {
                this.SetPropertyWithNoCheck("ShortName", value);
            }
        }
        /// <summary>
        /// Rozměr 1
        /// </summary>
        public decimal Dimension1
        {
            get
            {
                return this.GetPropertyWithNoCheck<decimal>("Dimension1");
            }
            set
            {
                this.SetPropertyWithNoCheck("Dimension1", value);
            }
        }
        /// <summary>
        /// Rozměr 2
        /// </summary>
        public decimal Dimension2
        {
            get
            {
                return this.GetPropertyWithNoCheck<decimal>("Dimension2");
            }
            set
            {
                this.SetPropertyWithNoCheck("Dimension2", value);
            }
        }
        public decimal Dimension3
        {
            get 
            {
                return this.GetPropertyWithNoCheck<decimal>("Dimension3");
            }
            set
            {
                this.SetPropertyWithNoCheck("Dimension3", value);
            }
        }
        /// <summary>
        /// Hmotnost
        /// </summary>
        public decimal Weight
        {
            get
            {
                return this.GetPropertyWithNoCheck<decimal>("Weight");
            }
            set
            {
                this.SetPropertyWithNoCheck("Weight", value);
            }
        }
        /// <summary>
        /// Objem
        /// </summary>
        public decimal Volume
        {
            get
            {
                return this.GetPropertyWithNoCheck<decimal>("Volume");
            }
            set
            {
                this.SetPropertyWithNoCheck("Volume", value);
            }
        }

        /// <summary>
        /// IC a U primární skupiny
        /// </summary>
        public long PrimaryGoodsGroupIC
        {
            get
            {
                // 0 means "not yet known": the value is read lazily from the relations. If none is
                // primary the lookup repeats on every call.
                if (_primaryGroupIC == 0) getPrimaryGroupICU(out _primaryGroupIC, out _primaryGroupU);
                return _primaryGroupIC;
            }
            set { this._primaryGroupIC = value; }
        }
        /// <summary>
        /// IC a U primární skupiny
        /// </summary>
        public int PrimaryGoodsGroupU
        {
            get
            {
                // Checks the IC, not U, so both values are filled together from the same relation.
                if (_primaryGroupIC == 0) getPrimaryGroupICU(out _primaryGroupIC, out _primaryGroupU);
                return _primaryGroupU;
            }
            // Setting U alone leaves IC at 0, and the next get overwrites both from the relations.
            set { this._primaryGroupU = value; }
        }

        public IList<GoodsGroupRelation> GoodsGroupRelations
        {
            get 
            {
                return this._goodsGroupRelations;
            }
        }

        public void AddGroupRelation(long goodsGroupIC, int goodsGroupU, bool primary)
        {
            // Duplicates are not checked; the same group can be added twice.
            this._goodsGroupRelations.Add(new GoodsGroupRelation(goodsGroupIC, goodsGroupU, primary));
        }

        public void AddGroupRelation(GoodsGroupRelation goodsGroupRelation)
        {
            this._goodsGroupRelations.Add(goodsGroupRelation);
        }

        /// <summary>
        /// Záruka v měsících
        /// </summary>
        public int Warranty
        {
            get
            {
                return this.GetPropertyWithNoCheck<int>("Warranty");
            }
            set
            {
                this.SetPropertyWithNoCheck("Warranty", value);
            }
        }
        /// <summary>
        /// Zodpovědná osoba
        /// </summary>
        public string ResponsiblePerson
        {
            get
            {
                return this.GetPropertyWithNoCheck<string>("ResponsiblePerson");
            }
            set
            {
                this.SetPropertyWithNoCheck("ResponsiblePerson", value);
            }
        }

        /// <summary>
        /// Skladová zásoba
        /// </summary>
        public decimal StockLevel
        {
            get
            {
                return this.GetPropertyWithNoCheck<decimal>("StockLevel");
            }
            set
            {
                this.SetPropertyWithNoCheck("StockLevel", value);
            }
        }
        /// <summary>
        /// Doba platnosti skladové zásoby
        /// </summary>
        public DateTime StockLevelValidity
        {
            get
            {
                return this.GetPropertyWithNoCheck<DateTime>("StockLevelValidity");
            }
            set
            {
                this.SetPropertyWithNoCheck("StockLevelValidity", value);
            }
        }
        /// <summary>
        /// Zda je produkt k dispozici
        /// </summary>
        public int Availability
        {
            get
            {
                return this.GetPropertyWithNoCheck<int>("Availability");
            }
            set
            {
                this.SetPropertyWithNoCheck("Availability", value);
            }
        }
        /// <summary>
        /// Datum dodání
        /// </summary>
        public DateTime AvailabilityDate
        {
            get
            {
                return this.GetPropertyWithNoCheck<DateTime>("AvailabilityDate");
            }
            set
            {
                this.SetPropertyWithNoCheck("AvailabilityDate", value);
            }
        }

        /// <summary>
        /// pořádí, podle kterého se zobrazuje ve výpisu
        /// </summary>
        public int SaleabilityOrder
        {
            get
            {
                return this.GetPropertyWithNoCheck<int>("SaleabilityOrder");
            }
            set
            {
                this.SetPropertyWithNoCheck("SaleabilityOrder", value);
            }
        }

        /// <summary>
        /// Doporučená cena s DPH
        /// </summary>
        public decimal RecommendedPriceInclVAT
        {
            get
            {
                return this.GetPropertyWithNoCheck<decimal>("RecommendedPriceInclVAT");
            }
            set
            {
                this.SetPropertyWithNoCheck("RecommendedPriceInclVAT", value);
            }
        }
        /// <summary>
        /// Doporučená cena bez DPH
        /// </summary>
        public decimal RecommendedPriceExclVAT
        {
            get
            {
                return this.GetPropertyWithNoCheck<decimal>("RecommendedPriceExclVAT");
            }
            set
            {
                this.SetPropertyWithNoCheck("RecommendedPriceExclVAT", value);
            }
        }

        /// <summary>
        /// zda zboží má rozlišovací atributy (variantní nebo zastupitelský produkt)
        /// </summary>
        public bool HasDistingAttrs
        {
            get
            {
                // Only the IC decides; a U without an IC does not count.
                return DistingAttrGroupIC > 0;
            }
        }
        /// <summary>
        /// Instance zastupitelského zboží
        /// </summary>
        public IQIGoods Representative
        {
            get
            {
                // Both IC and U must be non-zero; otherwise nothing is loaded and null is
                // returned.
                if (RepresentativeIC == 0 || RepresentativeU == 0) return null;
                lock (this)
                {
                    if (this._representative == null)
                    {
                        // Loaded once and kept; if the representative IC/U changes later, the old
                        // instance is still returned. A failed load stays null and is tried again
                        // on the next call.
                        this._representative = PortalController.Entity.GetEntityByICU<IGoods>(this.RepresentativeIC, this.RepresentativeU) as IQIGoods;
                    }
                }
                return _representative;
            }
        }
        /// <summary>
        /// IC zastupitelského produktu
        /// </summary>
        public long RepresentativeIC
        {
            get
            {
                return this.GetPropertyWithNoCheck<long>("RepresentativeIC");
            }
            set
            {
                this.SetPropertyWithNoCheck("RepresentativeIC", value);
            }
        }
        /// <summary>
        /// U zastupitelského produktu
        /// </summary>
        public int RepresentativeU
        {
            get
            {
                return this.GetPropertyWithNoCheck<int>("RepresentativeU");
            }
            set
            {
                this.SetPropertyWithNoCheck("RepresentativeU", value);
            }
        }
        /// <summary>
        /// Rozlišovací atributy (jejich IC)
        /// </summary>
        public long DistingAttrGroupIC
        {
            get
            {
                return this.GetPropertyWithNoCheck<long>("DistingAttrGroupIC");
            }
            set
            {
                this.SetPropertyWithNoCheck("DistingAttrGroupIC", value);
            }
        }
        /// <summary>
        /// Rozlišovací atributy (jejich U)
        /// </summary>
        public int DistingAttrGroupU
        {
            get
            {
                return this.GetPropertyWithNoCheck<int>("DistingAttrGroupU");
            }
            set
            {
                this.SetPropertyWithNoCheck("DistingAttrGroupU", value);
            }
        }
        /// <summary>
        /// Hodnota rozlišovacího atributu (jeho IC - skrze ni má produkt přiřazenu konkrétní hodnotu každého z rozlišovacích atributů)
        /// </summary>
        public long DistingAttrGroupValueIC
        {
            get
            {
                return this.GetPropertyWithNoCheck<long>("DistingAttrGroupValueIC");
            }
            set
            {
                this.SetPropertyWithNoCheck("DistingAttrGroupValueIC", value);
            }
        }
        /// <summary>
        /// Hodnota rozlišovacího atributu (jeho U - skrze ni má produkt přiřazenu konkrétní hodnotu každého z rozlišovacích atributů)
        /// </summary>
        public int DistingAttrGroupValueU
        {
            get
            {
                return this.GetPropertyWithNoCheck<int>("DistingAttrGroupValueU");
            }
            set
            {
                this.SetPropertyWithNoCheck("DistingAttrGroupValueU", value);
            }
        }

        /// <summary>
        /// Počet závislých produktů (pouze pro variantní a zastupitelské)
        /// </summary>
        public int DependentsCount
        {
            get 
            {
                return this.GetPropertyWithNoCheck<int>("DependentsCount");
            }
        }

        /// <summary>
        /// Počet hodnot parametrů
        /// </summary>
        public int ParamValuesCount
        {
            get
            {
                return this.GetPropertyWithNoCheck<int>("ParamValuesCount");
            }            
        }

        /// <summary>
        /// Jednoduchá vlastnost indikující, zda má produkt připojen hlavní nebo alespoň nějaký obrázek. Vysvětleno v IQIGoods.
        /// </summary>
        public int HasMainPicture
        {
            get
            {
                return this.GetPropertyWithNoCheck<int>("HasMainPicture");
            }
        }
        /// <summary>
        /// Pro varianty se vracejí reprezentantovy hodnoty (kvůli stabilním polím nevadí prázdné vlastnosti, neexistují)
        /// </summary>
        public string RepresentativeName
        {
            get
            {
                return this.GetPropertyWithNoCheck<string>("RepresentativeName");
            }
        }
        /// <summary>
        /// Pro varianty se vracejí reprezentantovy hodnoty (kvůli stabilním polím nevadí prázdné vlastnosti, neexistují)
        /// </summary>
        public int RepresentativeGoodsType
        {
            get
            {
                return this.GetPropertyWithNoCheck<int>("RepresentativeGoodsType");
            }
        }
        /// <summary>
        /// Pro varianty se vracejí reprezentantovy hodnoty (kvůli stabilním polím nevadí prázdné vlastnosti, neexistují)
        /// </summary>
        public byte RepresentativeDisplayInLists
        {
            get
            {
                return this.GetPropertyWithNoCheck<byte>("RepresentativeDisplayInLists");
            }
        }

        /// <summary>
        /// Počet variant v případě, že se jedná o zastupitelské zboží. Jinak vrací NULL. Při výchozí variantě se hodnota zvyšuje o jednu variantu s názvem "Výchozí"
        /// </summary>
        public int VariantsCount
        {
            get
            {
                return this.GetPropertyWithNoCheck<int>("VariantsCount");
            }
        }

        /// <summary>
        /// Všechny hodnoty rozlišovacích atributů (pouze pro varianty a zastupitelské)
        /// </summary>
        public IList<IQIGoodsDistingAttrValue> DistingAttrValues
        {
            get
            {
                // Values given through the setter take priority. Otherwise they are fetched anew
                // on every call and not stored in the field.
                if (this._distingAttrValues == null && HasDistingAttrs)               
                {
                    //instance je v representative, pokud je načítána s rozšířenou vlastností
                    QIGoodsDistingAttrs attrs = ShopController.Goods.GetGoodsDistingAttrs(this);
                    // When the attrs lookup returns null, the null field value is returned.
                    if (attrs != null) return attrs.GetAttributesCurrentValues();
                }
                return _distingAttrValues;
            }
            set
            {
                this._distingAttrValues = value;
            }
        }

        /// <summary>
        /// Klíčová slova produktu
        /// </summary>
        public string Keywords
        {
            get
            {
                return this.GetPropertyWithNoCheck<string>("Keywords");
            }
            set
            {
                this.SetPropertyWithNoCheck("Keywords", value);
            }
        }

        /// <summary>
        /// Seznam klíčových slov produktu
        /// </summary>
        public string[] KeywordsList
        {
            get 
            {
                string keywordsString = this.Keywords;
                
                // Empty keywords give null, not an empty array.
                if(string.IsNullOrEmpty(keywordsString)) return null;
                          
                // Splits on commas only; spaces around words stay, and "a,,b" gives an empty
                // entry.
                return keywordsString.Split(new char[]{','});
            }
        }
        /// <summary>
        /// Krátký popis
        /// </summary>
        public string ShortDescription
        {
            get
            {
                return this.GetPropertyWithNoCheck<string>("ShortDescription");
            }
            set
            {
                this.SetPropertyWithNoCheck("ShortDescription", value);
            }
        }

        /// <summary>
        /// IC skupiny parametrů
        /// </summary>
        public long ParamGroupIC
        {
            get
            {
                return this.GetPropertyWithNoCheck<long>("ParamGroupIC");
            }
            set
            {
                this.SetPropertyWithNoCheck("ParamGroupIC", value);
            }
        }
        /// <summary>
        /// U skupiny parametrů
        /// </summary>
        public int ParamGroupU
        {
            get
            {
                return this.GetPropertyWithNoCheck<int>("ParamGroupU");
            }
            set
            {
                this.SetPropertyWithNoCheck("ParamGroupU", value);
            }
        }

        /// <summary>
        /// U měrné jednotky s celočíselnou hodnotou
        /// <remarks>
        /// 			Nemá to napojení na MeasurementUnit tabulku a logiku, kterou tato tabulka přináší (jednotky mezi sebou nelze převádět). 
        ///  			Namísto vlastního a poněkud chaotického mapování jednotek se tu eviduje jen jednoduchá jednotka vhodná pro eshop. 
        /// 			Všechny takto evidované jednotky mají číselnou hodnotu 10000.
        /// </remarks>
        /// </summary>
        public int IntegerMU
        {
            get
            {
                return this.GetPropertyWithNoCheck<int>("IntegerMU");
            }
            set
            {
                this.SetPropertyWithNoCheck("IntegerMU", value);
            }
        }

        /// <summary>
        /// Zobrazit ve výpisu zboží
        /// </summary>
        public byte DisplayInLists
        {
            get
            {
                return this.GetPropertyWithNoCheck<byte>("DisplayInLists");
            }
            set
            {
                this.SetPropertyWithNoCheck("DisplayInLists", value);
            }
        }

        /// <summary>
        /// A variant is an ordinary goods type (0) with a representative set; the representative
        /// itself has type 2.
        /// </summary>
        public bool IsVariant
        {
            //primarni zda je to varianta je IsVariant property
            get { return base.GoodsType == 0 && this.RepresentativeIC > 0; }
        }
        /// <summary>
        /// Zda se jedná o zastupitelský produkt
        /// </summary>
        public bool IsRepresentative
        {
            //primarni zda je to varianta je IsVariant property
            get { return base.GoodsType == 2; }
        }
        /// <summary>
        /// Zda se jedná o produkt soubor
        /// </summary>
        public bool IsGoodsSet
        {
            get
            {
                //primarni zda je to varianta je IsVariant property
                return base.GoodsType == 3;
            }
        }

        /// <summary>
        /// Zda jde o polozku v sade
        /// </summary>
        public bool IsGoodsSetItem
        {
            // A set item is recognised only by a non-zero set IC.
            get { return this.GoodsSetIC > 0; }
        }

        /// <summary>
        /// IC zboží-sady
        /// </summary>
        public long GoodsSetIC
        {
            get
            {
                return this.GetPropertyWithNoCheck<long>("GoodsSetIC");
            }
            set
            {
                this.SetPropertyWithNoCheck("GoodsSetIC", value);
            }
        }
        /// <summary>
        /// U zboží-sady
        /// </summary>
        public int GoodsSetU
        {
            get
            {
                return this.GetPropertyWithNoCheck<int>("GoodsSetU");
            }
            set
            {
                this.SetPropertyWithNoCheck("GoodsSetU", value);
            }
        }
        /// <summary>
        /// Pořadí v sadě (pokud není vyplněno vrací hodnotu "-1")
        /// </summary>
        public int GoodsSetOrder
        {
            get
            {
                //pozor pokud není hodnota nastavena (== null), tak vracím -1 protože nula se již v řazení vyskytuje 

                if (this.IsPropertyEmpty("GoodsSetOrder")) return -1;

                // -1 is returned when the value is unset, because 0 is a valid position in the set
                // order.
                return this.GetPropertyWithNoCheck<int>("GoodsSetOrder");
            }
            set
            {
                this.SetPropertyWithNoCheck("GoodsSetOrder", value);
            }
        }

        /// <summary>
        /// InternalID parent-položky sady v košíku
        /// </summary>
        public Guid GoodsSetBasketParentInternalID
        {
            get
            {
                // The stored key is "BasketGoodsSetParentInternalID", not the property name; the
                // persistable lists use that key.
                return this.GetPropertyWithNoCheck<Guid>("BasketGoodsSetParentInternalID");
            }
            set
            {
                this.SetPropertyWithNoCheck("BasketGoodsSetParentInternalID", value);
            }
        }
        
        /// <summary>
        /// uchovavany pocet skladu
        /// </summary>
        public byte StockItem
        {
            get
            {
                return this.GetPropertyWithNoCheck<byte>("StockItem");
            }
            set
            {
                this.SetPropertyWithNoCheck("StockItem", value);
            }
        }
        /// <summary>
        /// pocet rezervaci zboží k objednávkogvým polozkám
        /// </summary>
        public decimal QuantityReserved
        {
            get
            {
                return this.GetPropertyWithNoCheck<decimal>("QuantityReserved");
            }
            set
            {
                this.SetPropertyWithNoCheck("QuantityReserved", value);
            }
        }


        /// <summary>
        /// pocet budouciho dodavku položky
        /// </summary>
        public decimal QuantityOnWay
        {
            get
            {
                return this.GetPropertyWithNoCheck<decimal>("QuantityOnWay");
            }
            set
            {
                this.SetPropertyWithNoCheck("QuantityOnWay", value);
            }
        }

        /// <summary>
        /// recyklační poplatek polozky
        /// </summary>
        public decimal RecyclingFee
        {
            get
            {
                return this.GetPropertyWithNoCheck<decimal>("RecyclingFee");
            }
            set
            {
                this.SetPropertyWithNoCheck("RecyclingFee", value);
            }
        }


        /// <summary>
        /// prumerna znamka hodnuceni 1 - 5
        /// </summary>
        public decimal AverageRating
        {
            get
            {
                return this.GetPropertyWithNoCheck<decimal>("AverageRating");
            }
            set
            {
                this.SetPropertyWithNoCheck("AverageRating", value);
            }
        }

        /// <summary>
        /// pocet hodnoceni
        /// </summary>
        public int RatingsCount
        {
            get
            {
                return this.GetPropertyWithNoCheck<int>("RatingsCount");
            }
            set
            {
                this.SetPropertyWithNoCheck("RatingsCount", value);
            }
        }

        public void SetDistingAttrValues(IList<IQIGoodsDistingAttrValue> distingAttrValues, bool clone)
        {
            lock (this)
            {
                //pokud vkladam NULL jako hodnoty atributu -> asi je nechci mit
                if (distingAttrValues == null)
                {
                    this._distingAttrValues = null;
                    return;
                }

                if (clone)
                {
                    // With clone each value is copied, so later changes to the caller's list or
                    // items do not reach this product.
                    this._distingAttrValues = new List<IQIGoodsDistingAttrValue>(distingAttrValues.Count);
                    for (int i = 0; i < distingAttrValues.Count; i++)
                    {
                        this._distingAttrValues.Add(distingAttrValues[i].Clone());
                    }
                }
                else
                {
                    // Without clone the caller's list is shared; changes on either side show up on
                    // both.
                    this._distingAttrValues = distingAttrValues;
                }

            }
        }

#endregion

        #region Overrides of Goods

        /// <summary>
        /// Metoda pro získání typu vlastnosti
        /// </summary>
        /// <param name="propertyName">Název vlastnosti</param>
        /// <param name="checkValueTypeFirst">Zda se má nahlížet do hodnoty pro vrácení typu</param>
        /// <returns>Typ dané vlastnosti nebo null, neexistuje-li</returns>
        protected override Type GetPropertyType(string propertyName, bool checkValueTypeFirst)
        {
            //jsou to jen vlastnosti
            if ("IC".Equals(propertyName)) return typeof(System.Int64);
            // IC and U are answered before the cache because their values are kept in fields, not
            // in the property store.
            if ("U".Equals(propertyName)) return typeof(System.Int32);

            Type ret;
            // The first lookup runs without the lock; two threads may both ask the base, and the
            // one that adds first wins.
            if (!_typeCache.TryGetValue(propertyName, out ret))
            {
                // A null result is cached too, so an unknown name stays unknown for the whole
                // process.
                ret = base.GetPropertyType(propertyName, checkValueTypeFirst);
                lock (staticSyncLock)
                {
                    Type innerChkRet;
                    if (!_typeCache.TryGetValue(propertyName, out innerChkRet))
                    {
                        // The type cache is static and keyed only by name, so one name has one
                        // type for all instances.
                        _typeCache.Add(propertyName, ret);
                    }
                    else
                    {
                        ret = innerChkRet;
                    }
                }
            }
            return ret;   
        
        }

        public override bool Equals(IEntity entity)
        {
            IQIGoods goods = entity as IQIGoods;
            if (goods == null) return false;
            // Identity is IC and U only; products with different data but the same keys are equal.
            return Equals(goods.IC, goods.U);
        }

        public override bool Equals(IGoods goods)
        {
            IQIGoods qigoods = goods as IQIGoods;
            if (qigoods == null)
                return base.Equals(goods);
            return this.Equals(qigoods);
        }
        /// <summary>
        /// Zda je instance zboží shodná s předaným zbožím
        /// </summary>
        /// <param name="goods"></param>
        /// <returns></returns>
        public bool Equals(IQIGoods goods)
        {
            if (goods == null) return false;
            return Equals(goods.IC, goods.U);
        }
        /// <summary>
        /// Zda je instance zboží shodná s IC a U na vstupu
        /// </summary>
        /// <param name="ic"></param>
        /// <param name="u"></param>
        /// <returns></returns>
        public bool Equals(long ic, int u)
        {
            // Two new products with IC 0 and U 0 are equal to each other.
            return IC.Equals(ic) && U.Equals(u);
        }
        #endregion

        #region QuickInfo

		public override System.Guid ObjectUID
		{ 
			get;
		} = new Guid("{64C59D3B-3C91-4bc5-B11D-7EB45B37132A}");
		#endregion

		#region Overrides of Goods

		/// <summary>
		/// Metoda pro získání hodnoty vlastnosti entity
		/// </summary>
		/// <param name="propertyName">Název vlastnosti</param>
		/// <returns>Hodnota vlastnosti nebo NULL, nenastavila-li se.</returns>
		protected override object GetPropertyWithNoCheck(string propertyName)
		{
            if ("IsVariant".Equals(propertyName)) return this.IsVariant;
            else if ("IsRepresentative".Equals(propertyName)) return this.IsRepresentative;
            else if ("IsGoodsSet".Equals(propertyName)) return this.IsGoodsSet;
            else if ("IsGoodsSetItem".Equals(propertyName)) return this.IsGoodsSetItem;
            else if ("IC".Equals(propertyName))
            {
                // 0 counts as unset and is returned as null, matching IsPropertyEmpty-style checks
                // in the base.
                if (this._ic == 0) return null;
                return this._ic;
            }
            else if ("U".Equals(propertyName))
            {
                if (this._u == 0) return null;
                return this._u;
            }
			// Everything except the computed flags and the IC/U fields comes from the base
			// property store.
			return base.GetPropertyWithNoCheck(propertyName);
		}

        /// <summary>
        /// Metoda pro nastavení hodnoty vlastnosti
        /// </summary>
        /// <param name="propertyName">Název vlastnosti</param>
        /// <param name="value">Hodnota vlastnosti</param>
        protected override void SetPropertyWithNoCheck(string propertyName, object value)
        {
            base.SetPropertyWithNoCheck(propertyName, value);
            // The base store is written first, then the field is synced, so IC and U read the same
            // from both.
            if ("IC".Equals(propertyName)) this._ic = convertValue<Int64>(value);
            else if ("U".Equals(propertyName)) this._u = convertValue<Int32>(value);
           
        }

		/// <summary>
		/// Zjišťuje, zda je vlastnost persistovatelná, tedy zda se může použít v příkazech INSERT a UPDATE
		/// </summary>
		/// <param name="propertyName">Název vlastnosti</param>
		/// <returns>true = je persistovatelná, false = nelze ji ukládat do databáze.</returns>
		protected override bool isPropertyPersistable(string propertyName)
		{
            // The comparison ignores case, so any spelling of these names is excluded.
            string checker = propertyName.ToLowerInvariant();
			//tyto nejsou persistovatelné jen zobrazovatelné
            if ("dependentscount".Equals(checker)) return false;
            if ("hasmainpicture".Equals(checker)) return false;
			
			if ("isvariant".Equals(checker)) return false;
			if ("isrepresentative".Equals(checker)) return false;
			if ("isgoodsset".Equals(checker)) return false;
			if ("isgoodssetitem".Equals(checker)) return false;

			if ("goodssetic".Equals(checker)) return false;
            if ("goodssetu".Equals(checker)) return false;
            if ("goodssetorder".Equals(checker)) return false;

            if ("basketgoodssetparentinternalid".Equals(checker)) return false;

            if ("representativename".Equals(checker)) return false;
            if ("representativegoodstype".Equals(checker)) return false;
            if ("representativedisplayinlists".Equals(checker)) return false;
            if ("variantscount".Equals(checker)) return false;
			
            if ("paramvaluescount".Equals(checker)) return false;

            // This list must stay in line with the one in persistablePropertyNames.
            return base.isPropertyPersistable(propertyName);
		}

		/// <summary>
		/// Shared by all instances; filled on the first EntityProperties call.
		/// </summary>
		private static string[] _propCache = null;

		protected override string[] persistablePropertyNames
		{
			get
			{
				// Built once per instance from that instance's propertiesList; later changes to
				// the list are not reflected.
				lock (this)
				{
					if (_persistPropertiesList == null)
					{
						//top se vyhodi
						List<string> listTopNotPersistable = new List<string>(this.propertiesList);

						// List.Remove removes only the first match and ignores absent names, so
						// the second "VariantsCount" removal matters only if the name appears
						// twice.
						listTopNotPersistable.Remove("DependentsCount");
						listTopNotPersistable.Remove("HasMainPicture");
						listTopNotPersistable.Remove("VariantsCount");

						listTopNotPersistable.Remove("IsVariant");
						listTopNotPersistable.Remove("IsRepresentative");
						listTopNotPersistable.Remove("IsGoodsSet");
						listTopNotPersistable.Remove("IsGoodsSetItem");

						listTopNotPersistable.Remove("GoodsSetIC");
						listTopNotPersistable.Remove("GoodsSetU");
						listTopNotPersistable.Remove("GoodsSetOrder"); 
						listTopNotPersistable.Remove("BasketGoodsSetParentInternalID");

						listTopNotPersistable.Remove("RepresentativeName");
						listTopNotPersistable.Remove("RepresentativeGoodsType");
						listTopNotPersistable.Remove("RepresentativeDisplayInLists");
						listTopNotPersistable.Remove("VariantsCount");

						listTopNotPersistable.Remove("ParamValuesCount");

						_persistPropertiesList = listTopNotPersistable.ToArray();
					}
				}
				return _persistPropertiesList;
			}
		}

        #endregion
        #region Implementation of ICloneable
        public override object Clone()
        {
            QIGoods clone = new QIGoods();
            clone._ic = this._ic;
            clone._u = this._u;
            // IC and U are set on the fields before CloneTo; CloneTo then copies the property
            // values over them.
            this.CloneTo(clone);
            // Reads through the getter, so values loaded on demand are cloned too and then kept on
            // the clone.
            if (this.DistingAttrValues != null) clone.SetDistingAttrValues(DistingAttrValues,true);
            // The list is new but holds the same relation objects as this product.
            clone._goodsGroupRelations = new List<GoodsGroupRelation>(_goodsGroupRelations);
            return clone;
        }
        #endregion
        #region Hash
        public override int GetHashCode()
        {
            Int64 ic = IC;
            // Folds the 64-bit IC into 32 bits and mixes in U; for IC 5, U 3 the result is 5 ^ 3 ^
            // 0 = 6. It uses the same fields as Equals.
            return (int)ic ^ U ^ (int)(ic >> 32);
        }
        #endregion
        #region Privates
        private static object staticSyncLock = new object();
        /// <summary>
        /// Shared across instances; writes go through staticSyncLock.
        /// </summary>
        private static Dictionary<string, Type> _typeCache = new Dictionary<string, Type>();
        #endregion
    }
}
