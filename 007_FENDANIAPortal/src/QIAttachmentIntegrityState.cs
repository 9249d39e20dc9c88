namespace FENDANIA.Portal
{
	/// <summary>
	/// State of an attachment's data that the QI system reports (IAttachment.ISDataState, IntegrityISDataState of
	/// DownloadAttachments). The numbers are those of AttachmentISDataState: an attachment without a state (0) has its
	/// data, 1 is never downloaded (as the attachment factories drop its import flag), 2 and 3 are the two
	/// "no longer usable" states, retried at most every 20 minutes.
	/// </summary>
	public enum QIAttachmentIntegrityState
	{
		Validated = AttachmentISDataState.Exists,
		Invalid = AttachmentISDataState.NotExists,
		NoLongerUsable = AttachmentISDataState.FileUnavailable,
		NoLongerUsableHidden = AttachmentISDataState.DBUnavailable
	}
}
