/*
 * A TreeView subclass that switches view state off in its constructor. It adds plain properties
 * for the number of levels to expand (default 1), the expand-mark position (default Left), a CSS
 * class prefix and a template token; this class only stores these values and does not apply them
 * itself.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace FENDANIA.Portal.Controls
{
	public  class TreeView : System.Web.UI.WebControls.TreeView
	{
    private int _expandLevelsCount = 1;
    private ExpandMarkPosition _expandMarkPosition = ExpandMarkPosition.Left;
    private string _cssClassPrefix = string.Empty;

    private TokenInfo _tokenInfo = null;


    public TreeView() : base()
    {
      Initialize();
    }

    protected void Initialize()
    {
      // With view state off, the tree's nodes and expansion state are not kept across postbacks,
      // so they have to be rebuilt on each request.
      this.EnableViewState = false;
    }

    public int ExpandLevelsCount
    {
      get { return _expandLevelsCount;}
      set { _expandLevelsCount = value;}
    }


    /// <summary>
    /// Určuje, kde se mají zobrazovat značky pro rozbalení položek stormu
    /// </summary>
    public ExpandMarkPosition ExpandMarkPosition
    {
      get { return this._expandMarkPosition;}
      set { this._expandMarkPosition = value;}    
    }

    /// <summary>
    /// Prefix pro určení CSS stylů dané funkce
    /// </summary>
    public string CssClassPrefix
    {
      get { return _cssClassPrefix;}
      set { _cssClassPrefix = value;}
    }

    public TokenInfo TokenInfo
    {
      get { return _tokenInfo;}
      set { _tokenInfo = value;}
    }
	}
}
