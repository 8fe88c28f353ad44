/*
 * Signs one HTTP request with OAuth 1.0 and returns the value for its Authorization header. The
 * constructor stores the app and access credentials. Each call to getAuthorizationHeader draws a
 * fresh nonce and timestamp. It builds the signature base string from the method, the URL without
 * its query, and the sorted, encoded parameters, then signs it with HMAC-SHA1. The header lists
 * the oauth_ parameters followed by the signature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace navigator
{
    // Builds the OAuth 1.0 Authorization header that the Cardmarket API asks for on every request.
    class OAuthHeader
    {
        private string appToken;
        private string appSecret;
        private string accessToken;
        private string accessSecret;
        private string signatureMethod;
        private string version;

        public OAuthHeader(string appToken, string appSecret, string accessToken, string accessSecret, string signatureMethod, string version)
        {
            this.appToken = appToken;
            this.appSecret = appSecret;
            this.accessToken = accessToken;
            this.accessSecret = accessSecret;
            this.signatureMethod = signatureMethod;
            this.version = version;
        }

        public string getAuthorizationHeader(string method, string url)
        {
            // A 32-hex-digit nonce and the current Unix time in seconds are drawn per call, so two
            // headers never carry the same nonce.
            string nonce = Guid.NewGuid().ToString("N");
            string timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();

            // The oauth_ parameters, each name with its value.
            List<KeyValuePair<string, string>> oAuthParams = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("oauth_version", version),
                new KeyValuePair<string, string>("oauth_timestamp", timestamp),
                new KeyValuePair<string, string>("oauth_nonce", nonce),
                new KeyValuePair<string, string>("oauth_consumer_key", appToken),
                new KeyValuePair<string, string>("oauth_token", accessToken),
                new KeyValuePair<string, string>("oauth_signature_method", signatureMethod)
            };

            // The base string holds the URL without its query; the query's parameters join the oauth_ ones.
            string[] urlParts = url.Split('?', 2);
            // Pairs are percent-encoded before sorting, because the signature uses the encoded
            // forms.
            List<KeyValuePair<string, string>> signedParams = oAuthParams.Select(p => new KeyValuePair<string, string>(Encode(p.Key), Encode(p.Value))).ToList();
            if (urlParts.Length == 2)
            {
                foreach (string pair in urlParts[1].Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] nameValue = pair.Split('=', 2);
                    // Query parts are unescaped and then encoded again, so an escaped value is not
                    // encoded twice: 'a%20b' signs as 'a%20b', not 'a%2520b'. A part without '='
                    // gets an empty value.
                    signedParams.Add(new KeyValuePair<string, string>(Encode(Uri.UnescapeDataString(nameValue[0])), Encode(nameValue.Length == 2 ? Uri.UnescapeDataString(nameValue[1]) : "")));
                }
            }
            // Sorting is ordinal, by key and then by value. For example, idGame=1 and
            // isSealed=true sort before every oauth_ pair.
            string paramString = string.Join("&", signedParams.OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
            // For a GET of base/stock/file?idGame=1 this gives "GET&" + encoded base/stock/file +
            // "&" + the encoded, sorted parameter string.
            string baseString = method.ToUpperInvariant() + "&" + Encode(urlParts[0]) + "&" + Encode(paramString);

            string signature;
            // The signing key is the encoded app secret, then '&', then the encoded access secret.
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(Encode(appSecret) + "&" + Encode(accessSecret))))
            {
                signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(baseString)));
            }

            // The realm keeps the full URL with its query. The oauth_ pairs follow in list order,
            // not sorted. The Base64 signature is encoded because it can contain '+', '/' and '='.
            return "OAuth realm=\"" + url + "\", "
                + string.Join(", ", oAuthParams.Select(p => p.Key + "=\"" + Encode(p.Value) + "\""))
                + ", oauth_signature=\"" + Encode(signature) + "\"";
        }

        // RFC 3986 percent-encoding: all but the unreserved characters.
        private static string Encode(string value)
        {
            // A null input becomes an empty string, so a missing credential is signed as empty
            // instead of throwing.
            return Uri.EscapeDataString(value ?? "");
        }
    }
}
