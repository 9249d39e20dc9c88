/*
 * Specializes SendMail only by overriding defaultTokenName to return "GoodsItemMail". The
 * constructor passes the entity definition straight to the base class and adds nothing else.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using FENDANIA.Portal;
using System.Web;
using System.Net.Mail;
using TELVINIA.Utils;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace TELVINIA.QIPortal.Extensions.TemplateHandlers
{
  public class GoodsItemMail : SendMail
  {
    public GoodsItemMail(EntityDefinition definition)
      : base(definition)
    {
    }

    protected override string defaultTokenName
    {
      get
      {
        return "GoodsItemMail";
      }
    }
  }
}
