using System;
using System.Security.Principal;
using TELVINIA.Utils;

namespace TELVINIA.Utils.Security {
  /// <summary>
  /// Interface provides all properties and methods for checking the user 
  /// relationship to a specific application or object.
  /// </summary>
  /// <remarks>
  /// <para>The methods in the methods determine user relationship to a specific application objects. 
  /// For instance whether the user is in a defined role to a application and whether the user with 
  /// the guid identifier has access rights.</para>
  /// </remarks>
  public interface IAuthorization {
    /// <summary>
    /// Each check takes the function either by Guid or by name.
    /// </summary>
    bool CheckAccess(Guid functionGuid, string operation);

    bool CheckAccess(string function, string operation);

    /// <summary>
    /// Any returns true if at least one operation is allowed, All only if every operation is.
    /// </summary>
    bool CheckAccessAny(Guid functionGuid, string[] operations);

    bool CheckAccessAny(string function, string[] operations);

    bool CheckAccessAll(Guid functionGuid, string[] operations);

    bool CheckAccessAll(string function, string[] operations);

    /// <summary>
    /// Returns one result per operation, in the same order as the input array.
    /// </summary>
    bool[] CheckAccess(Guid functionGuid, string[] operations);

    bool[] CheckAccess(string function, string[] operations);

    bool IsInRole(Guid functionGuid, string role);

    bool IsInRole(string function, string role);

    /// <summary>
    /// Any, All and the array form follow the same pattern as the CheckAccess variants.
    /// </summary>
    bool IsInAnyRole(Guid functionGuid, string[] roles);

    bool IsInAnyRole(string function, string[] roles);

    bool IsInAllRoles(Guid functionGuid, string[] roles);

    bool IsInAllRoles(string function, string[] roles);

    bool[] IsInRoles(Guid functionGuid, string[] roles);

    bool[] IsInRoles(string function, string[] roles);
  }
}
