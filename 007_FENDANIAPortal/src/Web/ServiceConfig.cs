/*
 * Registers an address autocomplete provider in the current service container, then sets a static
 * flag recording that registration ran.
 */
using System.Web;
using TELVINIA.Utils;


namespace FENDANIA.Portal.Web
{
    public static class ServiceConfig
    {
        public static bool isregistred;
        public static void RegisterServices()
        {
            ServiceContainer srv = ServiceContainer.CurrentServiceContainer;
            srv.AddService<IAddressAutocompleteProvider>(new AddressAutocompleteProvider());

            // Set only after AddService returns, so the flag stays false if registration throws.
            isregistred = true;
        }
    }
}
