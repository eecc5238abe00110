namespace Net.Tortevik.Destination.Dropbox.Business
{
    /// <summary>
    /// The OAuth2 token of the signed-in Dropbox account, kept on the configuration.
    /// </summary>
    public class AuthToken
    {
        public string AccessToken { get; set; }
    }
}
