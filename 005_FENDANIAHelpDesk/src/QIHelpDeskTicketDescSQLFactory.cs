using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Logging;
using FENDANIA.Portal;
using TELVINIA.Utils;
using System.Linq;
using System.Collections;

namespace FENDANIA.HelpDesk
{
	public class QIHelpDeskTicketDescSQLFactory : QIEntitySQLFactoryBase<QIHelpDeskTicketDesc>
	{
		List<IQIHelpDeskTicket> _ticketsToIndex = null;
		object _syncLock = new object();

		#region Constructors

		public QIHelpDeskTicketDescSQLFactory() {
			initialize();
		}

		public QIHelpDeskTicketDescSQLFactory(SqlConnection connection)
			: base(connection) {
			initialize();
		}

		public QIHelpDeskTicketDescSQLFactory(string connectionString)
			: base(connectionString){
			initialize();
		}

		private void initialize() {
			initialize("HelpDeskTicketDescs", QIHelpDeskTicketDesc.EntityProperties);
		}

		#endregion

		/// <summary>
		/// Decides whether the ticket needs reindexing before the save, because the
		/// modified-property flags are read here. Imported tickets are queued until Dispose; other
		/// tickets are indexed right after the save.
		/// </summary>
		protected override void saveEntityWithCondition(QIHelpDeskTicketDesc entity, string updateTestCondition, bool useTransaction) {
			bool importState = (entity.State & EntityState.Import) == EntityState.Import;
			int importMethodType = 0;
			bool isModified = false;

			if(importState) {
				object tmp = entity["System.ImportMethodType"];

				if (tmp is int)
					importMethodType = (int)tmp;

				// Musime zajistit odstraneni obrazku z HTML popisu
				if (!String.IsNullOrEmpty(entity.DescriptionHTML)) {
					string newHtml;
					if (PortalController.DataImport.HandleFormattedTextImages(entity, "HelpDeskTicketDescs", "DescriptionHTML", out newHtml)) {
						entity.DescriptionHTML = newHtml;
					}

					// Zpracování HTML, odstranìní nechtìných vìcí
					var htmlFilter = PortalController.GetService<IHtmlFilter>();
					if (htmlFilter != null) {
						entity.DescriptionHTML = htmlFilter.ProcessHtml(entity.DescriptionHTML, null);
					}
				}
			}

			// If the process status is in New or Looked state, it means the ticket is pending indexing, but only if a relevant attribute has been changed
			if ((!importState || importMethodType == (int)ImportMethodTypes.DataLoad) && (entity.ProcessStatus == (int)HelpDeskTicketDescProcessStatus.New || entity.ProcessStatus == (int)HelpDeskTicketDescProcessStatus.Looked)) {

				IList<string> indexAttributes = PortalController.Search.GetFullTextAttributes("TicketDesc", false);

				if (indexAttributes != null && indexAttributes.Count > 0) {
					for (int i = 0; i < indexAttributes.Count; i++) {
						string attrName = indexAttributes[i];
						if (entity.IsPropertyModified(attrName)) {
							isModified = true;
							break;
						}
					}
				}
			}

			// UpdateTest na PrimaryKey filtruje pouze nejakou cast popisu
			// to samozrejme v pripade, ze se nejedna o import/sync, protoze tam chceme UpdateTest v tom celem
			if (!importState) {
				// Outside import, rows are matched on InternalID, so an update touches only this
				// description row.
				updateTestCondition = createUpdateWhereCondition(entity, new[] { "InternalID" });
			}

			base.saveEntityWithCondition(entity, updateTestCondition, useTransaction);

			if (isModified) {
				IQIHelpDeskTicket ticket = null;
				var search = PortalController.GetService<IQIEntitySearchProvider<IQIHelpDeskTicket>>();
				if (search != null) {
					ticket = PortalController.Entity.GetEntityByICU<IQIHelpDeskTicket>(entity.TicketIC, entity.TicketU);
				}
				if (ticket != null) {
					if (importState) {
						// Pokud je nejaky tiket, ktery se ukladal v importnim modu, musime ho pridat do seznamu
						// veci, ktere se maji zaindexovat na konci indexovani
						if (_ticketsToIndex == null)
							_ticketsToIndex = new List<IQIHelpDeskTicket>();

						_ticketsToIndex.Add(ticket);
					}
					else if ((ticket.State & EntityState.Deleted) != EntityState.Deleted && !((ticket.State & EntityState.Manual) == EntityState.Manual)) {
						bool keepRetrying = true;
						int numOfRetries = 0;

						// Indexing is tried up to three times, 50 ms apart. After the third
						// failure a full ReIndex is attempted, and only a failure of that is
						// logged.
						while (keepRetrying) {
							try {
								search.Index(ticket); // Re-index ticket to include all changes
								keepRetrying = false;
							}
							catch (Exception) {
								numOfRetries++;

								if (numOfRetries == 3) {
									try {
										search.ReIndex();
									}
									catch (Exception ex2) {
										PortalController.Logging.LogItem(LogItemTypes.Warning, "QIHelpDesk", null, "There are problems writing to HelpDesk's FullText index.\n" + ex2.Message);
									}
									break;
								}

								Thread.Sleep(50);
							}
						}
					}
				}
			}
		}

		protected override bool isPropertyPersistable(IEntityPropertyMapper mapper, QIHelpDeskTicketDesc entity, string propertyName, bool isSaveQuery) {
			if ("IsSystemCreated".Equals(propertyName))
				return false;
			else
				return base.isPropertyPersistable(mapper, entity, propertyName, isSaveQuery);
		}

		/// <summary>
		/// Pending imported tickets are indexed before the factory is disposed. If indexing fails
		/// three times, the tickets stay queued and the exception is logged.
		/// </summary>
		protected override void Dispose(bool disposing) {
			CheckForPendingIndexing();
			base.Dispose(disposing);
		}

		protected void CheckForPendingIndexing() {
			lock (_syncLock) {
				if (_ticketsToIndex != null && _ticketsToIndex.Count > 0) {
					var search = PortalController.GetService<IQIEntitySearchProvider<IQIHelpDeskTicket>>();

					if (search != null) {
						int numOfRetries = 0;

						while (true) {
							try {
								search.Index(_ticketsToIndex);
								_ticketsToIndex.Clear();
								break;
							}
							catch (Exception ex) {
								numOfRetries++;

								if (numOfRetries == 3) {
									PortalController.Logging.LogException(ex, "TicketIndexing", null);
									break;
								}

								Thread.Sleep(50);
							}
						}
					}
				}
			}
		}

		protected override IEnumerable<QIHelpDeskTicketDesc> entitiesCreated(IEnumerable<QIHelpDeskTicketDesc> entities) {
			foreach (var entity in entities) {
				// We need to be able to save the changed fields, but do not want to clear the modified properties (in case the user wants to make more changes and save again)
				var origState = entity.State;
				// State is set to Query so Description can be rewritten without marking it
				// modified. The flags are then cleared and the state restored.
				entity.State = EntityState.Query; // SetValue is unable to change modified properties when the state is in Query

				// SQL Server might save certain code in query - we must escape it
				entity.Description = PortalController.Security.ReplaceSharpBrackets(entity.Description);

				// Restore original state and clear the modified properties
				entity.ClearModifiedProperties();
				entity.State = origState;
			}

			return base.entitiesCreated(entities);
		}
	}
}
