/*
 * Checks a Google Drive destination by a round trip: a small local file is uploaded, deleted
 * remotely by its name, and removed locally whatever happens. The connection is activated for the
 * test only if it was inactive, and it is put back to that state afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using Net.Tortevik.Destination.Core;

namespace Com.Tortevik.Destination.GoogleDrive
{
	/// <summary>
	/// Tests a Google Drive destination by uploading a temporary file and deleting it again.
	/// </summary>
	internal class GoogleDriveDestinationTest : DestinationTestBase
	{
		public GoogleDriveDestinationTest(IBackupDestination destination)
			: base(destination)
		{
		}

		protected override void DoTest()
		{
			var connection = Destination.Connection;
			var isActiveState = connection.IsActive;
			if (!isActiveState)
			{
				connection.IsActive = true;
			}
			try
			{
				var testFile = GetTemporaryLocalFile();
				File.WriteAllText(testFile.FullName, DateTime.Now.ToString(CultureInfo.InvariantCulture));
				try
				{
					Destination.Files.UploadFile(testFile);
					Destination.Files.DeleteFile(testFile.Name);
				}
				finally
				{
					File.Delete(testFile.FullName);
				}
			}
			catch (DestinationException)
			{
				// Destination errors pass through unchanged; any other failure is wrapped in a
				// DestinationException with code 6000 and the localized message.
				throw;
			}
			catch (Exception exception)
			{
				throw new DestinationException(6000, Resources.LocalStrings.GoogleDriveDestinationException, exception);
			}
			finally
			{
				if (!isActiveState)
				{
					connection.IsActive = false;
				}
			}
		}

		public override string TestSuccessfullyText
		{
			get { return Resources.LocalStrings.GoogleDriveDestinationTestSuccess; }
		}

		public override string TestTitle
		{
			get { return Resources.LocalStrings.GoogleDriveDestinationTestTitle; }
		}
	}
}
