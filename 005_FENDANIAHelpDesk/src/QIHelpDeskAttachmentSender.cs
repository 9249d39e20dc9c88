/*
 * Uploads pending help desk attachments to a web service in parts, then rekeys the local record
 * with the identifiers the service returns. SendAttachments is called on the shared singleton. It
 * loads candidate attachments, filters them by the processing status of their ticket description
 * and ticket, and hands each one to sendAttachment. sendAttachment finds the file and streams it
 * in 300000-byte parts through a proxy type named in configuration. It saves SyncBytesSent after
 * each accepted part, and the next pass seeks to that offset. After the last part is accepted,
 * changeAttachmentRelations saves the new key and moves the file from the temporary to the
 * permanent upload directory in one transaction.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Services.Protocols;
using System.Web.Hosting;
using System.Xml;
using System.Collections.Specialized;
using System.Globalization;
using System.Threading;

using TELVINIA.Utils.Data;
using TELVINIA.Utils.Configuration;
using static TELVINIA.Utils.TypeResolver;
using TELVINIA.Utils.IO;
using TELVINIA.Utils.Web;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Security;

namespace FENDANIA.HelpDesk
{
  public class QIHelpDeskAttachmentSender : FENDANIA.Portal.SyncBase
  {    
    /// <summary>
    /// Shared by all callers. It is refreshed from ThreadAbortRequested before each attachment, and
    /// a true value ends the batch.
    /// </summary>
    private static bool _terminateThread = false;

    /// <summary>
    /// Created eagerly through the private constructor, so Instance returns this one object.
    /// </summary>
    private static volatile QIHelpDeskAttachmentSender _instance = new QIHelpDeskAttachmentSender();

    private QIHelpDeskAttachmentSender()
    {}

    public static QIHelpDeskAttachmentSender Instance
    {
      get { return _instance; }
    }

    /// <summary>
    /// Runs one batch. It returns without work when HelpDesk.Core is not allowed, when
    /// DisableSynchronizations is true, or when the portal is initializing or updating. Errors for
    /// a single attachment are handled inside sendAttachment, so the catch here mostly sees errors
    /// from loading the batch.
    /// </summary>
    public void SendAttachments()
    {
      if (!FENDANIA.Portal.PortalController.Security.CheckAllowedFunction("HelpDesk.Core"))
        return;

      if (TELVINIA.Utils.Tools.StringToBool(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("DisableSynchronizations")))
        return;

      if (FENDANIA.Portal.QIPortalController.Instance.Status == FENDANIA.Portal.PortalStatus.Initializing || FENDANIA.Portal.QIPortalController.Instance.Status == FENDANIA.Portal.PortalStatus.Updating)
        return;

      // The selection condition comes from the base class, with both flags passed as true.
      Condition c = base.GetStatusCondition(true, true);

      try
      {
        IQIHelpDeskAttachment[] attachments = FENDANIA.Portal.PortalController.Entity.GetEntities<IQIHelpDeskAttachment>(c);

        if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(attachments))
          for (int i = 0; i < attachments.Length; i++)
          {
            _terminateThread = FENDANIA.Portal.PortalController.ThreadAbortRequested(true);
            if (_terminateThread)
              break;

            IQIHelpDeskAttachment attachment = attachments[i];
            // Attachments with a zero TicketDescU are skipped and left untouched for a later run.
            if (attachment.TicketDescU == 0)
            {
              continue;
            }

            IQIHelpDeskTicketDesc ticketDesc = FENDANIA.Portal.PortalController.Entity.GetEntityByICU<IQIHelpDeskTicketDesc>(attachment.TicketDescIC, attachment.TicketDescU);

            IQIHelpDeskTicket ticket = null;
            // When the description exists, it must have ProcessStatus 2, and so must its ticket if
            // found. A missing description sends with a null description and ticket. A missing
            // ticket is logged, and the attachment is still sent with a null ticket.
            if (ticketDesc != null)
            {
              int ps = ticketDesc.ProcessStatus;
              if (ps != 2)
                continue;

              ticket = FENDANIA.Portal.PortalController.Entity.GetEntityByICU<IQIHelpDeskTicket>(ticketDesc.TicketIC, ticketDesc.TicketU);
              if (ticket != null)
              {
                ps = ticket.ProcessStatus;
                if (ps != 2)
                  continue;
              }
              else
              {
                FENDANIA.Portal.PortalController.Logging.LogItem(LogItemTypes.Error, "QIHelpDeskAttachmentSender", null, String.Format("Ticket {0},{1} not found.", ticketDesc.TicketIC, ticketDesc.TicketU), null);
              }
            }

            sendAttachment(attachment, ticketDesc, ticket);            
          }
      }
      catch (Exception x)
      {
        bool isWarning = true;
        // A deadlock is neither logged nor rethrown. The batch simply ends after a 200 ms pause,
        // and the remaining attachments wait for the next call.
        if (SqlHelper.IsDeadLockException(x))
        {
          isWarning = false;
          // Wait to avoid deadlock when closing the connection
          System.Threading.Thread.Sleep(200);
        }

        if (isWarning)
          FENDANIA.Portal.PortalController.Logging.LogException(x, "QIHelpDeskAttachmentSender", null);
      }
    }


    /// <summary>
    /// Uploads one attachment and records the outcome on the entity. SyncRetryCount is raised once
    /// on entry and again for each rejected part. Starting from 0, entry makes it 1, two rejections
    /// make it 3, and the third rejection throws. SOAP errors set ProcessStatus 5 and other errors
    /// set 3; the error paths save the entity, except for deadlocks.
    /// </summary>
    private void sendAttachment(IQIHelpDeskAttachment attachment, IQIHelpDeskTicketDesc ticketDesc, IQIHelpDeskTicket ticket)
    {
      try
      {
        // When NoDataAttachments is true, no file bytes are read or sent. Each call carries
        // NoData="1" and counts as the last part, so one accepted call completes the upload.
        bool emptyAttachmentSynchronisation = TELVINIA.Utils.Tools.StringToBool(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("HelpDesk", "NoDataAttachments"));

        attachment.SyncRetryCount++;
        // SyncStartDate is set only on the first attempt, so resumed uploads keep their original
        // start time.
        if (attachment.IsPropertyEmpty("SyncStartDate"))
          attachment["SyncStartDate"] = DateTime.Now;

        string filePath = HelpDeskController.Attachments.GetAttachmentFilePath(attachment, true);
        // If the stored path is missing, the temporary upload directory is scanned twice. The
        // first scan takes any name containing _IC_U_ of this attachment. The second looks for the
        // exact expected name, which overrides the first match when both exist. Only when neither
        // matches is the exception thrown, ending in the general catch with ProcessStatus 3.
        if (!File.Exists(filePath))
        {
          bool found = false;
          DirectoryInfo di = new DirectoryInfo(FENDANIA.Portal.PortalController.Settings.GetPhysicalTempUploadDirectory(FENDANIA.Portal.FunctionModule.HelpDesk));
          if (di.Exists)
          {
            string attachmentICU = String.Format("_{0}_{1}_", attachment.IC, attachment.U);
            FileInfo[] files = di.GetFiles();
            string attachmentFileName = files.FirstOrDefault(x => x.Name.IndexOf(attachmentICU, StringComparison.InvariantCultureIgnoreCase) > -1)?.Name;

            if (!String.IsNullOrEmpty(attachmentFileName))
            {
              filePath = Path.Combine(di.FullName, attachmentFileName);
              found = true;
            }

            attachmentFileName = files.FirstOrDefault(x => x.Name == HelpDeskController.Attachments.GetAttachmentFileName(attachment))?.Name;
            if (!String.IsNullOrEmpty(attachmentFileName))
            {
              filePath = Path.Combine(di.FullName, attachmentFileName);
              found = true;
            }
          }

          if (!found)
          {
            throw new Exception(String.Format("File \"{0}\" for attachment {1},{2} not found.", HelpDeskController.Attachments.GetAttachmentFileName(attachment), attachment.IC, attachment.U));
          }
        }

        FileStream fs = null;
        long size = 0;
        if (!emptyAttachmentSynchronisation)
        {
          // Opening is tried three times. IOExceptions at i 0 and 1 wait 100 ms, and an
          // IOException at i 2 is rethrown.
          for (int i = 0; true; i++)
          {
            try
            {
              fs = System.IO.File.OpenRead(filePath);
              break;
            }
            catch (IOException)
            {
              if (i == 2)
                throw;

              System.Threading.Thread.Sleep(100);
              continue;
            }
          }

          size = fs.Length;
        }

        string size_s = size.ToString(CultureInfo.InvariantCulture);

        // Status 1 is saved before any web call. The loop below runs until a last part is accepted
        // and sets the status to 2.
        attachment["ProcessStatus"] = 1;
        FENDANIA.Portal.EntityHelper.SaveEntity(attachment);

        NameValueCollection config = FENDANIA.Portal.PortalController.Configuration.GetConfigurationManager().GetConfiguration("QIHelpDeskAttachment") as NameValueCollection;

        // call WS
        string wsUrl = FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue(null, "UrlWSIS");
        string proxyName = config["FENDANIA.Proxy"];
        string methodName = config["FENDANIA.Method"];

        // The proxy type and the base method name come from the QIHelpDeskAttachment configuration
        // section. Reflection sets Url and Timeout, and the method invoked is the configured name
        // with an _ex suffix.
        Type wsh = TELVINIA.Utils.TypeResolver.CommonTypeResolver.GetType(proxyName);
        object ws = Activator.CreateInstance(wsh);
        System.Reflection.PropertyInfo pi = wsh.GetProperty("Url");
        pi.SetValue(ws, wsUrl, null);
        pi = wsh.GetProperty("Timeout");
        pi.SetValue(ws, 300000, null);
        System.Reflection.MethodInfo mi = wsh.GetMethod(methodName + "_ex");

        string response = "";
        string appVersion = FENDANIA.Portal.PortalController.Settings.PortalVersion;
        string login = FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue(null, "LoginIS");
        FENDANIA.Portal.Security.AesQI aes = new FENDANIA.Portal.Security.AesQI();
        string password = aes.Decrypt(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue(null, "PasswordIS"));
        byte[] filePart = null;
        // One 300000-byte buffer is reused for every part. A shorter last part is copied into an
        // exact-size array before sending.
        if (!emptyAttachmentSynchronisation)
          filePart = new byte[300000];

        while (attachment.ProcessStatus < 2)
        {
          int filePartLength = 0;
          if (!emptyAttachmentSynchronisation)
          {
            // The stream is positioned from SyncBytesSent on every pass. This also lets a status-2
            // response restart the transfer from byte 0.
            if (fs.Position != attachment.SyncBytesSent)
              fs.Position = attachment.SyncBytesSent;
            filePartLength = fs.Read(filePart, 0, filePart.Length);
          }

          // A zero-byte file still makes one call because size is 0. The part is empty and counts
          // as the last part.
          if (emptyAttachmentSynchronisation || (filePartLength > 0) || (size == 0))
          {
            XmlDocument attachment_xml = new XmlDocument();
            attachment_xml.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                   "<NewAttachment />");
            attachment_xml.DocumentElement.SetAttribute("ExtAppID", FENDANIA.Portal.PortalController.Settings.ExtAppID);
            XmlElement attachment_item = attachment_xml.DocumentElement.AppendChild(attachment_xml.CreateElement("HelpDeskAttachment")) as XmlElement;
            attachment_item.SetAttribute("InternalID", attachment.InternalID.ToString());
            attachment_item.SetAttribute("TicketDescIC", attachment.TicketDescIC.ToString(CultureInfo.InvariantCulture));
            attachment_item.SetAttribute("TicketDescU", attachment.TicketDescU.ToString(CultureInfo.InvariantCulture));
            attachment_item.SetAttribute("Name", attachment.Name);
            attachment_item.SetAttribute("FileName", HelpDeskController.Attachments.PrepareRealAttachmentFileName(ticket, attachment));
            
            bool isLastPart = true;
            if (!emptyAttachmentSynchronisation)
            {
              attachment_item.SetAttribute("MD5HashFull", attachment.MD5Hash);
              attachment_item.SetAttribute("FileSize", size_s);
              attachment_item.SetAttribute("BytesSent", attachment.SyncBytesSent.ToString(CultureInfo.InvariantCulture));
              attachment_item.SetAttribute("SizePart", filePartLength.ToString(CultureInfo.InvariantCulture));
              attachment_item.SetAttribute("MD5HashPart", SecTools.GetMD5(filePart, filePartLength));

              // isLastPart is false if, and only if, the part size was maximal possible (i.e. filePart.Length) and
              // the remaining length (Length - Position) is greater than 0.
              isLastPart = ((filePartLength < filePart.Length) || !(fs.Position < size));
              attachment_item.SetAttribute("IsLastPart", isLastPart ? "1" : "0");
            }
            else
            {
              attachment_item.SetAttribute("NoData", "1");
            }

            attachment.SyncLastCallDate = DateTime.Now;

            byte[] filePartToSend = null;
            if (!emptyAttachmentSynchronisation)
            {
              filePartToSend = filePart;
              if (filePartLength < filePart.Length)
              {
                filePartToSend = new byte[filePartLength];
                Array.Copy(filePart, filePartToSend, filePartLength);
              }
            }

            // Index 5 carries response. It is read back from parameters[5] after Invoke, because
            // reflection copies ref and out values back into the argument array.
            object[] parameters = new object[] { login, password, FENDANIA.Portal.PortalController.Settings.ExtAppID, appVersion, attachment_xml.OuterXml, response, filePartToSend };

            try
            {
              mi.Invoke(ws, parameters);
            }
            catch (System.Reflection.TargetInvocationException tiex)
            {
              // Rethrowing the inner exception lets a SoapException from the proxy reach the
              // SoapException handler instead of the general one.
              throw tiex.InnerException;
            }

            response = parameters[5] as string;

            // decode response
            XmlDocument response_xml = new XmlDocument();
            // The response must be XML with a HelpDeskAttachment element under its root; a
            // ResponseStatus of 0 counts as success.
            response_xml.LoadXml(response);

            XmlElement attachment_response = response_xml.DocumentElement["HelpDeskAttachment"];
            string respStatus = attachment_response.GetAttribute("ResponseStatus");
            bool success = ("0".Equals(respStatus));
            if (!success)
            {
              if (attachment.SyncRetryCount >= 3)
              {
                XmlElement reasonNode = attachment_response["Error"];

                throw new Exception("Attachment upload cannot be completed: " + (reasonNode?.InnerText ?? "unknown reason"));
              }
              else
              {
                attachment.SyncRetryCount++;

                if ("2".Equals(respStatus))
                {
                  // File was not found in the TempUpload directory - let's resend transfer part.
                  attachment.SyncBytesSent = 0;
                }
              }
            }
            else
            {
              if (isLastPart)
              {
                long newIC = long.Parse(attachment_response.GetAttribute("IC"));
                int newU = int.Parse(attachment_response.GetAttribute("U"));
                long oldIC = attachment.IC;
                int oldU = attachment.U;
                // If the record's U is still 0 and a local attachment already has the returned
                // IC/U, the current row is treated as a duplicate. It is deleted, and the method
                // returns without further saving.
                if (oldU == 0)
                {
                  // If not reinicialized - attachment with this IC must not exist.
                  Condition newAttachmentCondition = FENDANIA.Portal.PortalUtils.AddICUCondition(newIC, newU);
                  if (FENDANIA.Portal.EntityHelper.GetEntitiesCount<IQIHelpDeskAttachment>(newAttachmentCondition) > 0)
                  {
                    Condition oldAttachmentCondition = FENDANIA.Portal.PortalUtils.AddICUCondition(oldIC, oldU);
                    FENDANIA.Portal.EntityHelper.RemoveEntities<IQIHelpDeskAttachment>(oldAttachmentCondition);
                    return;
                  }
                }

                // The old file name is taken before FileName is overwritten, because
                // changeAttachmentRelations uses it to find the temporary file.
                string oldName = Path.GetFileName(attachment.FileName);
                attachment.State |= FENDANIA.Portal.EntityState.Modified;
                attachment.IC = newIC;
                attachment.U = newU;

                attachment.Name = attachment_response.GetAttribute("Name");
                attachment.FileName = Path.GetFileName(attachment_response.GetAttribute("FileName"));

                attachment.SyncRetryCount = 0;
                attachment.SyncBytesSent = 0;
                // Status 2 ends the while loop, and the counters are reset so a later resend
                // starts fresh.
                attachment.ProcessStatus = 2;
                attachment.SyncEndDate = DateTime.Now;

                if (fs != null)
                  fs.Dispose();

                changeAttachmentRelations(attachment, oldIC, oldU, oldName);
              }
              else
              {
                // On a part that is not the last, only SyncBytesSent advances and is saved, so a
                // later failure resumes from that offset.
                attachment.SyncBytesSent = (int)fs.Position;
                FENDANIA.Portal.EntityHelper.SaveEntity(attachment);
              }
            }
          }
        }
      }
      catch (SoapException sex)
      {
        // While the portal is updating, the error message is cleared and the entity is saved with
        // ProcessStatus left as set earlier in this method.
        if (FENDANIA.Portal.PortalController.IsUpdating)
        {
          attachment["ErrorMessage"] = "";
        }
        else
        {
          FENDANIA.Portal.PortalController.Logging.LogException(sex, "HelpDeskAttachmentSender", attachment.InternalID.ToString());
          attachment["ProcessStatus"] = 5;
          attachment["ErrorMessage"] = attachment["ErrorMessage"]?.ToString() + sex.Message;

          string lx = FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue(null, "SMTPServer");
          string le = FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue(null, "AdminEmail");

          // Mail goes to AdminEmail, as both sender and recipient, only when both SMTPServer and
          // AdminEmail are configured.
          if (!String.IsNullOrEmpty(lx) && !String.IsNullOrEmpty(le))
          {
            FENDANIA.Portal.PortalController.Mail.Controller.SendMail(le, le, "QIHelpDesk Attachment synchronization failed", String.Format("Error sending order {0}: {1}", attachment.InternalID, sex.Message));
          }
        }
        FENDANIA.Portal.EntityHelper.SaveEntity(attachment);
      }
      catch (Exception x)
      {
        // A deadlock leaves the entity unsaved, so it keeps its last saved state for the next
        // batch.
        if (!SqlHelper.IsDeadLockException(x))
        {
          FENDANIA.Portal.PortalController.Logging.LogException(x, "HelpDeskAttachmentSender", attachment.InternalID.ToString());
          attachment["ProcessStatus"] = 3;
          if (x is ThreadAbortException)
          {
            attachment["ErrorMessage"] = attachment["ErrorMessage"]?.ToString() + "----------------------------\nThread (Application) aborted.";
          }
          else
          {
            attachment["ErrorMessage"] = attachment["ErrorMessage"]?.ToString() + String.Format("----------------------------\n{0}: {1}\n------\n{2}\n", x.GetType().ToString(), x.Message, x.StackTrace);
          }

          try
          {
            // if entity was already deleted, then don't continue.
            Condition condition = FENDANIA.Portal.PortalUtils.AddICUCondition(attachment);
            // The existence check uses the attachment's current IC/U. Errors from this save are
            // logged, not rethrown.
            if (FENDANIA.Portal.EntityHelper.GetEntitiesCount<IQIHelpDeskAttachment>(condition) > 0)
            {
              FENDANIA.Portal.EntityHelper.SaveEntity(attachment);
            }
          }
          catch (Exception ex)
          {
            FENDANIA.Portal.PortalController.Logging.LogException(ex, "HelpDeskAttachmentSender", attachment.InternalID.ToString());
          }
        }
      }
    }

    /// <summary>
    /// Runs in one transaction on the attachment's entity factory. It saves the attachment, moving
    /// the row to the new key when IC/U changed, then moves the uploaded file. Any exception rolls
    /// back and is rethrown to sendAttachment, and the factory is disposed in every case.
    /// </summary>
    private void changeAttachmentRelations(IQIHelpDeskAttachment attachment, long oldIC, int oldU, string oldName)
    {
      FENDANIA.Portal.IEntityFactory factory = FENDANIA.Portal.EntityHelper.GetEntityFactory<IQIHelpDeskAttachment>();
      try
      {
        factory.BeginTransaction();

        // change attachment ic/u in the parent and save new values
        if ((oldIC != attachment.IC) || (oldU != attachment.U))
        {
          // The save is conditioned on the old key, so the existing row takes the new key. If no
          // row has the old key, nothing is saved here.
          Condition c = FENDANIA.Portal.PortalUtils.AddICUCondition(oldIC, oldU);
          if (factory.GetEntitiesCount(c) > 0)
            factory.SaveEntity(attachment, c);
        }
        else
        {
          factory.SaveEntity(attachment);
        }

        // chanage attachments file name
        string correctAttachmentFileName = String.Format("{0}_{1}_{2}_{3}_{4}", attachment.TicketDescIC, attachment.TicketDescU, oldIC, oldU, oldName);
        // Example: description 10,1 with old key 55,0 and old name a.pdf gives 10_1_55_0_a.pdf in
        // the temporary directory. That file is moved to the upload directory under the FileName
        // the service returned. Paths are joined by concatenation, so both directory strings must
        // end with a separator.
        string actualFileName = attachment.FileName;
        if (correctAttachmentFileName != actualFileName)
        {
          // attachment may not exists
          string tempUploadDir = FENDANIA.Portal.PortalController.Settings.GetPhysicalTempUploadDirectory(FENDANIA.Portal.FunctionModule.HelpDesk);
          string uploadDir = FENDANIA.Portal.PortalController.Settings.GetPhysicalUploadDirectory(FENDANIA.Portal.FunctionModule.HelpDesk);

          // move using correct filename to main upload directory
          if (File.Exists(tempUploadDir + correctAttachmentFileName))
            File.Move(tempUploadDir + correctAttachmentFileName, uploadDir + actualFileName);
        }

        factory.CommitTransaction();
      }
      catch (Exception)
      {
        factory.RollbackTransaction();
        throw;
      }
      finally
      {
        FENDANIA.Portal.EntityHelper.DisposeEntityFactory(factory);
      }
    }

    /// <summary>
    /// Sets the attribute only when the value has non-whitespace content. Null, empty or blank
    /// values leave the element unchanged.
    /// </summary>
    private void setAttributeIfNotEmpty(XmlElement elem, string attributeName, string value)
    {
      if (String.IsNullOrEmpty(value) || (value.Trim().Length == 0))
        return;

      elem.SetAttribute(attributeName, value);
    }
  }
}
