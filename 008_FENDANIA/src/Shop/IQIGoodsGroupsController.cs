using System.Collections.Generic;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Goods group controller working with portal groups identified by IC and U.
    /// </summary>
    public interface IQIGoodsGroupsController : IGoodsGroupsController
    {
        /// <summary>
        /// Dohvata spisak svih grupa artikala.
        /// </summary>
        new IQIGoodsGroup[] AllGroups { get; }

        /// <summary>
        /// Funkcija dohvata spisak svih direktnih pod artikala prosledjenog elementa.
        /// </summary>
        /// <param name="goodsGroup">Roditeljski podelement iz koga je potrebno izvući spisak direktnih pod elemenata.</param>
        /// <param name="includeSubGroups">Da li je potrebno uključiti dohvatanje podgrupa.</param>
        /// <param name="level">Nivo uključenih podgrupa.</param>
        /// <returns>Funkcija vraća spisak direktnih pod elemenata.</returns>
        new IQIGoodsGroup[] GetChildGroups(IQIGoodsGroup goodsGroup, bool includeSubGroups, int level);

        /// <summary>
        /// Funkcija dohvata spisak svih direktnih pod artikala prosledjenih elemenata.
        /// </summary>
        /// <param name="goodsGroups">Roditeljski podelement iz koga je potrebno izvući spisak direktnih pod elemenata.</param>
        /// <param name="includeSubGroups">Da li je potrebno uključiti dohvatanje podgrupa.</param>
        /// <param name="level">Nivo uključenih podgrupa.</param>
        /// <returns>Funkcija vraća spisak direktnih pod elemenata.</returns>
        new IQIGoodsGroup[] GetChildGroups(IQIGoodsGroup[] goodsGroups, bool includeSubGroups, int level);

        /// <summary>
        /// Funkcija dohvata roditeljski artikal prosledjenog artikla.
        /// </summary>
        /// <param name="goodsGroup">Endpoint artikla za koji je potrebno izvući roditeljski artikal.</param>
        /// <returns>Funkcija vraća reference na pronađeni roditeljski artikal ili null ukoliko ne postoji.</returns>
        new IQIGoodsGroup GetParentGroup(IQIGoodsGroup goodsGroup);

        /// <summary>
        /// Funkcija dohvata primarnu grupu za dati artikal.
        /// </summary>
        /// <param name="goods">Artikal za koji je potrebno izvući listu artikala u kojima se navodi.</param>
        /// <returns>Funkcija vraća spisak artikala u kojima se navodi dati artikal.</returns>
        IQIGoodsGroup GetPrimaryGroup(IQIGoods goods);

        /// <summary>
        /// Funkcija dohvata listu artikala u kojima se navodi dati artikal.
        /// </summary>
        /// <param name="goods">Artikal za koji je potrebno izvuci listu artikala u kojima se navodi.</param>
        /// <returns>Funkcija vraća spisak artikala u kojima se navodi dati artikal.</returns>
        IQIGoodsGroup[] GetGroupsForGoods(IQIGoods goods);

        /// <summary>
        /// Funkcija dohvata listu grupa od root grupe koje okruzuju datu grupu.
        /// </summary>
        /// <param name="ic">IC grupe cija se hijerarhija za dohvatanje iz root reda.</param>
        /// <returns>Funkcija vraca niz objekata u redosledu od root ka datoj grupi.</returns>
        IQIGoodsGroup[] GetFullGroupsPath(long ic, int u);

        /// <summary>
        /// Funkcija dohvata listu grupa od root grupe koje okruzuju datu grupu.
        /// </summary>
        /// <param name="group">Grupa cija se hijerarhija za dohvatanje iz root reda.</param>
        /// <returns>Funkcija vraca niz objekata u redosledu od root ka datoj grupi.</returns>
        IQIGoodsGroup[] GetFullGroupsPath(IQIGoodsGroup group);

        /// <summary>
        /// Funkcija dohvata primarnu listu grupa od root grupe koje okruzuju datu grupu.
        /// </summary>
        /// <param name="goods">Artikal za koji je potrebno izvući listu primarnih artikala 
        /// u kojima se navodi.</param>
        /// <returns>Funkcija vraca niz objekata u redosledu od root ka datoj grupi.</returns>
        IQIGoodsGroup[] GetPrimaryFullGroupsPath(IQIGoods goods);

        /// <summary>
        /// Funkcija dohvata sve liste grupa od root grupe koje okruzuju datu grupu
        /// za dati artikl.
        /// </summary>
        /// <param name="goods">Artikal za koji je potrebno izvući listu primarnih artikala
        /// u kojima se navodi.</param>
        IList<IQIGoodsGroup[]> GetFullGroupsPath(IQIGoods goods);

        /// <summary>
        /// Funkcija dohvata listu artikala u kojima se navodi dati artikal, uključujući i same artikle.
        /// </summary>
        /// <param name="goods">Artikal za koji je potrebno izvuci listu artikala u kojima se navodi.</param>
        /// <returns>Funkcija vraća spisak artikala u kojima se navodi dati artikal.</returns>
        IQIGoodsGroup[] GetGroupsForGoodsGroup(long goodsGroupIC, int goodsGroupU);

        /// <summary>
        /// Funkcija dohvata artikl koji je dostupan prema IC/U.
        /// </summary>
        /// <param name="ic">IC artikla koga trazimo.</param>
        /// <param name="u">U artikla koga trazimo.</param>
        /// <returns>Da li artikl postoji.</returns>
        IQIGoodsGroup GetGroup(long ic, int u);

        /// <summary>
        /// Funkcija dohvata sve artikle koji se nalaze u najvisem nivou u strukturi artikala.
        /// </summary>
        /// <returns>Funkcija vraća spisak artikala najvisem nivou u strukturi artikala.</returns>
        new IQIGoodsGroup[] GetTopLevelGroups();

        /// <summary>
        /// Funkcija dohvata artikal koji predstavlja root artikla i čije su direktne pod artikle svi
        /// artikli najvišeg nivoa u strukturi.
        /// </summary>
        /// <returns>Funkcija vraća root artikal.</returns>
        new IQIGoodsGroup GetRoot();

        /// <summary>
        /// Funkcija proverava da li je navedeni artikal root ili nije.
        /// </summary>
        /// <param name="ic">IC artikla za proveru.</param>
        /// <param name="u">U artikla za proveru.</param>
        /// <returns>Funckija vraća true ukoliko je navedeni artiakal root ili false ukoliko nije.</returns>
        bool IsRoot(long ic, int u);

        /// <summary>
        /// Checks whether the given group is the root.
        /// </summary>
        bool IsRoot(IQIGoodsGroup group);

        /// <summary>
        /// Funkcija koja ispituje da li data vrsta objekta u sebi sadrzi navedenu artikal.
        /// </summary>
        /// <param name="goods">Artikal koji se ispituje.</param>
        /// <param name="groupIC">IC grupe.</param>
        /// <param name="GroupU">U grupe.</param>
        /// <returns>Ako se da vrsta objekta sadrzi navedenu artikal funkcija vraca true, u suprotnom vraca false.</returns>
        bool GoodsIsInGroup(IQIGoods goods, long groupIC, int GroupU);
    }
}
