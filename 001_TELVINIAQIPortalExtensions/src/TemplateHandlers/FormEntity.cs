/*
 * An entity that accepts any property name: the constructor turns off the existence check, and
 * both overrides report every name as present, so arbitrary XML field names can be set.
 */
using TELVINIA.Utils;
using FENDANIA.Portal;

namespace TELVINIA.QIPortal.Extensions.TemplateHandlers
{
    public class FormEntity : GenericEntity
    {
        public FormEntity()
        {
            checkForPropertyExistence = false;
        }

        protected override bool hasProperty(string propertyName, out EntityPropertyOrigin propertyOrigin)
        {
            propertyOrigin = EntityPropertyOrigin.Unknown;
            return true;
        }

        protected override bool HasOwnProperty(string propertyName)
        {
            return true;
        }
    }
}
