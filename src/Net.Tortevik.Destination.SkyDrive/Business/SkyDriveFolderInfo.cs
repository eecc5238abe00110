using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using RestSharp;

// http://msdn.microsoft.com/en-us/library/live/hh243648.aspx#skyfiles
namespace Net.Tortevik.Destination.SkyDrive.Business
{
	/// <summary>
	/// http://msdn.microsoft.com/en-us/library/live/hh243648.aspx#folder
	/// </summary>
	public class SkyDriveFolderInfo : SkyDriveFileSystemItem
	{
		public SkyDriveFolderInfo()
		{
		}

		public SkyDriveFolderInfo(string data)
			: this(JObject.Parse(data))
		{
		}
		
		/// <exception cref="ArgumentException">Given <see cref="data"/> is not skydrive folder information object.</exception>
		public SkyDriveFolderInfo(JObject data)
			: base(data)
		{
			// Count stays null when the field is absent, and the paging loops in SkyDriveExplorer
			// depend on that.
			Count = data.GetIntValue("count");
		}

		/// <summary>
		/// Gets the number of items in the folder.
		/// </summary>
		/// <remarks>
		/// This property will be set to <see cref="null"/> for a folder associated with a shared item.
		/// </remarks>
		public int? Count { get; set; }

		#region Rest Methods

		/// <summary>
		/// Gets folder information.
		/// </summary>
		/// <param name="client">Rest client used to execute request</param>
		/// <param name="id">Folder identifier</param>
		/// <exception cref="InvalidOperationException">Error to create folder.</exception>
		/// <exception cref="SkyDriveException">Another error.</exception>
		internal static SkyDriveFolderInfo RequestInstance(RestClient client, AuthInfo authInfo, string id)
		{
			// id can be a folder id or a path such as "me/skydrive".
			IRestRequest request = new RestRequest(id, Method.GET);
			request.AddParameter("access_token", authInfo.AccessToken, ParameterType.GetOrPost);
			IRestResponse response = client.Execute(request);
			Exception exception;
			if (ResponseChecker.HasError(response, out exception))
			{
				throw exception;
			}

			return new SkyDriveFolderInfo(response.Content);
		}

		/// <summary>
		/// Creates a new folder in SkyDrive root folder or in specified parent folder.
		/// </summary>
		/// <param name="client">Rest client used to execute request</param>
		/// <param name="parent">Parent folder.<br/>
		/// <b>Pass the value null to __create folder in SkyDrive root folder__.</b></param>
		/// <param name="folderName">Name of folder to create</param>
		/// <exception cref="InvalidOperationException">Error to create folder.</exception>
		/// <exception cref="SkyDriveException">Another error.</exception>
		internal static SkyDriveFolderInfo CreateFolder(RestClient client, AuthInfo authInfo, SkyDriveFolderInfo parent, string folderName)
		{
			// A null parent creates the folder in the drive root.
			IRestRequest request = new RestRequest(parent != null ? parent.Id : "me/skydrive", Method.POST);
			// This call authenticates with a Bearer header and a JSON body, while the other calls
			// pass access_token as a query parameter.
			request.RequestFormat = DataFormat.Json;
			// http://msdn.microsoft.com/en-us/library/live/hh243648.aspx#createfolder
			request
				.AddParameter("Authorization", string.Format("Bearer {0}", authInfo.AccessToken), ParameterType.HttpHeader)
				.AddParameter("Content-Type", "application/json", ParameterType.HttpHeader)
				.AddBody(new { name = folderName });
			
			IRestResponse response = client.Execute(request);
			Exception exception;
			if (ResponseChecker.HasError(response, out exception))
			{
				throw exception;
			}

			return new SkyDriveFolderInfo(response.Content);
		}

		/// <summary>
		/// http://msdn.microsoft.com/en-us/library/dn630648.aspx
		/// </summary>
		internal static SkyDriveItems<SkyDriveFileSystemItem> RequestFolderItems(RestClient client, AuthInfo authInfo, string parentId, int limit = 128, int offset = 0)
		{
			// limit and offset select the page of the listing; callers advance offset by limit
			// until it reaches the folder count.
			IRestRequest request = new RestRequest(string.Format("{0}/files/", parentId), Method.GET);
			request
				.AddParameter("access_token", authInfo.AccessToken, ParameterType.GetOrPost)
				.AddParameter("limit", limit, ParameterType.GetOrPost)
				.AddParameter("offset", offset, ParameterType.GetOrPost);

			IRestResponse response = client.Execute(request);
			Exception exception;
			if (ResponseChecker.HasError(response, out exception))
			{
				throw exception;
			}

			// Every entry is parsed as a generic file system item, whatever its type, so
			// folder-only fields such as Count are not available here.
			return new SkyDriveItems<SkyDriveFileSystemItem>(response.Content, token => new SkyDriveFileSystemItem(token));
		}
		#endregion

		public override string ToString()
		{
			return string.Format("Id: \"{0}\"; Name: \"{1}\"", Id, Name);
		}

		private static Logger Logger { get { return LogManager.GetCurrentClassLogger(); } }
	}
}
