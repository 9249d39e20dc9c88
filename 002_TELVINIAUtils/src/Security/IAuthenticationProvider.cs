using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;

namespace TELVINIA.Utils.Security {
  /// <summary>
  /// Interface provides all properties and methods for subscribers authentication.
  /// </summary>
  /// <remarks>
  /// 	<para>Provides methods for an authentication, authorization and obtaining informations about a subscriber.</para>
  /// 	<para>Defines abstraction layer communication with security managment classes.</para>
  /// 	<para>Supports methods for obtaining user identity, default login security code, login security code used for the new subscriber, etc.</para>
  /// </remarks>
  public interface IAuthenticationProvider {
    /// <summary>
    /// Authenticates the subscriber with the name <c>userName</c> and password <c>password</c>, returns the user identity.
    /// </summary>
    /// <param name="userName">user login name</param>
    /// <param name="password">user password in plain or hashed format</param>
    /// <param name="additionalArgs">array of additional methods arguments</param>
    IIdentity Authenticate(string userName, string password, params object[] additionalArgs);
  }
}
