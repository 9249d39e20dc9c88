namespace FENDANIA.Publish
{
	/// <summary>
	/// IQIPublishPostAttachmentSQLFactory handles SQL Queries used while using Post Attachments
	/// </summary>
	internal interface IQIPublishPostAttachmentSQLFactory
	{
		/// <summary>
		/// Method represents final step (in current design) within import process of QIPublishPostAttachments. Sets IsValid bit to all newly imported with Valid bit atribute.
		/// </summary>
		/// <returns>TRUE when success</returns>

		bool FinishImportComplementaryTempTable();
	}
}
