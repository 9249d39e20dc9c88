/*
 * Static helpers for a help desk web portal, covering ticket attachments, page script setup,
 * ticket-list sorting and record count, and the login expiry shown in the browser. Posted or
 * pre-uploaded files are checked against a configured megabyte limit, recorded as attachment
 * entities, and written under the help desk temp upload directory with names built from the ticket
 * description keys and the attachment keys. Lookup methods rebuild those names from the
 * attachment's ProcessStatus and search the upload, older upload and temp directories in turn. The
 * static constructor runs before any member is used; it fills the F4 lookup tables and deletes
 * GUID-prefixed files left in the temp directory. Sorting and record-count choices are cached in
 * the instance ticket's Items and also written to per-user persistence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using TELVINIA.Utils;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Extensions;
using TELVINIA.Utils.Security;
using TELVINIA.Utils.Web;
using FENDANIA.Portal;
using static FENDANIA.Portal.User;
using FENDANIA.Shop;
using System.Web.Security;
using Math = System.Math;

namespace FENDANIA.HelpDesk
{
    public class HelpDeskController
    {
        #region Private data
        #region attachment code
        /// <summary>
        /// Groups the attachment code: size checks, storing files with their entities, building
        /// file names, finding files on disk and moving imported files. Every method here is static
        /// and reads directories and limits from PortalController settings on each call.
        /// </summary>
        public static class Attachments
        {
            private static bool _initialized = false;
            /// <summary>
            /// SaveAttachments and HandleUploadedAttachments use this text as the message of the
            /// Exception they throw, so callers can compare Exception.Message with it to spot an
            /// oversized file.
            /// </summary>
            public static readonly string AttachemntTooBigException = "*ERR*AttachemntTooBig*";

            /// <summary>
            /// Only sets the flag; later calls return at once. InitializePage calls it on each page
            /// set-up.
            /// </summary>
            internal static void initalize()
            {
                if (_initialized) return;

               _initialized = true;

            }

            /// <summary>
            /// Checks the attachment sizes of a request.
            /// </summary>
            /// <param name="request">The request to check.</param>
            /// <returns>Returns false if one of the attachments exceed the max attachment size.</returns>
            public static bool CheckAttachmentSizes(HttpRequest request)
            {
                String attachmentSizeInMB = PortalController.Configuration.GetConfigurationValue("HelpDesk", "MaxAttachmentSize");
                decimal maxSize;
                // The setting is read as megabytes, with a comma treated as the decimal point, so
                // "4,5" becomes 4.5. If the value is missing or does not parse, the limit falls
                // back to int.MaxValue megabytes, which in effect means no limit.
                if (String.IsNullOrEmpty(attachmentSizeInMB) || !Decimal.TryParse(attachmentSizeInMB.Replace(",", "."), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out maxSize))
                {
                    maxSize = int.MaxValue;
                }

                HttpFileCollection files = request.Files;
                // Null entries and empty files are skipped. The first file over the limit ends the
                // loop with false.
                foreach (string key in files.Keys)
                {
                    HttpPostedFile file = files[key];
                    if (file != null && file.ContentLength > 0)
                    {
                        // Bytes are turned into megabytes by dividing by 1024 twice. For example,
                        // 5,242,880 bytes is 5 MB, which fails a 4.5 MB limit but passes a 5 MB
                        // limit, because only a strictly larger size is rejected.
                        decimal fileSize = ((decimal)file.ContentLength / (decimal)1024) / (decimal)1024;
                        if (fileSize > maxSize)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            /// <summary>
            /// Saves the attachments passed with the request.
            /// </summary>
            /// <param name="ticketDesc">The ticket desc object</param>
            /// <param name="request">The request.</param>
            public static void SaveAttachments(IQIHelpDeskTicketDesc ticketDesc, HttpRequest request)
            {
                string attachmentSizeInMB = PortalController.Configuration.GetConfigurationValue("HelpDesk", "MaxAttachmentSize");
                decimal maxSize;
                // Uses the same limit rule as CheckAttachmentSizes, but the check is made inside
                // the save loop, file by file.
                if (String.IsNullOrEmpty(attachmentSizeInMB) || !Decimal.TryParse(attachmentSizeInMB.Replace(",", "."), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out maxSize))
                {
                    maxSize = int.MaxValue;
                }

                HttpFileCollection files = request.Files;
                foreach (string key in files.Keys)
                {
                    HttpPostedFile file = files[key];
                    if (file != null && file.ContentLength > 0)
                    {
                        decimal fileSize = ((decimal)file.ContentLength / (decimal)1024) / (decimal)1024;
                        if (fileSize > maxSize)
                        {
                            // Files handled before the oversized one have already been saved as
                            // entities and written to disk by the time this is thrown.
                            throw new Exception(AttachemntTooBigException);
                        }

                        //Create file in DB
                        IQIHelpDeskAttachment att = EntityHelper.CreateNewEntity<IQIHelpDeskAttachment>();
                        // Links the attachment to the ticket description by its IC/U key pair.
                        // GetAttachments and the file-name builders use this pair later.
                        att.TicketDescIC = ticketDesc.IC;
                        att.TicketDescU = ticketDesc.U;
                        att.LastUpdate = new DateTime(1800, 1, 1);
                        att.Name = Path.GetFileName(file.FileName);              
                        att.FileName = att.Name;
                        att.FileSize = file.ContentLength;
                        // Rewinds the stream so the MD5 hash covers the whole upload, whatever was
                        // read from it before.
                        file.InputStream.Position = 0;
                        att.MD5Hash = SecTools.GetMD5(file.InputStream);

                        // The entity is saved first. SaveAttachmentToFile then builds the file
                        // name from the attachment's IC and U as they stand after this save.
                        EntityHelper.SaveEntity(att);

                        //Save file
                        SaveAttachmentToFile(att, file);
                    }
                }
            }

            //Get uploaded files from the temp directory and store them as attachments of the ticket description.
            public static void HandleUploadedAttachments(IQIHelpDeskTicketDesc ticketDesc, string ids)
            {
                bool noDataAttachments = TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("HelpDesk", "NoDataAttachments"));

                decimal maxSize;
                string attachmentSizeInMB = PortalController.Configuration.GetConfigurationValue("HelpDesk", "MaxAttachmentSize");
                if (String.IsNullOrEmpty(attachmentSizeInMB) || !Decimal.TryParse(attachmentSizeInMB.Replace(",", "."), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out maxSize))
                {
                    maxSize = int.MaxValue;
                }

                // The ids name files that were uploaded earlier into the help desk temp directory.
                // If that directory is missing, the error is logged and no attachment is created.
                string physicalUploadTempDir = PortalController.Settings.GetPhysicalTempUploadDirectory(FunctionModule.HelpDesk);
                if (!Directory.Exists(physicalUploadTempDir)) 
                {
                    PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Error, "HelpDeskAttachment", null, "Attachment upload directory not found.", null);
                    return;
                }

                // Normalised once so that each candidate path below is checked against the same
                // absolute base.
                string fullUploadTempDir = Path.GetFullPath(physicalUploadTempDir);

                Hashtable processedIds = new Hashtable();
                // Ids are separated by '|', and empty parts are dropped. The hashtable skips
                // repeated ids, so "a|a||b" handles "a" and "b" once each.
                string[] ida = ids.Split(new []{'|'}, StringSplitOptions.RemoveEmptyEntries);
                foreach (string id in ida)
                {
                    if (string.IsNullOrEmpty(id) || processedIds.Contains(id))
                    {
                        continue;
                    }

                    processedIds.Add(id, id);

                    FileInfo fileInfo = new System.IO.FileInfo(physicalUploadTempDir + id);
                    // The id is joined to the directory as plain text. An id such as "..\x"
                    // resolves outside the directory; it is logged and skipped, like a file that
                    // does not exist.
                    if (!isInsideDirectory(fileInfo.FullName, fullUploadTempDir))
                    {
                        PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Error, "HelpDeskAttachment", null, String.Format("File {0} not found in upload directory. TicketDescriptionICU: {1},{2}.", fileInfo.Name, ticketDesc.IC, ticketDesc.U), null);
                        continue;
                    }

                    if (!fileInfo.Exists)
                    {
                        PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Error, "HelpDeskAttachment", null, String.Format("File {0} not found in upload directory. TicketDescriptionICU: {1},{2}.", fileInfo.Name, ticketDesc.IC, ticketDesc.U), null);
                        continue;
                    }

                    decimal fileSize = ((decimal)fileInfo.Length / (decimal)1024) / (decimal)1024;
                    if (fileSize > maxSize)
                    {
                        // The same megabyte rule as above, measured on the file on disk.
                        // Attachments created for earlier ids in the list stay in place when this
                        // is thrown.
                        throw new Exception(AttachemntTooBigException);
                    }

                    // The shown name is the text after the first underscore, so "abc_report.pdf"
                    // becomes "report.pdf". An id with no underscore gives IndexOf -1, hence
                    // Substring(0), and the whole id is kept.
                    var originalFileName = id.Substring(id.IndexOf('_') + 1);

                    //Create file in DB 
                    IQIHelpDeskAttachment att = EntityHelper.CreateNewEntity<IQIHelpDeskAttachment>();
                    att.TicketDescIC = ticketDesc.IC;
                    att.TicketDescU = ticketDesc.U;
                    att.LastUpdate = new DateTime(1800, 1, 1);
                    att.Name = originalFileName;
                    att.FileName = att.Name;
                    att.FileSize = (int)fileInfo.Length;

                    // The read stream is closed before the file is moved below; the move could not
                    // run on a file still held open.
                    using (FileStream fs = fileInfo.OpenRead())
                        att.MD5Hash = SecTools.GetMD5(fs);
                    
                    EntityHelper.SaveEntity(att);

                    //Save file
                    string newFileName = GetOldAttachmentFileName(att);
                    // The file stays in the temp directory but is renamed to the key-based name,
                    // for example "10_1_55_1_report.pdf". That name no longer starts with a GUID,
                    // so clearTempUploads leaves it alone.
                    fileInfo.MoveTo(physicalUploadTempDir + newFileName);
                }
            }

            private static bool isInsideDirectory(string fullPath, string fullBaseDir)
            {
                // A separator is added to the base, so "C:\tmp" becomes "C:\tmp\". A sibling such
                // as "C:\tmpx\a" then does not match the prefix, and the comparison ignores case.
                string baseDir = fullBaseDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // The length check rejects the base directory itself. Only entries below it count
                // as inside.
                return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) && fullPath.Length > baseDir.Length;
            }

            /// <summary>
            /// Saves an attachment to file.
            /// </summary>
            /// <param name="attachment">The attachment to save.</param>
            /// <param name="file">The file to save.</param>
            public static void SaveAttachmentToFile(IQIHelpDeskAttachment attachment, HttpPostedFile file)
            {
                // Null or empty posted files are ignored, and nothing is written for them.
                if (file != null && file.ContentLength > 0)
                {
                    // The physical temp directory, where the readers of this class look for it.
                    string path = PortalController.Settings.GetPhysicalTempUploadDirectory(FunctionModule.HelpDesk);
                    // The directory is created on demand, so the first save works on a fresh
                    // installation.
                    if (!Directory.Exists(path)) Directory.CreateDirectory(path);

                    string fileName = GetAttachmentFileName(attachment);
                    // A separator is ensured here. The path builders further down join directory
                    // and name without one.
                    file.SaveAs(TELVINIA.Utils.Tools.EnsureEndingSeparator(path) + fileName);
                }
            }

            /// <summary>
            /// Gets the attachments from the db with a specified DescriptionIC.
            /// </summary>
            /// <param name="ticketDesc">The TicketDesc object.</param>
            /// <param name="orderBy">The order by clause.</param>
            /// <returns></returns>
            public static IQIHelpDeskAttachment[] GetAttachments(IQIHelpDeskTicketDesc ticketDesc, string orderBy = null)
            {
                // Bug 3504
                Condition cond = PortalUtils.AddICUCondition("TicketDescIC", "TicketDescU", ticketDesc);
                // All matching attachments are returned, with no row limit. The orderBy text is
                // passed through as is, and null leaves the order to EntityHelper.
                return EntityHelper.GetEntities<IQIHelpDeskAttachment>(cond, orderBy, int.MaxValue);
            }

            /// <summary>
            /// Gets the attachment file list from the helpdesk directory with the specified TicketDescIC and TicketDescU.
            /// </summary>
            /// <param name="ticketDesc">The TicketDesc object.</param>
            /// <returns></returns>
            public static IList<string> GetAttachmentFileList(IQIHelpDeskTicketDesc ticketDesc)
            {
                return GetAttachmentFileList(ticketDesc.IC, ticketDesc.U);
            }

            public static IList<string> GetAttachmentFileList(long ticketDescIC, int ticketDescU)
            {
                return GetAttachmentFileList(ticketDescIC, ticketDescU, false);
            }

            public static IList<string> GetAttachmentFileList(long ticketDescIC, int ticketDescU, bool fromTempDir)
            {
                string path = fromTempDir ? PortalController.Settings.GetPhysicalTempUploadDirectory(FunctionModule.HelpDesk) : PortalController.Settings.GetPhysicalUploadDirectory(FunctionModule.HelpDesk);
                if (!Directory.Exists(path)) return null;
                // Files are matched on the key prefix, for example "10_1_*.*" for IC 10 and U 1.
                // That is the prefix of the names made by GetOldAttachmentFileName and by the
                // five-part form of GetAttachmentFileName.
                string[] files = Directory.GetFiles(path, string.Format("{0}_{1}_*.*", ticketDescIC, ticketDescU));

                // Returns null rather than an empty list when the directory is missing or nothing
                // matches, so callers must check for null.
                if (files == null || files.Length == 0) return null;
                return new List<string>(files);
            }

            /// <summary>
            /// Gets the name of the old attachment file. This is used to support old file storage.
            /// </summary>
            /// <param name="attachment">The attachment.</param>
            /// <returns></returns>
            public static string GetOldAttachmentFileName(IQIHelpDeskAttachment attachment)
            {
                // Builds the name "TicketDescIC_TicketDescU_IC_U_name", for example
                // "10_1_55_1_report.pdf". Path.GetFileName removes any directory part stored in
                // FileName.
                return string.Format("{0}_{1}_{2}_{3}_{4}", attachment.TicketDescIC, attachment.TicketDescU, attachment.IC, attachment.U, Path.GetFileName(attachment.FileName));
            }

            /// <summary>
            /// Gets the name of the attachment file. Do not change 
            /// Used by the repo 
            /// </summary>
            /// <param name="attachment">The attachment.</param>
            /// <returns></returns>
            public static string GetAttachmentFileName(IQIHelpDeskAttachment attachment)
            {

                // 2019-01-18 frontDesk attachments were saved with the ticket ICU '_' in the physical file name. Now we are saving xxx_descriptionIC_descriptionU_icTemp_uTemp
                // 2020-11-12 hd attachments track process status 1 - tempincomplete, 2 - temp complete, 3 - final
                if (attachment.ProcessStatus != 2)
                {
                    // Any ProcessStatus other than 2 gives the same five-part name as
                    // GetOldAttachmentFileName. Status 2 gives only the bare file name.
                    return string.Format("{0}_{1}_{2}_{3}_{4}", attachment.TicketDescIC, attachment.TicketDescU, attachment.IC, attachment.U, Path.GetFileName(attachment.FileName));
                }
                else
                    return Path.GetFileName(attachment.FileName);
            }

            /// <summary>
            /// Goal is (temporary?, if we change on import filenames like in qi_Ticket_Description.originalFileName...) to handle frontDesk attachments as well
            /// frontdDesk attachment names (_oldHD) cannot be determined by TicketNumber (we ,m,y do not know it in Import). 
            /// When the helpdIC is not 0 they are determined – when we come to assign the attrachments to the Ticket
            /// </summary>
            /// <param name="ticket">Ticket - can be null - in this case the helpDeskController passes a temp ticketNumber (e.g. DESK)</param>
            /// <param name="attachment"></param>
            /// <returns></returns>
            public static string GetAttachmentFileName(IQIHelpDeskTicket ticket, IQIHelpDeskAttachment attachment)
            {

                // 2019-01-18 frontDesk attachments were saved with the ticket ICU '_' in the physical file name. Now we are saving xxx_descriptionIC_descriptionU_icTemp_uTemp
                // 2020-11-12 hd attachments track process status 1 - tempincomplete, 2 - temp complete, 3 - final
                if (attachment.ProcessStatus != 2)
                {
                    return string.Format("{0}_{1}_{2}_{3}_{4}", attachment.TicketDescIC, attachment.TicketDescU, attachment.IC, attachment.U, Path.GetFileName(attachment.FileName));
                }

                else if (ticket != null && ticket.IC<=0 && !string.IsNullOrEmpty(ticket.TicketNumber) && !attachment.FileName.StartsWith(ticket.TicketNumber))
                {
                    // Only for status 2, when a ticket is given with IC <= 0 and a non-empty
                    // number, and the stored name does not already begin with that number. For
                    // example, ticket number "T100" with "a.pdf" gives "T100_a.pdf".
                    return string.Format("{0}_{1}", ticket.TicketNumber, Path.GetFileName(attachment.FileName));
                }
                else
                    return Path.GetFileName(attachment.FileName);
            }

            /// <summary>
            /// used by portalController.GetSecurerFileDownloadHREF (Om-Portal), throughHRDui, for attachment Download and attachment Preview 
            /// </summary>
            /// <param name="ticket">can be null, so follow also the old ways</param>
            /// <param name="attachment"></param>
            /// <returns></returns>
            public static string GetAttachmentFullPath(IQIHelpDeskTicket ticket, IQIHelpDeskAttachment attachment)
            {
                // Statuses below 2 are looked up in the temp upload directory, and all others in
                // the final upload directory. The name comes from the two-argument
                // GetAttachmentFileName.
                var uploadPath = attachment.ProcessStatus < 2 ? PortalController.Settings.GetPhysicalTempUploadDirectory(FunctionModule.HelpDesk) : PortalController.Settings.GetPhysicalUploadDirectory(FunctionModule.HelpDesk);
         
                var path = string.Format("{0}{1}", uploadPath, GetAttachmentFileName(ticket, attachment));
                
                //For backwards compatibility
                bool fileExists = File.Exists(path);
                // If the first candidate is missing, the five-part old name is tried, first in the
                // mapped old upload directory and then in the temp directory.
                if (!fileExists)
                {
                    uploadPath = System.Web.Hosting.HostingEnvironment.MapPath(PortalController.Settings.GetOldUploadDirectory(FunctionModule.HelpDesk));
                    path = string.Format("{0}{1}", uploadPath, GetOldAttachmentFileName(attachment));
                    fileExists = File.Exists(path);
                    if (!fileExists)
                    {
                        uploadPath = PortalController.Settings.GetPhysicalTempUploadDirectory(FunctionModule.HelpDesk);
                        path = string.Format("{0}{1}", uploadPath, GetOldAttachmentFileName(attachment));
                        if (!File.Exists(path))
                        {
                            // Callers get an empty string, not null, when no candidate exists.
                            path = "";
                        }
                    }
                }
                return path;

            }

            /// <summary>
            /// Picks a stored file name that does not clash with an existing "TicketNumber_name"
            /// file in the upload directory. The result does not include the ticket number prefix.
            /// </summary>
            public static string PrepareRealAttachmentFileName(IQIHelpDeskTicket ticket, IQIHelpDeskAttachment attachment)
            {
                if(ticket != null && !string.IsNullOrEmpty(ticket.TicketNumber))
                {
                    string sPath = PortalController.Settings.GetPhysicalUploadDirectory(FunctionModule.HelpDesk);
                    string fName = Path.GetFileName(attachment.FileName);
                    // The counter is placed before the last dot. A name with no dot gets it at the
                    // end, so "readme" becomes "readme(1)".
                    int pos = fName.LastIndexOf('.');
                    if (pos == -1)
                        pos = fName.Length;

                    if (File.Exists(string.Format("{0}{1}_{2}", sPath, ticket.TicketNumber, fName)))
                    {
                        for(int o=1; o < int.MaxValue; o++)
                        {
                            // Tries "a(1).pdf", then "a(2).pdf", and so on, and returns the first
                            // one whose prefixed file "T100_a(2).pdf" does not yet exist.
                            var f2 = fName.Insert(pos, string.Format("({0})", o));
                            if (!File.Exists(string.Format("{0}{1}_{2}", sPath, ticket.TicketNumber, f2)))
                                return f2;
                        }
                    }
                    return fName;
                }
                // With no ticket or no ticket number, the bare file name is returned unchanged and
                // nothing on disk is checked.
                return Path.GetFileName(attachment.FileName);
            }


            /// <summary>
            /// Gets the path of the attachment file name.
            /// </summary>
            /// <param name="attachment">The attachment.</param>
            /// <returns></returns>
            public static string GetAttachmentFilePath(IQIHelpDeskAttachment attachment)
            {
                return GetAttachmentFilePath(attachment, false);
            }

            public static string GetAttachmentFilePath(IQIHelpDeskAttachment attachment, bool fromTempDir)
            {
                string path = fromTempDir ? PortalController.Settings.GetPhysicalTempUploadDirectory(FunctionModule.HelpDesk) : PortalController.Settings.GetPhysicalUploadDirectory(FunctionModule.HelpDesk);
                // Returns null when the chosen directory does not exist. Otherwise the path is
                // built even if the file itself is missing.
                if (!Directory.Exists(path)) return null;

                // The name comes from the one-argument GetAttachmentFileName, so ProcessStatus
                // decides between the bare name and the five-part name.
                return string.Format("{0}{1}", path, GetAttachmentFileName(attachment));
            }

            private static void deleteAllFiles(string path)
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                // Uses the DeleteFiles extension from the utility library with the pattern "*.*".
                dir.DeleteFiles("*.*");
            }

            /// <summary>
            /// Moves files from the "import" subfolder of the mapped help desk upload directory
            /// into that directory. It does nothing when the folder is missing or empty.
            /// </summary>
            public static void MoveImportedFiles(bool deleteAllFirst)
            {
                // Move the imported attachments from /import folder to /uploads
                string path = HostingEnvironment.MapPath(PortalController.Settings.GetUploadDirectory(FunctionModule.HelpDesk));
                string impPath = TELVINIA.Utils.Tools.EnsureEndingSeparator(path) + "import";
                if (!Directory.Exists(impPath)) return;

                // Move all *.* files from the import folder
                string[] impFiles = Directory.GetFiles(impPath, "*.*");
                // Returning here keeps deleteAllFirst from clearing the upload directory when
                // there is nothing to import.
                if (impFiles == null || impFiles.Length == 0) return;

                try
                {
                    // When requested, the files already in the target directory are removed before
                    // any copy, so only the imported set remains.
                    if (deleteAllFirst)
                    {
                        // Delete all files already in the folder
                        deleteAllFiles(path);
                    }

                    // Each file is copied over any file with the same name and then deleted from
                    // the import folder. Whatever is still in the import folder after the loop is
                    // deleted.
                    for (int i = 0; i < impFiles.Length; i++)
                    {
                        string importFile = impFiles[i];
                        int cnt = 0;

                        // This should retry if the file is currently used 3 times
                        while (true)
                        {
                            try
                            {
                                // The counter goes up before each attempt. On IOException a file
                                // gets at most three attempts with 100 ms pauses, while any other
                                // exception stops work on that file at once.
                                cnt++;
                                File.Copy(importFile, TELVINIA.Utils.Tools.EnsureEndingSeparator(path) + Path.GetFileName(importFile), true);
                                File.Delete(importFile);
                                break;
                            }
                            catch (IOException)
                            {
                                if (cnt == 3)
                                {
                                    // All kinds of errors as expected...
                                    break;
                                }
                                System.Threading.Thread.Sleep(100);
                            }
                            catch
                            {
                                // All kinds of errors as expected...
                                break;
                            }
                        }                        
                    }

                    // Delete all files in the import folder
                    deleteAllFiles(impPath);
                }
                catch (Exception ex)
                {
                    // Do nothing...                
                }

            }
            #endregion
        }
        #endregion


        //Init helpdesk scripts for the page
        public static void InitializePage(Page page, bool performValidation = false, bool includeGrid = false)
        {
            // Pages for users without the "HelpDesk.Core" function get no help desk scripts and no
            // submit hook.
            if (!PortalController.Security.CheckAllowedFunction("HelpDesk.Core"))
                return;

            Attachments.initalize();
            //Register jquery and asp. scripts
            PortalController.WebPage.RegisterQIHelpDeskScripts(page, includeGrid);

            // Sets QIHelpDesk.currentAction to the current function ID. Both the live and the
            // initial validation flags get the lowercase "true" or "false".
            string script = "QIHelpDesk.currentAction='" + PortalController.Functions.GetCurrentFunction(false).FunctionID + "';\n" +
                            "QIHelpDesk.initPerformValidation=QIHelpDesk.performValidation=" + performValidation.ToString().ToLower() + ";\n";
            // The submit hook registered next cancels the post when validation is on and the
            // ASP.NET client validators fail; it then hides the splash and resets
            // performValidation to its initial value. QIHelpDesk.onSubmit returning false also
            // cancels the post.
            PortalController.WebPage.RegisterDocReadyScript("init", script);

            //Validate page onSubmit
            page.ClientScript.RegisterOnSubmitStatement(typeof(Page), "onSubmit", "if (QIHelpDesk.performValidation && (typeof(Page_ClientValidate) == 'function' && !Page_ClientValidate() || (typeof(ValidatorOnSubmit) == 'function' && !ValidatorOnSubmit())))  { QIPortalAPI.hideSplash(); QIHelpDesk.performValidation=QIHelpDesk.initPerformValidation; return false; };" +
                                                                        "if (QIHelpDesk.onSubmit() === false) { return false; }");
        }

        /// <summary>
        /// Registers a js file on the page on if it was never registered before
        /// </summary>
        /// <param name="key">Key used to register the script.</param>
        /// <param name="url">A relative path to the script file.</param>
        /// <param name="page">The ASP.net page instance on which scripts should be registered.</param>
        public static void RegisterIncludeScript(Page page, string key, string url)
        {
            // Each key is registered at most once, so repeated calls with the same key keep the
            // first url.
            if (!PortalController.WebPage.IsScriptIncludeRegistered(key))
            {
                // The url is taken as relative to the scripts directory of the current function
                // and resolved by the page.
                PortalController.WebPage.RegisterScriptInclude(key, page.ResolveUrl(PortalController.Settings.GetScriptsDirectory(PortalController.Functions.GetCurrentFunction(false)) + url));
            }
        }

        #region Sorting code
        /// <summary>
        /// Parallel arrays: the entry at index i in _F4Names maps to the prefix at the same index
        /// in _F4IDNames. Both must keep the same length and order.
        /// </summary>
        private static string[] _F4Names;
        private static string[] _F4IDNames;

        /// <summary>
        /// The static constructor runs once per application domain, before the first use of
        /// HelpDeskController. At that point it clears the temp uploads left from earlier runs
        /// that no ticket description took (attachments waiting for the ERP sync stay).
        /// </summary>
        static HelpDeskController()
        {
            // For example, "serialnumber" is at index 1 and maps to "Device", and "topicname" is
            // at index 7 and maps to "Topic".
            _F4Names = new string[] { "devicename", "serialnumber", "referencenumber", "batchnumber", "deviceversion", "productname", "version", "topicname", "importancename", "contractnumber" };
            _F4IDNames = new string[] { "Device", "Device", "Device", "Device", "DeviceVersion", "Product", "ProductVersion", "Topic", "Importance", "Contract" };
            clearTempUploads();
        }

        private static void clearTempUploads()
        {
            // Runs in the static constructor only, so the sweep happens once per application
            // domain.
            string path = PortalController.Settings.GetPhysicalTempUploadDirectory(FunctionModule.HelpDesk);
            if(Directory.Exists(path))
            {
                string[] files = Directory.GetFiles(path, "*.*");
                foreach(string file in files)
                {
                    // Only "<guid>_<name>" uploads; a taken one is renamed to its attachment's keys.
                    Guid uploadId;
                    // A name with no underscore is tested whole, so a file named only by a GUID is
                    // deleted too.
                    if (!Guid.TryParse(Path.GetFileName(file).Split('_')[0], out uploadId)) continue;
                    try
                    {
                        // A file that cannot be deleted is skipped, and the sweep goes on with the
                        // next one.
                        File.Delete(file);
                    }
                    catch(Exception ex)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// On return, prefix holds the F4 entity name for a matching attribute and null otherwise.
        /// </summary>
        public static bool IsF4Attribute(string attrName, out string prefix)
        {
            prefix = null;

            // Matching ignores case, and a leading "ticket." is removed. For example,
            // "Ticket.Device.Name" becomes "device.name", which returns true with prefix "Device".
            attrName = attrName.ToLowerInvariant();
            if (attrName.StartsWith("ticket."))
                attrName = attrName.Substring(7);

            if (attrName.StartsWith("device."))
            {
                prefix = "Device";
                return true;
            }
            if (attrName.StartsWith("product."))
            {
                prefix = "Product";
                return true;
            }

            // The remaining name must equal one of the _F4Names entries exactly. "topicname" gives
            // "Topic", and an unknown name returns false.
            int index = Array.IndexOf(_F4Names, attrName);
            if (index > -1)
                prefix = _F4IDNames[index];
            return index > -1;
        }

        public static IList<Tuple<string, string, string>> GetSortingAttributes(TokenInfo tokenInfo)
        {
            // The list is built once per call context and cached under this key. Later calls in
            // the same context return it regardless of tokenInfo.
            if (HttpCallContext.Current.Items.Contains("System.HelpDeskSortDef"))
                return HttpCallContext.Current.Items["System.HelpDeskSortDef"] as IList<Tuple<string, string, string>>;

            IList<Tuple<string, string, string>> retval = new List<Tuple<string, string, string>>();

            //Load attributes with sorting enabled
            ArrayList attributes = null;
            // Only attributes with EnableSorting = 1 and a PortalID beginning "Ticket." are read,
            // in SortOrder. Each row gives the id and the ascending and descending redefinition
            // ids.
            string sql = string.Format("SELECT PortalID, SortAscRedefinitionID, SortDescRedefinitionID FROM {0} WHERE EnableSorting = 1 AND PortalID LIKE 'Ticket.%' ORDER BY SortOrder", SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Attributes"));
            using (SqlHelper sqlHelper = new SqlHelper(PortalController.Settings.ConnectionString))
            {
                attributes = sqlHelper.ExecSqlReaderToArrayList(sql);
            }

            // When no sortable attributes are configured, the ';'-separated "items" property of
            // tokenInfo is used, with no redefinitions. A null tokenInfo leaves the list empty.
            if (attributes == null || attributes.Count == 0)
            {
                //if none are setup in qi_attribute use default Columns of List
                if (tokenInfo != null && tokenInfo.HasProperty("items"))
                {
                    string[] tokens = tokenInfo.GetPropertyValue("items").Split(';');
                    for (int i = 0; i < tokens.Length; i++)
                    {
                        retval.Add(new Tuple<string, string, string>(tokens[i], null, null));
                    }
                }
            }
            else
            {
                for (int i = 0; i < attributes.Count; i++)
                {
                    object[] itm = attributes[i] as object[];
                    string sortBy = itm[0].ToString().Trim();

                    // Removes the 7-character "Ticket." prefix, so "Ticket.Subject" gives
                    // "Subject". Item2 and Item3 hold the ascending and descending redefinition
                    // ids.
                    retval.Add(new Tuple<string, string, string>(sortBy.Substring(7), itm[1] as string, itm[2] as string));
                }
            }

            //Add fulltext column if present
            string query = HttpCallContext.Current.Request["FullText"];
            // A non-empty FullText request value adds a "FullTextScoring" entry at the end.
            if (!string.IsNullOrEmpty(query))
                retval.Add(new Tuple<string, string, string>("FullTextScoring", null, null));

            HttpCallContext.Current.Items["System.HelpDeskSortDef"] = retval;
            return retval;
        }

        /// <summary>
        /// Reads and writes the sorting clause kept for the instance ticket and, through
        /// IPortalPersistence, for the current user.
        /// </summary>
        public static string SelectedSorting
        {
            get
            {
                return getSelectedSorting();
            }
            set
            {
                setSelectedSorting(value);
            }
        }

        private static string getSelectedSorting()
        {
            // Lookup order: the instance ticket's Items, then the user's persisted value, which is
            // copied into Items. If both are empty, a default is derived.
            IInstanceTicket ticket = PortalController.GetTicket();
            string retval = null;
            if (ticket != null && ticket.Items != null)
            {
                retval = ticket.Items["System.SelectedTicketsSorting"] as string;
                if (string.IsNullOrEmpty(retval))
                {
                    IPortalPersistence service = PortalController.GetService<IPortalPersistence>();
                    if (service != null)
                    {
                        retval = service.Get("SelectedTicketsSorting", null, PortalController.User.CurrentUserId);
                        ticket.Items["System.SelectedTicketsSorting"] = retval;
                    }
                }
            }

            //Set default values
            if (string.IsNullOrEmpty(retval))
            {
                // With no sortable attributes, the default is "RegistrationDate DESC". Otherwise
                // the first attribute is used, descending when it has a descending redefinition;
                // ("Subject", null, "X") gives "Subject DESC".
                IList<Tuple<string, string, string>> available = GetSortingAttributes(null);
                if (available == null || available.Count == 0)
                {
                    retval = "RegistrationDate DESC";            
                }
                else
                {
                    retval = available[0].Item1.Trim();
                    if (!string.IsNullOrEmpty(available[0].Item3))
                        retval += " DESC";
                }
            }
            return retval;
        }

        private static void setSelectedSorting(string sortingColumns)
        {
            // Without an instance ticket nothing is stored, not even the persisted user value.
            IInstanceTicket ticket = PortalController.GetTicket();
            if (ticket != null && ticket.Items != null)
            {
                // Writing to the ticket first means later reads in this session do not need the
                // persistence service.
                ticket.Items["System.SelectedTicketsSorting"] = sortingColumns;
                IPortalPersistence service = PortalController.GetService<IPortalPersistence>();
                if (service != null)
                {
                    service.Set("SelectedTicketsSorting", null, PortalController.User.CurrentUserId, sortingColumns);
                }
            }
        }

        /// <summary>
        /// -1 = all
        /// 
        /// </summary>
        public static int SelectedRecordCount
        {
            get
            {
                // Stays -1 when there is no instance ticket or no stored value, and nothing is
                // cached without a ticket.
                int retval = -1;

                IInstanceTicket ticket = PortalController.GetTicket();
                if (ticket != null)
                {
                    object val = ticket.Items["System.TicketListRecords"];
                    if (val != null)
                        retval = (int)val;
                    else
                    {
                        IPortalPersistence service = PortalController.GetService<IPortalPersistence>();
                        if (service != null)
                        {
                            // The persisted text is read with int.Parse, so the stored value must
                            // be an integer string.
                            string p = service.Get("TicketListRecords", null, PortalController.User.CurrentUserId);
                            if (!string.IsNullOrEmpty(p))
                                retval = int.Parse(p);
                        }
                    }
                    // The result, including the -1 default, is cached in the ticket, so later
                    // reads skip persistence.
                    ticket.Items["System.TicketListRecords"] = retval;
                }

                return retval;
            }
            set
            {
                IInstanceTicket ticket = PortalController.GetTicket();
                if (ticket != null)
                {
                    // Stored in the ticket's Items as an int and persisted for the user as its
                    // string form.
                    ticket.Items["System.TicketListRecords"] = value;
                    IPortalPersistence service = PortalController.GetService<IPortalPersistence>();
                    if (service != null)
                    {
                        service.Set("TicketListRecords", null, PortalController.User.CurrentUserId, value.ToString());
                    }
                }
            }
        }
        #endregion

        // Bug 3598
        public static void SetAuthenticationExpiration()
        {
            // Do not set up the expiration date for anonymous
            if (!PortalController.GetUser().IsAnonymous)
            {
                // Runs only for signed-in users. It reads the forms authentication cookie named by
                // FormsAuthentication.FormsCookieName.
                HttpCookie authCookie = HttpContext.Current.Request.Cookies[FormsAuthentication.FormsCookieName];
                if (authCookie != null)
                {
                    FormsAuthenticationTicket authTicket = null;
                    try
                    {
                        // A cookie that cannot be decrypted leaves authTicket null, and then no
                        // script is registered.
                        authTicket = FormsAuthentication.Decrypt(authCookie.Value);
                    }
                    catch (Exception ex)
                    {
                        // ignore if the cookie is corrupted
                    }

                    if (authTicket != null && !authTicket.Expired)
                    {
                        // Calc. the time in the expiration date
                        double minutes = Math.Floor((authTicket.Expiration - DateTime.Now).TotalMinutes) - 1;

                        // The minutes left are rounded down and one is subtracted, so an expiry
                        // 20.7 minutes away gives floor(20.7) - 1 = 19, and
                        // QIPortalAPI.setExpiration(19) is registered.
                        PortalController.WebPage.RegisterDocReadyScript("SetExpiration", "QIPortalAPI.setExpiration(" + minutes.ToString() + ");\n");
                    }
                }
            }
        }

        public static IHelpDeskSecurity Security
        {
            // The security service is resolved from PortalController on every access; nothing is
            // cached here.
            get => PortalController.GetService<IHelpDeskSecurity>();
        }
    }
}
