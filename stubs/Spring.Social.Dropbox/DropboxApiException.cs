// Stands in for Spring.Social.Dropbox's error of a refused Dropbox call (an unknown token or code, a
// missing path).
using System;

namespace Spring.Social.Dropbox.Api
{
    public class DropboxApiException : Exception
    {
        public DropboxApiException(string message)
            : base(message)
        {
        }
    }
}
