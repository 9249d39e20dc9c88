/*
 * Serves images embedded in formatted text. Only the overload taking an object IC, U and a name
 * looks anything up. It splits the name into an attribute name and a file name, loads the matching
 * formatted-text image entity, and returns its bytes with a MIME type chosen from the file
 * extension. Every other path returns null bytes, a null hash and DateTime.MaxValue as modified;
 * processFile also sets these same placeholder values for hash and modified.
 */
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Web;
using System;
using System.IO;

namespace FENDANIA.Portal
{
    public class QIFormattedTextImageFileProvider : IQIFormattedTextImageFileProvider
    {		
        #region QIFileProvider

        private object _syncRoot = new object();

        public object SyncRoot => _syncRoot;

		public byte[] GetFile(string path, out string fileType)
        {
            fileType = null;

            return null;
        }

        public byte[] GetFile(long ic, int u, out string fileType, out string fileName, out string hash, out DateTime modified)
        {
            fileType = null;
            fileName = null;
            hash = null;
            modified = DateTime.MaxValue;

            return null;
        }

        public byte[] GetFile(long objectIC, int objectU, string name, out string fileType, out string fileName, out string hash, out DateTime modified)
        {
            // The name is split on both '_' and ',', and only the first two parts are used. For
            // example, "Body_photo.png" gives attribute "Body" and file "photo.png", while
            // "Body_my_photo.png" gives file "my". A name with no separator throws
            // IndexOutOfRangeException.
            string[] parts = name.Split('_', ',');
            string attributeName = parts[0];
            string entryFileName = parts[1];

            // A single entity is matched on the owning object's IC and U plus an exact attribute
            // name and file name.
            Condition condition = PortalUtils.AddICUCondition("ObjectIC", "ObjectU", objectIC, objectU).And("AttributeName", attributeName, ComparsionOperator.Equals).And("FileName", entryFileName, ComparsionOperator.Equals);
            IQIFormattedTextImage fti = EntityHelper.GetEntity<IQIFormattedTextImage>(condition);   
            
            if (fti != null)
            {
                return processFile(fti, out fileType, out fileName, out hash, out modified);
            }
            else
            {
                fileType = null;
                fileName = null;
                hash = null;
                modified = DateTime.MaxValue;

                return null;
            }
        }

        public byte[] GetFile(object InternalID, out string fileType, out string fileName, out string hash, out DateTime modified)
        {
            fileType = null;
            fileName = null;
            hash = null;
            modified = DateTime.MaxValue;

            return null;
        }

        #endregion

        #region private functions

        private byte[] processFile(IQIFormattedTextImage attachment, out string fileType, out string fileName, out string hash, out DateTime modified)
        {
            fileType = null;
            fileName = null;
            hash = null;
            modified = DateTime.MaxValue;

            // The out values are filled with defaults first, so they are always assigned even when
            // this returns early.
            if (attachment == null)
                return null;            

            fileName = attachment.FileName;
            // The MIME type comes only from the file name's extension, not from the image bytes.
            fileType = MimeTypes.GetMimeType(Path.GetExtension(fileName));

            return attachment.Image;
        }

        #endregion
    }
}
