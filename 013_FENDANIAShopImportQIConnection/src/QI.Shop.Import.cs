namespace QI.Shop.Import.QIConnection {
    
    
    // The proxy under the name callers use when config names none
    // ("QI.Shop.Import.QIConnection.AppServerService, QI.Shop.Import"): the full client, with
    // compressed responses and LoginMobileExt.
    public class AppServerService : FENDANIA.Shop.Import.QIConnection.QIAppServerService {
    }
}
