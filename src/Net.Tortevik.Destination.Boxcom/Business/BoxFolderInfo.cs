using System;
using System.Net;
using Net.Tortevik.Destination.Boxcom.Resources;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    /// <summary>
    ///     Represents an information about folder.
    /// </summary>
    public class BoxFolderInfo : BoxFolderMiniInfo
    {
        /// <summary>
        /// The root folder always has id "0", so it can be read without first being looked up.
        /// </summary>
        public const string RootFolderId = "0";

        public BoxFolderInfo(string data) : this(JObject.Parse(data))
        { }

        public BoxFolderInfo(JObject data) : base(data)
        {
            // The item listing is present only in full folder responses; when it is absent,
            // ItemCollection stays null.
            var itemCollectionToken = data.GetPropertyValue<JObject>("item_collection", null);
            ItemCollection = itemCollectionToken == null ? null : new MiniItemCollection(itemCollectionToken);
        }

        // *****************************************************************************
        // *****************************************************************************
        // Методы создания экземпляра класса.

        /// <summary>
        ///     Произодит запрос на получение информации о каталоге.
        /// </summary>
        /// <param name="restClient"> Клиент запросов. </param>
        /// <param name="authToken"> Токен авторизации пользователя. </param>
        /// <param name="folderId"> Folder ID. </param>
        /// <param name="limit">
        ///     Items limit in a request result.
        /// </param>
        /// <param name="offset">
        ///     With the 'offset' parameter, you choose where a response should begin.
        ///     Increment this value from 0 to the other to iterate through the pages of results.
        /// </param>
        /// <exception cref="BoxException">
        ///     Во время выполнения запроса произошел сбой.
        /// </exception>
        internal static BoxFolderInfo RequestInstance(RestClient restClient, AuthToken authToken, string folderId,
                                                      int limit = 100, int offset = 0)
        {
            if (restClient == null)
            {
                throw new ArgumentNullException("restClient");
            }

            if (authToken == null)
            {
                throw new ArgumentNullException("authToken");
            }

            var request = new RestRequest(string.Format("folders/{0}", folderId), Method.GET)
                .AddParameter("Authorization", string.Format("Bearer {0}", authToken.AccessToken), ParameterType.HttpHeader)
                .AddParameter("limit", limit, ParameterType.GetOrPost)
                .AddParameter("offset", offset, ParameterType.GetOrPost);
            var response = restClient.Execute(request);

            // A missing folder returns null instead of throwing, so callers can use this call to
            // check whether a folder exists.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }

            Exception exception;
            if (ResponseChecker.HasError(response, out exception))
            {
                throw exception;
            }

            return new BoxFolderInfo(response.Content);
        }

        internal static BoxFolderMiniInfo CreateFolder(RestClient restClient, AuthToken authToken,
                                                       BoxFolderMiniInfo parentFolderInfo, string name)
        {
            if (restClient == null)
            {
                throw new ArgumentNullException("restClient");
            }

            if (authToken == null)
            {
                throw new ArgumentNullException("authToken");
            }

            // The body is serialized as JSON in the form {"name": ..., "parent": {"id": ...}}.
            var request = new RestRequest("folders", Method.POST) { RequestFormat = DataFormat.Json }
                .AddParameter("Authorization", string.Format("Bearer {0}", authToken.AccessToken), ParameterType.HttpHeader);
            // parentFolderInfo is not checked for null; a null here throws NullReferenceException
            // instead of ArgumentNullException.
            var parent = new
            {
                id = parentFolderInfo.Id
            };
            var body = new
            {
                name,
                parent
            };
            request.AddBody(body);
            var response = restClient.Execute(request);

            Exception exception;
            if (ResponseChecker.HasError(response, out exception))
            {
                throw exception;
            }

            return new BoxFolderMiniInfo(response.Content);
        }


        public MiniItemCollection ItemCollection { get; private set; }
    }
}
