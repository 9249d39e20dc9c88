-- Shop (FENDANIA.Shop): the tables of the goods, goods group, price, exchange rate, goods set, goods attachment and
-- order factories, run by Install.InstallDB after Portal_schema.sql (every Portal_schema*.sql runs). The columns are the
-- factories' column lists (the persistable entity properties, OrgPrice*/DealerPrice* for the entities' Price*).
-- Root goods groups have NULL ParentIC/ParentU.

-- Goods (QIGoodsSQLFactory); RepresentativeIC/U of a variant name its representative (GoodsType 2)
CREATE TABLE {DBOwner}[qi_Goods] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[Name] nvarchar(255) {DBCollate} NULL,
	[EAN] nvarchar(50) {DBCollate} NULL,
	[ShortNote] nvarchar(max) {DBCollate} NULL,
	[Description] nvarchar(max) {DBCollate} NULL,
	[PromotionPriceExclVAT] decimal(19,4) NULL,
	[PromotionPriceInclVAT] decimal(19,4) NULL,
	[BasicPriceExclVAT] decimal(19,4) NULL,
	[BasicPriceInclVAT] decimal(19,4) NULL,
	[VATPct] int NULL,
	[GoodsType] int NULL,
	[Code] nvarchar(50) {DBCollate} NULL,
	[MeasurementUnitIC] bigint NULL,
	[MeasurementUnitU] int NULL,
	[SalesStatus] int NULL,
	[Color] nvarchar(50) {DBCollate} NULL,
	[BarCode] nvarchar(50) {DBCollate} NULL,
	[ShortName] nvarchar(255) {DBCollate} NULL,
	[Dimension1] decimal(19,4) NULL,
	[Dimension2] decimal(19,4) NULL,
	[Dimension3] decimal(19,4) NULL,
	[Weight] decimal(19,4) NULL,
	[Volume] decimal(19,4) NULL,
	[Warranty] int NULL,
	[ResponsiblePerson] nvarchar(255) {DBCollate} NULL,
	[StockLevel] decimal(19,4) NULL,
	[StockLevelValidity] datetime NULL,
	[Availability] int NULL,
	[AvailabilityDate] datetime NULL,
	[SaleabilityOrder] int NULL,
	[RecommendedPriceInclVAT] decimal(19,4) NULL,
	[RecommendedPriceExclVAT] decimal(19,4) NULL,
	[RepresentativeIC] bigint NULL,
	[RepresentativeU] int NULL,
	[DistingAttrGroupIC] bigint NULL,
	[DistingAttrGroupU] int NULL,
	[DistingAttrGroupValueIC] bigint NULL,
	[DistingAttrGroupValueU] int NULL,
	[Keywords] nvarchar(max) {DBCollate} NULL,
	[ShortDescription] nvarchar(max) {DBCollate} NULL,
	[ParamGroupIC] bigint NULL,
	[ParamGroupU] int NULL,
	[IntegerMU] int NULL,
	[DisplayInLists] tinyint NULL,
	[StockItem] tinyint NULL,
	[QuantityReserved] decimal(19,4) NULL,
	[QuantityOnWay] decimal(19,4) NULL,
	[RecyclingFee] decimal(19,4) NULL,
	[AverageRating] decimal(19,4) NULL,
	[RatingsCount] int NULL,
	CONSTRAINT [PK_qi_Goods] PRIMARY KEY ([IC], [U])
)
GO
-- Goods groups (QIGoodsGroupSQLFactory, the group tree of QIGoodsGroupsController)
CREATE TABLE {DBOwner}[qi_GoodsGroups] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[ParentIC] bigint NULL,
	[ParentU] int NULL,
	[GoodsGroupIC] bigint NULL,
	[GoodsGroupU] int NULL,
	[GroupKeywords] nvarchar(max) {DBCollate} NULL,
	[GroupShortDescription] nvarchar(max) {DBCollate} NULL,
	[GroupShortName] nvarchar(255) {DBCollate} NULL,
	[GroupShortPath] nvarchar(255) {DBCollate} NULL,
	[Primary] bit NULL,
	[ParamGroupIC] bigint NULL,
	[ParamGroupU] int NULL,
	[IgnoreParentParamGroups] bit NULL,
	[GroupPicture] varbinary(max) NULL,
	[DisplaySubgroups] bit NULL,
	[DisplayGoods] int NULL,
	[GroupCode] nvarchar(50) {DBCollate} NULL,
	[GroupName] nvarchar(255) {DBCollate} NULL,
	[GroupDescription] nvarchar(max) {DBCollate} NULL,
	[Order] int NULL,
	CONSTRAINT [PK_qi_GoodsGroups] PRIMARY KEY ([IC], [U])
)
GO
-- Goods in groups (QIGoodsSQLFactory's group joins and group relations of the loaded goods)
CREATE TABLE {DBOwner}[qi_GoodsGroupRelations] (
	[GoodsIC] bigint NOT NULL,
	[GoodsU] int NOT NULL,
	[GoodsGroupIC] bigint NOT NULL,
	[GoodsGroupU] int NOT NULL,
	[Primary] bit NULL,
	CONSTRAINT [PK_qi_GoodsGroupRelations] PRIMARY KEY ([GoodsIC], [GoodsU], [GoodsGroupIC], [GoodsGroupU])
)
GO
-- Exchange rates (QIExchangeRateSQLFactory, cached by QIExchangeRatesController)
CREATE TABLE {DBOwner}[qi_ExchangeRates] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[RateType] smallint NULL,
	[RoundingPrecisionExclVAT] smallint NULL,
	[RoundingPrecisionInclVAT] smallint NULL,
	[RoundingMethod] smallint NULL,
	[CalculationMethod] smallint NULL,
	[InitialCurrency] nvarchar(10) {DBCollate} NULL,
	[TargetCurrency] nvarchar(10) {DBCollate} NULL,
	[ExchangeRate] decimal(19,6) NULL,
	[NumberTargetCurrUnits] int NULL,
	CONSTRAINT [PK_qi_ExchangeRates] PRIMARY KEY ([IC], [U])
)
GO
-- Organisation prices (QIGoodsOrganizationPriceSQLFactory; PriceType 1 and 2 are read by QIGoodsSQLFactory's price sort)
CREATE TABLE {DBOwner}[qi_GoodsOrganizationPrices] (
	[InternalID] uniqueidentifier NOT NULL PRIMARY KEY,
	[QuantityFrom] decimal(19,4) NULL,
	[QuantityTo] decimal(19,4) NULL,
	[OrgPriceExclVAT] decimal(19,4) NULL,
	[OrgPriceInclVAT] decimal(19,4) NULL,
	[GoodsIC] bigint NULL,
	[GoodsU] int NULL,
	[PriceType] int NULL,
	[OrganizationIC] bigint NULL,
	[OrganizationU] int NULL
)
GO
-- Dealer category prices (QIGoodsDealerPriceSQLFactory)
CREATE TABLE {DBOwner}[qi_GoodsDealerPrices] (
	[QuantityFrom] decimal(19,4) NULL,
	[QuantityTo] decimal(19,4) NULL,
	[DealerPriceExclVAT] decimal(19,4) NULL,
	[DealerPriceInclVAT] decimal(19,4) NULL,
	[GoodsIC] bigint NOT NULL,
	[GoodsU] int NOT NULL,
	[PriceType] int NULL,
	[DealerCategoryIC] bigint NOT NULL,
	[DealerCategoryU] int NOT NULL
)
GO
-- Volume discounts (QIVolumeDiscountSQLFactory): a basket worth at least Amount gets DiscountPct
CREATE TABLE {DBOwner}[qi_VolumeDiscounts] (
	[InternalID] uniqueidentifier NOT NULL PRIMARY KEY,
	[Amount] decimal(19,4) NULL,
	[DiscountPct] decimal(19,4) NULL
)
GO
-- Goods set components (QIGoodsSetRelationsSQLFactory, QIGoodsSetController) and their item groups
CREATE TABLE {DBOwner}[qi_GoodsSetRelations] (
	[GoodsSetIC] bigint NOT NULL,
	[GoodsSetU] int NOT NULL,
	[GoodsItemIC] bigint NOT NULL,
	[GoodsItemU] int NOT NULL,
	[SetItemOrder] int NULL,
	[Quantity] decimal(19,4) NULL,
	[Required] bit NULL,
	[DefaultSelected] bit NULL,
	[DefaultGoodsVariantIC] bigint NULL,
	[DefaultGoodsVariantU] int NULL,
	[IndQuantity] bit NULL,
	[MinQuantity] decimal(19,4) NULL,
	[MaxQuantity] decimal(19,4) NULL,
	[SetItemGroupIC] bigint NULL,
	[SetItemGroupU] int NULL,
	[PriceAsPct] decimal(19,4) NULL,
	[ItemDisplayType] int NULL,
	[AffectsSetPicture] bit NULL
)
GO
CREATE TABLE {DBOwner}[qi_GoodsSetItemGroups] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[GroupName] nvarchar(255) {DBCollate} NULL,
	CONSTRAINT [PK_qi_GoodsSetItemGroups] PRIMARY KEY ([IC], [U])
)
GO
-- Goods related to goods by kind (QIRelatedGoodsSQLFactory: RelationType 0 accessory, 1 recommended, 2 bought with)
CREATE TABLE {DBOwner}[qi_RelatedGoods] (
	[GoodsIC] bigint NOT NULL,
	[GoodsU] int NOT NULL,
	[RelatedGoodsIC] bigint NOT NULL,
	[RelatedGoodsU] int NOT NULL,
	[RelationType] int NOT NULL,
	CONSTRAINT [PK_qi_RelatedGoods] PRIMARY KEY ([GoodsIC], [GoodsU], [RelatedGoodsIC], [RelatedGoodsU], [RelationType])
)
GO
-- Parameter values of goods (QIGoodsParamValueSQLFactory; counted per goods by QIGoodsSQLFactory)
CREATE TABLE {DBOwner}[qi_GoodsParamValues] (
	[GoodsIC] bigint NOT NULL,
	[GoodsU] int NOT NULL,
	[ParamIC] bigint NOT NULL,
	[ParamU] int NOT NULL,
	[ParamValueIC] bigint NULL,
	[ParamValueU] int NULL,
	[Value] decimal(19,4) NULL,
	[Existence] bit NULL,
	[Note] nvarchar(max) {DBCollate} NULL,
	[TextValue] nvarchar(max) {DBCollate} NULL
)
GO
-- Values of the list (reference) parameters: the goods filter and the goods parameter factory join them by IC, U
CREATE TABLE {DBOwner}[qi_ParamValues] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[ParamValue] nvarchar(255) {DBCollate} NULL,
	PRIMARY KEY ([IC], [U])
)
GO
-- Goods attachments (QIGoodsAttachmentSQLFactory, loaded with the goods) and the goods sharing them
CREATE TABLE {DBOwner}[qi_GoodsAttachments] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[InternalID] uniqueidentifier NULL,
	[GoodsIC] bigint NULL,
	[GoodsU] int NULL,
	[Name] nvarchar(255) {DBCollate} NULL,
	[FileName] nvarchar(255) {DBCollate} NULL,
	[SearchCode] nvarchar(50) {DBCollate} NULL,
	[Type] int NULL,
	[Data] varbinary(max) NULL,
	[DataEncoding] nvarchar(50) {DBCollate} NULL,
	[MD5Hash] nvarchar(50) {DBCollate} NULL,
	[DataLength] int NULL,
	[FileSize] int NULL,
	[IsImported] bit NULL,
	[DataHTML] nvarchar(max) {DBCollate} NULL,
	[ISDataState] int NULL,
	[LastDataUpdate] datetime NULL,
	CONSTRAINT [PK_qi_GoodsAttachments] PRIMARY KEY ([IC], [U])
)
GO
CREATE TABLE {DBOwner}[qi_GoodsAttachmentRelations] (
	[AttachmentIC] bigint NOT NULL,
	[AttachmentU] int NOT NULL,
	[GoodsIC] bigint NOT NULL,
	[GoodsU] int NOT NULL,
	CONSTRAINT [PK_qi_GoodsAttachmentRelations] PRIMARY KEY ([AttachmentIC], [AttachmentU], [GoodsIC], [GoodsU])
)
GO
-- Distinguishing attribute groups of the variants (QIGoodsDistingAttrGroupsSQLFactory; QIGoodsSQLFactory counts a goods'
-- DependentsCount from it)
CREATE TABLE {DBOwner}[qi_GoodsDistingAttrGroups] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[DistingAttrGroupIC] bigint NULL,
	[DistingAttrGroupU] int NULL,
	[AttributeIC] bigint NULL,
	[AttributeU] int NULL,
	[Name] nvarchar(255) {DBCollate} NULL,
	[InputValueType] int NULL,
	[ParentIC] bigint NULL,
	[ParentU] int NULL,
	[DefaultValueIC] bigint NULL,
	[DefaultValueU] int NULL,
	[Hidden] bit NULL,
	[AffectsSetPicture] bit NULL,
	CONSTRAINT [PK_qi_GoodsDistingAttrGroups] PRIMARY KEY ([IC], [U])
)
GO
-- Goods ratings (QIGoodsRatingSQLFactory): one row per login and goods, written by Rating.aspx (RatingHandler), which
-- keeps the goods' AverageRating and RatingsCount
CREATE TABLE {DBOwner}[qi_GoodsRatings] (
	[LoginIC] bigint NOT NULL,
	[LoginU] int NOT NULL,
	[GoodsIC] bigint NOT NULL,
	[GoodsU] int NOT NULL,
	[RatingValue] int NULL,
	[RatingDate] datetime NULL,
	CONSTRAINT [PK_qi_GoodsRatings] PRIMARY KEY ([LoginIC], [LoginU], [GoodsIC], [GoodsU])
)
GO
-- Orders (QIOrderSQLFactory: orders made from the basket by QIOrder.BasketToOrder; the ResendData/ResendOrders commands
-- reset ProcessStatus, SyncLastCallDate and SyncRetryCount) and their items (QIOrderItemSQLFactory)
CREATE TABLE {DBOwner}[qi_Orders] (
	[InternalID] uniqueidentifier NOT NULL PRIMARY KEY,
	[IC] bigint NULL,
	[U] int NULL,
	[LastUpdate] datetime NULL,
	[LoginIC] bigint NULL,
	[LoginU] int NULL,
	[RegistrationDate] datetime NULL,
	[DeliveryDate] datetime NULL,
	[Note] nvarchar(max) {DBCollate} NULL,
	[ExtendedNote] nvarchar(max) {DBCollate} NULL,
	[OrderNumber] nvarchar(255) {DBCollate} NULL,
	[ShopOrderNumber] nvarchar(255) {DBCollate} NULL,
	[CustomerOrderNumber] nvarchar(255) {DBCollate} NULL,
	[Currency] nvarchar(255) {DBCollate} NULL,
	[AccountingRate] decimal(19,6) NULL,
	[AccountingRateCoef] int NULL,
	[PricesStated] int NULL,
	[TotalPriceExclVAT] decimal(19,4) NULL,
	[TotalPriceInclVAT] decimal(19,4) NULL,
	[VolumeDiscountPct] decimal(19,4) NULL,
	[OrderDiscountPct] decimal(19,4) NULL,
	[FinalPriceExclVAT] decimal(19,4) NULL,
	[FinalPriceInclVAT] decimal(19,4) NULL,
	[FinalVAT] decimal(19,4) NULL,
	[CustomerName] nvarchar(255) {DBCollate} NULL,
	[CustomerFirstName] nvarchar(255) {DBCollate} NULL,
	[CustomerLastName] nvarchar(255) {DBCollate} NULL,
	[CustomerOrganizationName] nvarchar(255) {DBCollate} NULL,
	[CustomerVATNumber] nvarchar(255) {DBCollate} NULL,
	[CustomerRegNumber] nvarchar(255) {DBCollate} NULL,
	[CustomerStreet] nvarchar(255) {DBCollate} NULL,
	[CustomerHouseNumber] nvarchar(255) {DBCollate} NULL,
	[CustomerCity] nvarchar(255) {DBCollate} NULL,
	[CustomerZIPCode] nvarchar(255) {DBCollate} NULL,
	[CustomerCountry] nvarchar(255) {DBCollate} NULL,
	[CustomerCountryIC] bigint NULL,
	[CustomerCountryU] int NULL,
	[CustomerEmail] nvarchar(255) {DBCollate} NULL,
	[CustomerPhone] nvarchar(255) {DBCollate} NULL,
	[RecipientName] nvarchar(255) {DBCollate} NULL,
	[RecipientStreet] nvarchar(255) {DBCollate} NULL,
	[RecipientCity] nvarchar(255) {DBCollate} NULL,
	[RecipientZIPCode] nvarchar(255) {DBCollate} NULL,
	[RecipientCountry] nvarchar(255) {DBCollate} NULL,
	[RecipientCountryIC] bigint NULL,
	[RecipientCountryU] int NULL,
	[ShipmentMethodIC] bigint NULL,
	[ShipmentMethodU] int NULL,
	[ShipmentMethodName] nvarchar(255) {DBCollate} NULL,
	[PaymentMethodIC] bigint NULL,
	[PaymentMethodU] int NULL,
	[PaymentMethodName] nvarchar(255) {DBCollate} NULL,
	[TransportLocationIC] bigint NULL,
	[TransportLocationU] int NULL,
	[LocationName] nvarchar(255) {DBCollate} NULL,
	[LocationCode] nvarchar(255) {DBCollate} NULL,
	[ProcessStatus] int NULL,
	[OrderStatus] int NULL,
	[CoverStatus] int NULL,
	[ErrorMessage] nvarchar(max) {DBCollate} NULL,
	[SyncLastCallDate] datetime NULL,
	[SyncStartDate] datetime NULL,
	[SyncEndDate] datetime NULL,
	[SyncRetryCount] int NULL,
	[PaymentNumber] nvarchar(255) {DBCollate} NULL,
	[PaymentStatus] int NULL,
	[PaymentExternalStatus] nvarchar(255) {DBCollate} NULL,
	[PaymentTransactionID] nvarchar(255) {DBCollate} NULL,
	[PaymentLog] nvarchar(max) {DBCollate} NULL,
	[PaymentStatusChangeDate] datetime NULL,
	[PaymentInstrument] int NULL,
	[EETInfo] nvarchar(max) {DBCollate} NULL,
	[ExternalConfirmationID] nvarchar(255) {DBCollate} NULL,
	[ConfirmationDate] datetime NULL,
	[CustomData] nvarchar(max) {DBCollate} NULL
)
GO
CREATE TABLE {DBOwner}[qi_OrderItems] (
	[InternalID] uniqueidentifier NOT NULL PRIMARY KEY,
	[OrderInternalID] uniqueidentifier NULL,
	[ParentInternalID] uniqueidentifier NULL,
	[SetItemOrder] int NULL,
	[GoodsIC] bigint NULL,
	[GoodsU] int NULL,
	[GoodsType] int NULL,
	[Quantity] decimal(19,4) NULL,
	[MeasurementUnitIC] bigint NULL,
	[MeasurementUnitU] int NULL,
	[PriceType] int NULL,
	[PriceExclVAT] decimal(19,4) NULL,
	[PriceInclVAT] decimal(19,4) NULL,
	[VATPct] decimal(19,4) NULL,
	[ItemNote] nvarchar(max) {DBCollate} NULL
)
GO
-- Shipment methods (QIShipmentMethodSQLFactory, listed by ShopController.PaymentShipment) and their charged services per
-- goods item (QIShipmentServiceSQLFactory, saved by method and goods)
CREATE TABLE {DBOwner}[qi_ShipmentMethods] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[Order] int NULL,
	[AllowedLoginType] int NULL,
	[MaxWeight] decimal(19,4) NULL,
	[MaxDimension1] decimal(19,4) NULL,
	[MaxDimension2] decimal(19,4) NULL,
	[MaxDimension3] decimal(19,4) NULL,
	[MaxDimensionSum] decimal(19,4) NULL,
	[MaxCircumLength] decimal(19,4) NULL,
	[TransportProcessIC] bigint NULL,
	[TransportProcessU] int NULL,
	[ShipmentOrderDiscountPct] decimal(19,4) NULL,
	[ShipmentMethodName] nvarchar(255) {DBCollate} NULL,
	CONSTRAINT [PK_qi_ShipmentMethods] PRIMARY KEY ([IC], [U])
)
GO
CREATE TABLE {DBOwner}[qi_ShipmentServices] (
	[InternalID] uniqueidentifier NULL,
	[ShipmentMethodIC] bigint NOT NULL,
	[ShipmentMethodU] int NOT NULL,
	[GoodsIC] bigint NOT NULL,
	[GoodsU] int NOT NULL,
	[LimitPrice] decimal(19,4) NULL,
	[LimitDimension] decimal(19,4) NULL,
	[LimitWeight] decimal(19,4) NULL,
	CONSTRAINT [PK_qi_ShipmentServices] PRIMARY KEY ([ShipmentMethodIC], [ShipmentMethodU], [GoodsIC], [GoodsU])
)
GO
-- Payment methods (QIPaymentMethodSQLFactory; PaymentType and PaymentConfiguration are read by the online payment
-- providers) and their charged services per goods item (QIPaymentServiceSQLFactory)
CREATE TABLE {DBOwner}[qi_PaymentMethods] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[AllowedLoginType] int NULL,
	[PaymentOrderDiscountPct] decimal(19,4) NULL,
	[PaymentMethodName] nvarchar(255) {DBCollate} NULL,
	[Order] int NULL,
	[PaymentType] int NULL,
	[PaymentConfiguration] nvarchar(max) {DBCollate} NULL,
	CONSTRAINT [PK_qi_PaymentMethods] PRIMARY KEY ([IC], [U])
)
GO
CREATE TABLE {DBOwner}[qi_PaymentServices] (
	[InternalID] uniqueidentifier NULL,
	[PaymentMethodIC] bigint NOT NULL,
	[PaymentMethodU] int NOT NULL,
	[GoodsIC] bigint NOT NULL,
	[GoodsU] int NOT NULL,
	[LimitPrice] decimal(19,4) NULL,
	CONSTRAINT [PK_qi_PaymentServices] PRIMARY KEY ([PaymentMethodIC], [PaymentMethodU], [GoodsIC], [GoodsU])
)
GO
-- Payment methods allowed with a shipment method (QIRelatedPaymentShipmentMethodSQLFactory, insert only)
CREATE TABLE {DBOwner}[qi_RelatedPaymentShipmentMethods] (
	[ShipmentMethodIC] bigint NOT NULL,
	[ShipmentMethodU] int NOT NULL,
	[PaymentMethodIC] bigint NOT NULL,
	[PaymentMethodU] int NOT NULL,
	CONSTRAINT [PK_qi_RelatedPaymentShipmentMethods] PRIMARY KEY ([ShipmentMethodIC], [ShipmentMethodU], [PaymentMethodIC], [PaymentMethodU])
)
GO
-- Price of a representative (GoodsType 2) in QIGoodsSQLFactory's price sort and filter: the lowest price of its
-- variants by the goods' own rule (the promotion price, else the basic price, a basic price of 0 being none)
CREATE FUNCTION {DBOwner}[qi_RepresentativePriceFn] (@IC bigint, @U int)
RETURNS decimal(19,4)
AS
BEGIN
	RETURN (SELECT MIN(COALESCE(v.[PromotionPriceExclVAT], NULLIF(v.[BasicPriceExclVAT], 0)))
		FROM {DBOwner}[qi_Goods] v WHERE v.[RepresentativeIC] = @IC AND v.[RepresentativeU] = @U)
END
GO
