/*
 * Browses and changes Box folders through a Provider. It finds items by paging through folder
 * listings, resolves or builds folder paths one name at a time, and uploads or deletes files. Each
 * call that needs credentials asks Provider.OnGetAuthToken for a token just before it runs. It
 * then hands that token, with one of the provider's REST clients, to static helpers on
 * BoxFolderInfo and BoxFileInfo. The paged searches ask for RequestLimit entries per request and
 * stop once the offset reaches the total count the first page reported.
 */
using System;
using System.IO;
using System.Linq;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    public class BoxExplorer
    {
        /// <summary>
        /// Page size for folder listings, added to the offset after each page.
        /// </summary>
        private const int RequestLimit = 200;

        public BoxExplorer(Provider provider)
        {
            Provider = provider;
        }

        public Provider Provider { get; private set; }

        /// <returns>Null if not found</returns>
        public BoxItemMiniInfo RequestSubItemMini(BoxFolderMiniInfo folderMiniInfo, string subItemType, string subItemName)
        {
            // Returns the first entry whose name matches case-insensitively and whose type matches
            // exactly. With a total of 450 it reads pages at offsets 0, 200 and 400, then stops at
            // 600.
            BoxItemMiniInfo result = null;
            var offset = 0;
            int totalCount;

            do
            {
                var folderInfo = Provider.RequestFolderInfo(folderMiniInfo.Id, RequestLimit, offset);
                if (folderInfo == null || folderInfo.ItemCollection == null) break;
                
                // A missing total counts as 0, which ends the search with null.
                totalCount = folderInfo.ItemCollection.TotalCount.HasValue ? folderInfo.ItemCollection.TotalCount.Value : 0;
                if (totalCount == 0) break;

                result = folderInfo.ItemCollection.Entries.FirstOrDefault(x => 
                    subItemName.Equals(x.Name, StringComparison.CurrentCultureIgnoreCase) && x.Type == subItemType);
                // An empty page also stops the loop, so a total larger than the real listing
                // cannot cause endless requests.
                if (result != null || !folderInfo.ItemCollection.Entries.Any()) break;

                offset += RequestLimit;

            } while (offset < totalCount);

            return result;
        }

        /// <summary>
        /// Collects entries whose name passes fileCheck across all pages. Union with the name
        /// comparer keeps only the first entry for each exact name.
        /// </summary>
        public BoxItemMiniInfo[] SearchItems(BoxFolderMiniInfo folder, Func<string, bool> fileCheck)
        {
            var result = new BoxItemMiniInfo[] { };
            var offset = 0;
            int totalCount;
            var comparer = new BoxItemMiniInfoComparer();
            do
            {
                var folderInfo = Provider.RequestFolderInfo(folder.Id, RequestLimit, offset);
                // Stops at the first empty page, before the total is read.
                if (folderInfo == null || folderInfo.ItemCollection == null || 
                    !folderInfo.ItemCollection.Entries.Any()) break;
                var files = folderInfo.ItemCollection.Entries.Where(x => fileCheck(x.Name));
                result = result.Union(files, comparer).ToArray();

                totalCount = folderInfo.ItemCollection.TotalCount.HasValue ? folderInfo.ItemCollection.TotalCount.Value : 0;
                
                offset += RequestLimit;

            } while (offset < totalCount);

            return result;
        }

        /// <summary>
        /// Reads only the first 100 entries, with no paging.
        /// </summary>
        public BoxFolderInfo RequestRootFolder()
        {
            return Provider.RequestFolderInfo(BoxFolderInfo.RootFolderId, 100, 0);
        }

        public BoxFolderInfo RequestFolder(string folderId)
        {
            return Provider.RequestFolderInfo(folderId, 100, 0);
        }

        /// <summary>
        /// Walks path one folder name at a time from startFolder. It returns null as soon as one
        /// name is not found, and returns startFolder itself for an empty path.
        /// </summary>
        public BoxFolderMiniInfo RequestFolderMini(BoxFolderMiniInfo startFolder, string[] path)
        {
            var folderMiniInfo = startFolder;

            foreach (var folderName in path)
            {
                var info = RequestSubItemMini(folderMiniInfo, "folder", folderName);
                if (info == null) return null;

                folderMiniInfo = new BoxFolderMiniInfo(info);
            }

            return folderMiniInfo;
        }

        /// <summary>
        /// Like RequestFolderMini, but each missing folder is created, so the whole path exists
        /// afterwards. Existing folders are reused.
        /// </summary>
        public BoxFolderMiniInfo CreateFolder(BoxFolderMiniInfo parentFolder, string[] path)
        {
            var folderMiniInfo = parentFolder;

            foreach (var folderName in path)
            {
                var info = RequestSubItemMini(folderMiniInfo, "folder", folderName) ?? CreateFolder(folderMiniInfo, folderName);
                folderMiniInfo = new BoxFolderMiniInfo(info);
            }

            return folderMiniInfo;
        }

        public BoxFolderMiniInfo CreateFolder(BoxFolderMiniInfo parent, string name)
        {
            var authToken = Provider.OnGetAuthToken();
            return BoxFolderInfo.CreateFolder(Provider.RestClient, authToken, parent, name);
        }


        public BoxFileInfo RequestFileInfo(string id)
        {
            var authToken = Provider.OnGetAuthToken();
            return BoxFileInfo.RequestInstance(Provider.RestClient, authToken, id);
        }

        #region File

        /// <summary>
        /// timeout is in milliseconds, as RestSharp's Timeout is; the default 3600000 is one hour.
        /// </summary>
        public BoxFileInfo UploadFile(BoxFolderMiniInfo folder, FileInfo localFile, int timeout = 3600000)
        {
            Log.Debug("UploadFile. FolderId: \"{0}\"; LocalFile: \"{1}\"",
                folder == null ? null : folder.Id,
                localFile == null ? null : localFile.FullName);

            var client = Provider.UploadClient;
            // The upload client is taken from the provider, so its previous timeout is saved and
            // restored in finally even when the upload throws.
            var oldTimeout = client.Timeout;
            
            try
            {
                // The null checks sit inside try so that these failures are logged too.
                if (folder == null) throw new ArgumentNullException("folder");
                if (localFile == null) throw new ArgumentNullException("localFile");

                var authToken = Provider.OnGetAuthToken();
                client.Timeout = timeout;
                return BoxFileInfo.UploadFile(client, authToken, folder, localFile);
            }
            catch (Exception exception)
            {
                Log.ErrorException("UploadFile", exception);
                throw;
            }
            finally
            {
                client.Timeout = oldTimeout;
            }
        }

        public void DeleteFile(string id, bool permanently)
        {
            var authToken = Provider.OnGetAuthToken();
            BoxFileInfo.DeleteFile(Provider.RestClient, authToken, id, permanently);
        }

        #endregion File



        /// <summary>
        /// Looks up the logger on every access rather than caching it.
        /// </summary>
        private static NLog.Logger Log
        {
            get { return NLog.LogManager.GetCurrentClassLogger(); }
        }
    }
}
