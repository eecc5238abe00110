/*
 * Supplies the Dropbox application key and secret through two getters. The sign-in and the
 * connection pass them to the Dropbox library when they build its provider and template.
 */
namespace Net.Tortevik.Destination.Dropbox.Business
{
    /// <summary>
    /// The Dropbox application's key and secret.
    /// </summary>
    internal static class AppData
    {
        private const string AppKey = "YOUR_APP_KEY";
        private const string AppSecret = "YOUR_APP_SECRET";

        internal static string GetAppKey()
        {
            return AppKey;
        }

        internal static string GetAppSecret()
        {
            return AppSecret;
        }
    }
}
