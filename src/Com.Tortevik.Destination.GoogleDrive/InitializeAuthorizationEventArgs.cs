using System;
using DotNetOpenAuth.OAuth2;
using Google.Apis.Authentication.OAuth2.DotNetOpenAuth;

namespace Com.Tortevik.Destination.GoogleDrive
{
    /// <summary>
    /// Represents data needed during InitializeAuthorization
    /// </summary>
    internal class InitializeAuthorizationEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        internal InitializeAuthorizationEventArgs(Uri authUri, NativeApplicationClient client, IAuthorizationState state)
        {
            // The three values are fixed at construction and cannot be replaced by handlers.
            AuthUri = authUri;
            Client = client;
            // Result starts null and is the only member a handler can set, so the raiser reads it
            // back to get the authorization outcome.
            State = state;
        }

        /// <summary>
        /// Gets or private AuthUri
        /// </summary>
        internal Uri AuthUri { get; private set; }

        /// <summary>
        /// Gets or private Client
        /// </summary>
        internal NativeApplicationClient Client { get; private set; }

        /// <summary>
        /// Gets or private State
        /// </summary>
        internal IAuthorizationState State { get; private set; }

        /// <summary>
        /// Gets or internal Result
        /// </summary>
        internal IAuthorizationState Result { get; set; }
    }
}
