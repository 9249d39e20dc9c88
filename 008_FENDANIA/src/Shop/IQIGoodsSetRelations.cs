namespace FENDANIA.Shop
{
    /// <summary>
    /// Matrica koja definise setne relacije za artikle.
    /// </summary>
    public interface IQIGoodsSetRelations
    {
        /// <summary>
        /// GoodsSet artikal koji je u relaciji.
        /// </summary>
        long GoodsSetIC { get; set; }
        int GoodsSetU { get; set; }

        /// <summary>
        /// Stavka seta koja je u relaciji.
        /// </summary>
        long GoodsItemIC { get; set; }
        int GoodsItemU { get; set; }

        /// <summary>
        /// Redosled cele stavke u setu.
        /// </summary>
        int SetItemOrder { get; set; }

        /// <summary>
        /// Kolicina za dodavanje u set za osnovni korak.
        /// </summary>
        decimal Quantity { get; set; }

        /// <summary>
        /// Da li je stavka seta obavezna da se doda u set.
        /// </summary>
        bool Required { get; set; }

        /// <summary>
        /// Da li je stavka seta podrazumevajuca stavka koja se dodaje u vec definisani set.
        /// </summary>
        bool DefaultSelected { get; set; }

        /// <summary>
        /// Variant that is selected for this set item by default.
        /// </summary>
        long DefaultGoodsVariantIC { get; set; }
        int DefaultGoodsVariantU { get; set; }

        /// <summary>
        /// Da li je moguce definisati proizvoljnu kolicinu.
        /// </summary>
        bool IndQuantity { get; set; }

        /// <summary>
        /// Minimalna kolicina stavke u setu.
        /// </summary>
        decimal MinQuantity { get; set; }

        /// <summary>
        /// Maksimalna kolicina stavke u setu.
        /// </summary>
        decimal MaxQuantity { get; set; }

        /// <summary>
        /// U kom setu izvlacimo grupe.
        /// </summary>
        long SetItemGroupIC { get; set; }
        /// <summary>
        /// Pair that points to the set item group.
        /// </summary>
        int SetItemGroupU { get; set; }

        /// <summary>
        /// Nova cena stavke u setu u procentima, ignorisu se sve druge combinatorialne cene.
        /// </summary>
        decimal PriceAsPct { get; set; }

        /// <summary>
        /// Tip grupisanja.
        /// </summary>
        int ItemDisplayType { get; set; }

        /// <summary>
        /// Utice li stavka seta na prikazivanje slike seta
        /// </summary>
        bool AffectsSetPicture { get; set; }
    }
}
