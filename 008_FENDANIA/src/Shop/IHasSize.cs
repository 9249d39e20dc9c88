using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Dimensions and weight of goods, each in the unit named next to it.
    /// </summary>
    public interface IHasSize
    {
        /// <summary>
        /// Duzina
        /// </summary>
        decimal Length { get; }

        /// <summary>
        /// Sirina
        /// </summary>
        decimal Width { get; }

        /// <summary>
        /// Visina
        /// </summary>
        decimal Height { get; }

        /// <summary>
        /// Jedinica mere za dimenziju
        /// </summary>
        string DimensionUnit { get; }
        
        /// <summary>
        /// Tezina
        /// </summary>
        decimal Weight { get; }

        /// <summary>
        /// Jedinica mere za tezinu
        /// </summary>
        string WeightUnit { get; }

        /// <summary>
        /// Postavlja velicinu robe
        /// </summary>
        /// <param name="size"></param>
        void SetSize(IHasSize size);
    }
}
