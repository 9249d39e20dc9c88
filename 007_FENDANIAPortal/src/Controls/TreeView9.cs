/*
 * A separate type name for the portal TreeView; all behaviour is inherited unchanged.
 */
using System.Web.UI;


namespace FENDANIA.Portal.Controls
{
  public class TreeView9 : TreeView
  {
    public TreeView9() : base()
    {
    }
  }
}
