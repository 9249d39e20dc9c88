namespace FENDANIA.HelpDesk
{
	/// <summary>
	/// Values of the ticket's TicketStatus the portal itself sets.
	/// </summary>
	public enum HelpDeskTicketStatus
	{
		Closed = 6
	}

	/// <summary>
	/// ProcessStatus of a ticket: None (0) is ready to be sent to the ERP, NoProcess (-1) waits
	/// (e.g. for the description saved with it).
	/// </summary>
	public enum HelpDeskTicketProcessStatus
	{
		NoProcess = -1,
		None = 0
	}

	/// <summary>
	/// Direction of a ticket description; the portal writes its own as NotSet.
	/// </summary>
	public enum HelpDeskTicketDescDirection
	{
		NotSet = 0
	}
}
