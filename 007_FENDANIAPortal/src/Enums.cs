namespace FENDANIA.Portal
{
	/// <summary>
	///	Represents a numeric identification of the Function Module.
	/// </summary>
	public enum FunctionModule
	{
		/// <summary>
		///	Unknown Function Module.
		/// </summary>
		Unknown = -2,

		/// <summary>
		///	No Function Module: files of the application root.
		/// </summary>
		None = -3,

		/// <summary>
		///	All Function Modules (e.g. searching in all of them).
		/// </summary>
		All = -4,

		/// <summary>
		///	QI.Portal Function Module (without specific Function Module).
		/// </summary>
		QIPortal = -1,

		/// <summary>
		///	QI.Shop Function Module.
		/// </summary>
		QIShop = 0,

		/// <summary>
		///	QI.HelpDesk Function Module.
		/// </summary>
		QIHelpDesk = 1,

		/// <summary>
		///	QI.Publish Function Module.
		/// </summary>
		QIPublish = 2,

		/// <summary>
		///	QI.WebForms Function Module.
		/// </summary>
		QIWebForms = 3,

		// Other names the callers use for the modules above. Enum.ToString() of a value with
		// several names may give any of them, so code that needs the module's name maps the value
		// (QIWebForms takes no other name: SetFunctionModuleStyles names its CSS file by ToString()).
		Undefined = Unknown,
		NoModule = None, CMS = None,
		Core = QIPortal, Portal = QIPortal, Account = QIPortal, Global = QIPortal, Default = QIPortal, Page = QIPortal, Any = QIPortal, ANY = QIPortal, JavaScript = QIPortal,
		Shop = QIShop,
		HelpDesk = QIHelpDesk, Ticket = QIHelpDesk, TicketEventLog = QIHelpDesk,
		Publish = QIPublish, QPublish = QIPublish, QIPublic = QIPublish,
	}

	/// <summary>
	///	Represents the status of the portal.
	/// </summary>
	public enum PortalStatus
	{
		/// <summary>
		///	Portal is starting.
		/// </summary>
		Starting = 0,

		/// <summary>
		///	Portal is running.
		/// </summary>
		Running = 1,

		/// <summary>
		///	Portal is stopping.
		/// </summary>
		Stopping = 2,

		/// <summary>
		///	Portal is proposed to be updated.
		/// </summary>
		ProposedToUpdate = 3,

		/// <summary>
		///	Portal is being updated.
		/// </summary>
		Updating = 4,

		// Other names the callers use. The status-change event hands the status on by its name
		// (ToString) and the portal compares that name, so only Starting takes one.
		Initializing = Starting,
	}

	/// <summary>
	///	Represents the access level of a user within an organization.
	/// </summary>
	public enum UserOrganizationAccess
	{
		/// <summary>
		///	Ordinary user.
		/// </summary>
		User = 0,

		/// <summary>
		///	Advanced user.
		/// </summary>
		AdvancedUser = 1,

		/// <summary>
		///	Administrator.
		/// </summary>
		Admin = 2,

		/// <summary>
		///	Name the shop uses for the ordinary user: no access to the organization's data.
		/// </summary>
		None = User,
	}
}
