using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using RestSharp;
using Net.Tortevik.Destination.SkyDrive.Business;

// http://msdn.microsoft.com/en-us/library/live/hh826521.aspx#foldercontents

namespace Net.Tortevik.Destination.SkyDrive.Business
{
	/// <summary>
	/// Thin facade over the REST helpers: every call fetches fresh auth info from Provider and uses
	/// the provider's shared RestClient.
	/// </summary>
	public class SkyDriveExplorer
	{
		public SkyDriveExplorer(Provider provider)
		{
			Provider = provider;
		}

		public Provider Provider { get; private set; }

		/// <summary>
		/// Walks path one segment at a time from startFolder; every segment but the last must be a
		/// folder, and only the last is matched against itemType. Returns null if any intermediate
		/// folder is missing, and also for an empty path.
		/// </summary>
		public SkyDriveFileSystemItem RequestFileSystemItem(SkyDriveFolderInfo startFolder, string[] path, string itemType)
		{
			SkyDriveFileSystemItem result = null;
			SkyDriveFolderInfo folderToCheck = startFolder;
			for (int i = 0; i < path.Length; i++)
			{
				string subItemName = path[i];
				if (i < (path.Length - 1))
				{
					// Auth info is fetched per segment rather than once, so each request uses
					// whatever the provider currently returns.
					AuthInfo authInfo = Provider.GetAuthInfo();
					SkyDriveFileSystemItem folderInfo = RequestSubItem(folderToCheck, new[] { "folder" }, subItemName);
					if (folderInfo == null)
					{
						break;
					}
					// The folder is re-requested by id because RequestSubItem pages using
					// folder.Count, which a listing entry does not carry.
					folderToCheck = SkyDriveFolderInfo.RequestInstance(Provider.RestClient, authInfo, folderInfo.Id);
				}
				else
				{
					result = RequestSubItem(folderToCheck, new[] { itemType }, subItemName);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns every item in folder whose name passes fileCheck, reading the listing in pages
		/// of 128. Items are de-duplicated by Id, so an entry seen on two pages is kept once.
		/// </summary>
		public SkyDriveFileSystemItem[] SearchItems(SkyDriveFolderInfo folder, Func<string, bool> fileCheck)
		{
			List<SkyDriveFileSystemItem> result = new List<SkyDriveFileSystemItem>();
			int offset = 0;
			int count;
			SkyDriveFileSystemItemComparer comparer = new SkyDriveFileSystemItemComparer();
			do
			{
				AuthInfo authInfo = Provider.GetAuthInfo();
				// Folder info is re-read on every page so the loop bound follows the current item
				// count; a missing count is treated as zero and ends the search.
				SkyDriveFolderInfo folderInfo = SkyDriveFolderInfo.RequestInstance(Provider.RestClient, authInfo, folder.Id);
				count = folderInfo.Count ?? default(int);
				if (count == 0)
					break;

				const int limit = 128;
				SkyDriveItems<SkyDriveFileSystemItem> subItems = SkyDriveFolderInfo.RequestFolderItems(Provider.RestClient, authInfo, folder.Id, limit, offset);
				if (subItems == null || subItems.Entries == null || !subItems.Entries.Any())
					break;

				var subItemsFiltered = subItems.Entries.Where(x => fileCheck(x.Name));
				// Union with an Id comparer keeps the first occurrence and drops repeats. For
				// example, two pages both listing id "a" yield a single "a".
				result = result.Union(subItemsFiltered, comparer).ToList();

				offset += limit;
			} while (offset < count);

			return result.ToArray();
		}

		/// <summary>
		/// Looks for a direct child whose name matches case-insensitively under the current culture
		/// and whose type is one of itemType. Pages by 256 up to folder.Count, stopping at the
		/// first match. Returns null when nothing is found, the listing is empty, or Count is null.
		/// </summary>
		public SkyDriveFileSystemItem RequestSubItem(SkyDriveFolderInfo folder, string[] itemType, string itemName)
		{
			SkyDriveFileSystemItem result = null;
			const int limit = 256;
			int offset = 0;
			do
			{
				AuthInfo authInfo = Provider.GetAuthInfo();
				SkyDriveItems<SkyDriveFileSystemItem> subItems = SkyDriveFolderInfo.RequestFolderItems(Provider.RestClient, authInfo, folder.Id, limit, offset);
				if (subItems == null || subItems.Entries == null || !subItems.Entries.Any())
					break;
				// Without a count there is no bound for paging, so only the first page is
				// searched.
				if (folder.Count == null)
					break;

				result = subItems.Entries.FirstOrDefault(x =>
					itemName.Equals(x.Name, StringComparison.CurrentCultureIgnoreCase) &&
						itemType.Any(x1 => x1.Equals(x.Type, StringComparison.InvariantCultureIgnoreCase)));

				if (result != null)
					break;

				offset += limit;
			} while (offset < (folder.Count ?? 0));

			return result;
		}

		/// <summary>
		/// Get root folder information
		/// </summary>
		public SkyDriveFolderInfo RequestRootFolder()
		{
			RestClient client = Provider.RestClient;
			AuthInfo authInfo = Provider.GetAuthInfo();
			IRestRequest request = new RestRequest("me/skydrive", Method.GET);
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
		/// Requests folder information by identifier.
		/// </summary>
		/// <param name="id">Folder identifier</param>
		public SkyDriveFolderInfo RequestFolder(string id)
		{
			AuthInfo authInfo = Provider.GetAuthInfo();
			return SkyDriveFolderInfo.RequestInstance(Provider.RestClient, authInfo, id);
		}

		/// <summary>
		/// Requests folder information.
		/// </summary>
		public SkyDriveFolderInfo RequestFolder(SkyDriveFolderInfo startFolder, string[] path)
		{
			SkyDriveFileSystemItem folderInfo = RequestFileSystemItem(startFolder, path, "folder");
			if (folderInfo != null)
			{
				AuthInfo authInfo = Provider.GetAuthInfo();
				return SkyDriveFolderInfo.RequestInstance(Provider.RestClient, authInfo, folderInfo.Id);
			}

			return null;
		}

		/// <summary>
		/// Requests given folder's sub-folder information. 
		/// </summary>
		/// <param name="parent">Folder to check. <see cref="null"/> for checking in root folder.</param>
		/// <param name="name">Folder name to look for.</param>
		public SkyDriveFolderInfo RequestFolder(SkyDriveFolderInfo parent, string name)
		{
			// Matches both "folder" and "album" types, unlike the path lookup, which accepts only
			// "folder".
			Logger.Debug("RequestFolder. Getting folder information... Parent: \"{0}\"; Name: \"{1}\".", parent != null ? parent.Name : string.Empty, name);
			// RequestSubItem reads parent.Id and parent.Count, so a null parent is looked up as the
			// root folder first.
			SkyDriveFileSystemItem folderInfo = RequestSubItem(parent ?? RequestRootFolder(), new[] { "folder", "album" }, name);
			if (folderInfo != null)
			{
				AuthInfo authInfo = Provider.GetAuthInfo();
				return SkyDriveFolderInfo.RequestInstance(Provider.RestClient, authInfo, folderInfo.Id);
			}

			return null;
		}

		/// <summary>
		/// Creates folder(s) witn given name /and parents/S.
		/// </summary>
		/// <remarks>
		/// If parent or any of folders defined in path is not exists the methos will create those folder automatically.
		/// </remarks>
		/// <param name="parent">Folder where to create sub-folder(s).<br/><see cref="null"/> - create folder/s in root folder.</param>
		/// <param name="path">Array of path's which defines the path to create as well /and parents folder if needed/. For example:<br/>
		///		String[] {"Folder1", "Folder2"}<br/>
		///		First: Look for "Folder1" folder inside the parent folder (if parent is null then search in root).<br/>
		///		If "Folder1" folder founded then checking subfolders for the folder "Folder2". If no one of described folder founded then create it... etc.<br/>
		///		
		///		Simple: folder = "Folder1/Folder2".
		/// </param>
		public SkyDriveFolderInfo CreateFolder(SkyDriveFolderInfo parent, string[] path)
		{
			Logger.Debug("CreateFolder. Getting folder id or creating a folder. Parent: \"{0}\"; Path: \"{1}\".", parent != null ? parent.Name : string.Empty, string.Join("/", path));
			SkyDriveFolderInfo lastParent = parent;
			foreach (string folder in path)
			{
				Logger.Trace("CreateFolder. Checking folder... Name: \"{0}\".", folder);
				// The newly resolved or created folder becomes the parent for the next segment, so
				// the order of path is the nesting order.
				lastParent = RequestFolder(lastParent, folder) ?? CreateFolder(lastParent, folder);
			}

			return lastParent;
		}

		/// <summary>
		/// Creates folder with given name
		/// </summary>
		public SkyDriveFolderInfo CreateFolder(SkyDriveFolderInfo parent, string name)
		{
			AuthInfo authInfo = Provider.GetAuthInfo();
			return SkyDriveFolderInfo.CreateFolder(Provider.RestClient, authInfo, parent, name);
		}

		public SkyDriveFileInfo RequestFileInfo(string id)
		{
			AuthInfo authInfo = Provider.GetAuthInfo();
			return SkyDriveFileInfo.RequestInstance(Provider.RestClient, authInfo, id);
		}

		/// <summary>
		/// Uploads a file to SkyDrive
		/// </summary>
		public SkyDriveFileMiniInfo UploadFile(SkyDriveFolderInfo folderInfo, System.IO.FileInfo localFile, int timeout = 1000 * 60 * 60 /* one hour */)
		{
			AuthInfo authInfo = Provider.GetAuthInfo();
			RestClient client = Provider.RestClient;
			int oldTimeout = client.Timeout;
			client.Timeout = timeout;
			try
			{
				// http://msdn.microsoft.com/en-us/library/hh243648.aspx#upload_multiple, http://msdn.microsoft.com/en-us/library/hh243648.aspx#upload_file, http://msdn.microsoft.com/en-us/library/dn659736.aspx
				return SkyDriveFileInfo.UploadFile(client, authInfo, folderInfo, localFile);
			}
			finally
			{
				client.Timeout = oldTimeout;
			}
		}

		/// <summary>
		/// Deletes a file or a folder from SkyDrive
		/// </summary>
		public void DeleteFile(string id)
		{
			AuthInfo authInfo = Provider.GetAuthInfo();
			// http://msdn.microsoft.com/en-us/library/hh243648.aspx#delete, http://msdn.microsoft.com/en-us/library/dn631834.aspx
			SkyDriveFileInfo.DeleteFile(Provider.RestClient, authInfo, id);
		}

		private static Logger Logger { get { return LogManager.GetCurrentClassLogger(); } }
	}
}
