using System.Security.Principal;
using TELVINIA.Utils;

namespace TELVINIA.Utils.Security {
  /// <summary>
  /// Descibes a user principal, that provides authentication and authorization properties and methods for a special user.
  /// </summary>
  public interface IUserPrincipal : IPrincipal, IAuthorization {
    /// <summary>
    /// Duplicates the identity's authentication state for quick checks.
    /// </summary>
    bool IsAuthenticated { get; }

    UserIdentity UserIdentity { get; }
  }
}
