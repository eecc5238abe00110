// Stands in for Google.GoogleApiRequestException of the Google API client: the error a Drive or
// userinfo request ends in, with the HTTP status the service would have answered.
using System;
using System.Net;

namespace Google
{
    public class GoogleApiRequestException : Exception
    {
        public GoogleApiRequestException(HttpStatusCode httpStatusCode, string message)
            : base(message)
        {
            HttpStatusCode = httpStatusCode;
        }

        public HttpStatusCode HttpStatusCode { get; private set; }
    }
}
