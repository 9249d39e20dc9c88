/*
 * Adds the IC and U identifier pair, and an Equals overload that compares an object against such a
 * pair.
 */
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{	
    public interface IQIObjectBase : IQIObject
    {
        long IC { get; set; }
        int U { get; set; }

        bool Equals(long ic, int u);
    }
}
