using System.Collections.Specialized;
using System.Security.Principal;
using System.Windows.Forms;

namespace TELVINIA.Utils.Security {
  /// <summary>
  /// Provides all properties and methods for authentication, authorization and login.<br/>
  /// Normative for all implementations of the login, authentication and authorization.
  /// </summary>
  public interface IAppSecurityProvider : IAuthenticationProvider,
                                          IAuthorizationProvider,
                                          IAuthorization {
    /// <remarks>
    /// <para>Obecný login bez GUI pomocí parametrů.</para>
    /// <para>Parameters is an application specific and allows to pass temporary objects, such as login password, etc.</para>
    /// </remarks>
    IIdentity Login(string parameters);

    /// <remarks>Obecný login s GUI pomocí parametrů.</remarks>
    IIdentity Login(string parameters, LoginWindowInfo loginInfo);

    /// <summary>
    /// The principal of the logged-in user, which carries its own authorization checks.
    /// </summary>
    IUserPrincipal UserPrincipal { get; }

    /// <summary>
    /// Checks access against a set of named properties instead of against a function and an
    /// operation.
    /// </summary>
    bool CheckAccess(NameValueCollection properties);
  }
}
