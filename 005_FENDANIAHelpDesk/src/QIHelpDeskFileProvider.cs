/*
 * Returns the bytes and metadata of a help desk attachment, looked up either by IC/U or by
 * InternalID. Each lookup picks the temporary or permanent upload directory from the attachment's
 * ProcessStatus and builds the file name through HelpDeskController.Attachments. If that file is
 * missing, it falls back to the old upload directory and to other name forms. File name, MIME
 * type, MD5 hash and modification date come from the entity, not from the file on disk.
 */
using System;
using System.Web.Hosting;
using System.IO;

using FENDANIA.Portal;

using TELVINIA.Utils;
using static TELVINIA.Utils.TypeResolver;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Web;

namespace FENDANIA.HelpDesk
{
  /// <summary>
  /// Provides information and path to the HelpDesk attachment content.
  /// </summary>
  public class QIHelpDeskFileProvider : IQIHelpDeskFileProvider
  {
    private object _syncRoot = new object();

    #region IFileProvider Members

    /// <summary>
    /// Exposes a private lock object for callers to synchronize on; no member of this class locks
    /// it.
    /// </summary>
    public object SyncRoot
    {
      get { return _syncRoot; }
    }

    public byte[] GetFile(string path, out string fileType)
    {
      fileType = "";
      return null;
    }

    /// <summary>
    /// Delegates to the named lookup with a null name.
    /// </summary>
    public byte[] GetFile(long ic, int u, out string fileType, out string fileName, out string hash, out DateTime modified)
    {
      return GetFile(ic, u, null, out fileType, out fileName, out hash, out modified);
    }

    /// <summary>
    /// Search order: first the directory chosen by status (temporary when ProcessStatus is below 2)
    /// with the ticket-based name. Then the mapped old upload directory with the old name, and last
    /// the temporary directory with the old name. That last candidate is not checked here; the
    /// shared existence test below decides.
    /// </summary>
    public byte[] GetFile(long ic, int u, string name, out string fileType, out string fileName, out string hash, out DateTime modified)
    {
      // Starts as the virtual upload directory and is replaced when an attachment is found.
      // filePath stays null when no attachment is found.
      string uploadDir = FENDANIA.Portal.PortalController.Settings.GetUploadDirectory(FunctionModule.HelpDesk);
      string filePath = null;

      // try to find by ICU and get filePath
      IQIHelpDeskAttachment attachment = null;
      attachment = FENDANIA.Portal.PortalController.Entity.GetEntityByICU<IQIHelpDeskAttachment>(ic, u);

      if (attachment != null)
      {
        uploadDir = (attachment.ProcessStatus < 2) ? FENDANIA.Portal.PortalController.Settings.GetPhysicalTempUploadDirectory(FunctionModule.HelpDesk) : FENDANIA.Portal.PortalController.Settings.GetPhysicalUploadDirectory(FunctionModule.HelpDesk);

        IQIHelpDeskTicketDesc hdesk_desk = FENDANIA.Portal.PortalController.Entity.GetEntityByICU<IQIHelpDeskTicketDesc>(attachment.TicketDescIC, attachment.TicketDescU);
        IQIHelpDeskTicket hdesk = FENDANIA.Portal.PortalController.Entity.GetEntityByICU<IQIHelpDeskTicket>(hdesk_desk.TicketIC, hdesk_desk.TicketU);

        filePath = String.Format(@"{0}{1}", uploadDir, HelpDeskController.Attachments.GetAttachmentFileName(hdesk, attachment));
        bool exists = File.Exists(filePath);

        if (!exists)
        {
          // try to search for old file
          uploadDir = HostingEnvironment.MapPath(FENDANIA.Portal.PortalController.Settings.GetOldUploadDirectory(FunctionModule.HelpDesk));
          filePath = String.Format(@"{0}{1}", uploadDir, HelpDeskController.Attachments.GetOldAttachmentFileName(attachment));
          exists = File.Exists(filePath);
        }

        if (!exists)
        {
          uploadDir = FENDANIA.Portal.PortalController.Settings.GetPhysicalTempUploadDirectory(FunctionModule.HelpDesk);
          filePath = String.Format(@"{0}{1}", uploadDir, HelpDeskController.Attachments.GetOldAttachmentFileName(attachment));
        }
      }

      // When nothing is found, including when no attachment has this IC/U, all outputs are null
      // and modified is DateTime.MaxValue.
      if (String.IsNullOrEmpty(filePath) || !File.Exists(filePath))
      {
        fileType = null;
        fileName = null;
        hash = null;
        modified = DateTime.MaxValue;
        return null;
      }

      // get metadata
      fileName = Path.GetFileName(attachment.FileName);
      string fileExtension = Path.GetExtension(fileName);
      fileType = MimeTypes.GetMimeType(fileExtension);
      hash = attachment.MD5Hash;
      // LastDataUpdate is preferred; LastUpdate is used only when LastDataUpdate is empty.
      modified = attachment.IsPropertyEmpty("LastDataUpdate") ? attachment.LastUpdate : attachment.LastDataUpdate;

      return File.ReadAllBytes(filePath);
    }

    /// <summary>
    /// Works like the IC/U lookup with three differences. The attachment is found by InternalID,
    /// and any status other than 2 selects the temporary directory. The last fallback maps the
    /// virtual upload directory and tries the name built from the attachment alone, then the stored
    /// file name.
    /// </summary>
    public byte[] GetFile(object internalID, out string fileType, out string fileName, out string hash, out DateTime modified)
    {
      string uploadDir = FENDANIA.Portal.PortalController.Settings.GetUploadDirectory(FunctionModule.HelpDesk);
      string filePath = null;

      // try to find by ICU and get filePath
      IQIHelpDeskAttachment attachment = FENDANIA.Portal.EntityHelper.GetEntity<IQIHelpDeskAttachment>("InternalID", internalID);

      if (attachment != null)
      {
        uploadDir = (attachment.ProcessStatus != 2) ? FENDANIA.Portal.PortalController.Settings.GetPhysicalTempUploadDirectory(FunctionModule.HelpDesk) : FENDANIA.Portal.PortalController.Settings.GetPhysicalUploadDirectory(FunctionModule.HelpDesk);

        IQIHelpDeskTicketDesc hdesk_desk = FENDANIA.Portal.PortalController.Entity.GetEntityByICU<IQIHelpDeskTicketDesc>(attachment.TicketDescIC, attachment.TicketDescU);
        IQIHelpDeskTicket hdesk = FENDANIA.Portal.PortalController.Entity.GetEntityByICU<IQIHelpDeskTicket>(hdesk_desk.TicketIC, hdesk_desk.TicketU);

        filePath = String.Format(@"{0}{1}", uploadDir, HelpDeskController.Attachments.GetAttachmentFileName(hdesk, attachment));
        bool exists = File.Exists(filePath);

        if (!exists)
        {
          // try to search for old file
          uploadDir = HostingEnvironment.MapPath(FENDANIA.Portal.PortalController.Settings.GetOldUploadDirectory(FunctionModule.HelpDesk));
          filePath = String.Format(@"{0}{1}", uploadDir, HelpDeskController.Attachments.GetOldAttachmentFileName(attachment));
          exists = File.Exists(filePath);
        }

        if (!exists)
        {
          uploadDir = FENDANIA.Portal.PortalController.Settings.GetUploadDirectory(FunctionModule.HelpDesk);
          filePath = HostingEnvironment.MapPath(String.Format(@"{0}{1}", uploadDir, HelpDeskController.Attachments.GetAttachmentFileName(attachment)));

          // use old file name
          if (!File.Exists(filePath))
            filePath = HostingEnvironment.MapPath(String.Format(@"{0}{1}", uploadDir, Path.GetFileName(attachment.FileName)));
        }
      }

      if (String.IsNullOrEmpty(filePath) || !File.Exists(filePath))
      {
        fileType = null;
        fileName = null;
        hash = null;
        modified = DateTime.MaxValue;
        return null;
      }

      // get metadata
      fileName = Path.GetFileName(attachment.FileName);
      hash = attachment.MD5Hash;
      modified = attachment.IsPropertyEmpty("LastDataUpdate") ? attachment.LastUpdate : attachment.LastDataUpdate;
      string fileExtension = Path.GetExtension(fileName);
      fileType = TELVINIA.Utils.Web.MimeTypes.GetMimeType(fileExtension);

      return File.ReadAllBytes(filePath);
    }
    #endregion
  }
}
