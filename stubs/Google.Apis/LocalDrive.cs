// Stands in for the Google Drive and Google sign-in servers: one account's drive kept in a local
// folder, named by the appSettings key GoogleDrive.LocalFolder (default: GoogleDriveStandIn under
// the user's local application data), read on every request. Layout of the folder:
//   account.txt         Name, RootFolderId and QuotaBytesTotal of the account (written on first use)
//   files/<id>.xml      a file's or folder's metadata (title, mime type, parents, trashed, size, dates)
//   files/<id>.data     a file's content
//   signin.html         the sign-in page: the last code issued, for the user to paste
//   signin/code.<code>, signin/refresh.<token>, signin/access.<token> (holding its expiry)
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using Google.Apis.Drive.v2.Data;
using File = Google.Apis.Drive.v2.Data.File;

namespace Google.Apis.StandIn
{
    /// <summary>
    /// Plays both Google's sign-in server and the Drive server for one account, keeping every code,
    /// token and file as a file in one folder. Every authorized request reopens that folder through
    /// Open, so tokens and files outlast the process and are shared by the Drive and userinfo
    /// services. A code from IssueCode is redeemed once by RedeemCode. Access tokens from
    /// IssueAccessToken are then tested by IsAccessTokenValid before Get, List, Insert, Delete or
    /// GetAbout touch the files. Ids are new GUIDs as 32 hex digits, and Load and SignInFile treat
    /// any value with a non-hex character as unknown.
    /// </summary>
    internal class LocalDrive
    {
        internal const string SettingsKey = "GoogleDrive.LocalFolder";
        internal const string FolderMimeType = "application/vnd.google-apps.folder";
        internal static readonly TimeSpan AccessTokenLifetime = TimeSpan.FromHours(1);
        private const long DefaultQuotaBytesTotal = 15L * 1024 * 1024 * 1024;
        private const int PageSize = 100;
        private static readonly XmlSerializer FileSerializer = new XmlSerializer(typeof(File));

        private readonly string _path;
        private readonly Dictionary<string, string> _account;

        private LocalDrive(string path)
        {
            _path = path;
            Directory.CreateDirectory(FilesPath);
            Directory.CreateDirectory(SignInPath);
            var accountFile = Path.Combine(_path, "account.txt");
            if (!System.IO.File.Exists(accountFile))
            {
                var root = NewId();
                Save(new File { Id = root, Title = "My Drive", MimeType = FolderMimeType, Parents = new List<ParentReference>(), Labels = new File.LabelsData { Trashed = false } });
                System.IO.File.WriteAllLines(accountFile, new[]
                    {
                        "Name=" + Environment.UserName,
                        "RootFolderId=" + root,
                        "QuotaBytesTotal=" + DefaultQuotaBytesTotal.ToString(CultureInfo.InvariantCulture)
                    });
            }
            _account = System.IO.File.ReadAllLines(accountFile).Where(x => x.Contains("="))
                .ToDictionary(x => x.Substring(0, x.IndexOf('=')), x => x.Substring(x.IndexOf('=') + 1));
        }

        internal static LocalDrive Open()
        {
            var path = ConfigurationManager.AppSettings[SettingsKey];
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GoogleDriveStandIn");
            }
            return new LocalDrive(path);
        }

        private string FilesPath { get { return Path.Combine(_path, "files"); } }
        private string SignInPath { get { return Path.Combine(_path, "signin"); } }

        internal string AccountName { get { return _account["Name"]; } }

        #region Sign-in

        /// <summary>
        /// Google's consent page asks the user to sign in and approve the scopes. Here a local page
        /// is written that grants access at once, and its file URI is returned. The code is the
        /// first 12 hex digits of a new GUID.
        /// </summary>
        internal Uri IssueCode()
        {
            var code = NewId().Substring(0, 12);
            System.IO.File.WriteAllText(Path.Combine(SignInPath, "code." + code), string.Empty);
            var page = Path.Combine(_path, "signin.html");
            System.IO.File.WriteAllText(page, string.Format(
                "<html><body><p>Google Drive stand-in: the access is granted to the account {0}. Paste this code into the program:</p>" +
                "<p id=\"code\">{1}</p></body></html>", WebUtility.HtmlEncode(AccountName), code));
            return new Uri(page);
        }

        internal void RedeemCode(string code)
        {
            var file = SignInFile("code.", code);
            if (file == null || !System.IO.File.Exists(file))
            {
                throw new InvalidOperationException("invalid_grant: the code is unknown or was used already");
            }
            System.IO.File.Delete(file);
        }

        internal string IssueRefreshToken()
        {
            var token = NewId() + NewId();
            System.IO.File.WriteAllText(Path.Combine(SignInPath, "refresh." + token), string.Empty);
            return token;
        }

        internal void CheckRefreshToken(string token)
        {
            var file = SignInFile("refresh.", token);
            if (file == null || !System.IO.File.Exists(file))
            {
                throw new InvalidOperationException("invalid_grant: the refresh token is unknown");
            }
        }

        internal string IssueAccessToken(out DateTime expirationUtc)
        {
            var now = DateTime.UtcNow;
            // Expired tokens are dropped: they are refused either way.
            foreach (var file in Directory.GetFiles(SignInPath, "access.*"))
            {
                if (ReadExpiration(file) < now) System.IO.File.Delete(file);
            }
            var token = NewId() + NewId();
            expirationUtc = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc) + AccessTokenLifetime;
            System.IO.File.WriteAllText(Path.Combine(SignInPath, "access." + token), expirationUtc.ToString("o", CultureInfo.InvariantCulture));
            return token;
        }

        internal bool IsAccessTokenValid(string token)
        {
            var file = SignInFile("access.", token);
            return file != null && System.IO.File.Exists(file) && ReadExpiration(file) > DateTime.UtcNow;
        }

        private static DateTime ReadExpiration(string file)
        {
            return DateTime.Parse(System.IO.File.ReadAllText(file), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime();
        }

        private string SignInFile(string prefix, string value)
        {
            return !string.IsNullOrEmpty(value) && value.All(Uri.IsHexDigit) ? Path.Combine(SignInPath, prefix + value) : null;
        }

        #endregion

        #region Files

        internal About GetAbout()
        {
            var used = LoadAll().Sum(x => string.IsNullOrEmpty(x.FileSize) ? 0 : long.Parse(x.FileSize, CultureInfo.InvariantCulture));
            return new About
                {
                    RootFolderId = _account["RootFolderId"],
                    QuotaBytesTotal = _account["QuotaBytesTotal"],
                    QuotaBytesUsedAggregate = used.ToString(CultureInfo.InvariantCulture)
                };
        }

        internal File Get(string id)
        {
            var file = Load(id);
            if (file == null)
            {
                throw NotFound(id);
            }
            return file;
        }

        internal void Delete(string id)
        {
            Get(id);
            System.IO.File.Delete(DataPath(id));
            System.IO.File.Delete(MetadataPath(id));
        }

        /// <summary>
        /// Files matching the query, 100 a page; the page token is the index of the page's first file.
        /// </summary>
        internal FileList List(string q, string pageToken)
        {
            var matches = Query.Parse(q);
            int start = 0;
            if (!string.IsNullOrEmpty(pageToken) && !int.TryParse(pageToken, NumberStyles.None, CultureInfo.InvariantCulture, out start))
            {
                throw new GoogleApiRequestException(HttpStatusCode.BadRequest, "Invalid Value: pageToken");
            }
            var found = LoadAll().Where(matches).OrderBy(x => x.CreatedDate, StringComparer.Ordinal).ThenBy(x => x.Id, StringComparer.Ordinal).ToList();
            return new FileList
                {
                    Items = found.Skip(start).Take(PageSize).ToList(),
                    NextPageToken = start + PageSize < found.Count ? (start + PageSize).ToString(CultureInfo.InvariantCulture) : null
                };
        }

        /// <summary>
        /// Creates a file or folder under its parents (the root when none is given). The content,
        /// if any, is read in chunks of chunkSize bytes, each written through writeChunk; the file is
        /// listed only once all of it has arrived.
        /// </summary>
        internal File Insert(File body, Stream content, Action<Stream, byte[], int> writeChunk, int chunkSize)
        {
            var parents = body.Parents != null && body.Parents.Count > 0
                ? body.Parents.Select(x => x.Id).ToList()
                : new List<string> { _account["RootFolderId"] };
            foreach (var parent in parents)
            {
                var folder = Load(parent);
                if (folder == null || folder.MimeType != FolderMimeType)
                {
                    throw NotFound(parent);
                }
            }
            var now = DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'", CultureInfo.InvariantCulture);
            var file = new File
                {
                    Id = NewId(),
                    Kind = "drive#file",
                    Title = body.Title ?? "Untitled",
                    Description = body.Description,
                    MimeType = body.MimeType ?? "application/octet-stream",
                    OriginalFilename = body.OriginalFilename,
                    FileExtension = body.FileExtension,
                    Parents = parents.Select(x => new ParentReference { Id = x, Kind = "drive#parentReference", IsRoot = x == _account["RootFolderId"] }).ToList(),
                    Labels = new File.LabelsData { Trashed = false },
                    CreatedDate = now,
                    ModifiedDate = now
                };
            // Drive refuses new content once the account's storage quota is used up. Here
            // QuotaBytesTotal is only reported by GetAbout, and Insert stores content of any size.
            if (file.MimeType != FolderMimeType)
            {
                long length = 0;
                if (content != null)
                {
                    try
                    {
                        var buffer = new byte[chunkSize > 0 ? chunkSize : 262144];
                        using (var data = new FileStream(DataPath(file.Id), FileMode.Create, FileAccess.Write))
                        {
                            int count;
                            while ((count = ReadChunk(content, buffer)) > 0)
                            {
                                writeChunk(data, buffer, count);
                                length += count;
                            }
                        }
                    }
                    catch
                    {
                        System.IO.File.Delete(DataPath(file.Id));
                        throw;
                    }
                }
                file.FileSize = length.ToString(CultureInfo.InvariantCulture);
            }
            Save(file);
            return file;
        }

        private static int ReadChunk(Stream content, byte[] buffer)
        {
            int total = 0, count;
            while (total < buffer.Length && (count = content.Read(buffer, total, buffer.Length - total)) > 0)
            {
                total += count;
            }
            return total;
        }

        private void Save(File file)
        {
            file.ETag = "\"" + NewId() + "\"";
            using (var stream = new FileStream(MetadataPath(file.Id), FileMode.Create, FileAccess.Write))
            {
                FileSerializer.Serialize(stream, file);
            }
        }

        private File Load(string id)
        {
            if (string.IsNullOrEmpty(id) || !id.All(Uri.IsHexDigit) || !System.IO.File.Exists(MetadataPath(id)))
            {
                return null;
            }
            using (var stream = new FileStream(MetadataPath(id), FileMode.Open, FileAccess.Read))
            {
                return (File) FileSerializer.Deserialize(stream);
            }
        }

        private IEnumerable<File> LoadAll()
        {
            return Directory.GetFiles(FilesPath, "*.xml").Select(x => Load(Path.GetFileNameWithoutExtension(x))).Where(x => x != null);
        }

        private string MetadataPath(string id) { return Path.Combine(FilesPath, id + ".xml"); }
        private string DataPath(string id) { return Path.Combine(FilesPath, id + ".data"); }

        private static GoogleApiRequestException NotFound(string id)
        {
            return new GoogleApiRequestException(HttpStatusCode.NotFound, "File not found: " + id);
        }

        #endregion

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
