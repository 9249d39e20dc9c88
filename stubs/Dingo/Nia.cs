// Stands in for Dingo.Authentication.Nia (the NIA national sign-in client, not served): a plain
// stand-in. It builds the redirection addresses to the configured AuthServiceUrl and keeps the
// sign-in result; it does no SAML exchange with a real identity provider.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Web.Hosting;
using Dingo.Authentication.Nia.Serialization;

namespace Dingo.Authentication.Nia
{
    public interface INiaAuthResult
    {
        string SamlResponse { get; }
        string SessionIndex { get; }
        string PersonalId { get; }
        string Saml2Token { get; }
    }

    public class NiaAuthResult : INiaAuthResult
    {
        public NiaAuthResult(string idToken, string accessToken, string sessionIndex, string personalId, DateTime expiresAt, DateTime issuedAt, IDictionary<string, string> attributes, string securityToken)
        {
            IdToken = idToken;
            AccessToken = accessToken;
            SessionIndex = sessionIndex;
            PersonalId = personalId;
            ExpiresAt = expiresAt;
            IssuedAt = issuedAt;
            Attributes = attributes ?? new Dictionary<string, string>();
            Saml2Token = securityToken;
        }

        public string IdToken { get; }
        public string AccessToken { get; }
        public string SessionIndex { get; }
        public string PersonalId { get; }
        public DateTime ExpiresAt { get; }
        public DateTime IssuedAt { get; }
        public IDictionary<string, string> Attributes { get; }
        /// <summary>The SAML2 assertion as XML text.</summary>
        public string Saml2Token { get; }
        public string SamlResponse { get; set; }
        public SecurityToken SecurityToken => string.IsNullOrEmpty(Saml2Token) ? null : Saml2Token.ToSecurityToken();
    }

    public static class Nia
    {
        public static Uri AuthServiceUrl { get; set; }
        public static string Issuer { get; set; }
        public static X509Certificate2 SigningCertificate { get; set; }
        public static X509Certificate2 SignatureVerificationCertificate { get; set; }
        public static X509Certificate2 PublicADUCertificate { get; set; }

        public static void Log(string message)
        {
            System.Diagnostics.Trace.WriteLine("NIA: " + message);
        }

        /// <summary>Loads the certificate when its file exists ("~/" paths are mapped in the web application), else null.</summary>
        public static X509Certificate2 LoadCertificateIfExist(string path, string password = null)
        {
            if (path.StartsWith("~", StringComparison.Ordinal))
                path = HostingEnvironment.MapPath(path);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            return password == null ? new X509Certificate2(path) : new X509Certificate2(path, password);
        }

        /// <summary>Address the browser is sent to for sign-in; the relay state comes back to the caller.</summary>
        public static string GetLoginRedirectionUrl(string application, string state, bool forceLogin)
        {
            if (AuthServiceUrl == null)
                throw new InvalidOperationException("NIA AuthServiceUrl is not set.");
            return AuthServiceUrl.GetLeftPart(UriPartial.Path)
                + "?Issuer=" + Uri.EscapeDataString(Issuer ?? "")
                + "&RelayState=" + Uri.EscapeDataString(application + "|" + state)
                + (forceLogin ? "&ForceAuthn=true" : "");
        }

        /// <summary>Address the browser is sent to for sign-out of the given sign-in session.</summary>
        public static string GetLogoutRedirectionUrl(NiaAuthResult authResult)
        {
            if (AuthServiceUrl == null)
                throw new InvalidOperationException("NIA AuthServiceUrl is not set.");
            return AuthServiceUrl.GetLeftPart(UriPartial.Path)
                + "?Logout=1&Issuer=" + Uri.EscapeDataString(Issuer ?? "")
                + "&SessionIndex=" + Uri.EscapeDataString(authResult?.SessionIndex ?? "");
        }
    }
}

namespace Dingo.Authentication.Nia.Serialization
{
    using System.Xml;

    public static class SecurityTokenSerialization
    {
        /// <summary>Wraps a token given as XML text.</summary>
        public static SecurityToken ToSecurityToken(this string xml)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            return new GenericXmlSecurityToken(doc.DocumentElement, null, DateTime.MinValue, DateTime.MaxValue, null, null, null);
        }

        /// <summary>The XML text of a token made by ToSecurityToken.</summary>
        public static string ToXmlString(this SecurityToken token)
        {
            if (token is GenericXmlSecurityToken xmlToken)
                return xmlToken.TokenXml.OuterXml;
            throw new NotSupportedException("Token type " + token?.GetType().Name + " has no XML form.");
        }
    }
}
