// Stands in for the Box API that Net.Tortevik.Destination.Boxcom calls (api.box.com/2.0, upload.box.com/api/2.0,
// the OAuth2 authorize page and token endpoint): an HttpListener server on 127.0.0.1 serving exactly those calls.
// Folders and files are kept for real in a folder on disk: files/ mirrors the account (a file's modified_at is its
// write time), trash/ holds deleted files until they are purged. Sign-in is a plain stand-in: the authorize page
// issues a one-time code, the token endpoint trades it (or a refresh token) for a token pair, unknown tokens are refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BoxApi
{
    public class BoxApiServer : IDisposable
    {
        private const string RootId = "0";
        private const int ExpiresIn = 3600;

        private readonly HttpListener _listener = new HttpListener();
        private readonly object _sync = new object();
        private readonly string _trashRoot;
        private readonly Dictionary<string, string> _pathById = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _idByPath = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _trash = new Dictionary<string, string>();
        private readonly HashSet<string> _codes = new HashSet<string>();
        private readonly HashSet<string> _refreshTokens = new HashSet<string>();
        private readonly Dictionary<string, DateTime> _accessTokens = new Dictionary<string, DateTime>();
        private int _nextId = 1000;

        public BoxApiServer(int port, string dataFolder)
        {
            Port = port;
            FilesFolder = Path.Combine(dataFolder, "files");
            _trashRoot = Path.Combine(dataFolder, "trash");
            Directory.CreateDirectory(FilesFolder);
            Directory.CreateDirectory(_trashRoot);
            _pathById[RootId] = string.Empty;
            _idByPath[string.Empty] = RootId;
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public int Port { get; private set; }

        /// <summary>The folder that mirrors the account's files.</summary>
        public string FilesFolder { get; private set; }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = _listener.GetContext();
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve(HttpListenerContext context)
        {
            try
            {
                lock (_sync)
                {
                    Route(context);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    Error(context.Response, 500, "internal_server_error", ex.Message);
                }
                catch (Exception)
                {
                }
            }
        }

        private void Route(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath;
            var rest = path.StartsWith("/api/2.0/") ? path.Substring(9) : path.StartsWith("/2.0/") ? path.Substring(5) : path.Trim('/');
            var method = request.HttpMethod;

            if (method == "GET" && (rest == "api/oauth2/authorize" || rest == "oauth2/authorize"))
            {
                var code = NewToken();
                _codes.Add(code);
                Send(response, 200, "text/html", string.Format("<html><body><p>Box stand-in: paste this code into the program.</p><p><code id=\"code\">{0}</code></p></body></html>", code));
                return;
            }
            if (method == "POST" && rest == "oauth2/token")
            {
                Token(response, ParseForm(ReadBody(request)));
                return;
            }

            var authorization = request.Headers["Authorization"] ?? string.Empty;
            var accessToken = authorization.StartsWith("Bearer ") ? authorization.Substring(7) : string.Empty;
            DateTime expires;
            if (!_accessTokens.TryGetValue(accessToken, out expires) || expires < DateTime.UtcNow)
            {
                // Box answers an unknown or expired token with an empty body and the reason in the header.
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Bearer realm=\"Service\", error=\"invalid_token\", error_description=\"The access token provided is invalid.\"");
                response.Close();
                return;
            }

            var segments = rest.Split('/');
            if (method == "GET" && rest == "users/me")
            {
                SendJson(response, 200, User());
            }
            else if (method == "GET" && segments.Length == 2 && segments[0] == "folders")
            {
                GetFolder(request, response, segments[1]);
            }
            else if (method == "POST" && rest == "folders")
            {
                CreateFolder(response, JObject.Parse(Encoding.UTF8.GetString(ReadBody(request))));
            }
            else if (method == "GET" && segments.Length == 2 && segments[0] == "files")
            {
                var filePath = FilePath(segments[1]);
                if (filePath == null)
                {
                    Error(response, 404, "not_found", "Not Found");
                    return;
                }
                SendJson(response, 200, FullItem(segments[1], filePath));
            }
            else if (method == "DELETE" && segments.Length == 2 && segments[0] == "files")
            {
                DeleteFile(response, segments[1]);
            }
            else if (method == "DELETE" && segments.Length == 3 && segments[0] == "files" && segments[2] == "trash")
            {
                string trashed;
                if (!_trash.TryGetValue(segments[1], out trashed))
                {
                    Error(response, 404, "not_trashed", "Item is not trashed");
                    return;
                }
                File.Delete(trashed);
                _trash.Remove(segments[1]);
                Send(response, 204, null, null);
            }
            else if (method == "POST" && rest == "files/content")
            {
                Upload(request, response, null);
            }
            else if (method == "POST" && segments.Length == 3 && segments[0] == "files" && segments[2] == "content")
            {
                Upload(request, response, segments[1]);
            }
            else
            {
                Error(response, 404, "not_found", "Not Found");
            }
        }

        #region Sign-in

        private void Token(HttpListenerResponse response, Dictionary<string, string> form)
        {
            string grantType, clientId, clientSecret, value;
            form.TryGetValue("grant_type", out grantType);
            if (!form.TryGetValue("client_id", out clientId) || string.IsNullOrEmpty(clientId)
                || !form.TryGetValue("client_secret", out clientSecret) || string.IsNullOrEmpty(clientSecret))
            {
                SendJson(response, 400, new JObject { { "error", "invalid_client" }, { "error_description", "The client credentials are invalid" } });
                return;
            }
            if (grantType == "authorization_code")
            {
                if (!form.TryGetValue("code", out value) || !_codes.Remove(value))
                {
                    SendJson(response, 400, new JObject { { "error", "invalid_grant" }, { "error_description", "Auth code doesn't exist or is invalid for the client" } });
                    return;
                }
            }
            else if (grantType == "refresh_token")
            {
                if (!form.TryGetValue("refresh_token", out value) || !_refreshTokens.Remove(value))
                {
                    SendJson(response, 400, new JObject { { "error", "invalid_grant" }, { "error_description", "Invalid refresh token" } });
                    return;
                }
            }
            else
            {
                SendJson(response, 400, new JObject { { "error", "unsupported_grant_type" }, { "error_description", "Grant type is unsupported" } });
                return;
            }

            var accessToken = NewToken();
            var refreshToken = NewToken();
            _accessTokens[accessToken] = DateTime.UtcNow.AddSeconds(ExpiresIn);
            _refreshTokens.Add(refreshToken);
            SendJson(response, 200, new JObject
            {
                { "access_token", accessToken }, { "expires_in", ExpiresIn }, { "restricted_to", new JArray() },
                { "refresh_token", refreshToken }, { "token_type", "bearer" }
            });
        }

        private static string NewToken()
        {
            return Guid.NewGuid().ToString("N");
        }

        private static Dictionary<string, string> ParseForm(byte[] body)
        {
            return Encoding.UTF8.GetString(body).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Split(new[] { '=' }, 2))
                .ToDictionary(x => Unescape(x[0]), x => x.Length > 1 ? Unescape(x[1]) : string.Empty);
        }

        private static string Unescape(string value)
        {
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }

        #endregion

        #region Folders and files

        private JObject User()
        {
            var used = Directory.EnumerateFiles(FilesFolder, "*", SearchOption.AllDirectories).Sum(x => new FileInfo(x).Length);
            var created = Date(Directory.GetCreationTimeUtc(FilesFolder));
            return new JObject
            {
                { "type", "user" }, { "id", "11446498" }, { "name", "Stand-in User" }, { "login", "user@example.com" },
                { "created_at", created }, { "modified_at", created }, { "language", "en" },
                { "space_amount", 10737418240L }, { "space_used", used }, { "max_upload_size", 2147483648L },
                { "status", "active" }, { "job_title", string.Empty }, { "phone", string.Empty }, { "address", string.Empty },
                { "avatar_url", string.Empty }
            };
        }

        private void GetFolder(HttpListenerRequest request, HttpListenerResponse response, string id)
        {
            var folderPath = FolderPath(id);
            if (folderPath == null)
            {
                Error(response, 404, "not_found", "Not Found");
                return;
            }
            int limit, offset;
            if (!int.TryParse(request.QueryString["limit"], out limit)) limit = 100;
            if (!int.TryParse(request.QueryString["offset"], out offset)) offset = 0;

            // Folders first, then files, each by name.
            var children = Children(folderPath).OrderBy(x => File.Exists(Full(x)) ? 1 : 0).ThenBy(x => Path.GetFileName(x), StringComparer.OrdinalIgnoreCase).ToList();
            var result = FullItem(id, folderPath);
            result["item_collection"] = new JObject
            {
                { "total_count", children.Count },
                { "entries", new JArray(children.Skip(offset).Take(limit).Select(x => Entry(IdOf(x), x, id))) },
                { "offset", offset }, { "limit", limit }
            };
            SendJson(response, 200, result);
        }

        private void CreateFolder(HttpListenerResponse response, JObject body)
        {
            var name = (string)body["name"];
            var parentId = (string)body.SelectToken("parent.id");
            var parentPath = parentId == null ? null : FolderPath(parentId);
            if (parentPath == null)
            {
                Error(response, 404, "not_found", "Not Found");
                return;
            }
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(new[] { '/', '\\' }) >= 0 || name == "." || name == "..")
            {
                Error(response, 400, "bad_request", "Invalid folder name");
                return;
            }
            var existing = Child(parentPath, name);
            if (existing != null)
            {
                Error(response, 409, "item_name_in_use", "Item with the same name already exists",
                      new JObject { { "conflicts", new JArray(MiniItem(IdOf(existing), existing)) } });
                return;
            }
            var folderPath = Combine(parentPath, name);
            Directory.CreateDirectory(Full(folderPath));
            SendJson(response, 201, FullItem(IdOf(folderPath), folderPath));
        }

        private void DeleteFile(HttpListenerResponse response, string id)
        {
            var filePath = FilePath(id);
            if (filePath == null)
            {
                Error(response, 404, "not_found", "Not Found");
                return;
            }
            var trashed = Path.Combine(_trashRoot, id);
            File.Move(Full(filePath), trashed);
            _trash[id] = trashed;
            _pathById.Remove(id);
            _idByPath.Remove(filePath);
            Send(response, 204, null, null);
        }

        /// <summary>
        /// files/content (fileId null) stores a new file in parent_id; files/{id}/content replaces the content of a file.
        /// </summary>
        private void Upload(HttpListenerRequest request, HttpListenerResponse response, string fileId)
        {
            var fields = new Dictionary<string, string>();
            string fileName = null;
            byte[] content = null;
            foreach (var part in ParseMultipart(request.ContentType, ReadBody(request)))
            {
                if (part.FileName != null)
                {
                    fileName = part.FileName;
                    content = part.Content;
                }
                else
                {
                    fields[part.Name] = Encoding.UTF8.GetString(part.Content);
                }
            }
            if (content == null)
            {
                Error(response, 400, "bad_request", "No file content in the request");
                return;
            }

            string filePath;
            if (fileId != null)
            {
                filePath = FilePath(fileId);
                if (filePath == null)
                {
                    Error(response, 404, "not_found", "Not Found");
                    return;
                }
            }
            else
            {
                string parentId, name;
                fields.TryGetValue("parent_id", out parentId);
                var parentPath = parentId == null ? null : FolderPath(parentId);
                if (parentPath == null)
                {
                    Error(response, 404, "not_found", "Not Found");
                    return;
                }
                name = string.IsNullOrEmpty(fileName) && fields.ContainsKey("filename") ? fields["filename"] : fileName;
                if (string.IsNullOrEmpty(name) || name.IndexOfAny(new[] { '/', '\\' }) >= 0)
                {
                    Error(response, 400, "bad_request", "Invalid file name");
                    return;
                }
                var existing = Child(parentPath, name);
                if (existing != null)
                {
                    Error(response, 409, "item_name_in_use", "Item with the same name already exists",
                          new JObject { { "conflicts", MiniItem(IdOf(existing), existing) } });
                    return;
                }
                filePath = Combine(parentPath, name);
            }
            File.WriteAllBytes(Full(filePath), content);
            SendJson(response, 201, new JObject { { "total_count", 1 }, { "entries", new JArray(FullItem(IdOf(filePath), filePath)) } });
        }

        private JObject MiniItem(string id, string path)
        {
            var isFile = File.Exists(Full(path));
            return new JObject
            {
                { "type", isFile ? "file" : "folder" }, { "id", id }, { "sequence_id", "0" }, { "etag", "0" },
                { "name", id == RootId ? "All Files" : Path.GetFileName(path) }
            };
        }

        /// <summary>
        /// A listing entry: the mini item with the dates, size and parent the client reads from it.
        /// </summary>
        private JObject Entry(string id, string path, string parentId)
        {
            var full = Full(path);
            var isFile = File.Exists(full);
            var result = MiniItem(id, path);
            result["created_at"] = Date(isFile ? File.GetCreationTimeUtc(full) : Directory.GetCreationTimeUtc(full));
            result["modified_at"] = Date(isFile ? File.GetLastWriteTimeUtc(full) : Directory.GetLastWriteTimeUtc(full));
            result["size"] = isFile ? new FileInfo(full).Length : 0;
            result["parent"] = MiniItem(parentId, Parent(path));
            result["item_status"] = "active";
            return result;
        }

        private JObject FullItem(string id, string path)
        {
            var full = Full(path);
            var isFile = File.Exists(full);
            var result = MiniItem(id, path);
            var ancestors = new List<string>();
            for (var parent = id == RootId ? null : Parent(path); parent != null; parent = parent.Length == 0 ? null : Parent(parent))
            {
                ancestors.Insert(0, parent);
            }
            result["created_at"] = Date(isFile ? File.GetCreationTimeUtc(full) : Directory.GetCreationTimeUtc(full));
            result["modified_at"] = Date(isFile ? File.GetLastWriteTimeUtc(full) : Directory.GetLastWriteTimeUtc(full));
            result["description"] = string.Empty;
            result["size"] = isFile ? new FileInfo(full).Length : Directory.EnumerateFiles(full, "*", SearchOption.AllDirectories).Sum(x => new FileInfo(x).Length);
            result["path_collection"] = new JObject { { "total_count", ancestors.Count }, { "entries", new JArray(ancestors.Select(x => MiniItem(IdOf(x), x))) } };
            result["trashed_at"] = null;
            result["purged_at"] = null;
            result["parent"] = ancestors.Count == 0 ? null : MiniItem(IdOf(ancestors.Last()), ancestors.Last());
            result["item_status"] = "active";
            return result;
        }

        private static string Date(DateTime utc)
        {
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss'+00:00'");
        }

        #endregion

        #region Store

        /// <summary>Relative path of a live folder, or null.</summary>
        private string FolderPath(string id)
        {
            string path;
            return _pathById.TryGetValue(id, out path) && Directory.Exists(Full(path)) ? path : null;
        }

        /// <summary>Relative path of a live file, or null.</summary>
        private string FilePath(string id)
        {
            string path;
            return _pathById.TryGetValue(id, out path) && File.Exists(Full(path)) ? path : null;
        }

        private string IdOf(string path)
        {
            string id;
            if (!_idByPath.TryGetValue(path, out id))
            {
                id = (_nextId++).ToString();
                _idByPath[path] = id;
                _pathById[id] = path;
            }
            return id;
        }

        private IEnumerable<string> Children(string folderPath)
        {
            return Directory.EnumerateFileSystemEntries(Full(folderPath)).Select(x => Combine(folderPath, Path.GetFileName(x)));
        }

        /// <summary>Box names are unique in a folder regardless of case.</summary>
        private string Child(string folderPath, string name)
        {
            return Children(folderPath).FirstOrDefault(x => string.Equals(Path.GetFileName(x), name, StringComparison.OrdinalIgnoreCase));
        }

        private static string Combine(string folderPath, string name)
        {
            return folderPath.Length == 0 ? name : folderPath + "/" + name;
        }

        private static string Parent(string path)
        {
            var index = path.LastIndexOf('/');
            return index < 0 ? string.Empty : path.Substring(0, index);
        }

        private string Full(string path)
        {
            return path.Length == 0 ? FilesFolder : Path.Combine(FilesFolder, path);
        }

        #endregion

        #region HTTP

        private class Part
        {
            public string Name;
            public string FileName;
            public byte[] Content;
        }

        private static IEnumerable<Part> ParseMultipart(string contentType, byte[] body)
        {
            var boundaryIndex = (contentType ?? string.Empty).IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (boundaryIndex < 0)
            {
                yield break;
            }
            var delimiter = Encoding.ASCII.GetBytes("--" + contentType.Substring(boundaryIndex + 9).Trim('"'));
            var position = IndexOf(body, delimiter, 0);
            while (position >= 0)
            {
                var start = position + delimiter.Length;
                if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-')
                {
                    yield break;
                }
                start += 2;
                var next = IndexOf(body, delimiter, start);
                if (next < 0)
                {
                    yield break;
                }
                var headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                var headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
                var contentStart = headerEnd + 4;
                var content = new byte[Math.Max(0, next - 2 - contentStart)];
                Array.Copy(body, contentStart, content, 0, content.Length);
                yield return new Part { Name = HeaderParameter(headers, "name"), FileName = HeaderParameter(headers, "filename"), Content = content };
                position = next;
            }
        }

        private static string HeaderParameter(string headers, string name)
        {
            var key = "; " + name + "=";
            var index = headers.IndexOf(key, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
            {
                return null;
            }
            var value = headers.Substring(index + key.Length);
            if (value.StartsWith("\""))
            {
                return value.Substring(1, value.IndexOf('"', 1) - 1);
            }
            var end = value.IndexOfAny(new[] { ';', '\r', '\n' });
            return end < 0 ? value : value.Substring(0, end);
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            for (var i = start; i <= data.Length - pattern.Length; i++)
            {
                var j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }

        private static byte[] ReadBody(HttpListenerRequest request)
        {
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        private void Error(HttpListenerResponse response, int status, string code, string message, JObject contextInfo = null)
        {
            var error = new JObject
            {
                { "type", "error" }, { "status", status }, { "code", code },
                { "help_url", string.Format("http://127.0.0.1:{0}/errors#{1}", Port, code) },
                { "message", message }, { "request_id", NewToken().Substring(0, 16) }
            };
            if (contextInfo != null)
            {
                error["context_info"] = contextInfo;
            }
            SendJson(response, status, error);
        }

        private static void SendJson(HttpListenerResponse response, int status, JObject value)
        {
            Send(response, status, "application/json", value.ToString(Formatting.None));
        }

        private static void Send(HttpListenerResponse response, int status, string contentType, string text)
        {
            response.StatusCode = status;
            if (text != null)
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                response.ContentType = contentType;
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }

        #endregion
    }
}
