/*
 * Builds an OAuth token from a JSON token-endpoint response and can trade a refresh token for a
 * new one. The JObject constructor turns a non-empty "error" field into an
 * AuthenticationException. Otherwise it copies the access and refresh tokens and stamps issue and
 * expiry times in UTC. RequestRefresh posts a refresh_token grant through RestSharp and lets
 * ResponseChecker turn a failed response into an exception. On success it parses the body through
 * the string constructor.
 */
using System;
using System.Configuration;
using System.Security;
using System.Security.Authentication;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    public class AuthToken
    {
        /// <summary>
        /// Leaves both tokens null and both dates at DateTime.MinValue, for callers that fill the
        /// properties themselves.
        /// </summary>
        public AuthToken()
        {
            
        }

        public AuthToken(string data)
            : this(JObject.Parse(data))
        {
            
        }

        public AuthToken(JObject data)
        {
            var error = data.GetPropertyValue("error", string.Empty);
            if (!string.IsNullOrEmpty(error))
            {
                var errorDescription = data.GetPropertyValue("error_description", string.Empty);
                throw new AuthenticationException(string.Format("{0}: {1}", error, errorDescription));
            }

            // One captured instant is used for both the issue date and the expiry, so their
            // difference is exactly the lifetime.
            var now = DateTime.UtcNow;
            
            AccessToken = data.GetPropertyValue("access_token", string.Empty);
            RefreshToken = data.GetPropertyValue("refresh_token", string.Empty);
            AccessTokenIssueDateUtc = now;

            var expiresIn = data.GetIntValue("expires_in");
            // Expiry is issue time plus expires_in seconds; with expires_in 1800 it is 30 minutes
            // after issue. When expires_in yields no value, one hour is assumed.
            AccessTokenExpirationUtc = expiresIn.HasValue ? now.AddSeconds(expiresIn.Value) : now.AddSeconds(3600);
        }

        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        
        public DateTime AccessTokenIssueDateUtc { get; set; }
        public DateTime AccessTokenExpirationUtc { get; set; }

        internal static AuthToken RequestRefresh(AuthToken authToken)
        {
            // The token endpoint comes from the Boxcom.TokenUri app setting, with a built-in
            // endpoint when that setting is absent.
            var client = new RestClient(ConfigurationManager.AppSettings["Boxcom.TokenUri"] ?? "https://api.box.com/oauth2/token");
            var request = new RestRequest(Method.POST)
                .AddParameter("grant_type", "refresh_token", ParameterType.GetOrPost)
                .AddParameter("refresh_token", authToken.RefreshToken, ParameterType.GetOrPost)
                .AddParameter("client_id", "YOUR_BOX_CLIENT_ID", ParameterType.GetOrPost)
                .AddParameter("client_secret", "YOUR_BOX_CLIENT_SECRET", ParameterType.GetOrPost);
            var response = client.Execute(request);

            Exception exception;
            if (ResponseChecker.HasError(response, out exception))
            {
                throw exception;
            }

            return new AuthToken(response.Content);
        }

    }
}
