/*
 * Extends the filter controller so that a common ticket Condition can be set on it.
 */
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
    public interface IHelpDeskFilterController : IFilterController
    {
        void SetCommonTicketCondition(Condition commonCondition);
    }
}
