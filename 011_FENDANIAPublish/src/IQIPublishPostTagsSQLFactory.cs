namespace FENDANIA.Publish
{
	/// <summary>
	/// IQIPublishPostTagsSQLFactory handles SQL Queries used while using Post Tags
	/// </summary>
	public interface IQIPublishPostTagsSQLFactory 
	{

		/// <summary>
		/// Creates a part of SQL Condition Clause for specified QIPublishPost.
		/// </summary>
		/// <param name="postIC">Post ItemCode value.</param>
		/// <param name="postU">Post Unit value.</param>
		/// <returns>A part of SQL condition clause for specified post.</returns>
		TELVINIA.Utils.Data.Condition SetPostCondition(long postIC, int postU, TELVINIA.Utils.Data.Condition condition);

		/// <summary>
		/// Creates a part of SQL Condition Clause for specified QITag either in QIPublishPostTags subselect.
		/// </summary>
		/// <param name="tagIC">Tag ItemCode value.</param>
		/// <param name="tagU">Tag Unit value.</param>
		/// <returns>A part of SQL Condition clause for specified tag.</returns>
		TELVINIA.Utils.Data.Condition SetTagConditionForPost(long tagIC, int tagU, TELVINIA.Utils.Data.Condition condition);

		/// <summary>
		/// Creates a part of SQL Condition Clause for specified QITag either in QIPublishPostTags subselect.
		/// </summary>
		/// <param name="tagName">Case sensitive Tag ShortName custom attribute value.</param>
		/// <param name="compOp">Comparison operator for Condition. i.e. EQUALS, LIKE, etc.</param>
		/// <returns>A part of SQL Condition clause for specified tag ShortName.</returns>
		TELVINIA.Utils.Data.Condition SetTagConditionForPost(string tagName, TELVINIA.Utils.Data.Condition condition, TELVINIA.Utils.Data.ComparsionOperator compOp);
	}
}
