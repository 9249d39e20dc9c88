using System;
using System.Web;
using TELVINIA.Utils.Graphics;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Interface poskytovatele retezce obsahujiciho soubor s obrazkem s produkty.
    /// </summary>
    public interface IQIGoodsGroupImageFileProvider : IQIGoodsFileProvider, IGoodsGroupImageFileProvider
    {        
    }

    /// <summary>
    /// Trida pro poskytovani retezce obsahujiciho soubor s obrazkem s produkty skupiny v design prostredi.
    /// </summary>
    public class QIGoodsGroupImageFileProvider : IQIGoodsGroupImageFileProvider
    {
        public object SyncRoot
        {
            get { return _syncRoot; }
        }

        #region IQIFileProvider Members

        /// <summary>
        /// Poskytne soubor s danou cestou.
        /// </summary>
        /// <param name="path">Relativni cesta souboru k dispozici v FENDANIA Portal.</param>
        /// <param name="fileType">Format souboru/MIME typ.</param>
        public byte[] GetFile(string path, out string fileType)
        {
            // Path lookup is not supported for group images, so this always returns null.
            fileType = null;
            return null;
        }

        /// <summary>
        /// Modified is MaxValue unless a group is found; this overload never sets a real
        /// modification date.
        /// </summary>
        public byte[] GetFile(long ic, int u, out string fileType, out string fileName, out string hash, out DateTime modified)
        {
            fileType = fileName = hash = null;
            modified = DateTime.MaxValue;

            IQIGoodsGroup group = ShopController.GoodsGroups.Controller.GetGroup(ic, u);
            if (group == null) return null;

            byte[] arr = group.GroupPicture;
            // For a group with no picture, both the file type and the returned data are null.
            fileType = getImageMimeType(arr);
            return arr;
        }

        /// <summary>
        /// Vrati obrazek produktove skupiny s danym IC a U.
        /// </summary>
        /// <param name="ic">IC produktove skupiny.</param>
        /// <param name="u">U produktove skupiny.</param>
        /// <param name="name">Nazev souboru (nepouziva se).</param>
        /// <param name="fileType">Format souboru/MIME typ.</param>
        public byte[] GetFile(long ic, int u, string name, out string fileType, out string fileName, out string hash, out DateTime modified)
        {
            return GetFile(ic, u, out fileType, out fileName, out hash, out modified);
        }

        /// <summary>
        /// Poskytne soubor s danym internim ID.
        /// </summary>
        /// <param name="internalID">Interni ID souboru v FENDANIA Portal.</param>
        /// <param name="fileType">Format souboru/MIME typ.</param>
        public byte[] GetFile(object internalID, out string fileType, out string fileName, out string hash, out DateTime modified)
        {
            fileType = hash = null;
            fileName = null;
            modified = DateTime.MaxValue;
            // Only a string ID is accepted; any other type, including null, returns no file.
            string sGoodsGroupID = internalID as string;
            if (sGoodsGroupID == null) return null;

            IQIGoodsGroup goodsGroup = ShopController.GoodsGroups.GetGroup(sGoodsGroupID);
            if (goodsGroup == null) return null;

            fileType = getImageMimeType(goodsGroup.GroupPicture);
            // The group's last update time serves as the image's modification date for caching.
            modified = ((IQIEntity)goodsGroup).LastUpdate;
            return goodsGroup.GroupPicture;
        }

        private string getImageMimeType(byte[] picture)
        {
            if (picture == null) return null;

            return ImageHelper.GetImageType(picture).GetAsMimeType();
        }
        #endregion

        private object _syncRoot = new object();

    }
}
