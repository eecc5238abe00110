// Stands in for Google.Apis.Services.BaseClientService: a service with its authenticator; every
// request it sends is first checked against the local drive's sign-in tokens.
using System.Net;
using Google.Apis.Authentication;
using Google.Apis.StandIn;

namespace Google.Apis.Services
{
    public abstract class BaseClientService
    {
        protected BaseClientService(Initializer initializer)
        {
            Authenticator = initializer.Authenticator;
        }

        public IAuthenticator Authenticator { get; private set; }

        /// <summary>
        /// Opens the local drive for one request sent with the authenticator's access token; an
        /// unknown or expired token is refused as Google refuses it.
        /// </summary>
        internal LocalDrive Authorize()
        {
            var token = Authenticator != null ? Authenticator.GetAccessToken() : null;
            var drive = LocalDrive.Open();
            if (!drive.IsAccessTokenValid(token))
            {
                throw new GoogleApiRequestException(HttpStatusCode.Unauthorized, "Invalid Credentials");
            }
            return drive;
        }

        public class Initializer
        {
            public IAuthenticator Authenticator { get; set; }
        }
    }
}
