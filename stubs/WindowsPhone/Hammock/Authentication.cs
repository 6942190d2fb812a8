// Stand-in of Hammock's credentials: Basic and OAuth 1.0a (HMAC-SHA1 header signing, and xAuth client authentication).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Hammock.Authentication
{
    public interface IWebCredentials
    {
    }
}

namespace Hammock.Authentication.Basic
{
    public class BasicAuthCredentials : IWebCredentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}

namespace Hammock.Authentication.OAuth
{
    /// <summary>
    /// Hammock's versions of these enums have more values: request and access token types,
    /// plain-text and RSA-SHA1 signing, and URL or post-body parameter handling.
    /// </summary>
    public enum OAuthType { ProtectedResource, ClientAuthentication }

    public enum OAuthSignatureMethod { HmacSha1 }

    public enum OAuthParameterHandling { HttpAuthorizationHeader }

    public class OAuthCredentials : IWebCredentials
    {
        public OAuthType Type { get; set; }
        public OAuthSignatureMethod SignatureMethod { get; set; }
        public OAuthParameterHandling ParameterHandling { get; set; }
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        public string Token { get; set; }
        public string TokenSecret { get; set; }
        public string Version { get; set; }
        public string ClientUsername { get; set; }
        public string ClientPassword { get; set; }

        /// <summary>xAuth sends the user's name and password as request parameters.</summary>
        internal List<KeyValuePair<string, string>> GetExtraParameters()
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            if (Type == OAuthType.ClientAuthentication)
            {
                list.Add(new KeyValuePair<string, string>("x_auth_mode", "client_auth"));
                list.Add(new KeyValuePair<string, string>("x_auth_password", ClientPassword ?? ""));
                list.Add(new KeyValuePair<string, string>("x_auth_username", ClientUsername ?? ""));
            }
            return list;
        }

        /// <summary>
        /// SignatureMethod and ParameterHandling are never read: this always signs with HMAC-SHA1
        /// and returns an Authorization header value.
        /// </summary>
        internal string GetAuthorizationHeader(string method, string url, List<KeyValuePair<string, string>> requestParameters)
        {
            List<KeyValuePair<string, string>> oauth = new List<KeyValuePair<string, string>>();
            oauth.Add(new KeyValuePair<string, string>("oauth_consumer_key", ConsumerKey ?? ""));
            oauth.Add(new KeyValuePair<string, string>("oauth_nonce", Guid.NewGuid().ToString("N").Substring(0, 16)));
            oauth.Add(new KeyValuePair<string, string>("oauth_signature_method", "HMAC-SHA1"));
            oauth.Add(new KeyValuePair<string, string>("oauth_timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()));
            if (Type == OAuthType.ProtectedResource && !string.IsNullOrEmpty(Token))
            {
                oauth.Add(new KeyValuePair<string, string>("oauth_token", Token));
            }
            oauth.Add(new KeyValuePair<string, string>("oauth_version", Version ?? "1.0"));

            Uri uri = new Uri(url);
            string baseUrl = uri.Scheme.ToLowerInvariant() + "://" + uri.Host.ToLowerInvariant()
                + (uri.IsDefaultPort ? "" : ":" + uri.Port) + uri.AbsolutePath;
            string normalized = string.Join("&", requestParameters.Concat(oauth)
                .Select(p => Escape(p.Key) + "=" + Escape(p.Value))
                .OrderBy(s => s, StringComparer.Ordinal));
            string signatureBase = method.ToUpperInvariant() + "&" + Escape(baseUrl) + "&" + Escape(normalized);
            string key = Escape(ConsumerSecret) + "&" + (Type == OAuthType.ProtectedResource ? Escape(TokenSecret) : "");
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
            {
                string signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
                oauth.Add(new KeyValuePair<string, string>("oauth_signature", signature));
            }
            return "OAuth " + string.Join(",", oauth.Select(p => p.Key + "=\"" + Escape(p.Value) + "\""));
        }

        private static string Escape(string s)
        {
            return Uri.EscapeDataString(s ?? "");
        }
    }
}
