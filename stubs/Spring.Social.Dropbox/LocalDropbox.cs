// Stands in for the Dropbox service behind Spring.Social.Dropbox: the account, the sign-in codes and
// tokens it has issued, and the Dropbox's files, all kept in a local folder that the appSettings key
// "Dropbox.LocalFolder" names (files/ holds the Dropbox, oauth/ the codes and tokens, account.txt the
// account's display name and e-mail on two lines).
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Spring.Social.Dropbox.Api;

namespace Spring.Social.Dropbox
{
    internal static class LocalDropbox
    {
        internal const string FolderKey = "Dropbox.LocalFolder";

        internal const string Codes = "codes";
        internal const string Tokens = "tokens";
        internal const string OAuth1Tokens = "oauth1";

        /// <summary>
        /// Read on each call, so a changed setting takes effect at once.
        /// </summary>
        internal static string Root
        {
            get
            {
                var folder = ConfigurationManager.AppSettings[FolderKey];
                return string.IsNullOrEmpty(folder)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DropboxStandIn")
                    : folder;
            }
        }

        internal static string OAuthFolder(string kind)
        {
            return Path.Combine(Path.Combine(Root, "oauth"), kind);
        }

        /// <summary>
        /// Issues a new code or token of the given kind, keeping the content (an OAuth1 token's secret).
        /// </summary>
        internal static string Issue(string kind, string content)
        {
            var value = Guid.NewGuid().ToString("N");
            var folder = OAuthFolder(kind);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, value), content ?? string.Empty);
            return value;
        }

        internal static bool IsIssued(string kind, string value)
        {
            return !string.IsNullOrEmpty(value)
                   && value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                   && File.Exists(Path.Combine(OAuthFolder(kind), value));
        }

        internal static string ReadIssued(string kind, string value)
        {
            return File.ReadAllText(Path.Combine(OAuthFolder(kind), value));
        }

        internal static void Revoke(string kind, string value)
        {
            File.Delete(Path.Combine(OAuthFolder(kind), value));
        }

        /// <summary>
        /// The local path of a Dropbox path: "/Backups/a.zip" is files/Backups/a.zip under the root.
        /// </summary>
        internal static string LocalPath(string dropboxPath)
        {
            var nodes = (dropboxPath ?? string.Empty).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            return nodes.Aggregate(Path.Combine(Root, "files"), Path.Combine);
        }

        internal static string DropboxPath(string dropboxPath)
        {
            return "/" + string.Join("/", (dropboxPath ?? string.Empty).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries));
        }

        internal static Entry ToEntry(FileSystemInfo info, string dropboxPath, bool withContents)
        {
            var path = DropboxPath(dropboxPath);
            var entry = new Entry
            {
                Name = path == "/" ? string.Empty : info.Name,
                Path = path,
                IsDirectory = info is DirectoryInfo,
                Bytes = info is FileInfo ? ((FileInfo)info).Length : 0,
                ModifiedDate = info.LastWriteTime
            };
            if (entry.IsDirectory && withContents)
            {
                entry.Contents = ((DirectoryInfo)info).GetFileSystemInfos()
                    .Select(x => ToEntry(x, path.TrimEnd('/') + "/" + x.Name, false))
                    .ToList();
            }
            return entry;
        }
    }
}
