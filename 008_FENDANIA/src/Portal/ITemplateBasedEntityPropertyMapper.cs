/*
 * A property mapper whose extra GetProperty overload also receives the TokenInfo.
 */
namespace FENDANIA.Portal
{
    public interface ITemplateBasedEntityPropertyMapper : IEntityPropertyMapper
    {
        object GetProperty(IEntity entity, string propertyName, TokenInfo tokenInfo);
    }
}
