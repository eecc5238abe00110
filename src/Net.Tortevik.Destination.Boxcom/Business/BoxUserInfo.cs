/*
 * Holds the account the access token belongs to. It is fetched with one request to "users/me", and
 * Provider.GetUserInfo keeps the result for the Provider's lifetime. Missing text fields become
 * empty strings and missing dates or numbers become null, so callers must check the nullable
 * values before doing arithmetic such as free space from SpaceAmount minus SpaceUsed.
 */
using System;
using Net.Tortevik.Destination.Boxcom.Resources;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    /// <summary>
    ///     Represents an user information.
    /// </summary>
    public class BoxUserInfo : ElementInfo
    {
        public BoxUserInfo(string data) : this(JObject.Parse(data))
        { }

        /// <summary>
        /// Space and upload limits go through GetLongValue, so a value too large for a long, or one
        /// that is not numeric, ends up null rather than throwing.
        /// </summary>
        public BoxUserInfo(JObject data) : base(data)
        {
            Login = data.GetPropertyValue("login", string.Empty);
            CreatedAt = data.GetDateTimeValue("created_at");
            ModifiedAt = data.GetDateTimeValue("modified_at");
            Language = data.GetPropertyValue("language", string.Empty);
            SpaceAmount = data.GetLongValue("space_amount");
            SpaceUsed = data.GetLongValue("space_used");
            MaxUploadSize = data.GetLongValue("max_upload_size");
            Status = data.GetPropertyValue("status", string.Empty);
            JobTitle = data.GetPropertyValue("job_title", string.Empty);
            Phone = data.GetPropertyValue("phone", string.Empty);
            Address = data.GetPropertyValue("address", string.Empty);
            AvatarUrl = data.GetPropertyValue("avatar_url", string.Empty);
        }

        // *****************************************************************************
        // *****************************************************************************
        // Методы создания экземпляра класса.

        /// <summary>
        ///     Launches the query information about the user.
        /// </summary>
        /// <param name="restClient"> Client requests. </param>
        /// <param name="authToken">
        ///     Authorization token of user.
        /// </param>
        /// <exception cref="BoxException">
        ///     There was a failure during the executing a request.
        /// </exception>
        internal static BoxUserInfo RequestInstance(RestClient restClient, AuthToken authToken)
        {
            if (restClient == null)
            {
                throw new ArgumentNullException("restClient");
            }

            if (authToken == null)
            {
                throw new ArgumentNullException("authToken");
            }

            // No method is given, so RestSharp sends a GET, and the path is relative to the
            // client's base URI.
            var request = new RestRequest("users/me");
            // The bearer header is rebuilt from the token on each call, so a token refreshed by
            // the caller is picked up without any state held here.
            var header = new Parameter("Authorization", string.Format("Bearer {0}", authToken.AccessToken), ParameterType.HttpHeader);
            request.AddParameter(header);
            var response = restClient.Execute(request);

            Exception exception;
            // An error is rethrown as the checker built it: a transport exception, or a
            // BoxException parsed from the body or headers.
            if (ResponseChecker.HasError(response, out exception))
            {
                throw exception;
            }

            // Parsing happens only after the error check, so an error body is never read as a
            // user.
            return new BoxUserInfo(response.Content);
        }

        public string Login { get; private set; }
        public DateTime? CreatedAt { get; private set; }
        public DateTime? ModifiedAt { get; private set; }
        public string Language { get; private set; }
        public long? SpaceAmount { get; private set; }
        public long? SpaceUsed { get; private set; }
        public long? MaxUploadSize { get; private set; }
        public string Status { get; private set; }
        public string JobTitle { get; private set; }
        public string Phone { get; private set; }
        public string Address { get; private set; }
        public string AvatarUrl { get; private set; }
    }
}
