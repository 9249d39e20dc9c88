/*
 * Defines a security token that carries an id, key material, a principal and named properties,
 * each added with a PropertyOption. It reports its state through IsCurrent, IsExpired and
 * RequiresRenewal.
 */
using System.IdentityModel.Tokens;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

namespace TELVINIA.Utils.Security {
  public interface ISecurityToken {
    /// <summary>
    /// Equals(object) and GetHashCode are met by any class through System.Object, so an
    /// implementation that redefines equality must override both together.
    /// </summary>
    bool Equals(ISecurityToken token);
    bool Equals(object obj);
    int GetHashCode();

    /// <param name="name"></param>
    /// <param name="value"></param>
    /// <param name="propertyOption"></param>
    void AddProperty(string name, object value, PropertyOption propertyOption);

    /// <param name="name"></param>
    void RemoveProperty(string name);

    /// <param name="name"></param>
    /// <returns></returns>
    object GetProperty(string name);

    string Id { get; set; }

    bool IsCurrent { get; }

    bool IsExpired { get; }

    byte[] Key { get; }

    byte[] KeyIdentifier { get; }

    /// <summary>
    /// Gets the key info.
    /// </summary>
    System.Security.Cryptography.Xml.KeyInfo KeyInfo { get; }

    IPrincipal Principal { get; set; }

    bool RequiresRenewal { get; }

    bool SupportsDataEncryption { get; }

    bool SupportsDigitalSignature { get; }

    string TokenType { get; }

    byte[] PasswordDigest { get; }
  }
}
