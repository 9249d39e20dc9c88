/*
 * Downloads attachment data in the background from a remote web service, in chunks, for goods,
 * help-desk and publish-post attachments. Execute (at most once a minute) and finished sync events
 * queue entity factories. A single worker thread started by StartInternal takes one factory, loads
 * that factory's attachments flagged IsImported with a positive FileSize, and passes each one to
 * downloadAttachment. downloadAttachment logs in through proxy methods found by reflection in
 * initQIConnection, appends verified chunks to a temp file or memory stream, checks the MD5 of the
 * whole file, and moves the result into the module's upload directory or into the entity's Data.
 * The flags _isStopped, _isPaused and _terminateThread are shared between caller threads and the
 * worker, and _sync guards thread creation and the current batch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TELVINIA.Utils;
using TELVINIA.Utils.Logging;
using System.Threading;
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Xml;
using System.Xml.XPath;
using System.IO;
using System.Xml;
using System.Web.Hosting;
using TELVINIA.Utils.Security;
using FENDANIA.Portal.Security;
using System.Reflection;
using FENDANIA.Portal.Events;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Events;
using System.Security.Policy;
using System.Data;
using FENDANIA.Portal.Data;
using static TELVINIA.Utils.TypeResolver;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Class for download o data for attachment with IS=0.
    /// </summary>
    public class AttachmentDownloader : IDisposable, IThreadedQueueItem
    {
        /// <summary>
        /// Set once Dispose has run, so that a second call does nothing.
        /// </summary>
        private bool _isDisposed = false;
        /// <summary>
        /// Read by the worker loop on each pass; while it is set the loop skips its body and the
        /// batch does not advance.
        /// </summary>
        private bool _isPaused;
        /// <summary>
        /// Ends the worker loop and the chunk loop in downloadAttachment; StartInternal clears it
        /// before each new thread.
        /// </summary>
        private bool _terminateThread;
        /// <summary>
        /// Set by Stop and cleared only by Start, so event-driven StartInternal calls do nothing
        /// between a Stop and the next Start.
        /// </summary>
        private bool _isStopped;
        /// <summary>
        /// Worker thread running doDownload; it is replaced once it has ended.
        /// </summary>
        private Thread _thread = null;
        /// <summary>
        /// Guards thread creation in StartInternal, the stop flags in Stop and the batch list in
        /// doDownload.
        /// </summary>
        private object _sync = new object();
        /// <summary>
        /// Reflected DownloadAttachments method of the proxy; it is null until initQIConnection
        /// runs, and downloadAttachment uses that to decide when to initialise.
        /// </summary>
        private MethodInfo _mi;
        private MethodInfo _loginMi;
        private MethodInfo _logoutMi;

        // Přílohy, které je třeba stáhnout:
        List<IAttachment> _attachments = new List<IAttachment>();
        /// <summary>
        /// Pending factories, each loaded as one batch; enqueueFact limits entries of the same
        /// type, and doDownload disposes each factory once it has loaded its batch.
        /// </summary>
        Queue<IEntityFactory> _factories = new Queue<IEntityFactory>();
        // Aktuální modul => typ přílohy:
        private FunctionModule _currentFM = FunctionModule.Unknown;
        /// <summary>
        /// UTC time the last worker thread started; Execute ignores calls made within a minute of
        /// it. The initial value lies far in the past, so the constructor's first Execute goes
        /// through.
        /// </summary>
        private DateTime _lastExecute = new DateTime(2000, 1, 1); // UTC

        /// <summary>
        /// Web service proxy instance, created by reflection in initQIConnection.
        /// </summary>
        private object _proxyInstance=null;
        /// <summary>
        /// Request template. downloadAttachment fills in ExtAppID, IC, U, start offset and chunk
        /// length, and passes null for CheckIntegrity; String.Format renders null as empty, giving
        /// CheckIntegrity="", which checkFileIntegrity later rewrites to "1".
        /// </summary>
        private string _xmlIn = "<?xml version=\"1.0\"?><DownloadRequest ExtAppID=\"{0}\"><Attachment IC=\"{1}\" U=\"{2}\" StartPosition=\"{3}\" Length=\"{4}\" CheckIntegrity=\"{5}\" /></DownloadRequest>";

        /// <summary>
        /// Subscribes to sync-completion and async-control events, then runs Execute at once so a
        /// first download pass starts on construction; the definition argument is not used.
        /// </summary>
        public AttachmentDownloader(IEntityDefinition definition)
        {
            PortalController.Events.AddGlobalHandler<ISyncStatusChangedEvent>(syncFinished);
            PortalController.Events.AddGlobalHandler<IAsyncOpStatusChangeRequest>(asyncOpStatusChanged);
            Execute(null);
        }

        /// <summary>
        /// When one of the attachment syncs finishes, queues the matching factory and starts the
        /// worker; with method type "2" it first prunes the module's upload directory of files that
        /// do not belong to pending attachments.
        /// </summary>
        private void syncFinished(ISyncStatusChangedEvent evnt)
        {
            // Method types "3" and "4" are ignored, and only ProcessStatus 2 triggers any work.
            if(evnt!= null && evnt.SyncMethodType != "3" && evnt.SyncMethodType != "4")
            {
                if (evnt.ProcessStatus == 2 && evnt.SyncMethodType != "3" && evnt.SyncMethodType != "4")
                {
                    IEntityFactory fact = null;
                    FunctionModule fm = FunctionModule.Unknown;
                    // SyncName selects the module and factory; any other sync name leaves fact
                    // null, so nothing is queued.
                    if ("GoodsAttachments".Equals(evnt.SyncName))
                    {
                        fact = EntityHelper.GetEntityFactory<FENDANIA.Shop.IQIGoodsAttachment>();
                        fm = FunctionModule.QIShop;
                        if (evnt.SyncMethodType == "2")
                        {
                            deleteOldAttachments(fm, fact, evnt.OrderNumber);
                        }
                    }
                    else if ("HelpDeskAttachments".Equals(evnt.SyncName))
                    {
                        fact = EntityHelper.GetEntityFactory<FENDANIA.HelpDesk.IQIHelpDeskAttachment>();
                        fm = FunctionModule.QIHelpDesk;
                        //NoDataAttachments je při exkluzivním použití HelpDesku na tru. V takovém případě příběžně nemažu neimportované přílohy.
                        if (!TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("HelpDesk", "NoDataAttachments")) && evnt.SyncMethodType == "2")
                        {
                            deleteOldAttachments(fm, fact, evnt.OrderNumber);
                        }
                    }
                    else if ("PostAttachments".Equals(evnt.SyncName))
                    {
                        fact = EntityHelper.GetEntityFactory<FENDANIA.Publish.IQIPublishPostAttachment>();
                        fm = FunctionModule.QIPublish;
                        if (evnt.SyncMethodType == "2")
                        {
                            deleteOldAttachments(fm, fact, evnt.OrderNumber);
                        }
                    }
                    if (fact != null)
                    {
                        // The worker reads the queue and batch under _sync, so it cannot act
                        // between this enqueue and the start request.
                        lock (_sync)
                        {
                            lock (_factories)
                            {
                                enqueueFact(fact);
                            }
                            StartInternal(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a factory unless more than two entries of the same runtime type are already queued.
        /// With three goods factories waiting, a fourth is dropped, so each type holds at most
        /// three.
        /// </summary>
        private void enqueueFact(IEntityFactory fact)
        {
            // A module without its attachment entity has no factory and nothing to download.
            if (fact == null)
                return;
            lock (_factories)
            {
                if(_factories.Count(x => x.GetType() == fact.GetType()) <= 2)
                {
                    _factories.Enqueue(fact);
                }
            }
        }

        /// <summary>
        /// Delete old attachments.
        /// General folder for attachments we need to clear here,
        /// because new data is not downloaded into directoty,
        /// where old attachments are located,
        /// so we need to clear the space for new files.
        /// </summary>
        private void deleteOldAttachments(FunctionModule functionModule, IEntityFactory fact, int syncOrderNumber)
        {
            // Builds the list of file names that must stay, then deletes everything else in the
            // module's upload directory.
            EntitySelectQueryArgs where = new EntitySelectQueryArgs();
            where.DBSchema = PortalController.Settings.DBSchema;
            
            // Selects Mixed or Data attachments whose IsImported is 0 or null.
            var eitherCond = new SqlEntityCondition("Type",(int)QIAttachmentTypes.Mixed).Or("Type",(int)QIAttachmentTypes.Data, ComparsionOperator.Equals);
            where.Where = eitherCond.And( eitherCond.CreateCondition("IsImported",0, ComparsionOperator.Equals).Or("IsImported", null, ComparsionOperator.IsNull));
            // The factory keeps these user params and is later queued for download, which is why
            // doDownload checks for NoData before adding it.
            fact.UserParams.Add("NoData",true);
            fact.UserParams.Add("NoGoodsRelation",true);
            var attachments = fact.GetEntities(where)?.Cast<IEntity>();
            if (attachments == null)
                return;
            List<string> attachmentNames = new List<string>();
            foreach (var att in attachments)
            {
                // Help-desk attachments are kept under their FileName and the other modules under
                // the on-disk name from PortalUtils, matching the naming used in
                // downloadAttachment.
                if(att is IAttachment attachment)
                {
                    attachmentNames.Add(
                        functionModule == FunctionModule.QIHelpDesk ? 
                            attachment.FileName :
                            PortalUtils.GetAttachmentOnDiskFileName(attachment));
                }
            }
            try
            {
                string uploadDirPath = PortalController.Settings.GetPhysicalUploadDirectory(functionModule);
                var fileInfos = (new DirectoryInfo(uploadDirPath)).GetFiles();
                // The comparison ignores case, so "A.pdf" on disk survives if the list holds
                // "a.pdf"; every other file in the directory is deleted, including files this
                // class did not create.
                var filesToDelete = fileInfos.Where(file => !attachmentNames
                            .Any(attName => attName.Equals(file.Name, StringComparison.CurrentCultureIgnoreCase)));
                foreach (var file in filesToDelete)
                    file.Delete();
            }
            catch (Exception e)
            {
                // A failure while listing or deleting ends pruning for this sync; files already
                // deleted stay deleted.
                PortalController.Logging.LogException(e, "Sync.DeleteAttachments", syncOrderNumber.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Maps external status requests onto the control methods; Stop waits for the worker only
        /// when the event asks for it.
        /// </summary>
        private void asyncOpStatusChanged(IAsyncOpStatusChangeRequest evnt)
        {
            if (evnt == null)
                return;
            switch (evnt.RequestedStatus)
            {
                case AsyncOpStatus.Start:
                    Start();
                    break;
                case AsyncOpStatus.StartPaused:
                    Start(true);
                    break;
                case AsyncOpStatus.Stop:
                    Stop(evnt.WaitFor);
                    break;
                case AsyncOpStatus.Pause:
                    Pause();
                    break;
                case AsyncOpStatus.Resume:
                    Resume();
                    break;
            }
        }

        #region IThreadedQueueItem Members
        public void Start()
        {
            Start(false);
        }
        /// <summary>
        /// Clearing the stopped flag here is what re-enables event-driven starts after a Stop.
        /// </summary>
        public void Start(bool paused)
        {
            _isStopped = false;
            StartInternal(paused);
        }

        /// <summary>
        /// Starts the worker unless Stop is in force. A live worker is left running and is only
        /// unpaused when an unpaused start is requested; a thread that has ended is discarded and a
        /// new one is created.
        /// </summary>
        protected virtual void StartInternal(bool paused)
        {
            if (_isStopped)
                return;
            if (_thread != null)
            {
                // Pokud je nastarto, tak jen končí
                if (_thread.IsAlive)
                {
                    if (_isPaused && !paused)
                        _isPaused = false;
                    return;
                }
                _thread = null;
            }
            lock (_sync)
            {
                // Checked again under the lock, so two callers that both saw no thread still
                // create only one.
                if (_thread == null)
                {
                    // Reset before the start, so an earlier Stop or end of batch does not make the
                    // new thread exit at once.
                    _terminateThread = false;
                    _isPaused = paused;
                    _thread = new Thread(doDownload);
                    // A background thread does not keep the process alive.
                    _thread.IsBackground = true;
                    _thread.Start();
                }
            }
        }

        /// <summary>
        /// Sets both flags under _sync. The worker notices _terminateThread only between
        /// attachments and between chunks, so the current service call finishes first.
        /// </summary>
        public void Stop(bool waitForFinish)
        {
            lock (_sync)
            {
                _isStopped = true;
                _terminateThread = true;
            }
            // Without waiting, _thread keeps its reference, and StartInternal replaces it once
            // that thread has ended.
            if (_thread != null & waitForFinish)
            {
                if (_thread.IsAlive)
                {
                    _thread.Join();
                }
                _thread = null;
            }
        }
        
        /// <summary>
        /// Only sets a flag: the worker takes no new attachment while it is set, but a download
        /// already in progress runs to its end.
        /// </summary>
        public void Pause()
        {
            _isPaused = true;
        }

        public void Resume()
        {
            _isPaused = false;
        }

        /// <summary>
        /// Worker loop that handles one attachment per pass and loads a new batch from the next
        /// queued factory whenever the batch list is empty.
        /// </summary>
        private void doDownload()
        {
            // Recording the start here makes Execute ignore calls for the next minute.
            _lastExecute = DateTime.UtcNow;
            IAttachment attachment = null;
            try
            {
                // Position in the current batch; it is reset whenever a new batch is loaded.
                int index = 0;
                while (!_terminateThread)
                {
                    if (!_isPaused)
                    {
                        attachment = null;
                        lock (_sync)
                        {
                            if (_attachments.Count == 0)
                            {
                                IEntityFactory fact = null;
                                lock (_factories)
                                {
                                    if (_factories.Count > 0)
                                        fact = _factories.Dequeue();
                                }
                                if (fact != null)
                                {
                                    try
                                    {
                                        EntitySelectQueryArgs args = new EntitySelectQueryArgs();
                                        args.DBSchema = PortalController.Settings.DBSchema;
                                        // Loads only attachments marked IsImported with a positive
                                        // FileSize; downloadAttachment clears IsImported once it
                                        // has handled one.
                                        args.Where = new SqlEntityCondition("IsImported", 1)
                                            .And("FileSize", 0, ComparsionOperator.GreaterThan);
                                        index = 0;
                                        // NoData may already be present if deleteOldAttachments
                                        // ran on the same factory.
                                        if (!fact.UserParams.ContainsKey("NoData"))
                                            fact.UserParams.Add("NoData", true);
                                        var attachments = fact.GetEntities(args);
                                        if (attachments != null)
                                        {
                                            _attachments.AddRange(attachments.Cast<IAttachment>());
                                        }
                                    }
                                    finally
                                    {
                                        // The factory is disposed after the load whether or not it
                                        // succeeded; a query exception still reaches the outer
                                        // catch and ends the thread.
                                        EntityHelper.DisposeEntityFactory(fact);
                                    }
                                }
                            }
                            if (_attachments.Count > 0)
                            {
                                // After the last attachment of a non-empty batch, the list is
                                // cleared and the thread ends; factories still queued wait for the
                                // next StartInternal. For a batch of 3, index takes 0, 1 and 2,
                                // and the fourth pass reaches this branch.
                                if (index >= _attachments.Count)
                                {
                                    _currentFM = FunctionModule.Unknown;
                                    _attachments.Clear();
                                    _terminateThread = true;
                                    continue;
                                }
                                attachment = _attachments[index];
                                ++index;
                            }
                            else
                            {
                                // An empty batch moves on to the next factory; the thread ends
                                // only when the queue is empty as well.
                                if (_factories.Count == 0)
                                {
                                    _currentFM = FunctionModule.Unknown;
                                    _terminateThread = true;
                                }
                                continue;
                            }
                        }
                        // The module comes from the attachment's interface; an unmatched type
                        // leaves it Unknown.
                        _currentFM = FunctionModule.Unknown;
                        if (attachment is FENDANIA.Shop.IQIGoodsAttachment)
                            _currentFM = FunctionModule.QIShop;
                        else if (attachment is FENDANIA.HelpDesk.IQIHelpDeskAttachment)
                            _currentFM = FunctionModule.QIHelpDesk;
                        else if (attachment is FENDANIA.Publish.IQIPublishPostAttachment)
                            _currentFM = FunctionModule.QIPublish;
                        if (attachment != null)
                        {
                            downloadAttachment(attachment);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log description is "IC,U" for objects that expose those values and the
                // internal ID otherwise; it is null when the failure came before any attachment
                // was taken.
                string desc = null;
                if(attachment != null)
                {
                    if(attachment is FENDANIA.Portal.IQIObjectBase)
                    {
                        FENDANIA.Portal.IQIObjectBase attNonVS = attachment as FENDANIA.Portal.IQIObjectBase;
                        desc = attNonVS.IC.ToString() + "," + attNonVS.U.ToString();
                    }
                    else
                    {
                        desc = attachment.InternalID.ToString();
                    }
                    
                }
                PortalController.Logging.LogException(ex, "AttachmentDownloader", desc);
            }
        }

        /// <summary>
        /// Stáhne atch.data z remote příjemce
        /// </summary>
        private void downloadAttachment(FENDANIA.Portal.IAttachment attachment)
        {
            // A Data attachment with FileSize -1, or one marked Invalid, is not downloaded; it is
            // only taken out of the import set and saved.
            if (attachment.Type == QIAttachmentTypes.Data && attachment.FileSize == -1 ||
                attachment.ISDataState == (int)QIAttachmentIntegrityState.Invalid)
            {
                attachment.IsImported = false;
                EntityHelper.SaveEntity(attachment);
                return;
            }
            else if (attachment.ISDataState == (int)QIAttachmentIntegrityState.NoLongerUsable || attachment.ISDataState == (int)QIAttachmentIntegrityState.NoLongerUsableHidden)
            {
                // Nelze stáhnout...chyba na straně dodavatele a proto se vyřazuje, aby se nezkoušela děsně dlouho...
                if(!attachment.IsPropertyEmpty("LastDataUpdate") && (DateTime.Now - attachment.LastDataUpdate).TotalMinutes<20) 
                {
                    // Attachments the service marked no longer usable are retried only after at
                    // least 20 minutes since the last attempt; the chunk loop below sets
                    // LastDataUpdate on every request.
                    return;
                }
            }
            // Help-desk attachments always go to disk. Other modules go to disk only when the
            // setting asks for it; otherwise they are collected in memory and stored in the
            // entity's Data.
            bool storeOnDisk = (PortalController.Settings.AttachmentsStoredOnDisk || _currentFM == FunctionModule.QIHelpDesk);
            Stream fileStream = storeOnDisk ? null : new MemoryStream();
            try
            {
                int index = 0;
                bool noData = false;
                string xmlIn = null;
                string uploadDirectory = PortalController.Settings.GetPhysicalUploadDirectory(_currentFM);
                string fileName = _currentFM == FunctionModule.QIHelpDesk
                    ? attachment.FileName
                    : PortalUtils.GetAttachmentOnDiskFileName(attachment);
                // The name becomes part of a path, so anything other than a single plain file name
                // is logged and skipped.
                if (!isPlainFileName(fileName))
                {
                    PortalController.Logging.LogItem(LogItemTypes.Error, "AttachmentDownloader",
                        attachment.FileName, $"Invalid attachment file name {attachment["IC"]},{attachment["U"]}.");
                    return;
                }
                string dataFilePath = $"{uploadDirectory}{fileName}";
                // Partial downloads are kept in an Import subfolder of the old upload directory
                // and moved into place only after completion.
                string tempPath = $"{Tools.EnsureEndingSeparator(PortalController.Settings.GetPhysicalOldUploadDirectory(_currentFM))}" + "Import" + Path.DirectorySeparatorChar;
                string tempDataFilePath = $"{tempPath}{fileName}";
                if (!Directory.Exists(tempPath))
                    Directory.CreateDirectory(tempPath);
                // If the final file already exists with the expected MD5, nothing is downloaded.
                // Otherwise the file is deleted, and a partial temp file, if present, is reopened
                // to resume.
                if (File.Exists(dataFilePath))
                {
                    using (var rdr = File.OpenRead(dataFilePath))
                    {
                        string md5 = SecTools.GetMD5(rdr);
                        if (md5.Equals(attachment.MD5Hash, StringComparison.InvariantCultureIgnoreCase))
                        {
                            attachment.IsImported = false;
                            EntityHelper.SaveEntity(attachment);
                            return;
                        }
                    }
                    File.Delete(dataFilePath);
                    if (File.Exists(tempDataFilePath))
                    {
                        fileStream = new FileStream(tempDataFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                        // To resume, writing continues at the end of the file and the first
                        // request starts at its length; a 600000-byte partial file makes the first
                        // request start at 600000.
                        fileStream.Position = fileStream.Length;
                        index = (int)(fileStream.Length);

                        // A partial file longer than the expected size cannot be a prefix of it,
                        // so it is emptied.
                        if (attachment.FileSize > 0 && attachment.FileSize < index)
                        {
                            fileStream.SetLength(0);
                        }
                    }
                }

                // The reflection setup happens once per instance, on the first download.
                if (_mi == null)
                    initQIConnection();
                IConfigManager config = PortalController.GetService<IConfigManager>();
                string loginIS = config.GetValue((string)null, "LoginIS");
                string passIS = config.GetValue((string)null, "PasswordIS");
                string extAppId = config.GetValue((string)null, "ExtAppID");
                string portalVersion = config.GetValue((string)null, "PortalVersion");
                var aes = new AesQI();

                // Logs in through QIWS.CallQIWS with the decrypted IS password; the returned
                // ticket is used for every chunk request and for the logout in finally.
                string ticket = QIWS.CallQIWS(_loginMi, _logoutMi, _loginMi, _proxyInstance, new object[] { loginIS, aes.Decrypt(passIS) }) as string;

                try
                {
                    bool isLastPart = false;
                    // Chunk size per request: for a 612345-byte file the requests start at 0,
                    // 300000 and 600000, and the last one returns 12345 bytes.
                    int maxLength = 300000;
                    // The loop ends on the part flagged as last, on SizePart -1, or when the
                    // thread is told to terminate; in that last case the temp file stays for a
                    // later resume.
                    while (!isLastPart && !_terminateThread)
                    {
                        xmlIn = String.Format(_xmlIn, extAppId, attachment["IC"], attachment["U"], index
                            , maxLength, null);
                        string xmlOut = "";
                        byte[] outBinary = null;
                        
                        // Přílohy, které mají v IS flag chyby - 1. IS = 2 nebo IS = 3, provedu si kontrolu jen jednou za 20 minut.
                        attachment.LastDataUpdate = DateTime.Now;

                        var args =
                        new object[] { ticket, extAppId, portalVersion, xmlIn, xmlOut };

                        // The proxy method returns the response XML in its fifth argument, which
                        // is read back from args[4].
                        QIWS.CallQIWS(_loginMi, _logoutMi, _mi, _proxyInstance, args);
                        xmlOut = args[4].ToString();

                        var xPNav = new XPathDocument(new StringReader(xmlOut));
                        XmlElement attElm = XPathCache.SelectSingleNode(xPNav, "/DownloadResponse/Attachment") as XmlElement;
                        int sizePart;
                        // SizePart -1 means the service has no data for this attachment; the loop
                        // stops, and noData makes finally save the entity without storing any
                        // content.
                        if(int.TryParse(attElm.GetAttribute("SizePart"), out sizePart))
                        {
                            if(sizePart == -1)
                            {
                                noData = true;
                                break;
                            }
                        }

                        string md5Part = attElm.GetAttribute("MD5HashPart");
                        isLastPart = Tools.StringToBool(attElm.GetAttribute("IsLastPart"));
                        var dataElm = attElm["Data"];
                        if (dataElm != null && !string.IsNullOrEmpty(dataElm.InnerText))
                        {
                            outBinary = Convert.FromBase64String(dataElm.InnerText);
                            string md5 = SecTools.GetMD5(outBinary);
                            // A chunk whose MD5 differs from MD5HashPart is discarded. Because
                            // index is not advanced, the same offset is requested again, unless
                            // the response was flagged as last, which ends the loop.
                            if (!string.Equals(md5, md5Part, StringComparison.InvariantCultureIgnoreCase))
                            {
                                continue;
                            }
                            // With no resumed file, the temp file is created on the first good
                            // chunk; FileMode.Create empties any stale temp file.
                            if (fileStream == null)
                            {
                                fileStream = new FileStream(tempDataFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                            }
                            fileStream.Write(outBinary, 0, outBinary.Length);
                            index += outBinary.Length;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Server se nazpáleným diskem vyvolá výjimku. Nemá se ale znehodonovat. Musí z toho vyklouznout a nastavi se atribut IS.
                    checkFileIntegrity(attachment, ticket, xmlIn, attachment.FileSize, attachment.MD5Hash);
                    // After the integrity query, which uses the entity's own size and hash, noData
                    // prevents storing whatever bytes were received.
                    noData = true;
                    PortalController.Logging.LogItem(LogItemTypes.Error, "AttachmentDownloader",
                        string.Format("{0},{1}", attachment["IC"], attachment["U"]),
                        $"Nelze stáhnout přílohu {attachment["IC"]},{attachment["U"]}. Chybové hlášení: \"{ex.Message}\".\nCannot download attachment {attachment["IC"]},{attachment["U"]}. Error mwessage: \"{ex.Message}\"."
                        );

                }
                finally
                {
                    // Content is stored only when some bytes were written; with an empty stream,
                    // only the noData save below applies.
                    if (fileStream != null && fileStream.Length > 0)
                    {
                        fileStream.Flush();
                        if (!noData)
                        {
                            fileStream.Position = 0;
                            // Hashes the whole file from the start, covering resumed and newly
                            // written parts together.
                            string md5 = SecTools.GetMD5(fileStream);
                            // On a mismatch, checkFileIntegrity replaces ISDataState, FileSize and
                            // MD5Hash with the service's values; the content below is still
                            // stored.
                            if (!md5.Equals(attachment.MD5Hash, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Pokud se nerovná MD5 HAŠ z portálu, zeptám se QIWS, jak dopadla kontrola MD5 a případně nastavím správně IS na NonDataAvailableYet a FileSize na 0.
                                // Spolu se stavem IS se vrací velikost souboru a MD5HASH 
                                checkFileIntegrity(attachment, ticket, xmlIn, (int)fileStream.Length, md5);
                            }
                        }

                        if (!noData)
                        {
                            // FileSize -1 is replaced by the length actually received.
                            if (attachment.FileSize == -1)
                                attachment.FileSize = (int)fileStream.Length;
                            if (storeOnDisk)
                            {
                                // The stream is closed before File.Move so the temp file is no
                                // longer held open; setting it to null stops the outer finally
                                // from disposing it again.
                                fileStream.Close();
                                fileStream.Dispose();
                                fileStream = null;
                                File.Move(tempDataFilePath, dataFilePath);
                                // Marks Data as changed even though its bytes stay on disk.
                                attachment.MarkPropertyAsModified("Data");
                            }
                            else
                            {
                                attachment.Data = (fileStream as MemoryStream).ToArray();
                            }
                            attachment.IsImported = false;
                        }
                        // Only entities with changes are written back.
                        if(attachment.IsModified)
                            EntityHelper.UpdateEntity(attachment);
                    }

                    try
                    {
                        // Logout errors are swallowed, so they cannot hide the outcome of the
                        // download.
                        if (!string.IsNullOrEmpty(ticket))
                            QIWS.CallQIWS(_loginMi, _logoutMi, _logoutMi, _proxyInstance, new object[] { ticket });
                    }
                    catch { }
                    // The noData cases are saved here too, so ISDataState and LastDataUpdate set
                    // during the attempt are kept.
                    if (noData)
                    {
                        EntityHelper.SaveEntity(attachment);
                    }
                }
            }
            finally
            {
                fileStream?.Dispose();
            }
        }

        /// <summary>
        /// Returns true if the name is a single file name without any directory part.
        /// </summary>
        private static bool isPlainFileName(string fileName)
        {
            // On Windows, Path.GetInvalidFileNameChars includes the directory separators, so
            // "a\b.pdf" and "..\x" are rejected; "." and ".." are checked separately because they
            // contain no invalid character.
            return !string.IsNullOrEmpty(fileName)
                && fileName != "."
                && fileName != ".."
                && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Zvaliduje velikost a MD5 hash souboru, při rozdílu nastaví IS a FileSize na 0.
        /// </summary>
        private void checkFileIntegrity(IAttachment attachment, string ticket, string xmlIn, int fileSize, string md5Hash)
        {
            // Provede se opakovaný xml dotaz na QIWS, kde se nastaví atribut CheckIntegrity="1". Pokud se liší velikost nebo MD5 HASH přílohy v QIWS a na Portálu, 
            //vrátí se správná hodnota atributu IS. Příloze se nastaví IS a FileSize na 0 a přestane se pokoušet stáhnout data, dokud nastane zmena velikosti nebo MD5HASH.
            xmlIn = xmlIn.Replace("CheckIntegrity=\"\"", "CheckIntegrity=\"1\"");
            // The request sent is the chunk request with CheckIntegrity rewritten to "1" just
            // above; the response comes back through args[4].
            string xmlOut = "";
            byte[] outBinary = null;

            IConfigManager config = PortalController.GetService<IConfigManager>();
            string extAppId = config.GetValue((string)null, "ExtAppID");
            string portalVersion = config.GetValue((string)null, "PortalVersion");

            try
            {
                var args =
                new object[] { ticket, extAppId, portalVersion, xmlIn, xmlOut };
                QIWS.CallQIWS(_loginMi, _logoutMi, _mi, _proxyInstance, args, 1, 0);
                xmlOut = args[4].ToString();
            }
            catch(Exception ex)
            {
                // A failed call is logged, and the attachment is left unchanged.
                PortalController.Logging.LogException(ex, "CheckFileIntegrity", $"{attachment["IC"]},{attachment["U"]}");
                return;
            }


            var xPNav = new XPathDocument(new StringReader(xmlOut));
            XmlElement attElm = XPathCache.SelectSingleNode(xPNav, "/DownloadResponse/Attachment") as XmlElement;
            // Int32.Parse throws if the response lacks these attributes, and the exception then
            // propagates into downloadAttachment.
            int integrityFileSize = Int32.Parse(attElm.GetAttribute("IntegrityFileSize"));
            string integrityMD5Hash = attElm.GetAttribute("IntegrityMD5Hash");
            int integrityISDataState = Int32.Parse(attElm.GetAttribute("IntegrityISDataState"));
            // The service's values replace the entity's size, hash and state unconditionally.
            attachment.ISDataState = integrityISDataState;
            attachment.FileSize = integrityFileSize;
            attachment.MD5Hash = integrityMD5Hash;
            // A Validated state with a size or hash different from what the caller measured is
            // logged as an error, for example 612000 bytes received against an IntegrityFileSize
            // of 612345.
            if ((int)QIAttachmentIntegrityState.Validated == integrityISDataState && (fileSize != integrityFileSize || md5Hash != integrityMD5Hash))
            {
                PortalController.Logging.LogItem(LogItemTypes.Error, "AttachmentDownloader",
                        attachment.FileName, $"Invalid attachment {attachment["IC"]},{attachment["U"]} -  incorrect size or MD5 hash.");
            }
            // Only Invalid and Validated take the attachment out of the import set; any other
            // state leaves IsImported set, so a later batch retries it.
            if ((int)QIAttachmentIntegrityState.Invalid == integrityISDataState ||
                (int)QIAttachmentIntegrityState.Validated == integrityISDataState)
                attachment.IsImported = false;
        }

        /// <summary>
        /// Creates the proxy from the type named in the FENDANIA.Proxy setting, sets Url from
        /// UrlWSIS and Timeout to 300000, and caches the method infos looked up by name.
        /// </summary>
        private void initQIConnection()
        {
            IConfigManager config = PortalController.GetService<IConfigManager>();
            string urlWsi = config.GetValue((string)null, "UrlWSIS");
            var proxyStr = config.GetValue((string)null, "FENDANIA.Proxy");
            Type t = null;
            _proxyInstance = null;
            t = CommonTypeResolver.GetType(proxyStr);
            _proxyInstance = Activator.CreateInstance(t);

            PropertyInfo pi = t.GetProperty("Url");
            pi.SetValue(_proxyInstance, urlWsi, null);

            pi = t.GetProperty("Timeout");
            pi.SetValue(_proxyInstance, 300000, null);

            _mi = t.GetMethod("DownloadAttachments");
            _loginMi = t.GetMethod("Login");
            _logoutMi = t.GetMethod("Logout");
        }

        private void sleep(int ms)
        {
            // Rounds down to whole 100 ms cycles: 250 gives 2 cycles, or 200 ms, and any value
            // below 100 does not sleep at all.
            int cycles = (int)System.Math.Truncate(ms / (decimal)100);
            sleepCycles(cycles);
        }

        /// <summary>
        ///  Pokud není _terminateThread, tak nespí, každých 0.1s kontroluje flag.
        ///  Doba spánku  = cycles*100 ms. Podle toho i reakce na flag terminate.
        /// </summary>
        private void sleepCycles(int cycles)
        {
            // Checks the terminate flag before each 100 ms sleep, so a stop takes effect within
            // about 100 ms.
            for (int i = 0; i < cycles; ++i)
            {
                if (_terminateThread)
                    return;
                Thread.Sleep(100);
            }
        }

        public void Refresh()
        {
            Execute(null);
        }

        /// <summary>
        /// Queues one factory per module and starts the worker unless a worker started less than a
        /// minute ago; the parameters are ignored.
        /// </summary>
        public void Execute(object[] parameters)
        {
            // Because doDownload sets _lastExecute, this limit counts from the last thread start,
            // not from the last Execute call.
            if ((DateTime.UtcNow - _lastExecute).TotalMinutes < 1)
                return;
            lock (_factories)
            {
                enqueueFact(EntityHelper.GetEntityFactory<FENDANIA.Shop.IQIGoodsAttachment>());
                enqueueFact(EntityHelper.GetEntityFactory<FENDANIA.HelpDesk.IQIHelpDeskAttachment>());
                enqueueFact(EntityHelper.GetEntityFactory<FENDANIA.Publish.IQIPublishPostAttachment>());
            }
            StartInternal(false);
        }

        /// <summary>
        /// Unlike asyncOpStatusChanged, Stop here never waits, and StartPaused has no case.
        /// </summary>
        public void ChangeStatus(AsyncOpStatus newStatus)
        {
            switch (newStatus)
            {
                case AsyncOpStatus.Stop:
                    Stop(false);
                    break;
                case AsyncOpStatus.Pause:
                    Pause();
                    break;
                case AsyncOpStatus.Start:
                    Start();
                    break;
                case AsyncOpStatus.Resume:
                    Resume();
                    break;
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Detaches the sync handler and disposes any factories still queued; a second call does
        /// nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                PortalController.Events.RemoveHandler<ISyncStatusChangedEvent>(syncFinished);
                if(_factories!=null)
                {
                    foreach(IEntityFactory fact in _factories)
                    {
                        EntityHelper.DisposeEntityFactory(fact);
                    }
                }
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
