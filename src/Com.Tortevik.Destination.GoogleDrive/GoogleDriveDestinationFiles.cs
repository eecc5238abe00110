/*
 * Implements the backup destination's file operations on Google Drive: each protected Do* override
 * resolves its path against BackupFolder through a private Gd* helper and wraps any failure in a
 * DestinationException with its own code. Paths are split on either separator and walked one
 * segment at a time with Drive v2 list queries that match title, folder MIME type, untrashed state
 * and parent id. Resolved folders are cached in FileCache under the start folder id plus the path.
 * Connection events drive the state: connecting finds or creates BackupFolder, disconnecting drops
 * it, and a new authorization clears About, RootFolder, BackupFolder and the cache, which are then
 * fetched again lazily.
 */
using System;
using System.IO;
using System.Linq;

using System.Collections.Generic;
using System.Globalization;

using System.Net;
using GData = global::Google.GData.Client;

using Google.Apis;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Upload;
using DotNetOpenAuth.OAuth2;
using Net.Tortevik.Destination.Core;
using File = Google.Apis.Drive.v2.Data.File;

namespace Com.Tortevik.Destination.GoogleDrive {
	public class GoogleDriveDestinationFiles : DestinationFilesBase {
		/// <summary>
		/// Field names used inside Drive v2 search query strings built by the Gd* helpers.
		/// </summary>
		private const String SearchParamTitle = "title";
		private const String SearchParamMimeType = "mimeType";
		private const String SearchParamTrashed = "trashed";
		private const String SearchParamParents = "parents";
		private const String DriveFileKindType = "drive#file";
		/// <summary>
		/// Folders are told apart from files only by this MIME type, both in queries and in
		/// GdGetFolderById.
		/// </summary>
		private const String FolderMimeType = "application/vnd.google-apps.folder";
		private const String BackupFileMimeType = "application/octet-stream";

		/// <summary>
		/// Keys under which the backup folder id and the path it was created for are saved in
		/// external common data, so a later connection can reuse the folder without walking the
		/// path again.
		/// </summary>
		private const String ExtParamBackupFolderId = "Files.BackupId";
		private const String ExtParamBackupFolderPath = "Files.BackupPath";

		/// <summary>
		/// Upload chunk sizes in bytes. The default equals 64 units of OneChunkSize (64 * 262144 =
		/// 16777216), and a multiplier m gives m * 262144, e.g. 4 gives 1048576.
		/// </summary>
		private const Int32 DefaultChunkSize = 16777216;
		private const Int32 OneChunkSize = 262144;

		/// <summary>
		/// Holds only folders, keyed as "startFolderId/path"; it is created lazily by FileCache and
		/// cleared on a new authorization.
		/// </summary>
		private Dictionary<String, File> _fileCache;
		private About _about;
		private File _rootFolder;

		/// <summary>
		/// Subscribes to the connection's events so that BackupFolder and the cached Drive objects
		/// follow the connection's lifetime.
		/// </summary>
		public GoogleDriveDestinationFiles(IBackupDestination destination)
			: base(destination) {
			// Пока таким образом подпишемся на соединение с Google
			GoogleDriveDestinationConnection connection = destination.Connection as GoogleDriveDestinationConnection;
			connection.OnConnect += new EventHandler<EventArgs>(OnConnecting);
			connection.OnDisconnect += new EventHandler<EventArgs>(OnDisconnecting);
			connection.OnInitializeAuthorization += new EventHandler<InitializeAuthorizationEventArgs>(OnInitializeAuthorization);
			// When the connection is already active, the connect event has already fired, so
			// OnConnecting runs here to set BackupFolder at once.
			if(connection.IsActive) {
				this.OnConnecting(connection, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Both separators are accepted, so "a/b" and "a\\b" split into the same segments.
		/// </summary>
		protected override char[] DoGetPathSeparator() {
			return new char[] { '/', '\\' };
		}

		/// <summary>
		/// Определяет существует ли заданный путь на носителе Google Drive
		/// </summary>
		/// <param name="path">Полный путь к папке на носителе</param>
		/// <returns>True - существует, иначе - false</returns>
		protected override bool DoIsFolderExists(string path) {
			// If no connection has set BackupFolder, GdGetFolderByPath throws
			// ArgumentNullException, and that reaches the caller as a DestinationException.
			File folder;
			try {
				folder = this.GdGetFolderByPath(this.BackupFolder, path);
			}catch(Exception ex) {
				throw new DestinationException(6003, Resources.LocalStrings.GoogleDriveDestinationException, ex);
			}
			return folder != null;
		}
		/// <summary>
		/// Only non-folder entries count as files. An empty path gives false without querying
		/// Drive.
		/// </summary>
		protected override bool DoIsFileExists(string path) {
			File file;
			try {
				file = this.GdGetFileByPath(this.BackupFolder, path);
			}catch(Exception ex) {
				throw new DestinationException(6004, Resources.LocalStrings.GoogleDriveDestinationException, ex);
			}
			return file != null;
		}
		/// <summary>
		/// Existing segments are reused and only the missing ones are created.
		/// </summary>
		protected override void DoCreateFolder(string path) {
			try {
				this.GdCreateFolderByPath(this.BackupFolder, path);
			}catch(Exception ex) {
				throw new DestinationException(6005, Resources.LocalStrings.GoogleDriveDestinationException, ex);
			}
		}
		protected override void DoUploadFile(FileInfo localFile, String remotePath) {
			// This may be null. In that case GdUploadFile writes the default multiplier back
			// through ref, so a retry after a cancelled request always has a value to shrink.
			Int32? chunkSizeMultiplier = ((GoogleDriveDestinationConfiguration) this.Destination.Configuration).ChunkSizeMultiplier;

			try {
				// Each pass starts a whole new upload with a fresh insert request. A success
				// leaves the loop, and the two catch blocks either shrink the chunk and loop again
				// or rethrow.
				while(true) {
					try {
						this.GdUploadFile(this.BackupFolder, remotePath, localFile, ref chunkSizeMultiplier);
						break;
					} catch(WebException ex) {
						if(ex.Status == WebExceptionStatus.RequestCanceled) {
							if(!chunkSizeMultiplier.HasValue) {
								throw;
							}
							// Integer arithmetic shrinks the multiplier to two thirds on each
							// retry: starting from the default of 64 it goes 42, 28, 18, 12, 8, 5,
							// 3, 2, 1, 0. At 0 the original exception is rethrown, so at most ten
							// retries follow the first attempt.
							chunkSizeMultiplier = (chunkSizeMultiplier.HasValue ? (Int32?) (chunkSizeMultiplier.Value * 2 / 3) : null);
							if(chunkSizeMultiplier.Value == 0) {
								throw;
							}
							Destination.Logger.LogWarning(ex);
							Destination.Logger.LogWarning("Trying again...");
						} else {
							throw;
						}
					} catch(Exception ex) {
						// Catches the same cancellation when it arrives as another exception type,
						// recognised only by its message text, and handles it the same way as
						// above.
						if(ex.Message.StartsWith("The request was aborted: The request was canceled")) {
							if(!chunkSizeMultiplier.HasValue) {
								throw;
							}
							chunkSizeMultiplier = (chunkSizeMultiplier.HasValue ? (Int32?) (chunkSizeMultiplier.Value * 2 / 3) : null);
							if(chunkSizeMultiplier.Value == 0) {
								throw;
							}
							Destination.Logger.LogWarning(ex);
							Destination.Logger.LogWarning("Trying again...");
						} else {
							throw;
						}
					}
				}
			} catch(Exception ex) {
				// On any final failure, the code checks whether the access token has expired. Its
				// expiration time is converted to local time and compared with now.
				var connection = (GoogleDriveDestinationConnection) Destination.Connection;
				var now = DateTime.Now;
				var state = connection.AuthorizationState;
				DateTime? expired = (state.AccessTokenExpirationUtc.HasValue ? (DateTime?) state.AccessTokenExpirationUtc.Value.ToLocalTime() : null);
				if(expired != null && expired < now) {
					DateTime? issueTime = state.AccessTokenIssueDateUtc;
					if(issueTime != null && ex.Message.Contains("Invalid Credentials")) {
						// BytesSent holds the progress of the last attempt. For example, if it
						// comes to 400 units of GoogleDriveConfigurationInfo.Mb, the suggestion is
						// formatted with 400 and 300 (400 * 0.75, truncated).
						Int64 size = BytesSent / GoogleDriveConfigurationInfo.Mb;
						if(size > 0) {
							String suggestion = String.Format(Resources.LocalStrings.SplitArchivesSuggestion, size, (Int32) (size * 0.75));
							Destination.Logger.LogWarning(suggestion);
						}
					}
				}
				// The last argument is false only when the message contains "Invalid Credentials",
				// whatever the token state.
				throw new DestinationException(6006, Resources.LocalStrings.GoogleDriveDestinationException, ex, !ex.Message.Contains("Invalid Credentials"));
			}
		}
		/// <summary>
		/// Deleting a path that does not exist does nothing.
		/// </summary>
		protected override void DoDeleteFile(String remotePath) {
			try {
				this.GdDeleteFileByPath(this.BackupFolder, remotePath);
			}catch(Exception ex) {
				throw new DestinationException(6007, Resources.LocalStrings.GoogleDriveDestinationException, ex);
			}
		}
		protected override IRemoteFileInfo[] DoSearch(String path, String searchPattern) {
			IEnumerable<IRemoteFileInfo> files;
			try {
				files = this.GdSearchFiles(this.BackupFolder, path, searchPattern);
			}catch(Exception ex) {
				throw new DestinationException(6008, Resources.LocalStrings.GoogleDriveDestinationException, ex);
			}
			return files.ToArray();
		}
		protected override bool DoVerifyFile(FileInfo localFile, String remotePath, out String message) {
			try {
				return this.GdVerifyFileByPath(this.BackupFolder, remotePath, localFile, out message);
			}catch(Exception ex) {
				throw new DestinationException(6009, Resources.LocalStrings.GoogleDriveDestinationException, ex);
			}
		}
		/// <summary>
		/// Prefixes the text with the destination name, giving "Name:text".
		/// </summary>
		public override String GetDestinationTextToLog(String destinationText) {
			return String.Format("{0}:{1}", Destination.Name, destinationText);
		}

		private GoogleDriveDestinationConnection GetGoogleDriveConnection() {
			return (GoogleDriveDestinationConnection) Destination.Connection;
		}

		/// <summary>
		/// Backslashes are doubled first, so the backslashes added before quotes are not doubled
		/// again. For example, O'Neil becomes O\'Neil and a\b becomes a\\b. Null is returned
		/// unchanged.
		/// </summary>
		private static String EscapeQueryValue(String value) {
			return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "\\'");
		}

		/// <summary>
		/// Создает папки на носителе по заданному пути. Если папки для заданного пути уже существуют, создает лишь не существуюшие папки из пути, если они есть. В противном случае, возвращает последнюю папку пути
		/// </summary>
		/// <param name="path">Путь относительно <paramref name="startFolder">folder</paramref></param>
		/// <param name="startFolder">Стартовая папка для поиска на Google Диске</param>
		/// <returns>Последняя папка из пути или null</returns>
		private File GdCreateFolderByPath(File startFolder, String path) {
			GoogleDriveDestinationConfiguration configuration = GetConfiguration();
			File folder = startFolder;
			// An empty path returns the start folder itself, which is not cached.
			if(String.IsNullOrEmpty(path)) {
				if(configuration.TraceLog) {
					Destination.Logger.LogDebug(String.Format("{0} \tReturn start folder: {1}", Destination.Name, folder.Title));
				}
				return folder;
			}
			var cache = this.FileCache;
			// Cached folders are reused until authorization is reset, which clears the cache. They
			// are keyed by start folder and path, as the same path may start from the root.
			var key = startFolder.Id + "/" + path;
			if(cache.ContainsKey(key)) {
				var result = cache[key];
				if(configuration.TraceLog) {
					Destination.Logger.LogDebug(String.Format("{0} \tReturn from cache: {1}", Destination.Name, result.Title));
				}
				return result;
			}
			var driveService = GetDriveService();
			// Empty segments from leading, trailing or doubled separators are skipped, so "/a//b/"
			// walks only "a" and then "b".
			String[] parts = path.Split(this.PathSeparator);
			Destination.Logger.LogDebug(String.Format("{0} \tCreate folder by path: {1}", Destination.Name, path));
			foreach(String part in parts) {
				if(String.IsNullOrEmpty(part)) {
					continue;
				}
				var listRequest = driveService.Files.List();
				// Finds an untrashed folder with this title directly under the current folder.
				// When several share the title, the first one returned is used.
				listRequest.Q = String.Format(
					"{0}='{1}' and {2}='{3}' and {4}={5} and '{6}' in {7}",
					SearchParamTitle, EscapeQueryValue(part),
					SearchParamMimeType, FolderMimeType,
					SearchParamTrashed, false.ToString(CultureInfo.InvariantCulture).ToLower(),
					folder.Id, SearchParamParents
				);
				var result = listRequest.Fetch().Items.FirstOrDefault();
				if(result == null) {
					// A missing segment is created under the current folder, and the created
					// folder becomes the parent for the next segment.
					result = new File {
						Title = part,
						MimeType = FolderMimeType,
						Parents = new List<ParentReference> { new ParentReference {
							ETag = folder.ETag,
							Id = folder.Id,
							IsRoot = false,
							SelfLink = folder.SelfLink
						} }
					};
					result = driveService.Files.Insert(result).Fetch();
				}
				folder = result;
			}
			if(folder == null) {
				var ex = new InvalidOperationException(String.Format("Cannot create folder: {0}", path));
				if(configuration.TraceLog) {
					Destination.Logger.LogError(ex);
				}
				throw ex;
			}
			// Only the final folder is cached, not the intermediate ones.
			cache[key] = folder;
			if(configuration.TraceLog) {
				Destination.Logger.LogDebug(String.Format("{0} \tReturn: {1}", Destination.Name, folder.Title));
			}
			return folder;
		}
		/// <summary>
		/// Возвращает папку по заданному пути
		/// </summary>
		/// <param name="path">Путь относительно <paramref name="startFolder">folder</paramref></param>
		/// <param name="startFolder">Стартовая папка для поиска на Google Диске</param>
		/// <returns>Папка соответствующая заданному пути или null</returns>
		private File GdGetFolderByPath(File startFolder, String path) {
			GoogleDriveDestinationConfiguration configuration = GetConfiguration();
			if(configuration.TraceLog) {
				Destination.Logger.LogDebug(String.Format("{0} \tGet folder by path: \"{1}\"", Destination.Name, String.IsNullOrEmpty(path) ? "<backup-folder>" : path));
			}
			if(startFolder == null) {
				throw new ArgumentNullException("startFolder");
			}
			File folder = startFolder;
			// An empty path returns the start folder without a query.
			if(String.IsNullOrEmpty(path)) {
				if(configuration.TraceLog) {
					Destination.Logger.LogDebug(String.Format("{0} \tReturn the folder with \"{1}\" title", Destination.Name, folder.Title));
				}
				return folder;
			}
			var cache = this.FileCache;
			// Uses the same key format as GdCreateFolderByPath, so a folder created there is found
			// here from the cache.
			var key = startFolder.Id + "/" + path;
			if(cache.ContainsKey(key)) {
				var file = cache[key];
				if(configuration.TraceLog) {
					Destination.Logger.LogDebug(String.Format("{0} \tReturn from cache: {1}", Destination.Name, file.Title));
				}
				return file;
			}
			var driveService = GetDriveService();
			String[] parts = path.Split(this.PathSeparator);
			foreach(String part in parts) {
				if(String.IsNullOrEmpty(part)) {
					continue;
				}
				var listRequest = driveService.Files.List();
				listRequest.Q = String.Format(
					"{0}='{1}' and {2}='{3}' and {4}={5} and '{6}' in {7}",
					SearchParamTitle, EscapeQueryValue(part),
					SearchParamMimeType, FolderMimeType,
					SearchParamTrashed, false.ToString(CultureInfo.InvariantCulture).ToLower(),
					folder.Id, SearchParamParents
				);
				// The walk stops at the first missing segment and null is returned. Misses are not
				// cached, so a folder created later is still found.
				folder = listRequest.Fetch().Items.FirstOrDefault();
				if(folder == null) {
					break;
				}
			}
			if(folder != null) {
				cache[key] = folder;
				if(configuration.TraceLog) {
					Destination.Logger.LogDebug(String.Format("{0} \tReturn: {1}", Destination.Name, folder.Title));
				}
			} else {
				if(configuration.TraceLog) {
					Destination.Logger.LogDebug(String.Format("{0} \tFolder not found. Return null", Destination.Name));
				}
			}
			return folder;
		}
		/// <summary>
		/// Возвращает папку по указанному идентификатору
		/// </summary>
		/// <param name="id">Идентификатор папки</param>
		/// <returns>Папка соответствующая заданному идентификатору или null, если папка не найдена</returns>
		private File GdGetFolderById(String id) {
			GoogleDriveDestinationConfiguration configuration = GetConfiguration();
			if(configuration.TraceLog) {
				Destination.Logger.LogDebug(String.Format("{0} \tGet folder by id: {1}", Destination.Name, id));
			}
			if(String.IsNullOrEmpty(id)) {
				throw new ArgumentNullException("id");
			}
			var getRequest = GetDriveService().Files.Get(id);
			File folder;
			try {
				folder = getRequest.Fetch();
				// A folder whose Trashed label has no value counts as not trashed.
				if(folder.MimeType != FolderMimeType) {
					Destination.Logger.LogWarning(String.Format("{0} \tFile \"{1}\" is not a folder", Destination.Name, id));
					folder = null;
				} else if(folder.Labels.Trashed.HasValue) {
					if(folder.Labels.Trashed.Value) {
						Destination.Logger.LogWarning(String.Format("{0} \tFolder \"{1}\" is trashed.", Destination.Name, id));
						folder = null;
					}
				}
			}catch(global::Google.GoogleApiRequestException ex) {
				if(ex.HttpStatusCode == HttpStatusCode.NotFound) {
					Destination.Logger.LogWarning(String.Format("{0} \t Folder \"{1}\" not found", Destination.Name, id));
					folder = null;
				}else {
					throw;
				}
			}
			if(configuration.TraceLog) {
				Destination.Logger.LogDebug(String.Format("{0} \tReturn {1}", Destination.Name, folder != null ? folder.Title : "null"));
			}
			return folder;
		}
		/// <summary>
		/// Возвращает файл по заданному пути
		/// </summary>
		/// <param name="path">Путь относительно <paramref name="startFolder">folder</paramref></param>
		/// <param name="startFolder">Стартовая папка для поиска на Google Диске</param>
		/// <returns>Файл соответствующий заданному пути или null</returns>
		private File GdGetFileByPath(File startFolder, String path) {
			GoogleDriveDestinationConfiguration configuration = GetConfiguration();
			if(configuration.TraceLog) {
				Destination.Logger.LogDebug(String.Format("{0} \tGet file by path: {1}", Destination.Name, path));
			}
			// An empty path returns null before startFolder is checked.
			if(String.IsNullOrEmpty(path)) {
				if(configuration.TraceLog) {
					Destination.Logger.LogDebug(String.Format("{0} \tReturn null", Destination.Name));
				}
				return null;
			}
			if(startFolder == null) {
				throw new ArgumentNullException("startFolder");
			}
			// The containing folder is resolved through the cache-backed folder walk. The file
			// itself is always looked up on Drive and never cached.
			File folder = this.GdGetFolderByPath(startFolder, ExtractFilePath(path));
			if(folder == null) {
				if(configuration.TraceLog) {
					Destination.Logger.LogDebug(String.Format("{0} \tReturn null file", Destination.Name));
				}
				return null;
			}
			var driveService = GetDriveService();
			String fileName = ExtractFileName(path);
			var listRequest = driveService.Files.List();
			// Matches an untrashed non-folder with the file name in that folder. With duplicate
			// titles, the first result wins.
			listRequest.Q = String.Format(
				"{0} = '{1}' and {2} != '{3}' and {4} = {5} and '{6}' in {7}",
				SearchParamTitle, EscapeQueryValue(fileName),
				SearchParamMimeType, FolderMimeType,
				SearchParamTrashed, false.ToString(CultureInfo.InvariantCulture).ToLower(),
				folder.Id, SearchParamParents
			);
			File result = listRequest.Fetch().Items.FirstOrDefault();
			if(configuration.TraceLog) {
				Destination.Logger.LogDebug(String.Format("{0} \tReturn file: {1}", Destination.Name, result != null ? result.Title : "null"));
			}
			return result;
		}
		/// <summary>
		/// Загружает локальный файл
		/// </summary>
		/// <param name="path">Путь к загружаемому файлу относительно <paramref name="startFolder">folder</paramref></param>
		/// <param name="localFile">Объект FileInfo, определяющий локальный файл для загрузки</param>
		/// <param name="startFolder">Стартовая папка для поиска на Google Диске</param>
		/// <returns>Возвращает загруженный файл</returns>
		private File GdUploadFile(File startFolder, String path, FileInfo localFile, ref Int32? chunkSizeMultiplier) {
			if(startFolder == null) {
				throw new ArgumentNullException("startFolder");
			}
			if(localFile == null) {
				throw new ArgumentNullException("localFile");
			}
			if(!localFile.Exists) {
				throw new FileNotFoundException("File not found", localFile.FullName);
			}
			NLog.Logger log = Logger;
			log.Debug("{0}. StartFolder: \"{1}\"; Path: \"{2}\"; LocalFile: \"{3}\"",
				"GdUploadFile", startFolder.Title, path, localFile.FullName);
			var configuration = this.GetConfiguration();
			if(configuration.TraceLog) {
				Destination.Logger.LogDebug(String.Format("{0} \tUpload file \"{1}\" to \"{2}\"", Destination.Name, localFile.FullName, path));
			}
			// Without a path, the local file's name is used directly under the start folder.
			String targetPath = String.IsNullOrEmpty(path) ? localFile.Name : path;
			String targetFolderPath = ExtractFilePath(targetPath);
			// The target folder is created, if needed, before anything is sent.
			File targetFolder = this.GdCreateFolderByPath(startFolder, targetFolderPath);
			String targetFileName = ExtractFileName(targetPath);
			var driveService = GetDriveService();
			// Fetched on each call rather than from the cached About property, so the quota
			// reflects current usage.
			var about = driveService.About.Get().Fetch();
			if(!String.IsNullOrEmpty(about.QuotaBytesTotal) && !String.IsNullOrEmpty(about.QuotaBytesUsedAggregate)) {
				Int64 total, used;
				if(Int64.TryParse(about.QuotaBytesTotal, out total) && Int64.TryParse(about.QuotaBytesUsedAggregate, out used)) {
					Int64 freeBytes = total - used;
					// The upload is refused when the file is at least as large as the free space.
					// If either quota value is missing or unparsable, the check is skipped.
					if(localFile.Length >= freeBytes) {
						throw new Exception(String.Format(
							"Failed to upload file \"{0}\". File length: {1}. Free space on Drive: {2}",
							localFile.Name, localFile.Length, freeBytes
						));
					}
				}
			}
			File fileToUpload = new File {
				Title = targetFileName,
				Description = "Backup file",
				MimeType = BackupFileMimeType,
				Kind = DriveFileKindType,
				OriginalFilename = targetFileName,
				FileExtension = localFile.Extension,
				Parents = new List<ParentReference> { new ParentReference {
					ETag = targetFolder.ETag,
					Id = targetFolder.Id,
					Kind = targetFolder.Kind
				} }
			};
			// The media source is used to open the read stream and supplies ContentLength for the
			// progress percentage.
			GData::MediaFileSource sourceMedia = new GData::MediaFileSource(localFile.FullName, BackupFileMimeType);
			FilesResource.InsertMediaUpload insertRequest;
			using(var stream = sourceMedia.GetDataStream()) {
				if(configuration.TraceLog) {
					Destination.Logger.LogDebug(String.Format("{0} \tUploading \"{1}\"...", Destination.Name, localFile.FullName));
				}
				insertRequest = driveService.Files.Insert(fileToUpload, stream, fileToUpload.MimeType);
				insertRequest.ChunkSize = DefaultChunkSize;
				// With a null multiplier the default chunk is kept and 64 (16777216 / 262144) is
				// written back to the caller. A positive one sets the chunk to multiplier *
				// 262144. Zero or a negative value keeps the default without changing the caller's
				// value.
				if(chunkSizeMultiplier != null) {
					if(chunkSizeMultiplier.Value > 0) {
						insertRequest.ChunkSize = OneChunkSize * chunkSizeMultiplier.Value;
						Destination.Logger.LogInfo(String.Format("Uploading with custom chunk size: {0}", insertRequest.ChunkSize));
					}
				} else {
					chunkSizeMultiplier = insertRequest.ChunkSize / OneChunkSize;
				}
				log.Trace("{0}. ChunkSize: \"{1}\"; FileSize: \"{2}\"",
					"GdUploadFile", insertRequest.ChunkSize, localFile.Length);
				if(configuration.TraceLog) {
					Int32 postedPercent = 0;
					insertRequest.ProgressChanged += (p) => {
						// Logs only when the whole percentage changes. For example, 5000000 bytes
						// sent of 20000000 gives 25, and further progress events at 25% are
						// silent.
						Int32 percent = (Int32) (((Double) p.BytesSent / sourceMedia.ContentLength) * 100);
						if(percent != postedPercent) {
							Destination.Logger.LogDebug(String.Format("{0} \tPosted {1}% ({2} bytes)", Destination.Name, percent, p.BytesSent));
							postedPercent = percent;
						}
					};
				}

				insertRequest.ProgressChanged += new Action<IUploadProgress>(p => {
					// BytesSent is updated on every progress event, so after a failure
					// DoUploadFile can tell how much of the last attempt was sent.
					this.BytesSent = p.BytesSent;
					log.Trace("{0}. BytesSent: \"{1}\"; Status: \"{2}\"",
						"GdUploadFile", p.BytesSent, p.Status);
					if(p.Exception != null) {
						log.ErrorException(String.Format("{0}. Failed to upload the file chunk", "GdUploadFile"), p.Exception);
					}
				});
				// Reset so a retry does not report the previous attempt's progress.
				this.BytesSent = 0;
				insertRequest.Upload();
				if(configuration.TraceLog) {
					Destination.Logger.LogDebug(String.Format("{0} \tFile \"{1}\" uploaded", Destination.Name, localFile.FullName));
				}
			}
			// The response body holds the created Drive file after Upload returns.
			return insertRequest.ResponseBody;
		}

		/// <summary>
		/// Bytes sent by the current or last upload attempt. It is set only inside GdUploadFile.
		/// </summary>
		protected Int64 BytesSent { get; private set; }

		/// <summary>
		/// Удаляет файл по заданному пути
		/// </summary>
		/// <param name="path">Путь к файлу относительно <paramref name="startFolder">folder</paramref></param>
		/// <param name="startFolder">Стартовая папка для поиска на Google Диске</param>
		private void GdDeleteFileByPath(File startFolder, String path) {
			// Deleting requires a path. Unlike the lookups, an empty path is rejected here.
			if(startFolder == null) {
				throw new ArgumentNullException("startFolder");
			}
			if(String.IsNullOrEmpty(path)) {
				throw new ArgumentNullException("path");
			}
			GoogleDriveDestinationConfiguration configuration = GetConfiguration();
			if(configuration.TraceLog) {
				Destination.Logger.LogDebug(String.Format("{0} \tDelete file by path: {1}", Destination.Name, path));
			}
			File fileToDelete = this.GdGetFileByPath(startFolder, path);
			if(fileToDelete != null) {
				String result = GetDriveService().Files.Delete(fileToDelete.Id).Fetch();
				if(configuration.TraceLog) {
					Destination.Logger.LogDebug(String.Format("{0} \t{1}", Destination.Name, result));
				}
			}
		}
		/// <summary>
		/// Поиск файлов по заданному пути
		/// </summary>
		private IEnumerable<IRemoteFileInfo> GdSearchFiles(File startFolder, String path, String searchPattern) {
			if(startFolder == null) {
				throw new ArgumentNullException("startFolder");
			}
			GoogleDriveDestinationConfiguration configuration = GetConfiguration();
			if(configuration.TraceLog) {
				Destination.Logger.LogDebug(String.Format("{0} \tSearch files in \"{1}\" with \"{2}\" pattern", Destination.Name, String.IsNullOrEmpty(path) ? "<backup-folder>" : path, searchPattern));
			}
			List<IRemoteFileInfo> result = new List<IRemoteFileInfo>();
			// A missing folder yields an empty result rather than an error.
			File folder = this.GdGetFolderByPath(startFolder, path);
			// A folder that does not exist yet holds no files.
			if(folder == null) {
				return result;
			}
			var driveService = GetDriveService();
			var listRequest = driveService.Files.List();
			// Lists all untrashed non-folder children. The search pattern is applied afterwards on
			// the client side with FitsMask, and an empty pattern keeps every file.
			listRequest.Q = String.Format(
				"{0} != '{1}' and {2} = {3} and '{4}' in {5}",
				SearchParamMimeType, FolderMimeType,
				SearchParamTrashed, false.ToString(CultureInfo.InvariantCulture).ToLower(),
				folder.Id, SearchParamParents
			);
			// Pages are requested until Drive returns no next page token, so every page is
			// collected.
			do {
				var resultPage = listRequest.Fetch();
				result.AddRange(
					resultPage.Items.Where(x => String.IsNullOrEmpty(searchPattern) || DestinationFilesBase.FitsMask(x.Title, searchPattern)).Select(x => new GoogleDriveFileInfo(x) { Path = path, Type = FileType.File })
				);
				listRequest.PageToken = resultPage.NextPageToken;
			} while(!String.IsNullOrEmpty(listRequest.PageToken));
			if(configuration.TraceLog) {
				Destination.Logger.LogDebug(String.Format("{0} \t{1} files found", Destination.Name, result.Count));
			}
			return result;
		}
		private Boolean GdVerifyFileByPath(File startFolder, String path, FileInfo localFile, out String message) {
			if(startFolder == null) {
				throw new ArgumentNullException("startFolder");
			}
			if(String.IsNullOrEmpty(path)) {
				throw new ArgumentNullException("path");
			}
			if(localFile == null) {
				throw new ArgumentNullException("localFile");
			}
			// Проблема с тем, что верификация происходит сразу после отправки файла и соответственно ошибка.
			File fileOnDrive = null;
			// Polls up to 8 times with 250 ms pauses, about 2 seconds in all, before reporting the
			// file as missing.
			for(var i = 0; i < 8; i++) {
				fileOnDrive = this.GdGetFileByPath(startFolder, path);
				if(fileOnDrive != null) {
					break;
				}
				System.Threading.Thread.Sleep(250);
			}
			if(fileOnDrive == null) {
				message = string.Format(Resources.LocalStrings.ErrorMessageFileNotFound0, path);
				return false;
			} else {
				Int64 fileSize;
				// Only the size is compared, with no content check. A size that cannot be parsed
				// returns true with an explanatory message.
				if(Int64.TryParse(fileOnDrive.FileSize, out fileSize)) {
					if(fileSize == localFile.Length) {
						message = string.Empty;
						return true;
					} else {
						message = string.Format(Resources.LocalStrings.ErrorMessageFileSize0NotEquals1, path, localFile.Name);
						return false;
					}
				} else {
					message = string.Format("Cannot parse to long type {0}", fileOnDrive.FileSize);
					return true;
				}
			}
		}
		/// <summary>
		/// Uses the connection's own service while it is active, and a newly created one otherwise.
		/// </summary>
		private DriveService GetDriveService() {
			GoogleDriveDestinationConnection connection = GetGoogleDriveConnection();
			DriveService driveService = connection.IsActive
				? connection.DriveService : connection.CreateDriveService();
			if(driveService == null) {
				throw new DestinationException(6001, "Cannot create Google Drive serivce provider");
			}
			return driveService;
		}

		/// <summary>
		/// Set by OnConnecting and cleared on disconnect or a new authorization. Every Do*
		/// operation starts from it.
		/// </summary>
		internal File BackupFolder { get; private set; }

		/// <summary>
		/// Created on first access, so callers never see null.
		/// </summary>
		protected Dictionary<String, File> FileCache {
			get { return _fileCache ?? (_fileCache = new Dictionary<String, File>()); }
			set { _fileCache = value; }
		}

		private void OnConnecting(Object sender, EventArgs e) {
			GoogleDriveDestinationConfiguration configuration = GetConfiguration();
			if(configuration.TraceLog) {
				Destination.Logger.LogDebug(String.Format("{0} \tPrepare files provider", Destination.Name));
			}
			try {
				IConfigurationInfo<IDestinationConfiguration> info = Destination.Configuration.ConfigurationInfo;
				// The stored id is empty on the first connection, so the folder is then found or
				// created from the configured path.
				String backupFolderId = info.LoadExternalCommonData(ExtParamBackupFolderId, String.Empty);
				if(String.IsNullOrEmpty(backupFolderId)) {
					if(configuration.TraceLog) {
						Destination.Logger.LogDebug(String.Format("{0} \tRoot id is empty. Get and save it", Destination.Name));
					}
					var backup = this.GdCreateFolderByPath(this.RootFolder, configuration.Path);
					info.SaveExternalCommonData(ExtParamBackupFolderPath, configuration.Path);
					info.SaveExternalCommonData(ExtParamBackupFolderId, backup.Id);
					this.BackupFolder = backup;
				} else {
					var folderPath = info.LoadExternalCommonData(ExtParamBackupFolderPath, String.Empty);
					// The stored id is reused only when it was saved for the currently configured
					// path and still refers to an untrashed folder. Otherwise the folder is found
					// or created again from the root, and both values are saved anew.
					var backup = folderPath == configuration.Path ? this.GdGetFolderById(backupFolderId) : null;
					if(backup == null) {
						if(configuration.TraceLog) {
							Destination.Logger.LogDebug(String.Format("{0} \tBackup folder updated. Get and save it", Destination.Name));
						}
						backup = this.GdCreateFolderByPath(this.RootFolder, configuration.Path);
						info.SaveExternalCommonData(ExtParamBackupFolderPath, configuration.Path);
						info.SaveExternalCommonData(ExtParamBackupFolderId, backup.Id);
					}
					this.BackupFolder = backup;
				}
			} catch(Exception ex) {
				// Any failure while preparing the backup folder is reported with the
				// connection-level code 6001.
				throw new DestinationException(6001, Resources.LocalStrings.GoogleDriveDestinationException, ex);
			}
		}
		private void OnDisconnecting(Object sender, EventArgs e) {
			this.BackupFolder = null;
		}
		/// <summary>
		/// Clears every Drive object obtained so far, so each is fetched again lazily under the new
		/// authorization.
		/// </summary>
		private void OnInitializeAuthorization(Object sender, EventArgs e) {
			if(this.GetConfiguration().TraceLog) {
				Destination.Logger.LogDebug(String.Format("{0} \tAuthorization is updated. Reset files provider", Destination.Name));
			}
			this.About = null;
			this.RootFolder = null;
			this.BackupFolder = null;
			this.FileCache.Clear();
		}

		/// <summary>
		/// Fetched once on first access and kept until OnInitializeAuthorization resets it.
		/// </summary>
		protected About About {
			get {
				if(_about == null) {
					if(GetConfiguration().TraceLog) {
						Destination.Logger.LogDebug(String.Format("{0} \tGet data about the destination", Destination.Name));
					}
					AboutResource.GetRequest aboutRequest = this.GetDriveService().About.Get();
					_about = aboutRequest.Fetch();
				}
				return _about;
			}
			private set {
				this._about = value;
			}
		}
		/// <summary>
		/// On first access this takes two requests: About for RootFolderId, then the folder itself.
		/// </summary>
		protected File RootFolder {
			get {
				if(_rootFolder == null) {
					var about = this.About;
					if(GetConfiguration().TraceLog) {
						Destination.Logger.LogDebug(String.Format("{0} \tGet root folder", Destination.Name));
					}
					var rootRequest = this.GetDriveService().Files.Get(about.RootFolderId);
					_rootFolder = rootRequest.Fetch();
				}
				return _rootFolder;
			}
			private set {
				this._rootFolder = value;
			}
		}

		private GoogleDriveDestinationConfiguration GetConfiguration() {
			return (GoogleDriveDestinationConfiguration) Destination.Configuration;
		}

		/// <summary>
		/// The class logger is looked up again on every access rather than stored.
		/// </summary>
		private static NLog.Logger Logger {
			get { return NLog.LogManager.GetCurrentClassLogger(); }
		}
	}
}
