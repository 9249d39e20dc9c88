/*
 * Serves publish-post attachment contents and keeps a disk image cache in step with saved
 * attachments. The constructor subscribes attachmentSaved to attachment-saved events and Dispose
 * removes that handler, so an instance keeps receiving events until it is disposed. The GetFile
 * overloads find an attachment by its IC/U, by a post IC/U plus a name, or by internal ID. Each
 * hands the attachment to processFile, which sets the MIME type, file name, hash and modification
 * time and reads the bytes from the disk store or from the entity. When nothing is found, the
 * outputs are null and modified is DateTime.MaxValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENDANIA.Portal;
using TELVINIA.Utils.Data;
using FENDANIA.Portal.Data;
using System.IO;
using TELVINIA.Utils.Logging;
using FENDANIA.Portal.Events;
using TELVINIA.Utils.Events;
using System.Web.Hosting;
using TELVINIA.Utils.Web;

namespace FENDANIA.Publish
{
    public class QIPostFileProvider: IQIPostFileProvider
    {
        /// <summary>
        /// Lock object exposed through SyncRoot. It is the same instance for the provider's
        /// lifetime.
        /// </summary>
        private object _syncRoot = new object();

        public QIPostFileProvider()
        {
            PortalController.Events.AddHandler<IEntitySavedEvent<IQIPublishPostAttachment>>(attachmentSaved);
        }

        /// <summary>
        /// Removes stale image cache files for saved attachments in two passes. The first deletes
        /// files named after the attachment's own IC/U whose names lack its current MD5 hash. The
        /// second deletes files named after its post's IC/U when the data changed, or when the file
        /// matches its SearchCode but not its hash. Any exception is logged, not rethrown, so a
        /// cache problem does not propagate out of the save event.
        /// </summary>
        private void attachmentSaved(IEntitySavedEvent<IQIPublishPostAttachment> eventArgs)
        {
            try
            {
                if (eventArgs.Entities != null)
                {
                    var list = new List<QIObjectID>();
                    var cachePath = HostingEnvironment.MapPath(PortalController.Settings.QIPublishDirectory + "imageCache/");
                    // The cache folder is created if missing, so GetFiles below has a directory to
                    // search.
                    if (!Directory.Exists(cachePath)) Directory.CreateDirectory(cachePath);

                    for (int i = 0; i < eventArgs.Entities.Length; i++)
                    {
                        IQIPublishPostAttachment att = eventArgs.Entities[i];

                        // Attachments without a hash are skipped and are not reloaded in the
                        // second pass.
                        if (att.MD5Hash != null)
                        {
                            // Dateien mit gleichem IC_U, aber anderem MD5Hash löschen
                            string searchPattern = string.Format("{0}_{1}_{2}*.*", att.IC, att.U, "");
                            string[] files = Directory.GetFiles(cachePath, searchPattern);
                            if (files != null && files.Length > 0)
                            {
                                for (int j = 0; j < files.Length; j++)
                                {
                                    string fileName = files[j];
                                    if (fileName.IndexOf(att.MD5Hash, StringComparison.InvariantCultureIgnoreCase) == -1)
                                    { //Datei löschen, hat anderen MD5
                                        try
                                        {
                                            // Delete failures are ignored so the loop continues
                                            // with the remaining files.
                                            File.Delete(fileName);
                                        }
                                        catch (Exception) { }
                                    }
                                }
                            }
                            list.Add(new QIObjectID(att.IC, att.U));
                        }
                    }
                    if (list.Count > 0)
                    {
                        // Reloads the saved attachments from the store to get their post IC/U,
                        // SearchCode and hash. If the factory is not an IQIEntityFactory, the
                        // result is null and this pass is skipped.
                        IQIPublishPostAttachment[] atts = (EntityHelper.GetEntityFactory<IQIPublishPostAttachment>() as IQIEntityFactory)?.GetEntitiesByICUList<IQIPublishPostAttachment>(list, null, null, int.MaxValue)?.ToArray();
                        if (atts != null && atts.Length > 0)
                        {
                            for (int j = 0; j < atts.Length; j++)
                            {
                                IQIPublishPostAttachment tmpAtt = atts[j];

                                if (tmpAtt == null) continue;
                                var inputAtt = eventArgs.Entities.FirstOrDefault(x => x.Equals(tmpAtt));
                                // The matching saved entity, found by Equals, carries the
                                // System.AttachmentDataChanged item. Any non-null value there
                                // deletes every cache file matched for the post.
                                bool dataChanged = inputAtt != null && inputAtt["System.AttachmentDataChanged"] != null;
                                // Dateien mit alter Image-Gruppe löschen (jetzt oder nach Änderung)
                                string searchPattern = string.Format("{0}_{1}*.*", tmpAtt.PostIC, tmpAtt.PostU);
                                // alle Dateien mit der gleichen ID löschen - hier werden auch Original Bilder gelöscht 
                                string[] files = Directory.GetFiles(cachePath, searchPattern);
                                if (files != null && files.Length > 0)
                                {
                                    for (int k = 0; k < files.Length; k++)
                                    {
                                        string fileName = files[k];

                                        // Without a data change, a file is deleted only if the
                                        // attachment has a SearchCode contained in the name and a
                                        // hash not contained in it. If either value is empty, the
                                        // file stays.
                                        if (dataChanged ||
                                            (!string.IsNullOrEmpty(tmpAtt.SearchCode) && fileName.IndexOf(tmpAtt.SearchCode, StringComparison.InvariantCultureIgnoreCase) > -1 &&
                                            (!string.IsNullOrEmpty(tmpAtt.MD5Hash) && fileName.IndexOf(tmpAtt.MD5Hash, StringComparison.InvariantCultureIgnoreCase) == -1)))//Datei löschen, Ietm wurde geändert
                                        {
                                            try
                                            {
                                                File.Delete(fileName);
                                            }
                                            catch (Exception) { }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures anywhere in the handler are only logged.
                PortalController.Logging.LogException(ex);
            }
        }


        #region IFileProvider

        public object SyncRoot
        {
            get
            {
                return _syncRoot;
            }
        }

        public byte[] GetFile(string path, out string fileType)
        {
            fileType = null;
            return null;
        }

        // Interface IFileProvider

        /// <summary>
        /// Gets the file for display.
        /// </summary>
        /// <param name="ic">The IC (internal ID) of the attachment entity</param>
        /// <param name="u">The U (static ID) of the attachment item</param>
        /// <param name="fileType">Type of the file (MimeType)</param>
        /// <param name="fileName"></param>
        /// <param name="hash"></param>
        /// <param name="modified"></param>
        /// <returns></returns>
        public byte[] GetFile(long ic, int u, out string fileType, out string fileName, out string hash, out DateTime modified)
        {
            // Looks up the attachment directly by IC/U. A missing attachment gives null outputs
            // through processFile.
            IQIPublishPostAttachment iAttachment = PortalController.Entity.GetEntityByICU<QIPublishPostAttachment>(ic, u);
            return processFile(iAttachment, out fileType, out fileName, out hash, out modified);
        }

        /// <summary>
        /// Gets the file for display.
        /// </summary>
        /// <param name="ic"></param>
        /// <param name="u"></param>
        /// <param name="name"></param>
        /// <param name="fileType">Type of the file (MimeType)</param>
        /// <param name="fileName"></param>
        /// <param name="hash"></param>
        /// <param name="modified"></param>
        /// <returns></returns>
        public byte[] GetFile(long ic, int u, string name, out string fileType, out string fileName, out string hash, out DateTime modified)
        {
            // Matches either the attachment with the given IC/U, or an attachment of the post with
            // that IC/U whose SearchCode equals name. An ic of 0 skips the lookup and takes the
            // empty branch below.
            IEnumerable<IQIPublishPostAttachment> posts = null;

            if (posts == null && ic != 0)
            {
                var condition1 = PortalUtils.AddICUCondition(ic, u);
                var condition2 = PortalUtils.AddICUCondition("PostIC", "PostU", ic, u).And("SearchCode", name, ComparsionOperator.EqualsTo);
                posts = getEntities(condition1.Or(condition2));
            }

            if (posts != null)
            {
                // Without a name, the post's own image, recognized by PostIC/PostU equal to its
                // own IC/U, wins over other matches. Otherwise the first result is used, in
                // whatever order the factory returns.
                if (name == null)
                {
                    //Post.Image geht immer zuerst
                    foreach (var p in posts)
                    {
                        if (p.PostIC.Equals(p.IC) && p.PostU.Equals(p.U))
                        {
                            return processFile(p, out fileType, out fileName, out hash, out modified);
                        }
                    }
                }

                // If the result is empty, FirstOrDefault yields null and processFile returns null
                // outputs.
                return processFile(posts.FirstOrDefault(), out fileType, out fileName, out hash, out modified);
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

        public byte[] GetFile(object internalID, out string fileType, out string fileName, out string hash, out DateTime modified)
        {
            // Finds attachments by the InternalID column and serves the first one.
            TELVINIA.Utils.Data.Condition condition = new FENDANIA.Portal.Data.SqlEntityCondition("InternalID", internalID, ComparsionOperator.EqualsTo); ;
            IEnumerable<IQIPublishPostAttachment> posts = getEntities(condition);
            if (posts != null)
            {
                return processFile(posts.FirstOrDefault(), out fileType, out fileName, out hash, out modified);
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

        /// <summary>
        /// Returns the attachments matching the condition.
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        private IEnumerable<IQIPublishPostAttachment> getEntities(Condition condition)
        {
            // The factory is disposed in finally even when the query throws. A null factory leaves
            // the result null, which callers treat as not found.
            IEnumerable<IQIPublishPostAttachment> atts = null;
            var fact = EntityHelper.GetEntityFactory<IQIPublishPostAttachment>();
            try
            {
                if (fact != null)
                {
                    atts = fact.GetEntities<IQIPublishPostAttachment>(condition, null, int.MaxValue);
                }
            }
            finally
            {
                EntityHelper.DisposeEntityFactory(fact);
            }
            return atts;
        }

        /// <summary>
        /// Fills the outputs from the attachment and returns its bytes. A null attachment gives
        /// null outputs with modified at DateTime.MaxValue.
        /// </summary>
        private byte[] processFile(IQIPublishPostAttachment attachment, out string fileType, out string fileName, out string hash, out DateTime modified)
        {
            fileType = null;
            fileName = null;
            hash = null;
            modified = DateTime.MaxValue;

            if (attachment == null) return null;

            QIAttachmentTypes attType = attachment.Type;
            fileName = attachment.FileName;
            hash = attachment.MD5Hash;
            // LastDataUpdate is the preferred modification time; LastUpdate is used when it is
            // unset.
            modified = attachment.IsPropertyEmpty(nameof(IQIPublishPostAttachment.LastDataUpdate)) ? attachment.LastUpdate : attachment.LastDataUpdate;
            if (!string.IsNullOrEmpty(fileName))
            {
                var file = new FileInfo(fileName);
                // The MIME type comes from the file name's extension. An empty extension or a lone
                // "." leaves it null for the type-based fallback.
                if (!string.IsNullOrEmpty(file.Extension) && !file.Extension.Equals(".")) fileType = MimeTypes.GetMimeType(file.Extension);
            }
            if (fileType == null)
            {
                // Images default to the jpg type and links and text to txt. Other attachment types
                // keep a null type.
                switch (attType) 
                {
                    case QIAttachmentTypes.Image:
                        fileType = MimeTypes.GetMimeType("jpg");
                        break;
                    case QIAttachmentTypes.Link:
                    case QIAttachmentTypes.Text:
                        fileType = MimeTypes.GetMimeType("txt");; //Standardmäsig TXT, wenn nichts Anderes definiert.
                        break;
                }
            }
            byte[] data = null;
            // Only images and files (types up to LinkToFile) are read from disk; later enum values always use the stored
            // Data.
            if (PortalController.Settings.AttachmentsStoredOnDisk && attachment.Type <= QIAttachmentTypes.LinkToFile)
            {
                // Attachments are read from the module's on-disk directory. If that directory is
                // absent, the bytes stored on the entity are used instead.
                DirectoryInfo di = new DirectoryInfo(HostingEnvironment.MapPath(PortalController.Settings.GetAttachmentOnDiskDirectory(FunctionModule.Publish)));
                if (di.Exists)
                {
                    string filePath = Path.Combine(di.FullName, PortalUtils.GetAttachmentOnDiskFileName(attachment));
                    if (File.Exists(filePath))
                    {
                        data = File.ReadAllBytes(filePath);
                    }
                    else
                    {
                        // A missing file is logged as a failure and null data is returned, with no
                        // fallback to the entity's bytes.
                        PortalController.Logging.LogItem(LogItemTypes.Failure, "PostFileProvider", attachment.Name, "Attachment file not found: " + filePath);
                    }
                }
                else
                {
                    data = attachment.Data;
                }
            }
            else
            {
                data = attachment.Data;
            }
            return data;
        }

        #endregion

        /// <summary>
        /// Unsubscribes the save handler the constructor registered, so the event source stops
        /// calling this instance.
        /// </summary>
        public void Dispose()
        {
            PortalController.Events.RemoveHandler<IEntitySavedEvent<IQIPublishPostAttachment>>(attachmentSaved);
        }

    }
}
