using System;

namespace TELVINIA.Utils.Security {
  /// <summary>
  /// The service that answers the authorization checks of the current user. UserPrincipal looks it
  /// up in its service provider and hands each IAuthorization check on to it.
  /// </summary>
  public interface IAuthorizationProvider : IAuthorization {
  }
}
