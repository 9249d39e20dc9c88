/*
 * Registration handling. LoginExists checks a login, and UpdateRegistration takes a string
 * dictionary and returns the user, organization, shipping address and person as out values.
 * GetRegistrationXml turns those four objects into XML text, and UpdateRegistrationFromXml reads
 * them from an XmlDocument or an XML string, the ref overloads receiving the four objects by
 * reference.
 */
using System.Collections.Generic;
using System.Xml;


namespace FENDANIA.Portal
{
    public interface IQIRegistrationsController
    {
        bool LoginExists(string login);
        void UpdateRegistration(IDictionary<string, string> regData, out IUser user, out IOrganization organization, out IOrganization shippingAddress, out IPerson person);
        string GetRegistrationXml(IUser user, IOrganization organization, IOrganization shippingAddress, IPerson person);

        void UpdateRegistrationFromXml(XmlDocument doc);
        void UpdateRegistrationFromXml(string xmlData, ref IUser user, ref IOrganization organization, ref IOrganization shippingAddress, ref IPerson person);
        void UpdateRegistrationFromXml(XmlDocument doc, ref IUser user, ref IOrganization organization, ref IOrganization shippingAddress, ref IPerson person);
    }
}
