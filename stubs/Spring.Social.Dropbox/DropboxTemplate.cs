// Stands in for Spring.Social.Dropbox's DropboxTemplate: the account profile, the upgrade of an OAuth1
// token to an OAuth2 one and the file operations, served from the local Dropbox (LocalDropbox) for
// tokens it has issued; an unknown token is refused.
using System;
using System.IO;
using Spring.Social.Dropbox.Api;

namespace Spring.Social.Dropbox.Api.Impl
{
    public class DropboxTemplate
    {
        private readonly string _accessToken;
        private readonly string _accessSecret;
        private readonly bool _isOAuth1;

        /// <summary>
        /// Signs the calls with an OAuth1 token and secret.
        /// </summary>
        public DropboxTemplate(string appKey, string appSecret, string accessToken, string accessSecret, AccessLevel accessLevel)
        {
            _accessToken = accessToken;
            _accessSecret = accessSecret;
            _isOAuth1 = true;
        }

        /// <summary>
        /// Signs the calls with an OAuth2 token.
        /// </summary>
        public DropboxTemplate(string accessToken)
        {
            _accessToken = accessToken;
        }

        private void Authorize()
        {
            var known = _isOAuth1
                ? LocalDropbox.IsIssued(LocalDropbox.OAuth1Tokens, _accessToken) && LocalDropbox.ReadIssued(LocalDropbox.OAuth1Tokens, _accessToken) == (_accessSecret ?? string.Empty)
                : LocalDropbox.IsIssued(LocalDropbox.Tokens, _accessToken);
            if (!known)
            {
                throw new DropboxApiException("401 Unauthorized: the access token is not valid.");
            }
        }

        /// <summary>
        /// Issues an OAuth2 token for the OAuth1 token and secret of this template.
        /// </summary>
        public string GetOAuth2TokenFromOAuth1()
        {
            if (!_isOAuth1)
            {
                throw new InvalidOperationException("The template holds no OAuth1 token.");
            }
            Authorize();
            return LocalDropbox.Issue(LocalDropbox.Tokens, string.Empty);
        }

        public DropboxProfile GetUserProfile()
        {
            Authorize();
            var accountFile = Path.Combine(LocalDropbox.Root, "account.txt");
            var lines = File.Exists(accountFile) ? File.ReadAllLines(accountFile) : new string[0];
            return new DropboxProfile
            {
                DisplayName = lines.Length > 0 ? lines[0] : Environment.UserName,
                Email = lines.Length > 1 ? lines[1] : Environment.UserName + "@" + Environment.MachineName
            };
        }

        /// <summary>
        /// The file or folder at the path, a folder with its contents; null when there is none.
        /// </summary>
        public Entry GetMetadata(string path)
        {
            Authorize();
            var localPath = LocalDropbox.LocalPath(path);
            if (Directory.Exists(localPath))
            {
                return LocalDropbox.ToEntry(new DirectoryInfo(localPath), path, true);
            }
            if (File.Exists(localPath))
            {
                return LocalDropbox.ToEntry(new FileInfo(localPath), path, false);
            }
            return null;
        }

        /// <summary>
        /// Creates the folder and the folders above it.
        /// </summary>
        public Entry CreateFolder(string path)
        {
            Authorize();
            var info = Directory.CreateDirectory(LocalDropbox.LocalPath(path));
            return LocalDropbox.ToEntry(info, path, false);
        }

        /// <summary>
        /// Stores the file at the path, replacing one that is there and creating the folders above it.
        /// </summary>
        public Entry UploadFile(FileInfo file, string path)
        {
            Authorize();
            var localPath = LocalDropbox.LocalPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(localPath));
            File.Copy(file.FullName, localPath, true);
            // The Dropbox's modified time is the time of the upload.
            File.SetLastWriteTime(localPath, DateTime.Now);
            return LocalDropbox.ToEntry(new FileInfo(localPath), path, false);
        }

        public Entry Delete(string path)
        {
            Authorize();
            var localPath = LocalDropbox.LocalPath(path);
            if (Directory.Exists(localPath))
            {
                var entry = LocalDropbox.ToEntry(new DirectoryInfo(localPath), path, false);
                Directory.Delete(localPath, true);
                return entry;
            }
            if (File.Exists(localPath))
            {
                var entry = LocalDropbox.ToEntry(new FileInfo(localPath), path, false);
                File.Delete(localPath);
                return entry;
            }
            throw new DropboxApiException("404 Not Found: " + LocalDropbox.DropboxPath(path));
        }
    }
}
