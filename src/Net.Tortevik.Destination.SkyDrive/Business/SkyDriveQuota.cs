using System;
using System.Security.Policy;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Net.Tortevik.Destination.SkyDrive.Business
{
	/// <summary>
	/// http://msdn.microsoft.com/en-us/library/live/hh243648.aspx#quota
	/// </summary>
	/// <remarks>
	/// Users have a 7 GB limit for file uploads via SkyDrive. 
	/// If a user exceeds this limit, the upload request will result in an error with the HTTP response code 507 Insufficient Storage.
	/// http://msdn.microsoft.com/en-us/library/live/hh826545.aspx
	/// </remarks>
	public class SkyDriveQuota
	{
		public SkyDriveQuota()
		{
		}

		/// <summary>
		/// Both values are in bytes and stay null when the service omits them; UploadFile skips its
		/// space check when Available is null.
		/// </summary>
		public SkyDriveQuota(string data)
			: this(JObject.Parse(data))
		{
		}

		/// <exception cref="ArgumentException">Given <see cref="data"/> is not skydrive quota information object.</exception>
		public SkyDriveQuota(JObject data)
		{
			Quota = data.GetLongValue("quota");
			Available = data.GetLongValue("available");
		}

		/// <summary>
		/// Get the disk quota available for the currently authenticated user
		/// </summary>
		public long? Quota { get; set; }

		/// <summary>
		/// Get the disk space, in bytes, available for the authenticating user
		/// </summary>
		public long? Available { get; set; }

		/// <summary>
		/// Get the disk quota information
		/// </summary>
		/// <param name="client">Rest client used to execute request</param>
		/// <param name="authInfo">Security credentinals</param>
		internal static SkyDriveQuota RequestInstance(RestClient client, AuthInfo authInfo)
		{
			// Quota is read separately from the upload, so free space can change before the upload
			// arrives.
			IRestRequest request = new RestRequest("me/skydrive/quota", Method.GET);
			request.AddParameter("access_token", authInfo.AccessToken, ParameterType.GetOrPost);
			IRestResponse response = client.Execute(request);
			Exception exception;
			if (ResponseChecker.HasError(response, out exception))
			{
				throw exception;
			}

			return new SkyDriveQuota(response.Content);
		}
	}
}
