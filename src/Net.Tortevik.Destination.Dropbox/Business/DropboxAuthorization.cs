using Spring.Social.Dropbox.Api.Impl;

namespace Net.Tortevik.Destination.Dropbox.Business
{
    /// <summary>
    /// Dropbox sign-in helpers.
    /// </summary>
    internal static class DropboxAuthorization
    {
        /// <summary>
        /// Exchanges the OAuth1 token and secret the template was built with for an OAuth2 token.
        /// </summary>
        internal static AuthToken GetTokenFromOAuth1(DropboxTemplate template)
        {
            return new AuthToken { AccessToken = template.GetOAuth2TokenFromOAuth1() };
        }
    }
}
