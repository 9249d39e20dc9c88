namespace FENDANIA.Portal
{
    /// <summary>
    /// Marks an object of the QI application server (entities keyed by IC and U, baskets, ...).
    /// </summary>
    public interface IQIObject
    {
    }
}
