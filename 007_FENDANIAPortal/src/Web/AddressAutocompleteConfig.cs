using TELVINIA.Utils;

namespace FENDANIA.Portal.Web {

    /// <summary> Addtress autocomplete services configuration. </summary>
    public static class AddressAutocompleteConfig {

        /// <summary> Is RegisterServices method called ? </summary>
        public static bool IsRegistered {
    		get;
    		private set;
    	}


        /// <summary> Register all services. </summary>
        public static void RegisterServices() {
       		ServiceContainer sc = ServiceContainer.CurrentServiceContainer;
       		IAddressAutocompleteProvider qAutocomplete = new AddressAutocompleteProvider();  
			sc.AddService<IAddressAutocompleteProvider>(qAutocomplete);
            IsRegistered = true;
        }

    }

}
