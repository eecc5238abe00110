using System;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Security.Authentication;

namespace Net.Tortevik.Destination.SkyDrive.Business
{
    /// <summary>
    /// Represents authentication info.
    /// </summary>
    public class AuthInfo
    {
        public AuthInfo()
        {
        }

        public AuthInfo(string data)
            : this(JObject.Parse(data))
        {
        }

        /// <summary>
        /// A reply carrying "error" throws AuthenticationException as "error: description", and no
        /// tokens are read. A missing string field becomes an empty string.
        /// </summary>
        public AuthInfo(JObject data)
        {
            var error = data.GetPropertyValue("error", string.Empty);
            if (!string.IsNullOrEmpty(error))
            {
                var description = data.GetPropertyValue("error_description", string.Empty);

                throw new AuthenticationException(string.Format("{0}: {1}", error, description));
            }


            // Issue and expiry share one timestamp taken before parsing. Expiry is issue time plus
            // expires_in seconds, or 3600 seconds when the field is missing or not an integer. For
            // example, expires_in 3600 at 10:00:00 UTC gives 11:00:00.
            var now = DateTime.UtcNow;
            TokenType = data.GetPropertyValue("token_type", string.Empty);
            AccessTokenIssueDateUtc = now;
            var expiresIn = data.GetIntValue("expires_in");
            AccessTokenExpirationUtc = expiresIn.HasValue ? now.AddSeconds(expiresIn.Value) : now.AddSeconds(3600); // default 1 hour
            AccessToken = data.GetPropertyValue("access_token", string.Empty);
            RefreshToken = data.GetPropertyValue("refresh_token", string.Empty);
            AuthenticationToken = data.GetPropertyValue("authentication_token", string.Empty);
        }

        #region Properties

        /// <summary>
        /// Gets the type of the token.
        /// </summary>
        /// <value>
        /// Token type, i.e. Bearer.
        /// </value>
        public string TokenType { get; set; }

        /// <summary>
        /// Gets the issue date of the Access Token.
        /// </summary>
        /// <value>
        /// Access Token issue date (UTC).
        /// </value>
        public DateTime AccessTokenIssueDateUtc { get; set; }

        /// <summary>
        /// Gets the expiration date of the Access Token.
        /// </summary>
        /// <value>
        /// Access Token expiration date (UTC).
        /// </value>
        public DateTime AccessTokenExpirationUtc { get; set; }

        /// <summary>
        /// Gets the access token.
        /// </summary>
        /// <value>
        /// Access Token.
        /// </value>
        public string AccessToken { get; set; }

        /// <summary>
        /// Gets the refresh token.
        /// </summary>
        /// <value>
        /// Refresh Token.
        /// </value>
        public string RefreshToken { get; set; }

        /// <summary>
        /// Gets the authentication token.
        /// </summary>
        /// <value>
        /// Authentication Token.
        /// </value>
        public string AuthenticationToken { get; set; }

        #endregion

        
        #region Operations

        /// <summary>
        /// The token endpoint; the appSettings key SkyDrive.TokenUrl points it elsewhere.
        /// </summary>
        internal static string TokenUrl
        {
            get { return System.Configuration.ConfigurationManager.AppSettings["SkyDrive.TokenUrl"] ?? "https://login.live.com/oauth20_token.srf"; }
        }

        /// <summary>
        /// Exchanges the stored refresh token for a new token set with a form-encoded POST. With
        /// ParameterType.RequestBody, RestSharp uses the parameter name as the content type.
        /// Transport and service errors are thrown through ResponseChecker, and an "error" field in
        /// the reply throws from the constructor. A new instance is returned and authInfo itself is
        /// not changed.
        /// </summary>
        internal static AuthInfo RequestRefresh(AuthInfo authInfo)
        {
            var restClient = new RestClient(TokenUrl) { UserAgent = Provider.GetUserAgent() };
            var request = new RestRequest(Method.POST);
            request.AddParameter("application/x-www-form-urlencoded", string.Format("client_id={0}&client_secret={1}&redirect_uri={2}&grant_type=refresh_token&refresh_token={3}", 
                    SkyDriveConfigurationInfo.ClientId, SkyDriveConfigurationInfo.ClientSecret, SkyDriveConfigurationInfo.RedirectUri, authInfo.RefreshToken), ParameterType.RequestBody);
            var response = restClient.Execute(request);

            Exception exception;
            if (ResponseChecker.HasError(response, out exception))
                throw exception;

            return new AuthInfo(response.Content);
        }

        #endregion
    }
}
