/*
 * Represents one help desk ticket as a portal entity. Its fields live in the base entity store,
 * while edits made after loading are kept apart in a name-to-value table and published through
 * XMLTicketData as an XML change document. The overridden setter routes such edits into that table
 * through setPropertyToXML, resets the processing status and retry counter, and leaves the stored
 * field as it was. The overridden getter answers from the table first, so callers see the edited
 * value. Stored XML is parsed into the table on first use, and buildXMLTicketData turns the table
 * back into XML, naming the stored value as OriginalValue where it differs. Related device,
 * product, topic and other records are fetched lazily by their IC and U pair and cached.
 */
using System;
using System.Collections;
using System.Xml;
using System.Reflection;
using System.IO;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
  /// <summary>
  /// Implements IQIHelpDeskTicket on top of EntityBase; the protected getter, setter and modified
  /// test of the base are overridden below to add the edit table.
  /// </summary>
  public class QIHelpDeskTicket : EntityBase, IQIHelpDeskTicket
  {
		
		/// <summary>
		/// Ticket-specific property names, which initialize appends after the common entity names
		/// to form propertiesList. The getter builds a new array on every access, so changing a
		/// returned array does not affect later reads.
		/// </summary>
		public static string[] EntityProperties { get { return new string[] { "InternalID"
,"LastISUpdate"
,"DeviceIC"
,"DeviceU"
,"DeviceName"
,"SerialNumber"
,"ReferenceNumber"
,"BatchNumber"
,"ProductIC"
,"ProductU"
,"ProductName"
,"ProductVersionIC"
,"ProductVersionU"
,"Version"
,"TopicIC"
,"TopicU"
,"TopicName"
,"ImportanceIC"
,"ImportanceU"
,"ImportanceName"
,"ContractIC"
,"ContractU"
,"ContractNumber"
,"DeviceVersionIC"
,"DeviceVersionU"
,"DeviceVersion"
,"LoginIC"
,"LoginU"
,"UserName"
,"OrganizationIC"
,"OrganizationU"
,"CustomerName"
,"CustomerStreet"
,"CustomerCity"
,"CustomerZIPCode"
,"CustomerCountry"
,"CustomerRegNumber"
,"CustomerVATNumber"
,"RecipientIC"
,"RecipientU"
,"RecipientName"
,"RecipientStreet"
,"RecipientCity"
,"RecipientZIPCode"
,"RecipientCountry"
,"IsPublic"
,"Subject"
,"TicketType"
,"CustomTicketNumber"
,"RequiredSolutionDate"
,"ContactName"
,"ContactEmail"
,"ContactPhone"
,"OtherContactEmailsTo"
,"OtherContactEmailsCC"
,"TicketNumber"
,"RegistrationDate"
,"CreateDate"
,"ConfirmedSolutionDate"
,"ReactionDate"
,"SolutionRating"
,"LastChangeDate"
,"LastChangeUserName"
,"TicketStatus"
,"Keywords"
,"ConfirmationDate"
,"XMLTicketData"
,"ProcessStatus"
,"ErrorMessage"
,"SyncStartDate"
,"SyncEndDate"
,"SyncLastCallDate"
,"SyncRetryCount"
}; } }
		/// <summary>
		/// True while _xmlData holds entries that XMLTicketData should report. It is set when a
		/// value is recorded or parsed, and cleared only when XMLTicketData is set to null or an
		/// empty string. The XMLTicketData getter rebuilds XML only while it is true.
		/// </summary>
		private bool _xmlDataModified = false;

    /// <summary>
    /// Mapper fetched once per instance in the constructor. buildXMLTicketData and
    /// parseXMLTicketData take their list of XML-capable property names from it, and
    /// buildXMLTicketData also reads ext_ values through it.
    /// </summary>
    private IEntityPropertyMapper _mapper = null;

    /// <summary>
    /// Caches for the related records returned by the instance getters below; each is null until
    /// first read. The setter drops the device, device version, product, product version, topic,
    /// importance and contract caches when their IC or U is set. _user and _organization are
    /// replaced only when a property named User or Organization is set.
    /// </summary>
    private IQIHelpDeskDevice _device = null;
    private IQIHelpDeskProduct _product = null;
    private IQIHelpDeskProductVersion _productVersion = null;
    private IQIHelpDeskTopic _topic = null;
    private IQIHelpDeskImportance _importance = null;
    private IQIHelpDeskContract _contract;
    private IQIHelpDeskDeviceVersion _deviceVersion = null;
    private FENDANIA.Portal.IQIUser _user = null;
    private FENDANIA.Portal.IQIOrganization _organization = null;

    /// <summary>
    /// Pending edits, keyed by property name without the ext_ prefix; a null entry means the
    /// property was explicitly cleared. It stays null until first needed, then is filled from the
    /// stored XMLTicketData, so earlier edits are kept when new ones are added.
    /// </summary>
    private Hashtable _xmlData = null;

    /// <summary>
    /// Lower-case names that setPropertyToXML declines to record and buildXMLTicketData never
    /// writes, so setting them always reaches base storage: the update stamp, the XML itself and
    /// the synchronisation fields.
    /// </summary>
    private string[] _ignoreProps = new string[] {
      "lastupdate",
      "xmlticketdata",
      "processstatus",
      "errormessage",
      "syncstartdate",
      "syncenddate",
      "synclastcalldate",
      "syncretrycount"};

    /// <summary>
    /// Třída reprezentující záznam tabulky QIHDTickets
    /// </summary>
    public QIHelpDeskTicket()
    {
      initialize();
      _mapper = FENDANIA.Portal.EntityHelper.GetEntityPropertyMapper(this);
    }
		
    /// <summary>
    /// Clears propertiesList first, so a repeated call does not duplicate names; the common entity
    /// names come before the ticket names.
    /// </summary>
    private void initialize()
    {
      propertiesList.Clear();
      propertiesList.AddRange(FENDANIA.Portal.QIEntityHelper.QICommonEntityProperties);
      propertiesList.AddRange(EntityProperties);
    }
		
    /// <summary>
    /// Vrací UID objektu
    /// </summary>
    public override Guid ObjectUID
    {
      // Fixed type identifier; a new Guid with the same value is built on each read.
      get { return new Guid("{5A165842-E001-491a-B849-BA1FFD08FF6D}"); }
    }
		
		
    /// <summary>
    /// Interní identifikační číslo Objekt
    /// </summary>
    public long IC 
    { 
      // IC and U form the identity compared by the Equals overloads. setPropertyToXML declines
      // both names, so setting either writes to base storage at once instead of being recorded as
      // an edit.
      get { return GetPropertyWithNoCheck<long>("IC"); }
      set { SetPropertyWithNoCheck("IC", value); }
    }
   
    /// <summary>
    /// Verze Objekt
    /// </summary>
    public int U 
    { 
      get { return GetPropertyWithNoCheck<int>("U"); }
      set { SetPropertyWithNoCheck("U", value); }
    }
   
    /// <summary>
    /// Datum poslední změny Objekt
    /// </summary>
    public DateTime LastUpdate 
    { 
      // Listed in _ignoreProps, so setting it always goes straight to base storage.
      get { return GetPropertyWithNoCheck<DateTime>("LastUpdate"); }
      set { SetPropertyWithNoCheck("LastUpdate", value); }
    }
   
    /// <summary>
    /// Datum poslední synchronizace s IS objekt
    /// </summary>
    public DateTime LastISUpdate 
    { 
      get { return GetPropertyWithNoCheck<DateTime>("LastISUpdate"); }
      set { SetPropertyWithNoCheck("LastISUpdate", value); }
    }
   
    /// <summary>
    /// Číslo rozlišení objektu definice zařízení Device
    /// </summary>
    public long DeviceIC 
    { 
      get { return GetPropertyWithNoCheck<long>("DeviceIC"); }
      set { SetPropertyWithNoCheck("DeviceIC", value); }
    }
   
    /// <summary>
    /// Verze rozlišení objektu definice zařízení Device
    /// </summary>
    public int DeviceU 
    { 
      get { return GetPropertyWithNoCheck<int>("DeviceU"); }
      set { SetPropertyWithNoCheck("DeviceU", value); }
    }
   
    /// <summary>
    /// Jméno zařízení
    /// </summary>
    public string DeviceName 
    { 
      get { return GetPropertyWithNoCheck<string>("DeviceName"); }
      set { SetPropertyWithNoCheck("DeviceName", value); }
    }
    
    /// <summary>
    /// Instance definice zařízení Device
    /// </summary>
    public IQIHelpDeskDevice DeviceInstance 
    { 
      // Loaded on first read through the portal entity service by DeviceIC and DeviceU, then
      // cached in _device. When DeviceIC is 0 no lookup is made and the current cache is returned.
      // A lookup that yields null is retried on the next read because the cache is still null.
      // Setting DeviceIC or DeviceU clears the cache, so the next read looks up the new pair.
      get {
        long ic = DeviceIC;
        int u = DeviceU;
        if(_device == null && ic != 0)
          _device = FENDANIA.Portal.PortalController.Entity.GetEntityByICU<IQIHelpDeskDevice>(ic, u);
        return _device;
      }
    }
   
    /// <summary>
    /// Sériové číslo
    /// </summary>
    public string SerialNumber 
    { 
      get { return GetPropertyWithNoCheck<string>("SerialNumber"); }
      set { SetPropertyWithNoCheck("SerialNumber", value); }
    }
   
    /// <summary>
    /// Referenční číslo
    /// </summary>
    public string ReferenceNumber 
    { 
      get { return GetPropertyWithNoCheck<string>("ReferenceNumber"); }
      set { SetPropertyWithNoCheck("ReferenceNumber", value); }
    }
   
    /// <summary>
    /// Číslo dávky
    /// </summary>
    public string BatchNumber 
    { 
      get { return GetPropertyWithNoCheck<string>("BatchNumber"); }
      set { SetPropertyWithNoCheck("BatchNumber", value); }
    }
   
    /// <summary>
    /// Číslo rozlišení objektu produktu Product
    /// </summary>
    public long ProductIC 
    { 
      get { return GetPropertyWithNoCheck<long>("ProductIC"); }
      set { SetPropertyWithNoCheck("ProductIC", value); }
    }
   
    /// <summary>
    /// Verze rozlišení objektu produktu Product
    /// </summary>
    public int ProductU 
    { 
      get { return GetPropertyWithNoCheck<int>("ProductU"); }
      set { SetPropertyWithNoCheck("ProductU", value); }
    }
   
    /// <summary>
    /// Název produktu
    /// </summary>
    public string ProductName 
    { 
      get { return GetPropertyWithNoCheck<string>("ProductName"); }
      set { SetPropertyWithNoCheck("ProductName", value); }
    }
    
    /// <summary>
    /// Instance produktu Product
    /// </summary>
    public IQIHelpDeskProduct ProductInstance 
    { 
      // Same lazy lookup as DeviceInstance, keyed by ProductIC and ProductU and cleared when
      // either is set.
      get {
        long ic = ProductIC;
        int u = ProductU;
        if(_product == null && ic != 0)
          _product = FENDANIA.Portal.PortalController.Entity.GetEntityByICU<IQIHelpDeskProduct>(ic, u);
        return _product;
      }
    }
   
    /// <summary>
    /// Číslo rozlišení objektu verze produktu ProductVersion
    /// </summary>
    public long ProductVersionIC 
    { 
      get { return GetPropertyWithNoCheck<long>("ProductVersionIC"); }
      set { SetPropertyWithNoCheck("ProductVersionIC", value); }
    }
   
    /// <summary>
    /// Verze rozlišení objektu verze produktu ProductVersion
    /// </summary>
    public int ProductVersionU 
    { 
      get { return GetPropertyWithNoCheck<int>("ProductVersionU"); }
      set { SetPropertyWithNoCheck("ProductVersionU", value); }
    }
   
    /// <summary>
    /// Verze produktu
    /// </summary>
    public string Version 
    { 
      get { return GetPropertyWithNoCheck<string>("Version"); }
      set { SetPropertyWithNoCheck("Version", value); }
    }
    
    /// <summary>
    /// Instance verze produktu ProductVersion
    /// </summary>
    public IQIHelpDeskProductVersion ProductVersionInstance 
    { 
      // Same lazy lookup, keyed by ProductVersionIC and ProductVersionU and cleared when either is
      // set.
      get {
        long ic = ProductVersionIC;
        int u = ProductVersionU;
        if(_productVersion == null && ic != 0)
          _productVersion = FENDANIA.Portal.PortalController.Entity.GetEntityByICU<IQIHelpDeskProductVersion>(ic, u);
        return _productVersion;
      }
    }
   
    /// <summary>
    /// Číslo rozlišení objektu tématu problému Topic
    /// </summary>
    public long TopicIC 
    { 
      get { return GetPropertyWithNoCheck<long>("TopicIC"); }
      set { SetPropertyWithNoCheck("TopicIC", value); }
    }
   
    /// <summary>
    /// Verze rozlišení objektu tématu problému Topic
    /// </summary>
    public int TopicU 
    { 
      get { return GetPropertyWithNoCheck<int>("TopicU"); }
      set { SetPropertyWithNoCheck("TopicU", value); }
    }
   
    /// <summary>
    /// Název tématu problému
    /// </summary>
    public string TopicName 
    { 
      get { return GetPropertyWithNoCheck<string>("TopicName"); }
      set { SetPropertyWithNoCheck("TopicName", value); }
    }
    
    /// <summary>
    /// Instance tématu problému Topic
    /// </summary>
    public IQIHelpDeskTopic Topic 
    { 
      // Same lazy lookup, keyed by TopicIC and TopicU and cleared when either is set.
      get {
        long ic = TopicIC;
        int u = TopicU;
        if(_topic == null && ic != 0)
          _topic = FENDANIA.Portal.PortalController.Entity.GetEntityByICU<IQIHelpDeskTopic>(ic, u);
        return _topic;
      }
    }
   
    /// <summary>
    /// Číslo rozlišení objektu priority problému Importance
    /// </summary>
    public long ImportanceIC 
    { 
      get { return GetPropertyWithNoCheck<long>("ImportanceIC"); }
      set { SetPropertyWithNoCheck("ImportanceIC", value); }
    }
   
    /// <summary>
    /// Verze rozlišení objektu priority problému Importance
    /// </summary>
    public int ImportanceU 
    { 
      get { return GetPropertyWithNoCheck<int>("ImportanceU"); }
      set { SetPropertyWithNoCheck("ImportanceU", value); }
    }
   
    /// <summary>
    /// Název priority problému
    /// </summary>
    public string ImportanceName 
    { 
      get { return GetPropertyWithNoCheck<string>("ImportanceName"); }
      set { SetPropertyWithNoCheck("ImportanceName", value); }
    }
    
    /// <summary>
    /// Instance priority problému Importance
    /// </summary>
    public IQIHelpDeskImportance ImportanceInstance 
    { 
      // Same lazy lookup, keyed by ImportanceIC and ImportanceU and cleared when either is set.
      get {
        long ic = ImportanceIC;
        int u = ImportanceU;
        if(_importance == null && ic != 0)
          _importance = FENDANIA.Portal.PortalController.Entity.GetEntityByICU<IQIHelpDeskImportance>(ic, u);
        return _importance;
      }
    }
   
    /// <summary>
    /// Číslo rozlišení objektu smlouvy Contract
    /// </summary>
    public long ContractIC 
    { 
      get { return GetPropertyWithNoCheck<long>("ContractIC"); }
      set { SetPropertyWithNoCheck("ContractIC", value); }
    }
   
    /// <summary>
    /// Verze rozlišení objektu smlouvy Contract
    /// </summary>
    public int ContractU 
    { 
      get { return GetPropertyWithNoCheck<int>("ContractU"); }
      set { SetPropertyWithNoCheck("ContractU", value); }
    }
   
    /// <summary>
    /// Číslo smlouvy
    /// </summary>
    public string ContractNumber 
    { 
      get { return GetPropertyWithNoCheck<string>("ContractNumber"); }
      set { SetPropertyWithNoCheck("ContractNumber", value); }
    }
    
    /// <summary>
    /// Instance smlouvy Contract
    /// </summary>
    public IQIHelpDeskContract Contract 
    { 
      // Same lazy lookup, keyed by ContractIC and ContractU and cleared when either is set.
      get {
        long ic = ContractIC;
        int u = ContractU;
        if(_contract == null && ic != 0)
          _contract = FENDANIA.Portal.PortalController.Entity.GetEntityByICU<IQIHelpDeskContract>(ic, u);
        return _contract;
      }
    }
   
    /// <summary>
    /// Číslo rozlišení objektu verze zařízení DeviceVersion.
    /// </summary>
    public long DeviceVersionIC 
    { 
      get { return GetPropertyWithNoCheck<long>("DeviceVersionIC"); }
      set { SetPropertyWithNoCheck("DeviceVersionIC", value); }
    }
   
    /// <summary>
    /// Verze rozlišení objektu verze zařízení DeviceVersion.
    /// </summary>
    public int DeviceVersionU 
    { 
      get { return GetPropertyWithNoCheck<int>("DeviceVersionU"); }
      set { SetPropertyWithNoCheck("DeviceVersionU", value); }
    }
   
    /// <summary>
    /// Verze zařízení
    /// </summary>
    public string DeviceVersion 
    { 
      get { return GetPropertyWithNoCheck<string>("DeviceVersion"); }
      set { SetPropertyWithNoCheck("DeviceVersion", value); }
    }
    
    /// <summary>
    /// Instance verze zařízení DeviceVersion
    /// </summary>
    public IQIHelpDeskDeviceVersion DeviceVersionInstance 
    { 
      // Same lazy lookup, keyed by DeviceVersionIC and DeviceVersionU and cleared when either is
      // set.
      get {
        long ic = DeviceVersionIC;
        int u = DeviceVersionU;
        if(_deviceVersion == null && ic != 0)
          _deviceVersion = FENDANIA.Portal.PortalController.Entity.GetEntityByICU<IQIHelpDeskDeviceVersion>(ic, u);
        return _deviceVersion;
      }
    }
   
    /// <summary>
    /// Číslo rozlišení objektu přihlášení do Portálu QIUsers
    /// </summary>
    public long LoginIC 
    { 
      get { return GetPropertyWithNoCheck<long>("LoginIC"); }
      set { SetPropertyWithNoCheck("LoginIC", value); }
    }
   
    /// <summary>
    /// Verze rozlišení objektu přihlášení do Portálu QIUsers
    /// </summary>
    public int LoginU 
    { 
      get { return GetPropertyWithNoCheck<int>("LoginU"); }
      set { SetPropertyWithNoCheck("LoginU", value); }
    }
   
    /// <summary>
    /// Přihlášení uživatele
    /// </summary>
    public string UserName 
    { 
      get { return GetPropertyWithNoCheck<string>("UserName"); }
      set { SetPropertyWithNoCheck("UserName", value); }
    }
    
    /// <summary>
    /// Instance přihlášení do Portálu QIUsers
    /// </summary>
    public FENDANIA.Portal.IQIUser User 
    { 
      // Same lazy lookup, keyed by LoginIC and LoginU. Setting those two does not clear _user;
      // only setting a property named User replaces this cache.
      get {
        long ic = LoginIC;
        int u = LoginU;
        if(_user == null && ic != 0)
          _user = FENDANIA.Portal.PortalController.Entity.GetEntityByICU<FENDANIA.Portal.IQIUser>(ic, u);
        return _user;
      }
    }
   
    /// <summary>
    /// Číslo rozlišení objektu uživatele QIOrganization
    /// </summary>
    public long OrganizationIC 
    { 
      get { return GetPropertyWithNoCheck<long>("OrganizationIC"); }
      set { SetPropertyWithNoCheck("OrganizationIC", value); }
    }
   
    /// <summary>
    /// Verze rozlišení objektu uživatele QIOrganization
    /// </summary>
    public int OrganizationU 
    { 
      get { return GetPropertyWithNoCheck<int>("OrganizationU"); }
      set { SetPropertyWithNoCheck("OrganizationU", value); }
    }
    
    /// <summary>
    /// Instance uživatele QIOrganization
    /// </summary>
    public FENDANIA.Portal.IQIOrganization OrganizationInstance 
    { 
      // Same lazy lookup, keyed by OrganizationIC and OrganizationU. Only setting a property named
      // Organization replaces this cache.
      get {
        long ic = OrganizationIC;
        int u = OrganizationU;
        if(_organization == null && ic != 0)
          _organization = FENDANIA.Portal.PortalController.Entity.GetEntityByICU<FENDANIA.Portal.IQIOrganization>(ic, u);
        return _organization;
      }
    }
   
    /// <summary>
    /// Jméno zákazníka
    /// </summary>
    public string CustomerName 
    { 
      get { return GetPropertyWithNoCheck<string>("CustomerName"); }
      set { SetPropertyWithNoCheck("CustomerName", value); }
    }
   
    /// <summary>
    /// Ulice zákazníka
    /// </summary>
    public string CustomerStreet 
    { 
      get { return GetPropertyWithNoCheck<string>("CustomerStreet"); }
      set { SetPropertyWithNoCheck("CustomerStreet", value); }
    }
   
    /// <summary>
    /// Město zákazníka
    /// </summary>
    public string CustomerCity 
    { 
      get { return GetPropertyWithNoCheck<string>("CustomerCity"); }
      set { SetPropertyWithNoCheck("CustomerCity", value); }
    }
   
    /// <summary>
    /// PSČ zákazníka
    /// </summary>
    public string CustomerZIPCode 
    { 
      get { return GetPropertyWithNoCheck<string>("CustomerZIPCode"); }
      set { SetPropertyWithNoCheck("CustomerZIPCode", value); }
    }
   
    /// <summary>
    /// Stát zákazníka
    /// </summary>
    public string CustomerCountry 
    { 
      get { return GetPropertyWithNoCheck<string>("CustomerCountry"); }
      set { SetPropertyWithNoCheck("CustomerCountry", value); }
    }
   
    /// <summary>
    /// Registrační číslo zákazníka
    /// </summary>
    public string CustomerRegNumber 
    { 
      get { return GetPropertyWithNoCheck<string>("CustomerRegNumber"); }
      set { SetPropertyWithNoCheck("CustomerRegNumber", value); }
    }
   
    /// <summary>
    /// DIČ zákazníka
    /// </summary>
    public string CustomerVATNumber 
    { 
      get { return GetPropertyWithNoCheck<string>("CustomerVATNumber"); }
      set { SetPropertyWithNoCheck("CustomerVATNumber", value); }
    }
   
    /// <summary>
    /// Číslo rozlišení objektu příjemce QIOrganization
    /// </summary>
    public long RecipientIC 
    { 
      get { return GetPropertyWithNoCheck<long>("RecipientIC"); }
      set { SetPropertyWithNoCheck("RecipientIC", value); }
    }
   
    /// <summary>
    /// Verze rozlišení objektu příjemce QIOrganization
    /// </summary>
    public int RecipientU 
    { 
      get { return GetPropertyWithNoCheck<int>("RecipientU"); }
      set { SetPropertyWithNoCheck("RecipientU", value); }
    }
   
    /// <summary>
    /// Jméno příjemce
    /// </summary>
    public string RecipientName 
    { 
      get { return GetPropertyWithNoCheck<string>("RecipientName"); }
      set { SetPropertyWithNoCheck("RecipientName", value); }
    }
   
    /// <summary>
    /// Ulice příjemce
    /// </summary>
    public string RecipientStreet 
    { 
      get { return GetPropertyWithNoCheck<string>("RecipientStreet"); }
      set { SetPropertyWithNoCheck("RecipientStreet", value); }
    }
   
    /// <summary>
    /// Město příjemce
    /// </summary>
    public string RecipientCity 
    { 
      get { return GetPropertyWithNoCheck<string>("RecipientCity"); }
      set { SetPropertyWithNoCheck("RecipientCity", value); }
    }
   
    /// <summary>
    /// PSČ příjemce
    /// </summary>
    public string RecipientZIPCode 
    { 
      get { return GetPropertyWithNoCheck<string>("RecipientZIPCode"); }
      set { SetPropertyWithNoCheck("RecipientZIPCode", value); }
    }
   
    /// <summary>
    /// Stát příjemce
    /// </summary>
    public string RecipientCountry 
    { 
      get { return GetPropertyWithNoCheck<string>("RecipientCountry"); }
      set { SetPropertyWithNoCheck("RecipientCountry", value); }
    }
   
    /// <summary>
    /// Typ problému (public - vnější, internal - vnitřní)
    /// </summary>
    public bool IsPublic 
    { 
      // In XMLTicketData a boolean is written as 1 or 0. On reading it comes back as that text and
      // is passed through convertValue with the property's type.
      get { return GetPropertyWithNoCheck<bool>("IsPublic"); }
      set { SetPropertyWithNoCheck("IsPublic", value); }
    }
   
    /// <summary>
    /// Předmět problému
    /// </summary>
    public string Subject 
    { 
      get { return GetPropertyWithNoCheck<string>("Subject"); }
      set { SetPropertyWithNoCheck("Subject", value); }
    }
   
    /// <summary>
    /// Typ požadavku
    /// </summary>
    public int TicketType 
    { 
      get { return GetPropertyWithNoCheck<int>("TicketType"); }
      set { SetPropertyWithNoCheck("TicketType", value); }
    }
   
    /// <summary>
    /// Vlastní číslo problému
    /// </summary>
    public string CustomTicketNumber 
    { 
      get { return GetPropertyWithNoCheck<string>("CustomTicketNumber"); }
      set { SetPropertyWithNoCheck("CustomTicketNumber", value); }
    }
   
    /// <summary>
    /// Požadovaný termín vyřešení
    /// </summary>
    public DateTime RequiredSolutionDate 
    { 
      // Dates are written to XMLTicketData as yyyy-MM-dd HH:mm:ss, so fractions of a second are
      // not carried through the XML.
      get { return GetPropertyWithNoCheck<DateTime>("RequiredSolutionDate"); }
      set { SetPropertyWithNoCheck("RequiredSolutionDate", value); }
    }
    
    /// <summary>
    /// Jméno kontaktní osoby
    /// </summary>
    public string ContactName 
    { 
      get { return GetPropertyWithNoCheck<string>("ContactName"); }
      set { SetPropertyWithNoCheck("ContactName", value); }
    }
   
    /// <summary>
    /// E-mailová adresa kontaktní osoby
    /// </summary>
    public string ContactEmail 
    { 
      get { return GetPropertyWithNoCheck<string>("ContactEmail"); }
      set { SetPropertyWithNoCheck("ContactEmail", value); }
    }
   
    /// <summary>
    /// Telefonní číslo kontaktní osoby
    /// </summary>
    public string ContactPhone 
    { 
      get { return GetPropertyWithNoCheck<string>("ContactPhone"); }
      set { SetPropertyWithNoCheck("ContactPhone", value); }
    }
   
    /// <summary>
    /// E-mailové adresy na které má být kopie zprávy odeslána
    /// </summary>
    public string OtherContactEmailsTo 
    { 
      get { return GetPropertyWithNoCheck<string>("OtherContactEmailsTo"); }
      set { SetPropertyWithNoCheck("OtherContactEmailsTo", value); }
    }
   
    /// <summary>
    /// E-mailový adresy do kopie zprávy
    /// </summary>
    public string OtherContactEmailsCC 
    { 
      get { return GetPropertyWithNoCheck<string>("OtherContactEmailsCC"); }
      set { SetPropertyWithNoCheck("OtherContactEmailsCC", value); }
    }
   
    /// <summary>
    /// Evidenční číslo problému
    /// </summary>
    public string TicketNumber 
    { 
      get { return GetPropertyWithNoCheck<string>("TicketNumber"); }
      set { SetPropertyWithNoCheck("TicketNumber", value); }
    }
   
    /// <summary>
    /// Datum registrace v HelpDesku
    /// </summary>
    public DateTime RegistrationDate 
    { 
      get { return GetPropertyWithNoCheck<DateTime>("RegistrationDate"); }
      set { SetPropertyWithNoCheck("RegistrationDate", value); }
    }
   
    /// <summary>
    /// Datum vytvoření v HelpDesku
    /// </summary>
    public DateTime CreateDate 
    { 
      get { return GetPropertyWithNoCheck<DateTime>("CreateDate"); }
      set { SetPropertyWithNoCheck("CreateDate", value); }
    }
   
    /// <summary>
    /// Datum potvrzení vyřešení problému
    /// </summary>
    public DateTime ConfirmedSolutionDate 
    { 
      get { return GetPropertyWithNoCheck<DateTime>("ConfirmedSolutionDate"); }
      set { SetPropertyWithNoCheck("ConfirmedSolutionDate", value); }
    }
   
    /// <summary>
    /// Datum reakce na problém
    /// </summary>
    public DateTime ReactionDate 
    { 
      get { return GetPropertyWithNoCheck<DateTime>("ReactionDate"); }
      set { SetPropertyWithNoCheck("ReactionDate", value); }
    }
   
    /// <summary>
    /// Hodnocení řešení
    /// </summary>
    public int SolutionRating 
    { 
      get { return GetPropertyWithNoCheck<int>("SolutionRating"); }
      set { SetPropertyWithNoCheck("SolutionRating", value); }
    }
   
    /// <summary>
    /// Datum poslední změny
    /// </summary>
    public DateTime LastChangeDate 
    { 
      get { return GetPropertyWithNoCheck<DateTime>("LastChangeDate"); }
      set { SetPropertyWithNoCheck("LastChangeDate", value); }
    }
    
    /// <summary>
    /// Jméno uživatele, poslední změny
    /// </summary>
    public string LastChangeUserName 
    { 
      get { return GetPropertyWithNoCheck<string>("LastChangeUserName"); }
      set { SetPropertyWithNoCheck("LastChangeUserName", value); }
    }
   
    /// <summary>
    /// Stav problému
    /// </summary>
    public int TicketStatus 
    { 
      get { return GetPropertyWithNoCheck<int>("TicketStatus"); }
      set { SetPropertyWithNoCheck("TicketStatus", value); }
    }
   
    /// <summary>
    /// Klíčová slova
    /// </summary>
    public string Keywords 
    { 
      get { return GetPropertyWithNoCheck<string>("Keywords"); }
      set { SetPropertyWithNoCheck("Keywords", value); }
    }
    
    public DateTime ConfirmationDate 
    { 
      get { return GetPropertyWithNoCheck<DateTime>("ConfirmationDate"); }
      set { SetPropertyWithNoCheck("ConfirmationDate", value); }
    }
   
    /// <summary>
    /// Rozšířená data XML
    /// </summary>
    public string XMLTicketData 
    { 
      // While edits are pending, the getter returns XML rebuilt from _xmlData rather than the
      // stored text, or null when no property needs writing. Setting it to null or an empty string
      // discards all pending edits.
      get { return GetPropertyWithNoCheck<string>("XMLTicketData"); }
      set { SetPropertyWithNoCheck("XMLTicketData", value); }
    }
   
    /// <summary>
    /// Stav zpracování problému (0 - nezpracováno)
    /// </summary>
    public int ProcessStatus 
    { 
      // One of _syncProps, so reads and writes skip the edit table. The setter sets it to 0,
      // together with SyncRetryCount, whenever a property is handled as an edit.
      get { return GetPropertyWithNoCheck<int>("ProcessStatus"); }
      set { SetPropertyWithNoCheck("ProcessStatus", value); }
    }
    
    public string ErrorMessage 
    { 
      // A sync field, so its value is never recorded as an edit and never read from XML.
      get { return GetPropertyWithNoCheck<string>("ErrorMessage"); }
      set { SetPropertyWithNoCheck("ErrorMessage", value); }
    }
   
    /// <summary>
    /// Datum zahájení zpracování v IS
    /// </summary>
    public DateTime SyncStartDate 
    { 
      get { return GetPropertyWithNoCheck<DateTime>("SyncStartDate"); }
      set { SetPropertyWithNoCheck("SyncStartDate", value); }
    }
   
    /// <summary>
    /// Datum ukončení zpracování v IS
    /// </summary>
    public DateTime SyncEndDate 
    { 
      get { return GetPropertyWithNoCheck<DateTime>("SyncEndDate"); }
      set { SetPropertyWithNoCheck("SyncEndDate", value); }
    }
    
    /// <summary>
    /// Datum posledního volání při synchronizaci s IS
    /// </summary>
    public DateTime SyncLastCallDate 
    { 
      get { return GetPropertyWithNoCheck<DateTime>("SyncLastCallDate"); }
      set { SetPropertyWithNoCheck("SyncLastCallDate", value); }
    }
    
    /// <summary>
    /// Počet opakování při odeslaní dotazu do IS
    /// </summary>
    public int SyncRetryCount 
    { 
      get { return GetPropertyWithNoCheck<int>("SyncRetryCount"); }
      set { SetPropertyWithNoCheck("SyncRetryCount", value); }
    }
    
    /// <summary>
    /// Metoda kontroluje, zda je aktuální uživatel oprávněn přistoupit k záznamu
    /// </summary>
    /// <returns></returns>
    public bool IsAccessible(FENDANIA.Portal.IUser user)
    {
      // The access rules live in HelpDeskController.Security; this method only passes the ticket
      // and the user along.
      return HelpDeskController.Security.IsTicketAccessible(this, user);
    }
  
    protected override void SetPropertyWithNoCheck(string propertyName, object value)
    {
      bool isXmlOk = false;
      // Lower-cased once for the case-insensitive name tests below. The XMLTicketData tests and
      // the User and Organization exclusions compare the original spelling instead.
      string pn = propertyName.ToLowerInvariant();

      // Names with the system. prefix, such as the LastPortalUpdate stamp set while parsing XML,
      // bypass all ticket logic.
      if(pn.StartsWith("system.")) {
        base.SetPropertyWithNoCheck(propertyName, value);
        return;
      }
			
      // A new IC or U drops the matching cached record even when the new value is recorded only in
      // XML. The IC and U getters then return the XML value, so the next instance read looks up
      // the new pair.
      if (pn.Equals("deviceic") || pn.Equals("deviceu")) {
        _device = null;
      }
      else if (pn.Equals("deviceversionic") || pn.Equals("deviceversionu")) {
        _deviceVersion = null;
      }
      else if (pn.Equals("productic") || pn.Equals("productu")) {
        _product = null;
      }
      else if (pn.Equals("productversionic") || pn.Equals("productversionu")) {
        _productVersion = null;
      }
      else if (pn.Equals("topicic") || pn.Equals("topicu")) {
        _topic = null;
      }
      else if (pn.Equals("importanceic") || pn.Equals("importanceu")) {
        _importance = null;
      }
      else if (pn.Equals("contractic") || pn.Equals("contractu")) {
        _contract = null;
      }

      // Edits are tracked only outside loading and virtual-property filling, and never for the
      // synchronisation fields. Values filled from the database and status bookkeeping therefore
      // do not count as changes.
      if(((State & EntityState.SettingVirtualProps) != EntityState.SettingVirtualProps &&
         (State & EntityState.Loading) != EntityState.Loading && // je to v rámci načítání (naplňování dat z databáze)
         Array.IndexOf(_syncProps, pn) == -1)) {
        
        // XMLTicketData is the container itself, and User and Organization carry objects that are
        // cached below, so these names are never recorded. Every other name is offered to
        // setPropertyToXML, which declines further internal names.
        if(!"XMLTicketData".Equals(propertyName) &&
           !"User".Equals(propertyName) &&
           !"Organization".Equals(propertyName)) {
          
          // On success the change is announced for both the property and XMLTicketData. The status
          // and retry counter are reset through their own setter calls, which go straight to base
          // storage as sync fields. This also happens when setPropertyToXML found the value
          // unchanged, because it returns true in that case too.
          if(setPropertyToXML(propertyName, value)) {

            this.notifyPropertyChanged(propertyName);
            this.notifyPropertyChanged("XMLTicketData");
            ProcessStatus = 0;
            SyncRetryCount = 0;
            // isXmlOk skips the final base write, so the stored field keeps its loaded value and
            // later serves as OriginalValue when XML is built.
            isXmlOk = true;
          }
        }
        
        // Clearing a reference with a literal null also clears the text copied from it; for
        // example, nulling DeviceIC also nulls DeviceName, SerialNumber, ReferenceNumber and
        // BatchNumber. Each recursive call is itself recorded as an edit. DBNull does not trigger
        // this, because setPropertyToXML turns DBNull into null only on its own copy.
        if(value == null) {
          if(pn.Equals("productic") || pn.Equals("productu")) {
            SetPropertyWithNoCheck("ProductName", null);
          }
          else if(pn.Equals("productversionic") || pn.Equals("productversionu")) {
            SetPropertyWithNoCheck("Version", null);
          }
          else if(pn.Equals("deviceic") || pn.Equals("deviceu")) {
            SetPropertyWithNoCheck("DeviceName", null);
            SetPropertyWithNoCheck("SerialNumber", null);
            SetPropertyWithNoCheck("ReferenceNumber", null);
            SetPropertyWithNoCheck("BatchNumber", null);
          }
          else if(pn.Equals("deviceversionic") || pn.Equals("deviceversionu")) {
            SetPropertyWithNoCheck("DeviceVersion", null);
          }
        }
      }
      
      // Setting XMLTicketData to null or an empty string empties the table and lowers the modified
      // flag, and the base write below stores the value as well. parseXMLTicketData relies on this
      // to empty the table before refilling it.
      if("XMLTicketData".Equals(propertyName) && (value == null || (value as string) == string.Empty)) {

        if(_xmlData != null)
          _xmlData.Clear();
        _xmlDataModified = false;
        this.notifyPropertyChanged(propertyName);
      }
      
      // Runs for everything not recorded in XML, including XMLTicketData itself, the sync fields
      // and every value set during loading.
      if(!isXmlOk) {
        base.SetPropertyWithNoCheck(propertyName, value);
      }
      
      // User and Organization objects are cached straight from the assigned value; a value of
      // another type leaves the cache null because of the as cast.
      if("user".Equals(pn)) {
        _user = value as FENDANIA.Portal.IQIUser;
      }
      if("organization".Equals(pn)) {
        _organization = value as FENDANIA.Portal.IQIOrganization;
      }
    }
    
    /// <summary>
    /// A name with an entry in _xmlData counts as modified even when the entry equals the stored
    /// value. For example, stored A, set to B and then back to A leaves entry A in the table.
    /// </summary>
    protected override bool isPropertyModified(string propertyName)
    {
      if(_xmlData != null && _xmlData.Contains(propertyName))
        return true;
      
      return base.isPropertyModified(propertyName);
    }
    
    private bool setPropertyToXML(string propertyName, object value)
    {
      // Repeats the caller's state check, so values arriving during loading or virtual-property
      // filling are never recorded.
      if((State & EntityState.SettingVirtualProps) == EntityState.SettingVirtualProps ||
         (State & EntityState.Loading) == EntityState.Loading) { // je to v rámci načítání (naplňování dat z databáze)
        return false;
      }
      string pn = propertyName.ToLowerInvariant();
      // system. names, IC, U and _ignoreProps names are declined, and the caller then writes them
      // to base storage.
      if(propertyName.StartsWith("system.", StringComparison.InvariantCultureIgnoreCase) ||
        "ic".Equals(pn) || "u".Equals(pn) || Array.IndexOf(_ignoreProps, pn) > -1)
        return false;
      
      // On the first edit the table is created and any stored XML is parsed into it, so earlier
      // edits survive. Parsing also nulls the stored XMLTicketData, which moves its content into
      // the table.
      if(_xmlData == null) {
        
        string xmlTicketData = this.XMLTicketData;
        _xmlData = new Hashtable();
        if(!string.IsNullOrEmpty(xmlTicketData))
          parseXMLTicketData(xmlTicketData);
      }
      
      // DBNull is treated as null both for comparison and for storage.
      if(value is DBNull) value = null;
      
      // newProp is true when the table already has an entry for this name; xmlValue is that entry,
      // or null.
      bool newProp = _xmlData.ContainsKey(propertyName);
      object xmlValue = newProp ? _xmlData[propertyName] : null;

      // The comparison applies only when HasOwnProperty is true; any other name is recorded every
      // time it is set.
      bool modified = true;
      if(this.HasOwnProperty(propertyName)) {
        // p is read with ignoreXmlData set, so it is the value as it was before any pending edit.
        object p = GetPropertyWithNoCheckInternal(propertyName, true);

        if(value != null) {

          // A non-null value is converted to the declared type first, so the entry holds the typed
          // value and equality with the existing entry is tested after conversion. With entry B,
          // setting B again changes nothing; setting A replaces the entry even if the stored value
          // is A.
          Type pt = this.GetPropertyType(propertyName, false);
          value = this.convertValue(value, pt);

          if(value.Equals(xmlValue))
            modified = false;
        }
        else if(newProp && xmlValue == null || p == null) {
          modified = false;
        }
      }
      
      if(modified) {
        _xmlData[propertyName] = value;
        _xmlDataModified = true;
      }
      
      // Returns true whether or not the table changed, so the caller still treats the name as
      // handled by XML.
      return true;
    }
    
    protected override object GetPropertyWithNoCheck(string propertyName)
    {
      // Every read by name goes through the internal reader with the edit table enabled.
      return GetPropertyWithNoCheckInternal(propertyName);
    }

    private object GetPropertyWithNoCheckInternal(string propertyName, bool ignoreXmlData = false)
    {
      if(propertyName.StartsWith("system.", StringComparison.InvariantCultureIgnoreCase)) {
        return base.GetPropertyWithNoCheck(propertyName);
      }
      // ignoreXmlData is true only in the call from setPropertyToXML, which needs the value from
      // before the pending edits.
      if(!ignoreXmlData) {
        
        if(!"XMLTicketData".Equals(propertyName)) {

          // Pending edits are consulted once the entity is loaded or marked modified, and never
          // for the synchronisation fields. An ext_ prefix is dropped because the table keys names
          // without it.
          if(((State & EntityState.NotLoaded) != EntityState.NotLoaded ||
             (State & EntityState.Modified) == EntityState.Modified) &&
             Array.IndexOf(_syncProps, propertyName.ToLowerInvariant()) == -1) {
            
            if(propertyName.StartsWith("ext_"))
              propertyName = propertyName.Substring(4);

            object value;
            // A name found in the table returns its entry, null included, so a cleared field reads
            // as null while storage still holds its old value.
            if(getPropertyFromXML(propertyName, out value))
              return EscapeStringValue(propertyName, value);
          }
        }
        else { // dotaz na property XMLTicketData

          // pokud byla property objektu změněna v XML atributech, je nutné pro XMLTicketData property
          // vrátít aktuální XML
          if(_xmlData != null && _xmlDataModified) {
            // Returns null when buildXMLTicketData finds nothing to write. When no edits are
            // pending, the stored text is read further down instead.
            return buildXMLTicketData(_xmlData);
          }
        }
      }
      
      // For a name where HasOwnProperty is false, _values is tried first. Next comes the name with
      // ext_ added, unless it already has that prefix, and the plain name is tried last.
      if(!this.HasOwnProperty(propertyName)) {
        object val;
        if(_values.TryGetValue(propertyName, out val))
          return val;

        if(!propertyName.StartsWith("ext_"))
          val = EscapeStringValue(propertyName, base.GetPropertyWithNoCheck("ext_" + propertyName));

        if(val != null)
          return val;
      }

      return EscapeStringValue(propertyName, base.GetPropertyWithNoCheck(propertyName));
    }

    private object EscapeStringValue(string propertyName, object value)
    {
      // Returns the value unchanged. XML entries, extension values and base values pass through
      // it, but _values hits and rebuilt XML do not.
      return value;
    }

    private string buildXMLTicketData(Hashtable xmlTicketData)
    {
      bool xmlNotEmpty = false;
      
      IEntityPropertyMapper mapper = _mapper;
      // Walks every property the mapper lists, in its order, so the elements follow the mapper's
      // order rather than the order of the edits.
      string[] xmlTicketProps = mapper.GetPropertiesList();
      
      using (StringWriter sw = new StringWriter()) {

        using (XmlTextWriter w = new XmlTextWriter(sw)) {

          w.WriteStartDocument();
          w.WriteStartElement("Ticket");
          // The root carries the build time in local time, to the second; parseXMLTicketData
          // stores it back as System.LastPortalUpdate.
          w.WriteAttributeString("LastPortalUpdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

          for(int i = 0; i < xmlTicketProps.Length; i++) {

            string pn = xmlTicketProps[i];
            string propName = pn;
            bool isExtProp = false;

            // Names with ext_ are written and looked up without the prefix, but the full name is
            // still used to read the stored value below.
            if(propName.StartsWith("ext_")) {
              propName = propName.Substring(4);
              isExtProp = true;
            }
            bool xmlPropIsModified = xmlTicketData.ContainsKey(propName);

            // A name without a pending edit is written only if IsPropertyModified reports it;
            // XMLTicketData is never written into itself.
            if(!xmlPropIsModified && ("XMLTicketData".Equals(propName) || !this.IsPropertyModified(propName)))
              continue;

            if(Array.IndexOf(_ignoreProps, propName.ToLowerInvariant()) > -1)
              continue;

            object value = null;
            // A pending entry wins. Otherwise a non-empty current value is read, through the
            // mapper for ext_ names.
            if(xmlPropIsModified)
            {
              value = xmlTicketData[propName];
            }
            else if(!this.IsPropertyEmpty(propName)) {
              value = isExtProp ? mapper.GetProperty(this, propName) : this.GetPropertyWithNoCheck(propName);
            }

            // oldValue is the stored value. When U is above 0, an element equal to it is skipped,
            // so a saved ticket writes only real differences, while a ticket with U of 0 writes
            // every candidate. For example, with stored Subject A, entry A and U 3, no Subject
            // element is written.
            object oldValue = base.GetPropertyWithNoCheck(pn);
            bool valueEquals = (oldValue == null && value == null) || (oldValue != null && !(oldValue is DBNull) && oldValue.Equals(value));
            if(U > 0 & valueEquals) {
              continue;
            }

            // Booleans become 1 or 0 and dates become yyyy-MM-dd HH:mm:ss, the same forms used for
            // OriginalValue, so the text comparison below compares like with like.
            if(value is bool)
              value = ((bool)value) ? "1" : "0";
            if(value is DateTime)
              value = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");

            xmlNotEmpty = true;
            w.WriteStartElement(propName);

            // OriginalValue is added only when a non-null stored value differs in text from the
            // new one, with a null new value compared as empty text. For example, stored A and new
            // B give a Subject element with OriginalValue A and text B.
            if(oldValue != null && !(oldValue is DBNull) && !oldValue.Equals(value)) {
              object ov = oldValue;
              if(ov is bool) {
                ov = (bool)ov ? "1" : "0";
              }
              if(ov is DateTime) {
                ov = ((DateTime)ov).ToString("yyyy-MM-dd HH:mm:ss");
              }
              if(ov.ToString() != (value ?? "").ToString()) {
                w.WriteAttributeString("OriginalValue", ov.ToString());
              }
            }

            // A null value becomes an empty element marked IsNull 1, which parseXMLTicketData
            // reads back as a null entry.
            if(value != null)
              w.WriteString(value.ToString());
            else
              w.WriteAttributeString("IsNull", "1");
            w.WriteEndElement();
          }
          
          w.WriteEndElement();
          w.WriteEndDocument();
        }
        
        // Returns null rather than an empty Ticket element when no property element was written.
        if(!xmlNotEmpty)
          return null;
        
        return sw.ToString();
      }
    }
    
    private bool getPropertyFromXML(string propertyName, out object value)
    {
      value = null;
      
      // With no table and no stored XML, the method reports not found without creating a table.
      // Otherwise the table is built from the stored XML once and reused.
      if(_xmlData == null) {
        
        string xmlTicketData = this.XMLTicketData;
        if(string.IsNullOrEmpty(xmlTicketData)) return false;
        
        _xmlData = new Hashtable();
        parseXMLTicketData(xmlTicketData);
      }
      
      if(!_xmlData.Contains(propertyName)) return false;

      // The entry is passed through convertValue with the type the mapper declares. A null entry
      // is returned as null, still with true.
      Type propType = FENDANIA.Portal.EntityHelper.GetEntityPropertyMapper(this).GetPropertyType(propertyName);

      value = _xmlData[propertyName];
      if(value != null)
        value = this.convertValue(value, propType);
      
      return true;
    }
    
    private void parseXMLTicketData(string xmlTicketData)
    {
      // Only element names the mapper knows are read. OriginalValue attributes are not read back,
      // so only the new values enter the table.
      if(_xmlData == null)
        _xmlData = new Hashtable();
      
      IEntityPropertyMapper mapper = _mapper;
      string[] xmlTicketProps = mapper.GetPropertiesList();

      // neptat se na aktuální data XML v property XMLTicketData, v této metodě je to již defakto zpracováváno
      // pokud se client dotazuje na honotu property XMLTicketData, je třeba vrátit právě jen tak parsovanou
      // hodnotu.
      // Pozn. Napojení na SetPropertyWithNoCheck je potřeba, abychom podchytili signalizaci na databindig controls
      // a propagovali do vyšší vrstvy model
      
      this.SetPropertyWithNoCheck("XMLTicketData", null);

      StringReader sr = new StringReader(xmlTicketData);
      using (XmlTextReader r = new XmlTextReader(sr)) {
        // No DTD is processed and no resolver is set, so no external resource is fetched while
        // reading.
        r.DtdProcessing = DtdProcessing.Ignore;
        r.XmlResolver = null;
        r.Read();
        // If there is no Ticket element, the reader ends at EOF, the attribute read yields null
        // and the loop below does nothing.
        r.ReadToFollowing("Ticket");
        
        SetPropertyWithNoCheck("System.LastPortalUpdate", r.GetAttribute("LastPortalUpdate"));
        
        r.Read();
        // Every node after the root is visited whatever its depth; ext_ prefixes are stripped so
        // that the keys match the getter's lookup.
        while(!r.EOF) {

          if(r.NodeType == XmlNodeType.Element && mapper.HasProperty(r.Name)) {

            string name = r.Name;
            if(name.StartsWith("ext_")) {
              name = name.Substring(4);
            }

            // An empty element marked IsNull 1 becomes a null entry. Any other element stores its
            // text, so an empty element without the mark becomes an empty string. Each entry
            // raises _xmlDataModified again, after the reset above had lowered it.
            if(r.IsEmptyElement && r.GetAttribute("IsNull") == "1")
              _xmlData[name] = null;
            else
              _xmlData[name] = r.ReadString();
            _xmlDataModified = true;
          }
          
          r.Read();
        }
      }
    }
    
    /// <summary>
    /// Metoda kontroluje, že se identifikační čísla a verze objektu shodují.
    /// </summary>
    /// <param name="entity">Entita, se kterou se má objekt porovnat</param>
    /// <returns></returns>
    public override bool Equals(FENDANIA.Portal.IEntity entity)
    {
      // Only IC and U are compared; an entity that is not a ticket is never equal.
      IQIHelpDeskTicket obj = entity as IQIHelpDeskTicket;
      if(obj == null) return false;
      return Equals(obj.IC, obj.U);
    }
    
    /// <summary>
    /// Metoda kontroluje, že se identifikační čísla a verze objektu shodují.
    /// </summary>
    /// <param name="ticket">Objekt typu IQIHelpDeskTicket</param>
    /// <returns></returns>
    public bool Equals(IQIHelpDeskTicket ticket)
    {
      if(ticket == null) return false;
      return Equals(ticket.IC, ticket.U);
    }
    
    /// <summary>
    /// Metoda kontroluje, že se identifikační číslo a verze objektu shodují
    /// s parametrem.
    /// </summary>
    /// <param name="ic">Identifikační číslo objektu</param>
    /// <param name="u">Verze</param>
    /// <returns></returns>
    public bool Equals(long ic, int u)
    {
      // Both identity and version must match, so two copies of one ticket with different U values
      // are unequal.
      return this.IC.Equals(ic) && this.U.Equals(u);
    }
    
    /// <summary>
    /// Metoda vytvoří kopii objektu.
    /// </summary>
    /// <returns>Kopie objektu.</returns>
    public override object Clone()
    {
      // CloneTo copies the base state, and the edit flag is then copied by hand. The edit table is
      // duplicated with Hashtable.Clone, a shallow copy, so the clone can add or remove entries
      // without affecting this ticket.
      QIHelpDeskTicket entity = new QIHelpDeskTicket();
      this.CloneTo(entity);
      entity._xmlDataModified = _xmlDataModified;
      
      if(_xmlData != null) {
        entity._xmlData = _xmlData.Clone() as Hashtable;
      }
      return entity;
    }

    /// <summary>
    /// Property, které nejsou ukládány do XMLTicketData, ale přímo metodou base.SetPropertyWithNoCheck()
    /// </summary>
    private static string[] _syncProps = new string[] {
      "processstatus",
      "errormessage",
      "syncstartdate",
      "syncenddate",
      "synclastcalldate",
      "syncretrycount"};
  }
}
