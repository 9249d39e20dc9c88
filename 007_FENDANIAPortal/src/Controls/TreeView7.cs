/*
 * A separate type name for the portal TreeView; all behaviour is inherited unchanged.
 */
using System.Web.UI;


namespace FENDANIA.Portal.Controls
{
  public class TreeView7 : TreeView
  {
    public TreeView7() : base()
    {
    }
  }
}
