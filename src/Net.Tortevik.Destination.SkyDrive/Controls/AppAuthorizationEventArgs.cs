/*
 * Carries the outcome of a sign-in: either the parsed token reply or the exception, with the other
 * property left null.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Destination.SkyDrive.Controls {
    public class AppAuthorizationEventArgs : EventArgs {

        public AppAuthorizationEventArgs(JObject accessToken) {
            AccessToken = accessToken;
        }

        public AppAuthorizationEventArgs(Exception error) {
            Error = error;
        }

        public JObject AccessToken { get; private set; }
        public Exception Error { get; private set; }
    }
}
