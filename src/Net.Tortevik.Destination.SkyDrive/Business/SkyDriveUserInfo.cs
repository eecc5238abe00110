/*
 * Fetches the signed-in user's profile from the "me" resource and copies its name, gender and
 * locale strings out of the JSON; the id is handled by SkyDriveEntity.
 */
using System;
using RestSharp;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Destination.SkyDrive.Business
{
	/// <summary>
	/// http://msdn.microsoft.com/en-us/library/live/hh243648.aspx#user
	/// </summary>
	public class SkyDriveUserInfo : SkyDriveEntity
	{
		public SkyDriveUserInfo(string data)
			: this(JObject.Parse(data))
		{
		}

		/// <exception cref="ArgumentException">Given <see cref="data"/> is not skydrive user information object.</exception>
		public SkyDriveUserInfo(JObject data)
			: base(data)
		{
			// Each profile field falls back to string.Empty when its property is absent, so these
			// strings are not null after parsing.
			FirstName = data.GetPropertyValue("first_name", string.Empty);
			LastName = data.GetPropertyValue("last_name", string.Empty);
			Name = data.GetPropertyValue("name", string.Empty);
			Gender = data.GetPropertyValue("gender", string.Empty);
			Locale = data.GetPropertyValue("locale", string.Empty);
		}

		/// <returns>Object of <see cref="SkyDriveUserInfo"/> class.</returns>
		/// <exception cref="SkyDriveException">User information is not valid.</exception>
		/// <exception cref="ArgumentException">Given <see cref="data"/> is not skydrive user information object.</exception>
		public static SkyDriveUserInfo RequestInstance(RestClient client, AuthInfo authInfo)
		{
			// Both arguments are checked before any request is built, so a null argument fails at
			// once without a network call.
			if (client == null)
			{
				throw new ArgumentNullException("client");
			}
			if (authInfo == null)
			{
				throw new ArgumentNullException("authInfo");
			}

			// "me" is resolved against the client's base URL, and the access token is sent as a
			// GET parameter.
			IRestRequest request = new RestRequest("me", Method.GET);
			request.AddParameter("access_token", authInfo.AccessToken, ParameterType.GetOrPost);
			IRestResponse response = client.Execute(request);
			Exception exception;
			// When ResponseChecker flags the response, its exception is thrown and no user object
			// is built.
			if (ResponseChecker.HasError(response, out exception))
			{
				throw exception;
			}

			return new SkyDriveUserInfo(response.Content);
		}

	   public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Name { get; set; }
		public string Gender { get; set; }
		public string Locale { get; set; }
	}
}
