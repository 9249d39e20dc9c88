/*
 * Links an organization to a payment method, each given by its IC and U.
 */
namespace FENDANIA.Shop {
public interface IQIOrganizationPaymentMethod {
long OrganizationIC {
get;
set;
}
int OrganizationU {
get;
set;
}
long PaymentMethodIC {
get;
set;
}
int PaymentMethodU {
get;
set;
}
}
}
