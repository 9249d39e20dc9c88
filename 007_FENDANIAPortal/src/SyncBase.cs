using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
    /// <summary>
    /// State of an item (log, registration, order, ticket, ...) that is sent to the QI system (its column ProcessStatus).
    /// </summary>
    public enum SyncStatus
    {
        /// <summary>to be sent (also a NULL status)</summary>
        Waiting = 0,
        InProgress = 1,
        Success = 2,
        /// <summary>the QI system's web service answered with an error; sent again</summary>
        SoapError = 3,
        /// <summary>sending failed otherwise; sent again</summary>
        UnknownError = 4
    }

    /// <summary>
    /// Base of the classes that send items to the QI system: the condition of the items still to send.
    /// </summary>
    public abstract class SyncBase
    {
        /// <summary>
        /// Items whose ProcessStatus is waiting (or not set) when <paramref name="includeWaiting"/>, and those that failed when
        /// <paramref name="includeErrors"/>.
        /// </summary>
        public virtual Condition GetStatusCondition(bool includeWaiting, bool includeErrors)
        {
            Condition condition = null;
            if (includeWaiting)
            {
                condition = new Data.SqlEntityCondition("ProcessStatus", null, ComparsionOperator.IsNull)
                    .Or("ProcessStatus", (int)SyncStatus.Waiting, ComparsionOperator.Equals);
            }
            if (includeErrors)
            {
                Condition errors = new Data.SqlEntityCondition("ProcessStatus", new[] { (int)SyncStatus.SoapError, (int)SyncStatus.UnknownError }, ComparsionOperator.In);
                condition = condition == null ? errors : condition.Or(errors);
            }
            return condition ?? new Data.SqlEntityCondition();
        }
    }
}
