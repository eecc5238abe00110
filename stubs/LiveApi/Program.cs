// Stands in for the Live Connect REST API (apis.live.net/v5.0) and the Live sign-in endpoints
// (login.live.com oauth20_authorize.srf / oauth20_token.srf), for the SkyDrive destination.
// Serves only the calls Net.Tortevik.Destination.SkyDrive.Business makes, on 127.0.0.1.
// Folders and files are stored for real under the data folder; ids name their path.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace LiveApi
{
    internal static class Program
    {
        private const string Usage = "LiveApi <port> <data folder> [--quota BYTES] [--user NAME]";
        private const string RootId = "folder.root";

        private static string _root;
        private static long _quota = 5L << 30;
        private static string _userName = "Test User";
        private static readonly Random Random = new Random();
        private static readonly HashSet<string> Codes = new HashSet<string>();
        private static readonly Dictionary<string, DateTime> AccessTokens = new Dictionary<string, DateTime>();
        private static readonly HashSet<string> RefreshTokens = new HashSet<string>();
        private const int ExpiresIn = 3600;

        private static int Main(string[] args)
        {
            int port;
            if (args.Length < 2 || !int.TryParse(args[0], out port))
            {
                Console.WriteLine(Usage);
                return 1;
            }
            _root = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(_root);
            for (var i = 2; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--quota") _quota = long.Parse(args[i + 1], CultureInfo.InvariantCulture);
                else if (args[i] == "--user") _userName = args[i + 1];
            }

            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:{0}/", port);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    TryReply(context, 500, Error("server_error", ex.Message));
                }
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            Console.WriteLine("{0} {1}", request.HttpMethod, request.Url.PathAndQuery);

            if (path == "/oauth20_authorize.srf" && request.HttpMethod == "GET")
            {
                // The user "signs in": a one-time code is issued and shown, to be pasted into the program.
                var code = NewToken("C");
                // Live redirects the browser to the redirect_uri with the code in its query. Here
                // the code is the response body, and redirect_uri, client_id and scope are not
                // read.
                Codes.Add(code);
                Reply(context, 200, code, "text/plain");
                return;
            }
            if (path == "/oauth20_token.srf" && request.HttpMethod == "POST")
            {
                Token(context);
                return;
            }
            if (!path.StartsWith("/v5.0/"))
            {
                Reply(context, 404, Error("request_url_invalid", "The URL is not valid."));
                return;
            }

            var resource = path.Substring("/v5.0/".Length).TrimEnd('/');
            string tokenError;
            if (!CheckAccessToken(request, out tokenError))
            {
                Reply(context, 401, Error(tokenError, "The access token isn't valid."));
                return;
            }

            var listing = resource.EndsWith("/files");
            var id = listing ? resource.Substring(0, resource.Length - "/files".Length) : resource;

            if (request.HttpMethod == "GET" && resource == "me")
            {
                var names = _userName.Split(' ');
                // Live's profile also has fields such as link and updated_time, which are left out
                // here.
                Reply(context, 200, new JObject
                {
                    { "id", "user.1" }, { "name", _userName }, { "first_name", names[0] },
                    { "last_name", names.Length > 1 ? names[1] : string.Empty }, { "gender", null }, { "locale", "en_US" }
                });
                return;
            }
            if (request.HttpMethod == "GET" && resource == "me/skydrive/quota")
            {
                Reply(context, 200, new JObject { { "quota", _quota }, { "available", Math.Max(0, _quota - Used()) } });
                return;
            }

            string local;
            if (!TryGetPath(id, out local))
            {
                Reply(context, 404, Error("resource_not_found", string.Format("The resource '{0}' doesn't exist.", id)));
                return;
            }

            switch (request.HttpMethod)
            {
                case "GET":
                    if (listing)
                        List(context, local);
                    else
                        Reply(context, 200, Describe(local));
                    break;
                case "POST":
                    if (!Directory.Exists(local))
                        Reply(context, 400, Error("request_url_invalid", "Items can only be created in a folder."));
                    else if (listing)
                        Upload(context, local);
                    else
                        CreateFolder(context, local);
                    break;
                case "DELETE":
                    if (listing || local == _root)
                    {
                        Reply(context, 400, Error("request_method_invalid", "The item can't be deleted."));
                        break;
                    }
                    if (Directory.Exists(local)) Directory.Delete(local, true);
                    else File.Delete(local);
                    Reply(context, 204, null);
                    break;
                // Live also takes uploads by PUT to a folder's files/<name>, and copies or moves
                // items by COPY and MOVE; these methods end in 405 here.
                default:
                    Reply(context, 405, Error("request_method_invalid", "The method isn't supported."));
                    break;
            }
        }

        #region Sign-in

        private static void Token(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            var form = HttpUtility.ParseQueryString(body);
            var grantType = form["grant_type"];
            // Live checks client_id against a registered app, and client_secret and redirect_uri
            // where they are required. Here any non-empty client_id passes, and the other
            // parameters are not read.
            if (string.IsNullOrEmpty(form["client_id"]))
            {
                Reply(context, 400, new JObject { { "error", "invalid_request" }, { "error_description", "The client_id parameter is missing." } });
                return;
            }
            if (grantType == "authorization_code" && form["code"] != null && Codes.Remove(form["code"]))
            {
                Reply(context, 200, IssueTokens());
                return;
            }
            if (grantType == "refresh_token" && form["refresh_token"] != null && RefreshTokens.Contains(form["refresh_token"]))
            {
                Reply(context, 200, IssueTokens());
                return;
            }
            var field = grantType == "refresh_token" ? "refresh_token" : grantType == "authorization_code" ? "code" : "grant_type";
            Reply(context, 400, new JObject
            {
                { "error", grantType == "refresh_token" || grantType == "authorization_code" ? "invalid_grant" : "unsupported_grant_type" },
                { "error_description", string.Format("The provided value for the input parameter '{0}' is not valid.", field) }
            });
        }

        private static JObject IssueTokens()
        {
            var accessToken = NewToken("A");
            var refreshToken = NewToken("R");
            AccessTokens[accessToken] = DateTime.UtcNow.AddSeconds(ExpiresIn);
            RefreshTokens.Add(refreshToken);
            return new JObject
            {
                { "token_type", "bearer" }, { "expires_in", ExpiresIn }, { "scope", "wl.signin wl.offline_access wl.skydrive_update" },
                { "access_token", accessToken }, { "refresh_token", refreshToken }, { "authentication_token", NewToken("T") }, { "user_id", "user.1" }
            };
        }

        /// <summary>
        /// The access token comes as the access_token query parameter or as a Bearer header.
        /// </summary>
        private static bool CheckAccessToken(HttpListenerRequest request, out string error)
        {
            var token = request.QueryString["access_token"];
            var header = request.Headers["Authorization"];
            if (string.IsNullOrEmpty(token) && header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                token = header.Substring("Bearer ".Length).Trim();
            DateTime expires;
            if (string.IsNullOrEmpty(token))
                error = "request_token_missing";
            else if (!AccessTokens.TryGetValue(token, out expires))
                error = "request_token_invalid";
            else if (expires < DateTime.UtcNow)
                error = "request_token_expired";
            else
                error = null;
            return error == null;
        }

        private static string NewToken(string prefix)
        {
            var bytes = new byte[16];
            Random.NextBytes(bytes);
            return prefix + string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        #endregion

        #region Files

        private static void List(HttpListenerContext context, string folder)
        {
            if (!Directory.Exists(folder))
            {
                Reply(context, 400, Error("request_url_invalid", "Only folders have files."));
                return;
            }
            int limit, offset;
            // Live also reads sort_by, sort_order and filter. Here they are ignored, and the order
            // is always folders, then files, each sorted by ordinal full path.
            if (!int.TryParse(context.Request.QueryString["limit"], out limit)) limit = int.MaxValue;
            if (!int.TryParse(context.Request.QueryString["offset"], out offset)) offset = 0;
            var items = Children(folder).Skip(offset).Take(limit).Select(Describe);
            Reply(context, 200, new JObject { { "data", new JArray(items) } });
        }

        private static void CreateFolder(HttpListenerContext context, string parent)
        {
            JObject body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = JObject.Parse(reader.ReadToEnd());
            var name = (string)body["name"];
            if (!ValidName(name))
            {
                Reply(context, 400, Error("request_body_invalid", "The name of the folder isn't valid."));
                return;
            }
            var local = Path.Combine(parent, name);
            if (Directory.Exists(local) || File.Exists(local))
            {
                Reply(context, 400, Error("resource_already_exists", string.Format("The resource '{0}' already exists.", name)));
                return;
            }
            Directory.CreateDirectory(local);
            Reply(context, 201, Describe(local));
        }

        /// <summary>
        /// A multipart/form-data upload of one file; the whole body is read, its first part is the file.
        /// </summary>
        private static void Upload(HttpListenerContext context, string folder)
        {
            var request = context.Request;
            var contentType = request.ContentType ?? string.Empty;
            var boundaryIndex = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (!contentType.StartsWith("multipart/form-data") || boundaryIndex < 0)
            {
                Reply(context, 400, Error("request_body_invalid", "A multipart/form-data body is expected."));
                return;
            }
            var boundary = Encoding.ASCII.GetBytes("--" + contentType.Substring(boundaryIndex + "boundary=".Length).Trim('"'));
            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }
            var start = IndexOf(body, boundary, 0);
            var headersEnd = start < 0 ? -1 : IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
            var end = headersEnd < 0 ? -1 : IndexOf(body, Encoding.ASCII.GetBytes("\r\n").Concat(boundary).ToArray(), headersEnd);
            if (end < 0)
            {
                Reply(context, 400, Error("request_body_invalid", "The multipart body can't be read."));
                return;
            }
            var headers = Encoding.UTF8.GetString(body, start, headersEnd - start);
            var nameIndex = headers.IndexOf("filename=", StringComparison.OrdinalIgnoreCase);
            var name = nameIndex < 0 ? null : headers.Substring(nameIndex + "filename=".Length).Split('\r', ';')[0].Trim().Trim('"');
            if (!ValidName(name))
            {
                Reply(context, 400, Error("request_body_invalid", "The file name isn't valid."));
                return;
            }
            var length = end - (headersEnd + 4);
            var local = Path.Combine(folder, name);
            var existing = File.Exists(local) ? new FileInfo(local).Length : 0;
            if (Directory.Exists(local) || File.Exists(local) && request.QueryString["overwrite"] != "true")
            {
                Reply(context, 400, Error("resource_already_exists", string.Format("The resource '{0}' already exists.", name)));
                return;
            }
            if (length - existing > _quota - Used())
            {
                Reply(context, 507, Error("resource_quota_exceeded", "There isn't enough free space to upload the file."));
                return;
            }
            using (var file = File.Create(local))
                file.Write(body, headersEnd + 4, length);
            Reply(context, 201, new JObject { { "id", Id(local) }, { "name", name }, { "source", request.Url.GetLeftPart(UriPartial.Authority) + "/content/" + Id(local) } });
        }

        private static JObject Describe(string local)
        {
            var isFolder = Directory.Exists(local);
            FileSystemInfo info = isFolder ? (FileSystemInfo)new DirectoryInfo(local) : new FileInfo(local);
            // Live's items carry more fields, such as from, link, description and shared_with. Ids
            // here are the hex of the path, so an item moved or renamed on disk gets a new id.
            var result = new JObject
            {
                { "id", Id(local) },
                { "name", local == _root ? "SkyDrive" : info.Name },
                { "parent_id", local == _root ? null : Id(Path.GetDirectoryName(local)) },
                { "type", isFolder ? "folder" : "file" },
                { "size", isFolder ? Size(local) : ((FileInfo)info).Length },
                { "created_time", Time(info.CreationTimeUtc < info.LastWriteTimeUtc ? info.CreationTimeUtc : info.LastWriteTimeUtc) },
                { "updated_time", Time(info.LastWriteTimeUtc) }
            };
            if (isFolder)
            {
                result["count"] = Children(local).Count();
                result["upload_location"] = "https://127.0.0.1/v5.0/" + Id(local) + "/files/";
            }
            return result;
        }

        private static IEnumerable<string> Children(string folder)
        {
            return Directory.GetDirectories(folder).OrderBy(x => x, StringComparer.Ordinal)
                .Concat(Directory.GetFiles(folder).OrderBy(x => x, StringComparer.Ordinal));
        }

        private static long Used()
        {
            return Size(_root);
        }

        private static long Size(string folder)
        {
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Sum(x => new FileInfo(x).Length);
        }

        private static string Time(DateTime utc)
        {
            return utc.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'+0000'", CultureInfo.InvariantCulture);
        }

        private static bool ValidName(string name)
        {
            return !string.IsNullOrEmpty(name) && name != "." && name != ".." && name.IndexOfAny(new[] { '/', '\\' }) < 0;
        }

        /// <summary>
        /// "folder.root" and "me/skydrive" are the drive root; other ids are "folder." or "file."
        /// with the hex of the path below the data folder.
        /// </summary>
        private static string Id(string local)
        {
            if (local == _root) return RootId;
            var relative = local.Substring(_root.Length + 1);
            var hex = string.Concat(Encoding.UTF8.GetBytes(relative).Select(b => b.ToString("x2")));
            return (Directory.Exists(local) ? "folder." : "file.") + hex;
        }

        private static bool TryGetPath(string id, out string local)
        {
            local = null;
            if (id == "me/skydrive" || id == RootId)
            {
                local = _root;
                return true;
            }
            var dot = id.IndexOf('.');
            if (dot < 0) return false;
            var kind = id.Substring(0, dot);
            var hex = id.Substring(dot + 1);
            if (hex.Length == 0 || hex.Length % 2 != 0 || !hex.All(Uri.IsHexDigit)) return false;
            var bytes = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
            var relative = Encoding.UTF8.GetString(bytes);
            if (relative.Split('/', '\\').Any(x => x == ".." || x == ".")) return false;
            local = Path.Combine(_root, relative);
            return kind == "folder" ? Directory.Exists(local) : kind == "file" && File.Exists(local);
        }

        #endregion

        #region Replies

        private static JObject Error(string code, string message)
        {
            return new JObject { { "error", new JObject { { "code", code }, { "message", message } } } };
        }

        private static void Reply(HttpListenerContext context, int status, JObject body)
        {
            Reply(context, status, body == null ? null : body.ToString(), "application/json; charset=UTF-8");
        }

        private static void Reply(HttpListenerContext context, int status, string body, string contentType)
        {
            var response = context.Response;
            response.StatusCode = status;
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                response.ContentType = contentType;
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }

        private static void TryReply(HttpListenerContext context, int status, JObject body)
        {
            try
            {
                Reply(context, status, body);
            }
            catch (Exception)
            {
            }
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (var i = from; i <= data.Length - pattern.Length; i++)
            {
                var j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }

        #endregion
    }
}
