/*
 * Adds or removes custom columns on portal entity tables as requested by a command XML, and keeps
 * a matching import mapping in the QIPortal user config file. Execute reads each Field element,
 * maps its numeric DataType to a SQL column type, and looks up the entity definition whose Prefix
 * equals EntityName. For a match it stops asynchronous operations and uses that entity's factory
 * for the change. AddField creates the column with a collation from configuration or the database;
 * DeleteField checks the column's flags, drops its index and drops the column. Afterwards it edits
 * the config file and restarts the application, and the database collation is cached in a static
 * field shared by all instances.
 */
using System;
using System.IO;
using System.Xml;

using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;

namespace FENDANIA.Portal.WS.Commands
{
	public class ExtendedAttributesWSCommandExecutor : ICommandExecutor
	{
		/// <summary>
		/// Case-insensitive invariant comparison used to match entity prefixes.
		/// </summary>
		private readonly StringComparison compType = StringComparison.InvariantCultureIgnoreCase;
		/// <summary>
		/// Caches the database collation process-wide after the first successful lookup, and
		/// volatile makes the written value visible to other threads. While the lookup fails or
		/// returns nothing, it stays null and is looked up again on the next AddField.
		/// </summary>
		private static volatile string _dbCollationName;

		#region ICommandExecutor Members
		public object Execute(XmlNode commandElement)
		{
			try
			{
				XmlElement executeElem = commandElement as XmlElement;
				// A whole XmlDocument is unwrapped to its root element so both input forms work.
				if (commandElement.NodeType == XmlNodeType.Document)
					executeElem = ((XmlDocument) commandElement).DocumentElement;

				string command = executeElem.GetAttribute("Command");
				// Only Field elements that are direct children of the command element are
				// processed, in document order.
				XmlNodeList fieldNodes = TELVINIA.Utils.Xml.XPathCache.SelectNodes(executeElem, "./Field");
				for (int i = 0; i < fieldNodes.Count; i++)
				{
					XmlElement fieldElem = fieldNodes[i] as XmlElement;

					string entityName = fieldElem.GetAttribute("EntityName");
					string tableName = fieldElem.GetAttribute("TableName");
					// The qi_ prefix is removed in any letter case, so qi_Products becomes
					// Products. The result is used only as the import name in the config file.
					if (tableName.StartsWith("qi_", StringComparison.InvariantCultureIgnoreCase))
						tableName = tableName.Substring(3);
					string fieldName = fieldElem.GetAttribute("FieldName");
					// A missing or non-numeric DataType makes int.Parse throw, which aborts all
					// remaining fields; fields already processed keep their changes.
					int dataType = int.Parse(fieldElem.GetAttribute("DataType"));
					string charSize = fieldElem.GetAttribute("CharSize");

					string sqlType;
					int size = 0;
					byte precision = 0;
					int scale = 0;
					switch (dataType)
					{
						case (int)PortalControlDataType.String:
						case (int)PortalControlDataType.HTMLString:
							sqlType = "nvarchar";
							// CharSize is required for string types and is parsed to the nvarchar
							// length.
							size = int.Parse(charSize);
							break;
						case (int)PortalControlDataType.Integer:
						// Date values are stored as int columns, unlike the DateTime types below.
						case (int)PortalControlDataType.Date:
						case (int)PortalControlDataType.Int:
							sqlType = "int";
							break;
						case (int)PortalControlDataType.Short:
							sqlType = "smallint";
							break;
						case (int)PortalControlDataType.VeryBigInt:
							sqlType = "bigint";
							break;
						case (int)PortalControlDataType.Real:
							// Real values become numeric with precision 20 and scale 8, which
							// leaves 12 digits before the decimal point.
							precision = 20;
							scale = 8;
							sqlType = "numeric";
							break;
						case (int)PortalControlDataType.DateTime:
						case (int)PortalControlDataType.DateTimeFrom:
						case (int)PortalControlDataType.DateTimeTo:
							sqlType = "datetime";
							break;
						case (int)PortalControlDataType.LongString:
						case (int)PortalControlDataType.XMLData:
							sqlType = "nvarchar";
							// Long strings and XML data pass int.MaxValue as the size instead of a
							// character count.
							size = int.MaxValue;
							break;
						case (int)PortalControlDataType.BinaryData:
                            sqlType = "image";
							break;
						case (int)PortalControlDataType.Bit:
							sqlType = "tinyint";
							break;
						default:
							// An unknown type throws before any entity is looked up, so nothing is
							// changed for that field.
							throw new Exception("Unknown DataType: " + dataType);
					}

					EntityDefinition[] entities = PortalController.GetService<EntityDefinition[]>();
					for (int j = 0; j < entities.Length; j++)
					{
						EntityDefinition entityDef = entities[j];
						// Only the first entity whose Prefix matches EntityName, ignoring case, is
						// changed, because the loop breaks after it. With no match, the field is
						// skipped silently.
						if (entityDef.Prefix.Equals(entityName, compType))
						{
							// Asynchronous portal operations are stopped before the schema change,
							// and the application is restarted at the end of this block.
							PortalController.StopAsyncOperations(true);
							IEntityFactory factory = EntityHelper.GetEntityFactory(entityDef);
							try
							{
								if (command.Equals("AddField", StringComparison.InvariantCultureIgnoreCase))
								{
									string dbColl = PortalController.Configuration.GetConfigurationValue("DBCollate");
									string collationName;
									// A configured DBCollate value takes precedence and gets
									// _CI_AI appended. Otherwise the collation is read from the
									// database once and cached.
									if (string.IsNullOrEmpty(dbColl))
									{
										if (_dbCollationName == null)
										{
											using (SqlHelper helper = new SqlHelper(PortalController.Settings.ConnectionString))
											{
												// #17376: If FENDANIA related nvarchar database columns have other indexes, we need to be the same colation for all if we want to update
												collationName = "SELECT DATABASEPROPERTYEX(DB_NAME(), 'Collation')";
												try
												{
													// Taking the result with "as string" leaves the
													// cache null if the query yields a non-string value.
													_dbCollationName = helper.ExecSqlScalar(collationName) as string;
													//if not empty and type with [_AS], change to case insensitive and accent insinsitive, if type ends with [_CI_AI]
													if (!string.IsNullOrEmpty(_dbCollationName))
														_dbCollationName = _dbCollationName.Replace("_AS", "_AI");
												}
												catch { }
											}
										}

										collationName = _dbCollationName;
									}
									else
										collationName = dbColl + "_CI_AI";

									// NOTE: creation of FENDANIA entity columns solved on SQL system proc on SqlDataProvider side 
									ExtendedColumnInfo ci = new ExtendedColumnInfo(fieldName, sqlType, size, precision, scale, null, null, collationName);
									// The new column gets the SQL type, size, precision, scale and
									// collation worked out above.
									factory.CreateExtendedColumn(ci);

									// The import mapping is written only after the column was
									// created; if creation throws, the config file is left
									// unchanged.
									createImportDefinition(tableName, fieldName);
								}
								else if (command.Equals("DeleteField", StringComparison.InvariantCultureIgnoreCase))
								{
									// Throws if the column has full-text, sort or filter flags, so
									// nothing is dropped for such a column.
									checkFieldConstraints(factory, entityName + "." + fieldName);
									// The index on the field is removed before the column itself,
									// and the import mapping is dropped last.
									factory.RemoveIndex(new string[] { fieldName });
									factory.RemoveExtendedColumn(fieldName);

									removeImportDefinition(tableName, fieldName);
								}
							}
							finally
							{
								// The factory is disposed whether or not the schema change threw.
								EntityHelper.DisposeEntityFactory(factory);
							}
							// The restart happens once per matched field, and only when the change
							// did not throw. A command other than AddField or DeleteField still
							// stops async operations and restarts.
							PortalController.RestartApplication();
							break;
						}
					}
				}
				return null;
			}
			catch (Exception ex)
			{
				// The error is logged with the full command XML and rethrown unchanged to the
				// caller.
				string commandXml = commandElement == null ? "commandElement is null" : commandElement.OuterXml;
				PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Error, "ExtAttrWSCommandExecutor", "", ex.Message + "\n------------------\n" + commandXml, ex.StackTrace);
				throw;
			}
		}

		private void checkFieldConstraints(IEntityFactory fact, string fieldID)
		{
			// Flags are looked up under the key entity.field; no flags at all means the column may
			// be deleted.
			System.Collections.Generic.IDictionary<string, bool> flags = fact.GetColumnFlags(fieldID);
			if (flags == null || flags.Count == 0)
				return;
			// nelze odstranit kdyz ma FTS, Sort, Filter inicializovano. 
			bool fts = flags["FullText"];
			bool sort = flags["Sort"];
			bool filter = flags["Filter"];
			if (fts || sort || filter)
			{
				// Builds one suffix per set flag. For example, with full-text and filter set the
				// message reads "Column X.Y cannot be deleted, fulltext enabled, filtering
				// enabled."
				string opts = (fts ? ", fulltext enabled" : "") + (sort ? ", sorting enabled" : "") + (filter ? ", filtering enabled" : "");
				throw new Exception(string.Format("Column {0} cannot be deleted{1}.", fieldID, opts));
			}
		}

		private void removeImportDefinition(string importName, string fieldName)
		{
			// exceptions are thrown
			string userFilePath = HttpCallContext.Current.Server.MapPath(PortalController.Settings.GetModuleDirectory(FunctionModule.QIPortal) + "user_QIPortal.config");
			XmlDocument doc = new XmlDocument();
			// Without a config file there is nothing to remove. When the file exists it is saved
			// even if no matching Value was found.
			if (File.Exists(userFilePath))
			{
				doc.Load(userFilePath);
				// Finds the Value element mapped to ext_ plus the field name, under the Import
				// whose Name is the table name without qi_.
				XmlNode valueNode = doc.SelectSingleNode("/Configuration/AppConfig/Application[@Id='FENDANIA.eShop.DNN']/Object[@Id='FENDANIA.Shop.DataImport']/Settings/Import[@Name='" + importName + "']/Record/Value[@EntityName='ext_" + fieldName + "']");
				if (valueNode != null)
					valueNode.ParentNode.RemoveChild(valueNode);
				doc.Save(userFilePath);
			}
		}

		private void createImportDefinition(string importName, string fieldName)
		{
			// exceptions are thrown
			string userFilePath = HttpCallContext.Current.Server.MapPath(PortalController.Settings.GetModuleDirectory(FunctionModule.QIPortal) + "user_QIPortal.config");
			XmlDocument doc = new XmlDocument();
			if (File.Exists(userFilePath))
			{
				doc.Load(userFilePath);
				if (doc.DocumentElement == null)
				{
					doc.OwnerDocument.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><Configuration></Configuration>");
				}
				// Walks the fixed path AppConfig, Application, Object, Settings, Import, Record,
				// Value, reusing each element that already exists and creating the missing ones.
				// Adding the same field twice therefore leaves a single Value.
				XmlElement ck = checkElementOrCreate(doc.DocumentElement, "AppConfig");
				ck = checkElementOrCreate(ck, "Application", new string[] { "Id", "Guid" }, new string[] { "FENDANIA.eShop.DNN", "{396D17CC-CF1E-40c6-BA1C-E688AD2631EA}" });
				ck = checkElementOrCreate(ck, "Object", new string[] { "Id", "Guid" }, new string[] { "FENDANIA.Shop.DataImport", "{A5DD7AA7-F184-4c12-9D2E-60486F3E7B75}" });
				// ConfigType is set on the Object element whether it was found or created.
				ck.SetAttribute("ConfigType", "Xml");
				ck = checkElementOrCreate(ck, "Settings");
				ck = checkElementOrCreate(ck, "Import", new string[] { "Name" }, new string[] { importName });
				ck = checkElementOrCreate(ck, "Record");
				ck = checkElementOrCreate(ck, "Value", new string[] { "ImportName", "EntityName" }, new string[] { fieldName, "ext_" + fieldName });				
			}
			else
			{
				// With no config file, the whole path is built in one document, matching what the
				// element-by-element branch produces.
				doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><Configuration><AppConfig><Application Id=\"FENDANIA.eShop.DNN\" Guid=\"{396D17CC-CF1E-40c6-BA1C-E688AD2631EA}\"><Object Id=\"FENDANIA.Shop.DataImport\" Guid=\"{A5DD7AA7-F184-4c12-9D2E-60486F3E7B75}\" ConfigType=\"Xml\"><Settings><Import Name=\"" + importName + "\"><Record><Value ImportName=\"" + fieldName+ "\" EntityName=\"ext_" + fieldName + "\" /></Record></Import></Settings></Object></Application></AppConfig></Configuration>");
			}
			doc.Save(userFilePath);
		}

		private XmlElement checkElementOrCreate(XmlElement element, string elementName)
		{
			return checkElementOrCreate(element, elementName, null, null);
		}

		/// <summary>
		/// Returns the first child element with the given name whose listed attributes all have
		/// exactly the given values, using a case-sensitive compare. A missing attribute reads as
		/// empty, so it does not match a non-empty value. If no child matches, a new child with
		/// those attributes is appended and returned; the two arrays are read in parallel by index.
		/// </summary>
		private XmlElement checkElementOrCreate(XmlElement element, string elementName, string[] attributes, string[] attrValues)
		{
			XmlElement child;
			for (int i = 0; i < element.ChildNodes.Count; i++)
			{
				child = element.ChildNodes[i] as XmlElement;
				if (child != null && child.Name.Equals(elementName))
				{
					if (child != null)
					{
						bool found = true;
						if (attributes != null)
						{
							for (int j = 0; j < attributes.Length; j++)
							{
								if (!child.GetAttribute(attributes[j]).Equals(attrValues[j]))
								{
									found = false;
									break;
								}
							}
						}
						if (found)
							return child;
					}
				}
			}

			child = element.AppendChild(element.OwnerDocument.CreateElement(elementName)) as XmlElement;
			if (attributes != null)
			{
				for (int i = 0; i < attributes.Length; i++)
				{
					child.SetAttribute(attributes[i], attrValues[i]);
				}
			}
			return child;
		}

		/// <summary>
		/// The command name is ignored; this overload delegates to the single-argument Execute.
		/// </summary>
		public object Execute(string commandName, XmlNode commandElement)
		{
			return Execute(commandElement);
		}

		public object Execute(string commandName, params object[] args)
		{
			throw new NotSupportedException();
		}

		#endregion
	}

}
