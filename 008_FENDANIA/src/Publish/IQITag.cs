/*
 * A tag entity with a name, a description and a hidden flag.
 */
using FENDANIA.Portal;


namespace FENDANIA.Publish
{	
    public interface IQITag : IQIEntity
    {
        string TagName { get; set; }
        string TagDescription { get; set; }
        bool Hidden { get; set; }
    }
}
