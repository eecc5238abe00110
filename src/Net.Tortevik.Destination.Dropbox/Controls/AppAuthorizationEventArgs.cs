using System;
using Net.Tortevik.Destination.Dropbox.Business;

namespace Net.Tortevik.Destination.Dropbox.Controls
{
    /// <summary>
    /// Holds either the OAuth2 token of a sign-in or its error; each constructor sets only one,
    /// leaving the other null.
    /// </summary>
    public class AppAuthorizationEventArgs : EventArgs
    {
        public AppAuthorizationEventArgs(AuthToken accessToken)
        {
            AccessToken = accessToken;
        }

        public AppAuthorizationEventArgs(Exception error)
        {
            Error = error;
        }

        public AuthToken AccessToken { get; private set; }
        public Exception Error { get; private set; }
    }
}
