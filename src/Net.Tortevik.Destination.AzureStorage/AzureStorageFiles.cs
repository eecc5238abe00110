/*
 * Implements file operations on an Azure blob container for the destination. Every operation gets
 * the blob client from the destination's connection and the container name and base path from its
 * configuration. Remote paths are joined to the base path with CombinePaths and become blob names.
 * Folders have no separate existence here. Uploads create the container when needed and send the
 * file in 4 MiB blocks with retries, then commit the block list. Search lists one directory level
 * page by page, and verification compares only sizes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.WindowsAzure.Storage.Blob;
using Net.Tortevik.Destination.AzureStorage.Resources;
using Net.Tortevik.Destination.Core;
using NLog;

namespace Net.Tortevik.Destination.AzureStorage
{
	public class AzureStorageFiles : DestinationFilesBase
	{
		private readonly char[] _pathDelimiterChar = new[] { '/' };

		/// <summary>
		/// A logger is looked up on every access; each method reads it once into a local variable.
		/// </summary>
		private static Logger Log
		{
			get { return LogManager.GetCurrentClassLogger(); }
		}

		public AzureStorageFiles(IBackupDestination destination)
			: base(destination)
		{
		}

		protected override char[] DoGetPathSeparator()
		{
			return _pathDelimiterChar;
		}

		/// <summary>
		/// Returns true for every path, and DoCreateFolder does nothing, because folders exist only
		/// as parts of blob names.
		/// </summary>
		protected override bool DoIsFolderExists(string path)
		{
			return true;
		}

		protected override bool DoIsFileExists(string path)
		{
			var log = Log;
			log.Debug("DoIsFileExists. Path: \"{0}\"", path);
			var blobClient = (Destination.Connection as AzureStorageConnection).BlobClient;
			var configuration = Destination.Configuration as AzureStorageConfiguration;
			var containerName = configuration.ContainerName;
			log.Trace("DoIsFileExists. Getting container reference... ContainerName: \"{0}\"", containerName);
			var container = blobClient.GetContainerReference(containerName);
			log.Trace("DoIsFileExists. Checking if blob container exists...");
			bool result;
			// A missing container answers false without checking the blob.
			if (container.Exists())
			{
				log.Trace("DoIsFileExists. The blob container exists.");
				var fullPath = CombinePaths(configuration.Path, path);
				log.Trace("DoIsFileExists. Getting block blob reference... FullPath: \"{0}\"", fullPath);
				var blob = container.GetBlockBlobReference(fullPath);
				log.Trace("DoIsFileExists. Checking if file exists...");
				result = blob.Exists();
			}
			else
			{
				log.Trace("DoIsFileExists. The blob container doesnot exist.");
				result = false;
			}
			return result;
		}

		protected override void DoCreateFolder(string path)
		{
		}

		protected override void DoUploadFile(FileInfo localFile, string remotePath)
		{
			var log = Log;
			log.Debug("DoUploadFile. LocalFile: \"{0}\"; RemotePath: \"{1}\"", localFile.FullName, remotePath);

			var blobClient = (Destination.Connection as AzureStorageConnection).BlobClient;
			var configuration = Destination.Configuration as AzureStorageConfiguration;
			var containerName = configuration.ContainerName;
			log.Trace("DoUploadFile. Getting container reference... ConrainerName: \"{0}\"", containerName);
			var container = blobClient.GetContainerReference(containerName);
			log.Trace("DoUploadFile. Checking is blob container exists...");
			// Creates the container on the first upload into it.
			if (!container.Exists())
			{
				log.Trace("DoUploadFile. The blob container does not exist. Creating a blob container..");
				container.Create();
			}
			else
			{
				log.Trace("DoUploadFile. The blob container already exists.");
			}
			var fullPath = CombinePaths(configuration.Path, remotePath);
			log.Trace("DoUploadFile. Getting block blob reference... FullPath: \"{0}\"", fullPath);
			var blob = container.GetBlockBlobReference(fullPath);

			// Each read of up to 4 MiB becomes one block; the last block may be shorter.
			const int bufferLength = 4 * 1024 * 1024;
			var buffer = new byte[bufferLength];
			var blockIds = new List<string>();
			log.Trace("DoUploadFile. Opening local file to read... LocalFile: \"{0}\"; BufferLength: \"{1}\"",
				localFile.FullName, buffer.Length);
			using (var stream = localFile.OpenRead())
			{
				var readed = 0;
				var blockIndex = 1L;
				while ((readed = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					log.Trace("DoUploadFile. Readed \"{0}\" bytes from \"{1}\" file. BlockIndex: \"{2}\"",
						readed, localFile.FullName, blockIndex);
					// The block index is padded to six digits so that every id has the same
					// length; for example, 1 becomes "000001", which Base64-encodes to "MDAwMDAx".
					var blockId = Convert.ToBase64String(Encoding.UTF8.GetBytes(blockIndex.ToString("D6")));
					var attempt = 0;
					while (true)
					{
						try
						{
							log.Trace("DoUploadFile. Putting a block... BlockId: \"{0}\"", blockId);
							// The stream wraps only the first "readed" bytes of the shared buffer,
							// which the next read overwrites after PutBlock returns.
							blob.PutBlock(blockId, new MemoryStream(buffer, 0, readed), null);
							log.Trace("DoUploadFile. Adding the block id into result list... BlockId: \"{0}\"", blockId);
							blockIds.Add(blockId);
							break;
						}
						catch (OperationCanceledException)
						{
							throw;
						}
						catch (Exception exception)
						{
							log.ErrorException("DoUploadFile. Failed to put a block.", exception);
							// Attempts 0 to 3 retry after a 1-second pause, so a block gets five
							// tries in all before the last exception propagates.
							if (attempt < 4)
							{
								Destination.Logger.LogWarning(String.Format("Failed to send block#{0}", blockIndex), exception);
								Thread.Sleep(1000);
								Destination.Logger.LogInfo("Trying again...");
								attempt++;
								log.Trace("DoUploadFile. Trying to put the block again... Attempt: \"{0}\"", attempt);
							}
							else
							{
								throw;
							}
						}
					}
					blockIndex++;
				}
			}
			log.Trace("DoUploadFile. Putting the block list...");
			// Blocks stay uncommitted until this call commits them in the order the ids were
			// added, which is file order.
			blob.PutBlockList(blockIds);
		}

		protected override void DoDeleteFile(string remotePath)
		{
			var log = Log;
			log.Debug("DoDeleteFile. RemotePath: \"{0}\"", remotePath);

			var blobClient = (Destination.Connection as AzureStorageConnection).BlobClient;
			var configuration = Destination.Configuration as AzureStorageConfiguration;
			var containerName = configuration.ContainerName;
			log.Trace("DoDeleteFile. Getting container reference... ContainerName: \"{0}\"", containerName);
			var container = blobClient.GetContainerReference(containerName);
			var fullName = CombinePaths(configuration.Path, remotePath);
			log.Trace("DoDeleteFile. Getting block blob reference... FullName: \"{0}\"", fullName);
			var blob = container.GetBlockBlobReference(fullName);
			log.Trace("DoDeleteFile. Deleting file if exists...");
			// No error is raised when the blob is already gone.
			blob.DeleteIfExists();
		}

		protected override IRemoteFileInfo[] DoSearch(string path, string searchPattern)
		{
			var log = Log;
			log.Debug("DoSearch. Path: \"{0}\"; SearchPattern: \"{1}\"",
				path ?? String.Empty, searchPattern ?? String.Empty);

			var result = new List<IRemoteFileInfo>();

			var blobClient = (Destination.Connection as AzureStorageConnection).BlobClient;
			var configuration = Destination.Configuration as AzureStorageConfiguration;
			var containerName = configuration.ContainerName;
			log.Trace("DoSearch. Getting container reference... ContainerName: \"{0}\"", containerName);
			var container = blobClient.GetContainerReference(containerName);
			log.Trace("DoSearch. Checking if the blob container exists...");
			if (container.Exists())
			{
				log.Trace("DoSearch. The blob container exists.");
				// Backslashes become slashes so that Windows-style paths match blob name prefixes.
				var fullPath = CombinePaths(configuration.Path, path).Replace('\\', '/');
				log.Trace("DoSearch. Getting directory reference... FullPath: \"{0}\"", fullPath);
				var directory = container.GetDirectoryReference(fullPath);
				BlobContinuationToken blobContinuationToken = null;
				do
				{
					log.Trace("DoSearch. Getting 512 items...");
					// The false argument asks for a hierarchical listing, so only the directory's
					// direct children come back, at most 512 per page.
					var listResult = directory.ListBlobsSegmented(
						false,
						BlobListingDetails.Metadata,
						512,
						blobContinuationToken,
						new BlobRequestOptions(),
						new Microsoft.WindowsAzure.Storage.OperationContext());
					// OfType drops virtual directory entries and non-block blobs, and an empty
					// search pattern keeps every block blob.
					var remoteFileInfos = listResult.Results.OfType<CloudBlockBlob>()
						.Where(x => String.IsNullOrEmpty(searchPattern) || FitsMask(x.Name, searchPattern))
						.Select(BlobToRemoteFileInfo);
					result.AddRange(remoteFileInfos);
					blobContinuationToken = listResult.ContinuationToken;
				} while ((blobContinuationToken != null) && !String.IsNullOrEmpty(blobContinuationToken.NextMarker));
				log.Trace("DoSearch. All items have been retrieved.");
			}
			else
			{
				log.Trace("DoSearch. The blob container does not exist.");
			}
			return result.ToArray();
		}

		/// <summary>
		/// Both timestamps come from LastModified and fall back to DateTime.MinValue when the
		/// service gives none.
		/// </summary>
		private IRemoteFileInfo BlobToRemoteFileInfo(ICloudBlob blob)
		{
			return new DefaultRemoteFileInfo
			{
				Type = FileType.File,
				Name = ExtractFileName(blob.Name),
				Path = blob.Parent.Uri.LocalPath,
				Attributes = new DefaultRemoteFileAttributes
				{
					CreatedDateTime = blob.Properties.LastModified == null ? DateTime.MinValue : blob.Properties.LastModified.Value.LocalDateTime,
					UpdatedDateTime = blob.Properties.LastModified == null ? DateTime.MinValue : blob.Properties.LastModified.Value.LocalDateTime,
				}
			};
		}

		protected override bool DoVerifyFile(FileInfo localFile, string remotePath, out string message)
		{
			var log = Log;
			log.Debug("DoVerifyFile. LocalFile: \"{0}\"; RemotePath: \"{1}\"", localFile, remotePath);

			var blobClient = (Destination.Connection as AzureStorageConnection).BlobClient;
			var configuration = Destination.Configuration as AzureStorageConfiguration;
			var containerName = configuration.ContainerName;
			log.Trace("DoVerifyFile. Getting container reference... ContainerName: \"{0}\"", containerName);
			var container = blobClient.GetContainerReference(containerName);
			var fullPath = CombinePaths(configuration.Path, remotePath);
			log.Trace("DoVerifyFile. Getting block blob reference... FullPath: \"{0}\"", fullPath);
			var blob = container.GetBlockBlobReference(fullPath);
			log.Trace("DoVerifyFile. Fetching the file attributes...");
			// FetchAttributes fills blob.Properties from the service; without it, Length is not
			// loaded.
			blob.FetchAttributes();
			// Only the size is compared, so a file with equal length but different content still
			// passes.
			message = (localFile.Length != blob.Properties.Length)
				? String.Format(LocalStrings.FilesSizeNotEqualsMessage,
					blob.Properties.Length, localFile.Length)
				: null;
			log.Trace("DoVerifyFile. The message result: \"{0}\"", message ?? String.Empty);
			return String.IsNullOrEmpty(message);
		}

		public override string GetDestinationTextToLog(string destinationText)
		{
			// For example, "backup.zip" gives "Azure Storage:backup.zip".
			return String.Format("{0}:{1}", Destination.Name, destinationText);
		}
	}
}
