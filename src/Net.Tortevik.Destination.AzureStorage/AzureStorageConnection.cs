/*
 * Holds the connection state for an Azure Storage destination as a single CloudBlobClient built on
 * first use from the destination's account name, access key and endpoint. Opening does nothing.
 * Closing drops the client, so the next access builds a new one from the configuration as it is
 * then.
 */
using System;
using System.Configuration;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.AzureStorage
{
	public class AzureStorageConnection : DestinationConnectionBase
	{
		/// <summary>
		/// Volatile so that a thread reading outside the lock sees a fully published client.
		/// </summary>
		private volatile CloudBlobClient _blobClient;
		private readonly object _syncRoot;

		public AzureStorageConnection(IBackupDestination destination)
			: base(destination)
		{
			_syncRoot = new object();
		}

		protected override void OpenConnection()
		{
		}

		protected override void CloseConnection()
		{
			// The next BlobClient access rebuilds the client, which picks up any change to the
			// credentials made while closed.
			_blobClient = null;
		}

		internal CloudBlobClient BlobClient
		{
			get
			{
				// Double-checked locking: the outer test avoids the lock on the common path, and
				// the inner test stops two racing threads from both creating a client.
				if (_blobClient == null)
				{
					lock (_syncRoot)
					{
						if (_blobClient == null)
						{
							_blobClient = CreateBlobClient();
						}
					}
				}
				return _blobClient;
			}
		}

		internal CloudBlobClient CreateBlobClient()
		{
			var configuration = Destination.Configuration as AzureStorageConfiguration;
			var storageCredentials = new StorageCredentials(configuration.AccountName, configuration.AccessKey);
			// The public Azure host is the default; the AzureStorageBlobEndpoint setting gives another
			// blob endpoint, such as the emulator's http://127.0.0.1:10000/devstoreaccount1, whose
			// scheme then decides HTTP or HTTPS.
			var blobEndpoint = ConfigurationManager.AppSettings["AzureStorageBlobEndpoint"];
			var storageAccount = String.IsNullOrEmpty(blobEndpoint)
				? new CloudStorageAccount(storageCredentials, configuration.UseHttps)
				: new CloudStorageAccount(storageCredentials, new Uri(blobEndpoint), null, null, null);
			return storageAccount.CreateCloudBlobClient();
		}
	}
}
