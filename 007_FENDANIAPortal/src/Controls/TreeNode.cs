using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace FENDANIA.Portal.Controls
{
  public class TreeNode : System.Web.UI.WebControls.TreeNode
	{
    private string _cssClass = string.Empty;
    
	  public TreeNode()
		{
		}

    //
    // Summary:
    //     Initializes a new instance of the System.Web.UI.WebControls.TreeNode class
    //     using the specified System.Web.UI.WebControls.TreeView owner.
    //
    // Parameters:
    //   owner:
    //     The System.Web.UI.WebControls.TreeView that owns the System.Web.UI.WebControls.TreeNode.
    protected internal TreeNode(System.Web.UI.WebControls.TreeView owner, bool isRoot) : base(owner, isRoot)
    {

    }
    public TreeNode(string text) : base(text)
    {
    }
    
    //
    // Summary:
    //     Initializes a new instance of the System.Web.UI.WebControls.TreeNode class
    //     using the specified text and value.
    //
    // Parameters:
    //   text:
    //     A string that is used to label the System.Web.UI.WebControls.TreeNode
    //     object.
    //
    //   value:
    //     The value used to determine when to perform the post back.
    public TreeNode(string text, string value) : base(text, value)
    {
    }
    
    // Summary:
    //     Initializes a new instance of the System.Web.UI.WebControls.TreeNode class
    //     using the specified text, value, and image URL.
    //
    // Parameters:
    //   text:
    //     A string that is used to label the System.Web.UI.WebControls.TreeNode
    //     object.
    //
    //   value:
    //     The value used to determine when to perform the post back.
    //
    //   imageUrl:
    //     The URL of an image.
    public TreeNode(string text, string value, string imageUrl) : base(text, value, imageUrl)
    {}

    //
    // Summary:
    //     Initializes a new instance of the System.Web.UI.WebControls.TreeNode class
    //     using the specified text, value, image URL, navigation URL, and target.
    //
    // Parameters:
    //   text:
    //     A string that is used to label the System.Web.UI.WebControls.TreeNode
    //     object.
    //
    //   value:
    //     The value used to determine when to perform the post back.
    //
    //   imageUrl:
    //     The URL of an image.
    //
    //   navigateUrl:
    //     The URL to navigate to when a selected tree node is clicked. When specifying
    //     the navigateUrl parameter it is also necessary to add a reference to System.Web
    //     in your page or Web application project.
    //
    //   target:
    //     The target window or frame to load the Web page linked to when the tree
    //     node is clicked.
    public TreeNode(string text, string value, string imageUrl, string navigateUrl, string target) : base(text, value, imageUrl, navigateUrl, target)
    {}

    /// <summary>
    /// CSS styl třídy uzlu.
    /// </summary>
    public string CssClass
    {
      get { return _cssClass;}
      set { _cssClass = value;}
    }
	}
}
