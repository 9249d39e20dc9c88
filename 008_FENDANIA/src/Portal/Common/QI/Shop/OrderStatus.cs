using TELVINIA.Utils.Data;
using FENDANIA.Portal;
using FENDANIA.Shop;


namespace FENDANIA.Portal.Common.QI.Shop
{
    /// <summary>
    /// Ordered order states; values count up from Registered = 0.
    /// </summary>
    public enum OrderStatus
    {
        Registered = 0,
        Confirmed,
        InWebProgress,
        Closed,
        InTechnologicalDevice,
        // A registered order waits in the queue; on-hold orders are below it.
        InQueue = Registered,
    }
}
