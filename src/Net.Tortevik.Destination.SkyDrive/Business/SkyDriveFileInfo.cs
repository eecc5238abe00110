/*
 * Wraps the JSON that describes one stored file and supplies the REST calls that act on files.
 * Field parsing is left to the base item constructor. RequestInstance fetches one item by id,
 * UploadFile first checks the quota and then posts the file into a folder with overwrite on, and
 * DeleteFile removes an item by id. Whenever ResponseChecker judges a response to be an error, the
 * exception it produces is thrown to the caller.
 */
using System;
using System.Net;
using System.IO;
using System.Reflection;
using NLog;
using Newtonsoft.Json.Linq;
using RestSharp;
using Net.Tortevik.Destination.Utils;
using Net.Tortevik.Destination.SkyDrive.Resources;

// http://msdn.microsoft.com/en-us/library/live/hh243648.aspx#skyfile
namespace Net.Tortevik.Destination.SkyDrive.Business
{
	public class SkyDriveFileInfo : SkyDriveFileSystemItem
	{
		public SkyDriveFileInfo()
		{
		}

		public SkyDriveFileInfo(string data)
			: this(JObject.Parse(data))
		{
		}
		
		/// <exception cref="ArgumentException">Given <see cref="data"/> is not skydrive file information object.</exception>
		public SkyDriveFileInfo(JObject data)
			: base(data)
		{
		}

		/// <summary>
		/// The id itself is the resource path, relative to the client's base URL, and the access
		/// token goes along as a GET parameter.
		/// </summary>
		internal static SkyDriveFileInfo RequestInstance(RestClient client, AuthInfo authInfo, string id)
		{
			Logger.Debug("RequestInstance. Id: \"{0}\"", id);

			// http://msdn.microsoft.com/en-us/library/dn631828.aspx
			IRestRequest request = new RestRequest(id);
			request.AddParameter("access_token", authInfo.AccessToken, ParameterType.GetOrPost);

			IRestResponse response = client.Execute(request);
			// The full response body is logged at trace level, including on success.
			Logger.Trace
			(
				"RequestInstance. Response. StatusCode: \"{0}\"; StatusDescription: \"{1}\"; Content: \"{2}\"; ErrorMessage: \"{3}\"",
				response.StatusCode,
				response.StatusDescription,
				response.Content,
				response.ErrorMessage
			);

			Exception exception;
			// ResponseChecker builds the exception, and it is logged before being rethrown so the
			// failure shows up in the log.
			if (ResponseChecker.HasError(response, out exception))
			{
				Logger.ErrorException("RequestInstance. Response exception", exception);
				throw exception;
			}

			return new SkyDriveFileInfo(response.Content);
		}

		internal static SkyDriveFileMiniInfo UploadFile(RestClient client, AuthInfo authInfo, SkyDriveFolderInfo folder, FileInfo localFile)
		{
			if (client == null)
			{
				throw new ArgumentNullException("client");
			}
			if (authInfo == null)
			{
				throw new ArgumentNullException("authInfo");
			}

			Logger.Debug("{0}. FilePath: \"{1}\"; FileLength: \"{2}\"", MethodBase.GetCurrentMethod().Name, localFile.FullName, localFile.Length);
			Logger.Trace("{0}. Requesting quota...", MethodBase.GetCurrentMethod().Name);

			// The quota is fetched with a separate request before anything is uploaded.
			SkyDriveQuota driveQuota = SkyDriveQuota.RequestInstance(client, authInfo);

			Logger.Trace("{0}. Quota information. Quota: \"{1}\"; Available: \"{2}\"", MethodBase.GetCurrentMethod().Name, driveQuota.Quota, driveQuota.Available);

			// When the service returns no available figure, the space check is skipped and the
			// upload goes ahead.
			if (driveQuota.Available.HasValue)
			{
				// For example, with 500 bytes available and a 600-byte file, 500 < 600, so this
				// throws before any upload request is sent.
				if (driveQuota.Available.Value < localFile.Length)
				{
					Logger.Error("{0}. There is not enough available space. Quota: \"{1}\"; Available: \"{2}\"; FileLength: \"{3}\"", MethodBase.GetCurrentMethod().Name, driveQuota.Quota, driveQuota.Available, localFile.Length);
					throw new SkyDriveException(string.Format(LocalStrings.NoSpaceAvailableError3, localFile.Name, FileTool.GetSizeReadable(localFile.Length), FileTool.GetSizeReadable(driveQuota.Available.Value)));
				}
			}

			// http://msdn.microsoft.com/en-us/library/live/hh243648.aspx#upload_file
			// POST https://apis.live.net/v5.0/folder.123456789/files?access_token=<token>
			IRestRequest request = new RestRequest(string.Format("{0}/files?access_token={1}&overwrite=true", folder.Id, authInfo.AccessToken))
			{
				Method = Method.POST
			};
			// RestSharp calls this writer while it sends the request, so the local file is opened
			// only at that moment; the declared length is taken from localFile.Length.
			request.AddFile("file", stream =>
				{
					using (FileStream fileStream = localFile.OpenRead())
					{
						const int bufferSize = 1024 * 10;
						byte[] buffer = new byte[bufferSize];
						int read;
						// The buffer is copied in 10 KB chunks, and only the bytes actually read
						// are written, so a short final chunk is not padded.
						while ((read = fileStream.Read(buffer, 0, buffer.Length)) != 0)
						{
							stream.Write(buffer, 0, read);
						}
					}
				}, 
				localFile.Name, localFile.Length, "application/octet-stream");
			
			IRestResponse response = client.Execute(request);
			Exception exception;
			if (ResponseChecker.HasError(response, out exception))
			{
				throw exception;
			}

			// The upload response is read only as id and name, not as a full file description.
			return new SkyDriveFileMiniInfo(response.Content);
		}

		internal static void DeleteFile(RestClient client, AuthInfo authInfo, string id)
		{
			// DELETE https://apis.live.net/v5.0/file.23432.21988321?access_token=<token>
			IRestRequest request = new RestRequest(string.Format("{0}?access_token={1}", id, authInfo.AccessToken))
									{
										Method = Method.DELETE
									};
			IRestResponse response = client.Execute(request);
			Exception exception;
			// A 204 No Content reply counts as success without consulting ResponseChecker; any
			// other status is left for ResponseChecker to judge.
			if (response.StatusCode != HttpStatusCode.NoContent && ResponseChecker.HasError(response, out exception))
			{
				throw exception;
			}
		}

		/// <summary>
		/// Each access fetches the logger again from NLog.
		/// </summary>
		private static Logger Logger { get { return LogManager.GetCurrentClassLogger(); } }
	}
}
