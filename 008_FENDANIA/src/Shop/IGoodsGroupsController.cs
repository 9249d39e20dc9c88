namespace FENDANIA.Shop
{
    /// <summary>
    /// Interfejs koji određuje kontroler za rukovanje grupama artikala.
    /// </summary>
    public interface IGoodsGroupsController
    {
        /// <summary>
        /// Dohvata spisak svih grupa artikala.
        /// </summary>
        IGoodsGroup[] AllGroups { get; }

        /// <summary>
        /// Funkcija dohvata spisak svih direktnih pod artikala prosledjenog elementa.
        /// </summary>
        /// <param name="goodsGroup">Roditeljski podelement iz koga je potrebno izvući spisak direktnih pod elemenata.</param>
        /// <param name="includeSubGroups">Da li je potrebno uključiti dohvatanje podgrupa.</param>
        /// <param name="level">Nivo uključenih podgrupa.</param>
        /// <returns>Funkcija vraća spisak direktnih pod elemenata.</returns>
        IGoodsGroup[] GetChildGroups(IGoodsGroup goodsGroup, bool includeSubGroups, int level);

        /// <summary>
        /// Funkcija dohvata spisak svih direktnih pod artikala prosledjenih elemenata.
        /// </summary>
        /// <param name="goodsGroups">Roditeljski podelement iz koga je potrebno izvući spisak direktnih pod elemenata.</param>
        /// <param name="includeSubGroups">Da li je potrebno uključiti dohvatanje podgrupa.</param>
        /// <param name="level">Nivo uključenih podgrupa.</param>
        /// <returns>Funkcija vraća spisak direktnih pod elemenata.</returns>
        IGoodsGroup[] GetChildGroups(IGoodsGroup[] goodsGroups, bool includeSubGroups, int level);

        /// <summary>
        /// Funkcija dohvata roditeljski artikal prosledjenog artikla.
        /// </summary>
        /// <param name="goodsGroup">Endpoint artikla za koji je potrebno izvući roditeljski artikal.</param>
        /// <returns>Funkcija vraća reference na pronađeni roditeljski artikal ili null ukoliko ne postoji.</returns>
        IGoodsGroup GetParentGroup(IGoodsGroup goodsGroup);

        /// <summary>
        /// Funkcija dohvata listu artikala u kojima se navodi dati artikal.
        /// </summary>
        /// <param name="goods">Artikal za koji je potrebno izvuci listu artikala u kojima se navodi.</param>
        /// <returns>Funkcija vraća spisak artikala u kojima se navodi dati artikal.</returns>
        IGoodsGroup GetGroupForGoods(IGoods goods);

        /// <summary>
        /// Funkcija dohvata sve artikle koji se direktno pod artikla root artikla.
        /// </summary>
        /// <returns>Funkcija vraća spisak direktnih pod artikala root artikla.</returns>
        IGoodsGroup[] GetTopLevelGroups();

        /// <summary>
        /// Funkcija dohvata root di cije su direktne pod artikle svi artikli najviseg nivoa u strukturi.
        /// </summary>
        /// <returns>Funkcija vraća root artikal.</returns>
        IGoodsGroup GetRoot();

        /// <summary>
        /// Tells whether the given group is the root whose direct children are the top level
        /// groups.
        /// </summary>
        bool IsRoot(IGoodsGroup group);

        /// <summary>
        /// Funkcija vrši osvežavanje svih objekata unatar instance kontrolera.
        /// </summary>
        void Refresh();
    }
}
