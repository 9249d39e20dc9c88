using System;
using TELVINIA.Utils.Data;


namespace FENDANIA.Portal
{	
    /// <summary>
    /// Entity with a last-update timestamp.
    /// </summary>
    public interface IQIEntity : IQIObjectBase
    {
        DateTime LastUpdate { get; set; }
    }
}
