/*
 * Checks an Azure Storage destination end to end by uploading a small temporary file that holds
 * the current time and then deleting it. It opens the connection only if it was closed and
 * restores that state afterwards. Failures that are not already DestinationException are wrapped
 * in one with code 6000.
 */
using System;
using System.Globalization;
using System.IO;
using Net.Tortevik.Destination.AzureStorage.Resources;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.AzureStorage
{
	public class AzureStorageTest : DestinationTestBase
	{
		public AzureStorageTest(IBackupDestination destination)
			: base(destination)
		{
		}

		protected override void DoTest()
		{
			var connection = Destination.Connection;
			// The starting state is saved so that the finally block closes only a connection this
			// test opened.
			var isConnected = connection.IsActive;
			var files = Destination.Files;
			try
			{
				if (!isConnected)
				{
					connection.IsActive = true;
				}
				var file = GetTemporaryLocalFile();
				File.WriteAllText(file.FullName, DateTime.Now.ToString(CultureInfo.InvariantCulture));
				files.UploadFile(file);
				// The delete uses the bare file name, which matches the remote name the upload
				// used.
				files.DeleteFile(file.Name);
			}
			catch (DestinationException)
			{
				// Destination errors pass through unchanged; only other exceptions get wrapped.
				throw;
			}
			catch (Exception exception)
			{
				throw new DestinationException(6000, LocalStrings.DestinationExceptionMessage, exception);
			}
			finally
			{
				if (!isConnected)
				{
					connection.IsActive = false;
				}
			}
		}

		public override string TestSuccessfullyText
		{
			get { return LocalStrings.DestinationTestSuccess; }
		}

		public override string TestTitle
		{
			get { return LocalStrings.DestinationTestTitle; }
		}
	}
}
