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

	/// <summary>
	/// How the values of a list filter attribute are chosen (ValuesSelectionType: 2 is a range,
	/// 3 a yes/no, as the filter controller reads them).
	/// </summary>
	public enum FilterValuesSelectionType
	{
		Multi = 1
	}

	/// <summary>
	/// What a list filter attribute's items show (ValuesDisplayType); Value: the values themselves.
	/// </summary>
	public enum FilterValuesDisplayType
	{
		Value = 1
	}
}
