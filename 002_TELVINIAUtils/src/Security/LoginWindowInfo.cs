using System.Windows.Forms;

namespace TELVINIA.Utils.Security {
  /// <summary>
  /// What a login with GUI (IAppSecurityProvider.Login) needs to show its login window: the owner
  /// window and the window title.
  /// </summary>
  public class LoginWindowInfo {
    public LoginWindowInfo(IWin32Window owner, string title) {
      Owner = owner;
      Title = title;
    }

    public IWin32Window Owner { get; private set; }

    public string Title { get; private set; }
  }
}
