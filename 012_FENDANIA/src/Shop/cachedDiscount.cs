/*
 * Groups a price, a discount and the strings fromCurr and toCurr into one mutable record with
 * public fields.
 */
namespace FENDANIA.Shop
{
    class cachedDiscount
    {
        public decimal price;
        public decimal discount;
        public string fromCurr;
        public string toCurr;
        /// <summary>
        /// Stores each argument exactly as given without checks, so null strings or negative
        /// amounts are kept.
        /// </summary>
        public cachedDiscount(decimal price, decimal discount, string fromCurr, string toCurr)
        {
            this.price = price;
            this.discount = discount;
            this.fromCurr = fromCurr;
            this.toCurr = toCurr;
        }
    }
}
