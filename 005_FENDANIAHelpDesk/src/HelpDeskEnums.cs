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

	/// <summary>
	/// ProcessStatus of a ticket as its factory reads it: Normal (0, to be sent) and Unprocessed (2,
	/// the value its warning names) are the ones after which the full-text index is updated.
	/// </summary>
	public static class TicketProcessStatus
	{
		public const int Normal = 0;
		public const int Unprocessed = 2;
	}

	/// <summary>
	/// ProcessStatus of a description: New (0) is written by the portal; Looked (6) is outside the
	/// send cycle (SyncStatus 0-4 and the service error 5 are the sender's).
	/// </summary>
	public enum HelpDeskTicketDescProcessStatus
	{
		New = 0,
		Looked = 6
	}

	/// <summary>
	/// ProcessStatus of an attachment: below Uploaded (2) its file waits in the temp directory;
	/// NotUploaded (6, outside the send cycle) is an imported one whose file is in the upload directory.
	/// </summary>
	public enum HelpDeskAttachmentProcessStatus
	{
		Uploaded = 2,
		NotUploaded = 6
	}

	/// <summary>
	/// System.ImportMethodType of an imported entity: ImportByUpdate (5) is what the senders set
	/// when they write the ERP's answer back; DataLoad a full load of the data (0 means none).
	/// </summary>
	public enum ImportMethodTypes
	{
		DataLoad = 1,
		ImportByUpdate = 5
	}
}
