// Stands in for Google.Apis.Authentication (IAuthenticator), Google.Apis.Authentication.OAuth2
// (OAuth2Authenticator, GoogleAuthenticationServer) and
// Google.Apis.Authentication.OAuth2.DotNetOpenAuth (NativeApplicationClient): a plain sign-in
// stand-in kept in the local drive folder. A code it showed on its sign-in page and the user
// pastes gives an access and a refresh token; a refresh gives a new access token; an unknown code
// or refresh token is refused.
using System;
using DotNetOpenAuth.OAuth2;
using Google.Apis.StandIn;

namespace Google.Apis.Authentication
{
    /// <summary>
    /// Gives the access token a service request is sent with.
    /// </summary>
    public interface IAuthenticator
    {
        string GetAccessToken();
    }
}

namespace Google.Apis.Authentication.OAuth2
{
    /// <summary>
    /// Asks its provider for the authorization on every request and sends its access token.
    /// </summary>
    public class OAuth2Authenticator<TClient> : IAuthenticator
    {
        private readonly TClient _client;
        private readonly Func<TClient, IAuthorizationState> _authProvider;

        public OAuth2Authenticator(TClient client, Func<TClient, IAuthorizationState> authProvider)
        {
            _client = client;
            _authProvider = authProvider;
        }

        public string GetAccessToken()
        {
            var state = _authProvider(_client);
            return state != null ? state.AccessToken : null;
        }
    }

    public static class GoogleAuthenticationServer
    {
        private static readonly AuthorizationServerDescription description = new AuthorizationServerDescription();

        public static AuthorizationServerDescription Description
        {
            get { return description; }
        }
    }
}

namespace Google.Apis.Authentication.OAuth2.DotNetOpenAuth
{
    public class NativeApplicationClient
    {
        public const string OutOfBandCallbackUrl = "urn:ietf:wg:oauth:2.0:oob";

        public NativeApplicationClient(AuthorizationServerDescription description)
        {
            AuthorizationServer = description;
        }

        public NativeApplicationClient(AuthorizationServerDescription description, string clientIdentifier, string clientSecret)
            : this(description)
        {
            ClientIdentifier = clientIdentifier;
            ClientSecret = clientSecret;
        }

        public AuthorizationServerDescription AuthorizationServer { get; private set; }
        public string ClientIdentifier { get; set; }
        public string ClientSecret { get; set; }

        /// <summary>
        /// Issues a sign-in code and returns the address of the page that shows it (a file in the
        /// local drive folder), where the user would approve the access and copy the code.
        /// </summary>
        public Uri RequestUserAuthorization(IAuthorizationState authorization)
        {
            return LocalDrive.Open().IssueCode();
        }

        /// <summary>
        /// Exchanges a pasted code for an access and a refresh token, kept in the state.
        /// </summary>
        public IAuthorizationState ProcessUserAuthorization(string authorizationCode, IAuthorizationState authorization)
        {
            var drive = LocalDrive.Open();
            drive.RedeemCode(authorizationCode);
            authorization.RefreshToken = drive.IssueRefreshToken();
            IssueAccessToken(drive, authorization);
            return authorization;
        }

        /// <summary>
        /// Gets a new access token unless the current one is still usable for longer than
        /// skipIfUsableLongerThan; returns whether it did.
        /// </summary>
        public bool RefreshToken(IAuthorizationState authorization, TimeSpan? skipIfUsableLongerThan)
        {
            if (skipIfUsableLongerThan.HasValue && authorization.AccessTokenExpirationUtc.HasValue &&
                authorization.AccessTokenExpirationUtc.Value - DateTime.UtcNow > skipIfUsableLongerThan.Value)
            {
                return false;
            }
            var drive = LocalDrive.Open();
            drive.CheckRefreshToken(authorization.RefreshToken);
            IssueAccessToken(drive, authorization);
            return true;
        }

        private static void IssueAccessToken(LocalDrive drive, IAuthorizationState authorization)
        {
            DateTime expiration;
            authorization.AccessToken = drive.IssueAccessToken(out expiration);
            authorization.AccessTokenIssueDateUtc = expiration - LocalDrive.AccessTokenLifetime;
            authorization.AccessTokenExpirationUtc = expiration;
        }
    }
}
