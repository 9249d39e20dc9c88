/*
 * Links an organization to a shipment method, each given by its IC and U.
 */
namespace FENDANIA.Shop {
public interface IQIOrganizationShipmentMethod {
long OrganizationIC {
get;
set;
}
int OrganizationU {
get;
set;
}
long ShipmentMethodIC {
get;
set;
}
int ShipmentMethodU {
get;
set;
}
}
}
