// Stands in for DotNetOpenAuth.OAuth2's IAuthorizationState, AuthorizationState and
// AuthorizationServerDescription: the tokens of one sign-in and the sign-in server.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DotNetOpenAuth.OAuth2
{
    public interface IAuthorizationState
    {
        Uri Callback { get; set; }
        string AccessToken { get; set; }
        string RefreshToken { get; set; }
        DateTime? AccessTokenExpirationUtc { get; set; }
        DateTime? AccessTokenIssueDateUtc { get; set; }
    }

    public class AuthorizationState : IAuthorizationState
    {
        public AuthorizationState(IEnumerable<string> scopes)
        {
            Scope = new HashSet<string>(scopes ?? Enumerable.Empty<string>());
        }

        public HashSet<string> Scope { get; private set; }
        public Uri Callback { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime? AccessTokenExpirationUtc { get; set; }
        public DateTime? AccessTokenIssueDateUtc { get; set; }
    }

    /// <summary>
    /// The sign-in server a client signs in with; the stand-in's server is the local drive folder.
    /// </summary>
    public class AuthorizationServerDescription
    {
    }
}
