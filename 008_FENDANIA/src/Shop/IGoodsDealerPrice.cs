namespace FENDANIA.Shop
{
    /// <summary>
    /// Price of goods for a dealer category; it is read as one of the organization prices.
    /// </summary>
    public interface IGoodsDealerPrice : IGoodsOrganizationPrice
    {
    }
}
