/*
 * Converts registration data between flat form keys, user, organization, shipping-address and
 * person entities, and a Registration XML document. UpdateRegistration finds or creates the user,
 * loads or creates the linked organization and person by their IC/U pairs, and replays any XML
 * already stored on the user. It then applies the prefixed form keys and writes the result back
 * into XMLRegistrationData through createRegXml and addElem. The XML overloads parse a document
 * into entities, registering new ones as temporary entities with PortalController.Entity while
 * they are built and removing registrations in finally blocks. Each property write goes through
 * the entity's property mapper when one exists, and otherwise through the entity indexer.
 */
namespace FENDANIA.Portal
{
	using System;
	using System.Collections.Generic;
	using System.IO.Compression;
	using System.Linq;
	using System.Web;
	using System.Xml;
	using System.Xml.XPath;

	using TELVINIA.Utils;
	using TELVINIA.Utils.Collections;
	using TELVINIA.Utils.Data;
	using TELVINIA.Utils.Security;
	using TELVINIA.Utils.Xml;
	using FENDANIA.Portal.Data;
	using FENDANIA.Portal.Security;

	/// <summary>
	/// Implements registrations controller.
	/// </summary>
	public class QIRegistrationsController : IQIRegistrationsController
	{
		#region IQIRegistrationsController Members

		/// <summary>
		/// Determines whether specified login is amongst existing logins.
		/// </summary>
		/// <param name="login">String representig login (i.e. username) to check.</param>
		/// <returns>
		/// True, if choosed login exists and false otherwise.
		/// </returns>
		public bool LoginExists(string login)
		{
			// Any nonzero count, including one caused by duplicate rows, is reported as an
			// existing login.
			var condition = new SqlEntityCondition(nameof(IUser.Login), login, ComparsionOperator.Equals);
			int count = EntityHelper.GetEntitiesCount<IUser>(condition);
			return count != 0;
		}

		/// <summary>
		/// Copies only entries whose key starts with entityPrefix plus a dot, strips that prefix
		/// and writes the value if the entity has such a property; all other keys are silently
		/// ignored. For example, with prefix "User" the key "User.Email" sets Email, while
		/// "Person.Email" or "User.Unknown" do nothing. A property mapper, when the entity has one,
		/// decides both which names exist and how the string is stored.
		/// </summary>
		private void updateEntity(IDictionary<string, string> regData, string entityPrefix, IEntity entity)
		{
			var entityMapper = EntityHelper.GetEntityPropertyMapper(entity);
			foreach (var kvp in regData)
			{
				var key = kvp.Key;
				var val = kvp.Value;
				// The prefix match ignores case. The remainder keeps its original casing, because
				// the prefix is removed by length rather than by text.
				if (!key.StartsWith(entityPrefix + ".", StringComparison.InvariantCultureIgnoreCase))
				{
					continue;
				}

				key = key.Substring((entityPrefix + ".").Length);
				if (entityMapper == null)
				{
					if (entity.HasProperty(key))
					{
						entity[key] = val;
					}
				}
				else
				{
					if (entityMapper.HasProperty(key))
					{
						entityMapper.SetProperty(entity, key, val);
					}
				}
			}
		}


		/// <summary>
		/// Updates registration from data provided. IC, U in data obligatory.
		/// </summary>
		/// <param name="regData">Registration data (e.g. from form).</param>
		/// <param name="user">User updated.</param>
		/// <param name="organization">The organization updated.</param>
		/// <param name="shippingAddress">The shipping address updated.</param>
		/// <param name="person">The person updated.</param>
		public void UpdateRegistration(IDictionary<string, string> regData, out IUser user, out IOrganization organization, out IOrganization shippingAddress, out IPerson person)
		{
			// All outputs start as null, so each one reflects only what this call finds or
			// creates.
			organization = null;
			shippingAddress = null;
			person = null;
			user = null;

			// The "User.UsePersonRecipientData" setting wins, and the unprefixed key is read only
			// when the first lookup returns null. The flag later decides whether recipient fields
			// go to the person or to the organization's shipping address.
			bool UsePersonRecipientData = TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "User.UsePersonRecipientData") ??
							PortalController.Configuration.GetConfigurationValue(null, "UsePersonRecipientData"));

			// The user is looked up by Login.IC/Login.U first, then User.IC/User.U, then
			// User.Login. When an IC key is present, the matching U key must also exist and both
			// must parse, or the indexer or Parse throws.
			if (regData.ContainsKey("Login.IC"))
			{
				long ic = long.Parse(regData["Login.IC"]);
				int u = int.Parse(regData["Login.U"]);
				user = PortalController.Entity.GetEntityByICU<IUser>(ic, u);
			}
			else if (regData.ContainsKey("User.IC"))
			{
				long ic = long.Parse(regData["User.IC"]);
				int u = int.Parse(regData["User.U"]);
				user = PortalController.Entity.GetEntityByICU<IUser>(ic, u);
			}
			else
			{
				// When neither IC key is present, regData must contain User.Login, because the
				// indexer throws for a missing key; an empty login simply leaves user null.
				string uname = regData["User.Login"];
				if (!string.IsNullOrEmpty(uname))
				{
					user = EntityHelper.GetEntity<IUser>(nameof(IUser.Login), uname);
				}
			}

			if (user == null)
			{
				// A user that cannot be found is replaced by a new one that carries a temporary
				// IC/U from createNewUser.
				user = createNewUser();
			}

			// The rest of the method dereferences qiUser directly, so the user must implement
			// IQIUser.
			var qiUser = user as IQIUser;

			IQIOrganization qiOrg = null, qiShippingAddress = null;
			IQIPerson qiPerson = null;
			try
			{
				// The form keys are applied here first so that OrganizationIC and PersonIC taken
				// from the form are visible before the linked entities are resolved.
				updateEntity(regData, "User", user);
				updateEntity(regData, "Login", user);

				// A nonzero organization link is required. A positive IC loads the existing
				// organization. A negative IC, or a failed lookup, creates a new organization that
				// carries the same IC/U and is registered as a temporary entity, so lookups by
				// that pair can resolve it during this call.
				if (!qiUser.IsPropertyEmpty(nameof(IQIUser.OrganizationIC)) && qiUser.OrganizationIC != 0)
				{
					if (qiUser.OrganizationIC > 0)
					{
						organization = PortalController.Entity.GetEntityByICU<IOrganization>(qiUser.OrganizationIC, qiUser.OrganizationU);
					}

					if (organization == null)
					{
						organization = EntityHelper.CreateNewEntity<IOrganization>();
						qiOrg = organization as IQIOrganization;
						qiOrg.IC = qiUser.OrganizationIC;
						qiOrg.U = qiUser.OrganizationU;
						PortalController.Entity.SetTemporaryEntity(qiUser.OrganizationIC, qiUser.OrganizationU, organization);
					}
				}

				// Person resolution follows the same rule as the organization: a positive IC is
				// loaded, otherwise a new person carrying the link's IC/U is created and
				// registered as temporary.
				if (!qiUser.IsPropertyEmpty(nameof(IQIUser.PersonIC)) && qiUser.PersonIC != 0)
				{
					if (qiUser.PersonIC > 0)
					{
						person = PortalController.Entity.GetEntityByICU<IPerson>(qiUser.PersonIC, qiUser.PersonU);
					}

					if (person == null)
					{
						person = EntityHelper.CreateNewEntity<IPerson>();
						qiPerson = person as IQIPerson;
						qiPerson.IC = qiUser.PersonIC;
						qiPerson.U = qiUser.PersonU;
						PortalController.Entity.SetTemporaryEntity(qiUser.PersonIC, qiUser.PersonU, person);
					}
				}

				// update from xml data
				if (!string.IsNullOrEmpty(qiUser.XMLRegistrationData))
				{
					// The current entities are passed by reference, so the XML overload reuses
					// them. That overload throws if the IC/U recorded in the XML link does not
					// match the entity already passed in.
					UpdateRegistrationFromXml(qiUser.XMLRegistrationData, ref user, ref organization, ref shippingAddress, ref person);
				}

				// Form keys are applied a second time after the XML replay, so form values
				// override any values restored from the stored XML.
				updateEntity(regData, "User", user);
				updateEntity(regData, "Login", user);

				if (organization != null)
				{
					// The organization receives the same "User."-prefixed keys as the user, so any
					// property name the two share is copied to both.
					updateEntity(regData, "User", organization);
					qiOrg = organization as IQIOrganization;
				}

				if (person != null)
				{
					if (organization != null)
					{
						// When an organization exists, the address keys are removed from a copy
						// before the person is updated, so the address lands only on the
						// organization and regData itself stays unchanged.
						var personUpdateMap = new Dictionary<string, string>(regData);
						personUpdateMap.Remove("User.Street");
						personUpdateMap.Remove("User.City");
						personUpdateMap.Remove("User.ZIPCode");
						personUpdateMap.Remove("User.District");
						personUpdateMap.Remove("User.Country");
						updateEntity(personUpdateMap, "User", person);
					}
					else
					{
						updateEntity(regData, "User", person);
					}

					qiPerson = person as IQIPerson;
				}

				// update for shipping data
				var shippingAddrData = new Dictionary<string, string>();
				// This StartsWith uses the default culture-sensitive, case-sensitive comparison,
				// unlike the case-insensitive match in updateEntity.
				foreach (var regDataEntry in regData)
				{
					if (regDataEntry.Key.StartsWith("User.Recipient"))
					{
						((ICollection<KeyValuePair<string, string>>)shippingAddrData).Add(regDataEntry);
					}
				}

				if (shippingAddrData.Count > 0)
				{
					// The recipient fields go into a separate shipping-address organization when
					// an organization exists and either the setting is off or there is no person.
					// Otherwise, if a person exists, they are written onto the person.
					if (qiOrg != null && (!UsePersonRecipientData || qiPerson == null))
					{
						// Only an IC strictly between 0 and long.MaxValue is looked up as an
						// existing address, because the XML parser uses long.MaxValue for new
						// entities.
						if (qiOrg.ShippingAddressIC > 0 && qiOrg.ShippingAddressIC < long.MaxValue)
						{
							shippingAddress = PortalController.Entity.GetEntityByICU<IOrganization>(qiOrg.ShippingAddressIC, qiOrg.ShippingAddressU);
						}

						if (shippingAddress == null)
						{
							shippingAddress = EntityHelper.CreateNewEntity<IOrganization>();
							qiShippingAddress = shippingAddress as IQIOrganization;
							// An organization with no shipping link gets the pair -2/-1. The new
							// address takes that pair as its own IC/U and is registered as
							// temporary under it.
							if (qiOrg.ShippingAddressIC == 0)
							{
								qiOrg.ShippingAddressIC = -2;
								qiOrg.ShippingAddressU = -1;
							}

							qiShippingAddress.IC = qiOrg.ShippingAddressIC;
							qiShippingAddress.U = qiOrg.ShippingAddressU;
							PortalController.Entity.SetTemporaryEntity(qiShippingAddress.IC, qiShippingAddress.U, shippingAddress);
						}

						// Recipient keys are renamed to the organization's own names. For example,
						// "User.RecipientName" becomes "User.OrganizationName" and
						// "User.RecipientStreet" becomes "User.Street".
						var newmap = new Dictionary<string, string>();
						foreach (var map in shippingAddrData)
						{
							if (map.Key.Equals("User.RecipientName"))
							{
								newmap.Add("User.OrganizationName", map.Value);
							}
							else
							{
								newmap.Add(map.Key.Replace("User.Recipient", "User."), map.Value);
							}
						}

						updateEntity(newmap, "User", shippingAddress);
					}
					else if (qiPerson != null)
					{
						// The person receives the recipient keys unchanged, so only its
						// Recipient-named properties are set.
						updateEntity(shippingAddrData, "User", qiPerson);
					}
				}

				// A link whose U is 1 or less is cleared by setting both of its fields to null
				// before the XML is built.
				if (qiUser.OrganizationU <= 1)
				{
					qiUser[nameof(IQIUser.OrganizationIC)] = null;
					qiUser[nameof(IQIUser.OrganizationU)] = null;
				}

				if (qiUser.PersonU <= 1)
				{
					qiUser[nameof(IQIUser.PersonIC)] = null;
					qiUser[nameof(IQIUser.PersonU)] = null;
				}

				// when organization is new
				if (qiOrg != null && qiOrg.ShippingAddressU <= 1)
				{
					qiOrg[nameof(IQIOrganization.ShippingAddressIC)] = null;
					qiOrg[nameof(IQIOrganization.ShippingAddressU)] = null;
				}

				// The current state of all four entities is serialized into the user's
				// XMLRegistrationData.
				user[nameof(IQIUser.XMLRegistrationData)] = GetRegistrationXml(user, organization, shippingAddress, person);

				// get data from XMLRegistrationData
				if (qiUser != null)
				{
					// The outputs are replaced by the entities exposed through
					// qiUser.RegistrationData, not by the instances edited above.
					organization = qiUser.RegistrationData.Organization;
					shippingAddress = qiUser.RegistrationData.ShippingAddress;
					person = qiUser.RegistrationData.Person;
				}
			}
			finally
			{
				// qiOrg and qiPerson are reassigned whenever the entity exists, so removal is
				// attempted for their IC/U even when the entity was loaded rather than created. A
				// removal runs even if an earlier step threw.
				if (qiOrg != null)
				{
					PortalController.Entity.RemoveTemporaryEntity(qiOrg.IC, qiOrg.U);
				}

				if (qiPerson != null)
				{
					PortalController.Entity.RemoveTemporaryEntity(qiPerson.IC, qiPerson.U);
				}

				if (qiShippingAddress != null)
				{
					PortalController.Entity.RemoveTemporaryEntity(qiShippingAddress.IC, qiShippingAddress.U);
				}
			}
		}

		/// <summary>
		/// Creates an unsaved user with a temporary IC/U and a fixed early LastUpdate. It then
		/// gives the user the access rights and external login relations of the template user whose
		/// LoginType is 2.
		/// </summary>
		private IUser createNewUser()
		{
			IUser user = EntityHelper.CreateNewEntity<IUser>();
			var qiUser = user as IQIUser;
			PortalController.Entity.CreateTempICU(out long ic, out int u);
			qiUser.IC = ic;
			qiUser.U = u;
			qiUser.LastUpdate = new DateTime(1800, 1, 1);

			// copy default access rights and extern login relations
			var regLoginType = EntityHelper.GetEntity<IUser>("LoginType", 2) as IQIUser;
			if (regLoginType != null)
			{
				// The same IC/U condition selects both the template's access rights and its
				// external login relations.
				var condition = PortalUtils.AddICUCondition(nameof(IQIAccessRights.LoginIC), nameof(IQIAccessRights.LoginU), regLoginType.IC, regLoginType.U);
				var regDefaultAccRights = EntityHelper.GetEntities<IQIAccessRights>(condition);
				if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(regDefaultAccRights))
				{
					foreach (var accRight in regDefaultAccRights)
					{
						// Each copied right gets a new id and has every property marked modified,
						// so saving writes it as a new record pointing at the new user. The
						// template's own rights are left in place.
						accRight.CreateNewId();
						accRight.LoginIC = qiUser.IC;
						accRight.LoginU = qiUser.U;
						accRight.MarkAllPropertiesAsModified();
					}

					// These records are saved immediately, even though the user itself is saved
					// elsewhere.
					EntityHelper.SaveEntities(regDefaultAccRights);
				}

				var regLogins = EntityHelper.GetEntities<IQIExternalLoginRelations>(condition);
				if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(regLogins))
				{
					for (int i = 0; i < regLogins.Length; i++)
					{
						// Unlike the access rights, the login relations keep their ids; each
						// fetched record has its LoginIC/LoginU changed to the new user before it
						// is saved.
						var login = regLogins[i];
						login.LoginIC = qiUser.IC;
						login.LoginU = qiUser.U;
						login.MarkAllPropertiesAsModified();
					}

					EntityHelper.SaveEntities(regLogins);
				}
			}

			return user;
		}


		/// <summary>
		/// Gets the registration XML.
		/// </summary>
		/// <param name="user">The user.</param>
		/// <param name="organization">The organization.</param>
		/// <param name="shippingAddress">The shipping addrress.</param>
		/// <param name="person">The person.</param>
		/// <returns></returns>
		public string GetRegistrationXml(IUser user, IOrganization organization, IOrganization shippingAddress, IPerson person)
		{
			// Serialization is done entirely by createRegXml.
			return createRegXml(user, organization, shippingAddress, person);
		}

		/// <summary>
		/// Updates registration from xml document.
		/// </summary>
		/// <param name="doc">XML document.</param>
		public void UpdateRegistrationFromXml(XmlDocument doc)
		{
			// Starting with null references makes the parsing overload find or create every entity
			// from the document alone.
			IUser user = null;
			IOrganization organization = null;
			IOrganization shippingaddr = null;
			IPerson person = null;

			UpdateRegistrationFromXml(doc, ref user, ref organization, ref shippingaddr, ref person);

			// save entities updated
			if (user != null && user.IsModified)
			{
				// Each of the user, organization and person is saved only when it is non-null and
				// IsModified.
				EntityHelper.SaveEntity(user);
			}

			if (organization != null && organization.IsModified)
			{
				EntityHelper.SaveEntity(organization);
			}

			if (person != null && person.IsModified)
			{
				EntityHelper.SaveEntity(person);
			}
		}

		/// <summary>
		/// Updates registration from xml document.
		/// </summary>
		/// <param name="xmlData">XML data.</param>
		public void UpdateRegistrationFromXml(string xmlData, ref IUser user, ref IOrganization organization, ref IOrganization shippingAddress, ref IPerson person)
		{
			var xmlDocument = new XmlDocument();
			// Malformed XML makes LoadXml throw an XmlException before any entity is touched.
			xmlDocument.LoadXml(xmlData);

			UpdateRegistrationFromXml(xmlDocument, ref user, ref organization, ref shippingAddress, ref person);
		}

		/// <summary>
		/// Updates registration from xml document.
		/// </summary>
		/// <param name="doc">XML document.</param>
		public void UpdateRegistrationFromXml(XmlDocument doc, ref IUser user, ref IOrganization organization, ref IOrganization shippingAddress, ref IPerson person)
		{
			// Reads the Login element into the user, and then reads the optional Organization
			// (OrgType 1 or no type), Organization (OrgType 2) and Person elements. For each, an
			// entity the caller passed in must match the user's or organization's IC/U link,
			// otherwise an Exception is thrown. Without such an entity, the linked one is loaded,
			// or a new one is created and registered as temporary.
			IQIOrganization qiOrg = null;
			IQIOrganization qiShipping = null;
			IQIPerson qiPerson = null;
			IQIUser qiUser = null;
			try
			{
				//parse login data
				var loginElem = doc.DocumentElement["Login"];

				// The Login element is required. Missing or unparsable IC and U attributes leave
				// them at 0.
				string internalID = loginElem.GetAttribute("InternalID");
				long.TryParse(loginElem.GetAttribute("IC"), out long ic);
				int.TryParse(loginElem.GetAttribute("U"), out int u);

				// A lookup happens only when the caller passed no user: by IC/U when U is
				// positive, otherwise by a non-empty InternalID.
				if (user == null)
				{
					if (u > 0)
					{
						var cond = PortalUtils.AddICUCondition(null, ic, u);
						user = EntityHelper.GetEntity<IUser>(cond);
					}
					else if (!string.IsNullOrEmpty(internalID))
					{
						user = EntityHelper.GetEntity<IUser>(nameof(IUser.InternalID), internalID);
					}
				}

				if (user == null)
				{
					user = EntityHelper.CreateNewEntity<IUser>();
					user["LastUpdate"] = new DateTime(1800, 1, 1);
				}

				qiUser = user as IQIUser;

				var userMapper = EntityHelper.GetEntityPropertyMapper<IUser>();
				// Sets a user property only if the mapper, or the entity when there is no mapper,
				// reports that the property exists.
				Action<IUser, string, string> setter = (usr, propName, value) =>
				{
					if (userMapper == null)
					{
						if (usr.HasProperty(propName))
						{
							usr[propName] = value;
						}
					}
					else
					{
						if (userMapper.HasProperty(propName))
						{
							userMapper.SetProperty(usr, propName, value);
						}
					}
				};

				// read attributes
				for (int i = 0; i < loginElem.Attributes.Count; i++)
				{
					// Every Login attribute except InternalID is written to the user property of
					// the same name.
					string key = loginElem.Attributes[i].LocalName;
					string value = loginElem.Attributes[i].Value;
					if (key.Equals("InternalID"))
						continue;

					if (key.Equals("Password"))
					{
						try
						{
							// AES decryption is tried first. A FormatException falls back to
							// RC6_QI decoding, while other exceptions propagate. The decoded text
							// is stored as ClearPassword rather than Password.
							var aes = new AesQI();
							value = aes.Decrypt(value);

						}
						catch (FormatException)
						{
							var rc6 = new RC6_QI(false);
							value = rc6.DecodeQIText(value);
						}
						key = "ClearPassword";                                       
					}

					setter(user, key, value);
				}

				// Each child element sets the property named like the element to its inner text,
				// and this includes CustomData.
				foreach (XmlNode childNode in loginElem.ChildNodes)
				{
					var childElem = childNode as XmlElement;
					if (childElem == null)
						continue;

					setter(user, childElem.Name, childElem.InnerText);
				}

				//CustomData
				var cDataElem = loginElem["CustomData"];
				// CustomData is written again here. Without a mapper it goes through the indexer
				// without the HasProperty check that the setter uses.
				if (cDataElem != null)
				{
					if (userMapper == null)
					{
						user["CustomData"] = cDataElem.InnerText;
					}
					else
					{
						if (userMapper.HasProperty("CustomData"))
						{
							userMapper.SetProperty(user, "CustomData", cDataElem.InnerText);
						}
					}
				}

				// read organization data
				loginElem = XPathCache.SelectSingleNode(doc.DocumentElement, "./Organization[@OrgType='1']") as XmlElement;
				// An organization with OrgType 1 is preferred, and one with no OrgType attribute
				// is the fallback.
				if (loginElem == null)
				{
					loginElem = XPathCache.SelectSingleNode(doc.DocumentElement, "./Organization[not(@OrgType)]") as XmlElement;
				}

				if (loginElem != null)
				{
					qiOrg = organization as IQIOrganization;
					if (organization == null)
					{
						if (qiUser.OrganizationIC != 0)
						{
							organization = PortalController.Entity.GetEntityByICU<IOrganization>(qiUser.OrganizationIC, qiUser.OrganizationU);
							qiOrg = organization as IQIOrganization;
						}
					}
					else
					{
						// A caller-supplied organization must carry exactly the IC/U stored in the
						// user's link.
						if (qiUser.OrganizationIC != qiOrg.IC || qiUser.OrganizationU != qiOrg.U)
						{
							throw new Exception("Correlated IC,U of organization and user does not match.");
						}
					}

					if (organization == null)
					{
						organization = EntityHelper.CreateNewEntity<IOrganization>();
						qiOrg = organization as IQIOrganization;
						// IC "0", a missing IC or an unparsable IC becomes long.MaxValue. Any
						// positive IC becomes the new organization's key and the user's link,
						// while a negative IC such as -1 leaves both untouched. For example,
						// IC="0" yields the link long.MaxValue, which falls outside the range
						// below, so the organization is registered under the hashed login key.
						long.TryParse(loginElem.GetAttribute("IC"), out ic);
						int.TryParse(loginElem.GetAttribute("U"), out u);

						// 0 = new org.
						if (ic == 0)
						{
							ic = long.MaxValue;
						}

						// -1 = existing org. not upd.
						if (ic > 0)
						{
							qiOrg.IC = ic;
							qiOrg.U = u;
							qiUser.OrganizationIC = qiOrg.IC;
							qiUser.OrganizationU = qiOrg.U;
						}

						if (qiUser.OrganizationIC > 0 && qiUser.OrganizationIC < long.MaxValue)
						{
							PortalController.Entity.SetTemporaryEntity(qiUser.OrganizationIC, qiUser.OrganizationU, organization);
						}
						else
						{
							// The key combines a fixed marker with the login's string hash, and
							// the finally block rebuilds the same key to remove it.
							PortalController.Entity.SetTemporaryEntity("$Organization$" + qiUser.Login.GetHashCode().ToString(), organization);
						}
					}

					if (organization != null)
					{
						// Every property except InternalID, IC, U and LastUpdate is written, and a
						// missing attribute writes null, so properties absent from the XML are
						// cleared.
						var orgMapper = EntityHelper.GetEntityPropertyMapper<IOrganization>();
						var validAttribs = new List<string>();
						if (orgMapper == null)
						{
							validAttribs.AddRange(organization.PropertyNames);
						}
						else
						{
							validAttribs.AddRange(orgMapper.GetPropertiesList());
						}
						validAttribs.Remove("InternalID");
						validAttribs.Remove("IC");
						validAttribs.Remove("U");
						validAttribs.Remove("LastUpdate");

						for (int i = 0; i < validAttribs.Count; i++)
						{
							string validAttrib = validAttribs[i];
							string attribVal = null;
							if (loginElem.HasAttribute(validAttrib))
							{
								attribVal = loginElem.GetAttribute(validAttrib);
							}

							if (orgMapper == null)
							{
								organization[validAttrib] = attribVal;
							}
							else
							{
								orgMapper.SetProperty(organization, validAttrib, attribVal);
							}
						}

						// The user's link is set from the organization's IC/U after copying.
						qiUser.OrganizationIC = qiOrg.IC;
						qiUser.OrganizationU = qiOrg.U;
					}
				}
				else
				{
					// A document without an organization clears the user's organization link.
					qiUser[nameof(IQIUser.OrganizationIC)] = null;
					qiUser[nameof(IQIUser.OrganizationU)] = null;
				}

				loginElem = XPathCache.SelectSingleNode(doc.DocumentElement, "./Organization[@OrgType='2']") as XmlElement;
				if (loginElem != null)
				{
					// This branch reads qiOrg, so a shipping-address element needs an organization
					// to have been resolved above.
					qiShipping = shippingAddress as IQIOrganization;
					if (shippingAddress == null)
					{
						if (qiOrg.ShippingAddressIC != 0)
						{
							shippingAddress = PortalController.Entity.GetEntityByICU<IOrganization>(qiOrg.ShippingAddressIC, qiOrg.ShippingAddressU);
							qiShipping = shippingAddress as IQIOrganization;
						}
					}
					else
					{
						// A caller-supplied shipping address must carry exactly the IC/U stored in
						// the organization's link.
						if (qiOrg.ShippingAddressIC != qiShipping.IC || qiOrg.ShippingAddressU != qiShipping.U)
						{
							throw new Exception("Correlated IC,U of shipping address does not match.");
						}
					}

					if (shippingAddress == null)
					{
						shippingAddress = EntityHelper.CreateNewEntity<IOrganization>();
						qiShipping = shippingAddress as IQIOrganization;
						// The same IC parsing rule as for the organization applies. The
						// organization's shipping link is not changed, and it only chooses between
						// registering by IC/U and registering by the hashed key.
						long.TryParse(loginElem.GetAttribute("IC"), out ic);
						int.TryParse(loginElem.GetAttribute("U"), out u);

						// 0 = new address
						if (ic == 0)
						{
							ic = long.MaxValue;
						}

						// -1 = existing address. not upd.
						if (ic > 0)
						{
							qiShipping.IC = ic;
							qiShipping.U = u;
						}

						if (qiOrg.ShippingAddressIC > 0 && qiOrg.ShippingAddressIC < long.MaxValue)
						{
							PortalController.Entity.SetTemporaryEntity(qiOrg.ShippingAddressIC, qiOrg.ShippingAddressU, shippingAddress);
						}
						else
						{
							PortalController.Entity.SetTemporaryEntity("$ShippingAddress$" + qiUser.Login.GetHashCode().ToString(), shippingAddress);
						}
					}

					if (shippingAddress != null)
					{
						// Removing IC and U modifies the caller's XmlDocument.
						loginElem.RemoveAttribute("IC");
						loginElem.RemoveAttribute("U");
						var orgMapper = EntityHelper.GetEntityPropertyMapper<IOrganization>();
						var validAttribs = new List<string>();
						if (orgMapper == null)
						{
							validAttribs.AddRange(shippingAddress.PropertyNames);
						}
						else
						{
							validAttribs.AddRange(orgMapper.GetPropertiesList());
						}

						validAttribs.Remove("InternalID");
						validAttribs.Remove("IC");
						validAttribs.Remove("U");
						validAttribs.Remove("LastUpdate"); // nechceme prepisat

						// Unlike the organization branch, each write here first checks that the
						// property exists.
						for (int i = 0; i < validAttribs.Count; i++)
						{
							string validAttrib = validAttribs[i];
							string attribVal = null;
							if (loginElem.HasAttribute(validAttrib))
							{
								attribVal = loginElem.GetAttribute(validAttrib);
							}

							if (orgMapper == null)
							{
								if (shippingAddress.HasProperty(validAttrib))
								{
									shippingAddress[validAttrib] = attribVal;
								}
							}
							else
							{
								if (orgMapper.HasProperty(validAttrib))
								{
									orgMapper.SetProperty(shippingAddress, validAttrib, attribVal);
								}
							}
						}
					}
				}
				else
				{
					if (qiOrg != null)
					{
						// Without a shipping-address element, the organization's shipping link is
						// cleared.
						qiOrg[nameof(IQIOrganization.ShippingAddressIC)] = null;
						qiOrg[nameof(IQIOrganization.ShippingAddressU)] = null;
					}
				}

				// Only the first child element named Person is read.
				loginElem = doc.DocumentElement["Person"];
				if (loginElem != null)
				{
					qiPerson = person as IQIPerson;
					if (person == null)
					{
						if (qiUser.PersonIC != 0)
						{
							person = PortalController.Entity.GetEntityByICU<IPerson>(qiUser.PersonIC, qiUser.PersonU);
							qiPerson = person as IQIPerson;
						}
					}
					else
					{
						if (qiUser.PersonIC != qiPerson.IC || qiUser.PersonU != qiPerson.U)
						{
							throw new Exception("Correlated IC,U of person and user does not match.");
						}
					}

					if (person == null)
					{
						person = EntityHelper.CreateNewEntity<IPerson>();
						qiPerson = person as IQIPerson;
						// IC "0" or a missing IC becomes long.MaxValue, and a positive IC becomes
						// both the person's key and the user's person link.
						long.TryParse(loginElem.GetAttribute("IC"), out ic);
						int.TryParse(loginElem.GetAttribute("U"), out u);

						// 0 = new person
						if (ic == 0)
						{
							ic = long.MaxValue;
						}

						// -1 = existing adressm. not upd.
						if (ic > 0)
						{
							qiPerson.IC = ic;
							qiPerson.U = u;
							qiUser.PersonIC = qiPerson.IC;
							qiUser.PersonU = qiPerson.U;
						}

						if (qiUser.PersonIC > 0 && qiUser.PersonIC < long.MaxValue)
						{
							PortalController.Entity.SetTemporaryEntity(qiUser.PersonIC, qiUser.PersonU, person);
						}
						else
						{
							PortalController.Entity.SetTemporaryEntity("$Person$" + qiUser.Login.GetHashCode().ToString(), person);
						}
					}

					if (person != null)
					{
						// As with the shipping address, this removal modifies the caller's
						// document.
						loginElem.RemoveAttribute("IC");
						loginElem.RemoveAttribute("U");
						var personMapper = EntityHelper.GetEntityPropertyMapper<IPerson>();
						var validAttribs = new List<string>();
						if (personMapper == null)
						{
							validAttribs.AddRange(person.PropertyNames);
						}
						else
						{
							validAttribs.AddRange(personMapper.GetPropertiesList());
						}

						validAttribs.Remove("InternalID");
						validAttribs.Remove("IC");
						validAttribs.Remove("U");
						validAttribs.Remove("LastUpdate"); // nechceme prepisat

						for (int i = 0; i < validAttribs.Count; i++)
						{
							string validAttrib = validAttribs[i];
							string attribVal = null;
							if (loginElem.HasAttribute(validAttrib))
							{
								attribVal = loginElem.GetAttribute(validAttrib);
							}

							if (personMapper == null)
							{
								if (person.HasProperty(validAttrib))
								{
									person[validAttrib] = attribVal;
								}
							}
							else
							{
								if (personMapper.HasProperty(validAttrib))
								{
									personMapper.SetProperty(person, validAttrib, attribVal);
								}
							}
						}

						// The user's person link is set from the person's IC/U after copying.
						qiUser.PersonIC = qiPerson.IC;
						qiUser.PersonU = qiPerson.U;
					}
				}
				else
				{
					// A document without a Person element clears the user's person link.
					qiUser[nameof(IQIUser.PersonIC)] = null;
					qiUser[nameof(IQIUser.PersonU)] = null;
				}
			}
			finally
			{
				if (qiUser != null)
				{
					// The hashed keys are removed whether or not they were registered, while IC/U
					// registrations are removed for the organization and the person.
					PortalController.Entity.RemoveTemporaryEntity("$Organization$" + qiUser.Login.GetHashCode());
					PortalController.Entity.RemoveTemporaryEntity("$ShippingAddress$" + qiUser.Login.GetHashCode());
					PortalController.Entity.RemoveTemporaryEntity("$Person$" + qiUser.Login.GetHashCode());
				}

				if (qiOrg != null)
				{
					PortalController.Entity.RemoveTemporaryEntity(qiOrg.IC, qiOrg.U);
				}

				if (qiPerson != null)
				{
					PortalController.Entity.RemoveTemporaryEntity(qiPerson.IC, qiPerson.U);
				}
			}
		}

		private string createRegXml(IUser user, IOrganization organization, IOrganization shippingAddress, IPerson person)
		{
			var doc = new XmlDocument();
			// The root element carries the portal's ExtAppID.
			doc.LoadXml(string.Format("<Registration ExtAppID=\"{0}\"  />", PortalController.Settings.ExtAppID));

			// Login
			var elem = doc.DocumentElement.AppendChild(doc.CreateElement("Login")) as XmlElement;
			// Login attributes come from this fixed list. An organization or person link is
			// dropped when its U is below 1, and so are the user's own IC/U.
			var loginAttribs = new List<string>(new[] { "InternalID", "IC", "U", "Login", "Password", "UserName", "Email",
					"Phone", "MobilePhone", "ControlQuestion", "OrganizationIC", "OrganizationU",
					"PersonIC", "PersonU", "Active", "RegistrationDate"});


			var qiUser = user as IQIUser;
			if (qiUser.OrganizationU < 1)
			{
				loginAttribs.Remove("OrganizationIC");
				loginAttribs.Remove("OrganizationU");
			}

			if (qiUser.PersonU < 1)
			{
				loginAttribs.Remove("PersonIC");
				loginAttribs.Remove("PersonU");
			}

			if (qiUser.U < 1)
			{
				loginAttribs.Remove("IC");
				loginAttribs.Remove("U");
			}

			addElem(elem, loginAttribs, user);

			// CustomData is written as a CDATA child element rather than as an attribute.
			var cData = user["CustomData"] as string;
			if (!string.IsNullOrEmpty(cData))
			{
				var cDataElem = elem.AppendChild(doc.CreateElement("CustomData")) as XmlElement;
				cDataElem.AppendChild(doc.CreateCDataSection(user["CustomData"] as string));
			}

			// A non-empty ClearPassword replaces the Password attribute with its AES encryption.
			// Otherwise any Password attribute written by addElem is removed.
			string pass = user["ClearPassword"] as string;
			if (!string.IsNullOrEmpty(pass))
			{
				var encr = new AesQI();
				elem.SetAttribute("Password", encr.Encrypt(pass));
			}
			else
			{
				elem.RemoveAttribute("Password");
			}

			// define elements to dump
			if (organization != null)
			{
				// The main organization is tagged with OrgType 1, which the parser uses to select
				// it first.
				elem = doc.DocumentElement.AppendChild(doc.CreateElement("Organization")) as XmlElement;
				elem.SetAttribute("OrgType", "1");
				loginAttribs.Clear();
				loginAttribs.AddRange(organization.PropertyNames);
				var orgInfo = organization as IQIOrganization;
				// IC and U are omitted for an organization whose U is below 1, and a shipping link
				// is omitted when its U is below 1.
				if (orgInfo != null && orgInfo.U < 1)
				{
					loginAttribs.Remove("IC");
					loginAttribs.Remove("U");
				}

				loginAttribs.Remove("InternalID");
				loginAttribs.Remove("DealerCategoryName");
				loginAttribs.Remove("Currency");
				loginAttribs.Remove("IndDiscountPctBasic");
				loginAttribs.Remove("LastUpdate");
				if (orgInfo != null && orgInfo.ShippingAddressU < 1)
				{
					loginAttribs.Remove("ShippingAddressIC");
					loginAttribs.Remove("ShippingAddressU");
				}

				addElem(elem, loginAttribs, organization);
			}

			if (shippingAddress != null)
			{
				// The shipping address is tagged with OrgType 2 and excludes the same properties
				// as the organization, apart from the shipping link.
				elem = doc.DocumentElement.AppendChild(doc.CreateElement("Organization")) as XmlElement;
				elem.SetAttribute("OrgType", "2");
				loginAttribs.Clear();
				loginAttribs.AddRange(((IEntity)shippingAddress).PropertyNames);
				if (shippingAddress is IQIOrganization qiOrg1 && qiOrg1.U < 1)
				{
					loginAttribs.Remove("IC");
					loginAttribs.Remove("U");
				}

				loginAttribs.Remove("InternalID");
				loginAttribs.Remove("DealerCategoryName");
				loginAttribs.Remove("Currency");
				loginAttribs.Remove("IndDiscountPctBasic");
				loginAttribs.Remove("LastUpdate");
				addElem(elem, loginAttribs, shippingAddress);
			}

			if (person != null)
			{
				elem = doc.DocumentElement.AppendChild(doc.CreateElement("Person")) as XmlElement;
				loginAttribs.Clear();
				loginAttribs.AddRange(((IEntity)person).PropertyNames);
				if (person is IQIPerson qiPerson1 && qiPerson1.U < 1)
				{
					loginAttribs.Remove("IC");
					loginAttribs.Remove("U");
				}

				// if shipping address exists, it has priority
				if (shippingAddress != null)
				{
					loginAttribs.Remove("RecipientName");
					loginAttribs.Remove("RecipientStreet");
					loginAttribs.Remove("RecipientCity");
					loginAttribs.Remove("RecipientZIPCode");
					loginAttribs.Remove("RecipientCountry");
				}

				loginAttribs.Remove("InternalID");
				loginAttribs.Remove("LastUpdate");
				addElem(elem, loginAttribs, person);
			}

			// The whole document is returned as a single string.
			return doc.OuterXml;
		}

		/// <summary>
		/// Writes entity properties onto elem. It iterates the mapper's property list when a mapper
		/// exists and otherwise iterates attrs. A property prefixed "ext_" is always included, with
		/// the prefix stripped; for example, "ext_Note" on a user is written as Note, and its UI
		/// text is looked up as "User.Note". Every other property must appear in attrs.
		/// </summary>
		private void addElem(XmlElement elem, IList<string> attrs, IEntity entity)
		{
			string ext = null;
			// Type checks run in order, so an entity implementing several of these interfaces
			// takes the first prefix that matches.
			if (entity is IUser)
			{
				ext = "User.";
			}
			else if (entity is IOrganization)
			{
				ext = "Organization.";
			}
			else if (entity is IPerson)
			{
				ext = "Person.";
			}

			IEntityPropertyMapper entityMapper = EntityHelper.GetEntityPropertyMapper(entity);
			var entityTypeProperites = entityMapper?.GetPropertiesList() ?? attrs;

			for (int i = 0; i < entityTypeProperites.Count; i++)
			{
				string curProp = entityTypeProperites[i];
				string propName = curProp;
				bool extension = false;
				if (curProp.StartsWith("ext_"))
				{
					propName = curProp.Substring(4);
					extension = true;
				}
				else if (!attrs.Contains(curProp))
				{
					continue;
				}

				// UI text definitions are looked up only for extension properties, so every other
				// property becomes an attribute.
				var UITextDef = extension ? PortalController.Globalization.GetUIText(ext + propName) as IQIUIText : null;

				Action<string, string> addProp = (name, value) =>
				{
					// Text, multilingual text, binary and multilingual binary extension values
					// become child elements, and all other values become attributes.
					if (UITextDef != null &&
						(UITextDef.DataType == QIDataType.Text || UITextDef.DataType == QIDataType.MultilangText || UITextDef.DataType == QIDataType.Binary || UITextDef.DataType == QIDataType.MultilangBinary))
					{
						var subelem = elem.OwnerDocument.CreateElement(name);
						subelem.InnerText = EntityHelper.GetStringValue(value);
						elem.AppendChild(subelem);
					}
					else
					{
						elem.SetAttribute(name, value);
					}
				};

				if (entityMapper == null)
				{
					// Empty properties are skipped entirely, so they produce neither an attribute
					// nor an element.
					if (!entity.IsPropertyEmpty(curProp))
					{
						object val = EntityHelper.GetEntityProperty(entity, curProp);
						addProp(propName, val.ToString());
					}
				}
				else
				{
					if (!entityMapper.IsPropertyEmpty(entity, curProp))
					{
						object val = entityMapper.GetProperty(entity, curProp);
						string strval;
						// With a mapper, DateTime values are written with millisecond precision in
						// a fixed culture-neutral pattern and booleans become "1" or "0". Other
						// values, and all values read without a mapper, use ToString.
						if (val is DateTime)
						{
							strval = ((DateTime)val).ToString("yyyy-MM-dd HH:mm:ss.fff");
						}
						else if (val is bool)
						{
							strval = ((bool)val) ? "1" : "0";
						}
						else
						{
							strval = val.ToString();
						}

						addProp(propName, strval);
					}
				}
			}
		}

		#endregion
	}
}
