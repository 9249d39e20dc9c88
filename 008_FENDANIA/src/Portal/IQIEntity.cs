using System;
using TELVINIA.Utils.Data;


namespace FENDANIA.Portal
{	
    /// <summary>
    /// Entity with a last-update timestamp; a portal entity (callers use it through IEntity).
    /// </summary>
    public interface IQIEntity : IQIObjectBase, IEntity
    {
        DateTime LastUpdate { get; set; }
    }
}
