/*
 * Exposes a SOAP web method that returns the text of the DataSet.xml file in the application root.
 */
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.Hosting;
using System.Web.Services;
using System.IO;
using System.Xml.Serialization;

namespace FENDANIA.Portal.Web
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class FormTest : System.Web.Services.WebService
    {
        [WebMethod]
        public string FormData_ex(string login, string pwd, string data)
        {
            // MapPath turns the app-relative path into a physical one; if the file is missing,
            // ReadAllText throws and the caller receives a SOAP fault.
            return System.IO.File.ReadAllText(System.Web.Hosting.HostingEnvironment.MapPath("~/DataSet.xml"));
        }
    }
}
