// Stands in for Spring.Social.Dropbox's sign-in (DropboxServiceProvider): a plain stand-in that, in place
// of the Dropbox's web page, writes a page showing a newly issued code, and issues an OAuth2 token for a
// pasted code once; an unknown or used code is refused.
using System;
using System.IO;
using Spring.Social.Dropbox.Api;

namespace Spring.Social.Dropbox.Connect
{
    public class DropboxServiceProvider
    {
        public DropboxServiceProvider(string appKey, string appSecret, AccessLevel accessLevel)
        {
        }

        /// <summary>
        /// The address of the page where the user allows the app and reads the code to paste.
        /// </summary>
        public string BuildAuthorizeUrl()
        {
            var code = LocalDropbox.Issue(LocalDropbox.Codes, string.Empty);
            var page = Path.Combine(LocalDropbox.Root, "oauth", "authorize.html");
            File.WriteAllText(page, "<html><body><p>Enter this code into the app to finish signing in to the Dropbox:</p><p><b>" + code + "</b></p></body></html>");
            return new Uri(page).AbsoluteUri;
        }

        public string ExchangeForAccessToken(string code)
        {
            code = (code ?? string.Empty).Trim();
            if (!LocalDropbox.IsIssued(LocalDropbox.Codes, code))
            {
                throw new DropboxApiException("400 Bad Request: the code is not valid or was used already.");
            }
            LocalDropbox.Revoke(LocalDropbox.Codes, code);
            return LocalDropbox.Issue(LocalDropbox.Tokens, string.Empty);
        }
    }
}
