/*
 * Tests an FTP destination by writing the current time into a temporary local file, uploading it
 * and deleting it from the destination again, which exercises connecting, writing and deleting.
 * The connection is opened only if it was closed and is put back to its prior state afterwards.
 * Failures surface as DestinationException.
 */
using System;
using System.Globalization;

using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.FTP
{
    internal class FtpDestinationTest : DestinationTestBase
    {
        public FtpDestinationTest(IBackupDestination destination) : 
            base(destination)
        {
        }
        
        protected override void DoTest()
        {
            var connection = Destination.Connection as FtpDestinationConnection;
            bool connectionActiveState = connection.IsActive;
            IDestinationFiles files = Destination.Files;

            if (connectionActiveState == false)
            {
                connection.IsActive = true;
            }

            try
            {
                var file = GetTemporaryLocalFile();
                System.IO.File.WriteAllText(file.FullName, DateTime.Now.ToString(CultureInfo.InvariantCulture));

                files.UploadFile(file);
                files.DeleteFile(file.Name);
            }
            catch (DestinationException)
            {
                // Destination errors pass through unchanged; any other exception is wrapped with
                // the test error code and the FTP failure message.
                throw;
            }
            catch (Exception exception)
            {
                throw new DestinationException(
                    MessageCodes.TestError,
                    LocalStrings.FtpDestinationExceptionMessage,
                    exception);
            }
            finally
            {
                // Runs even after a failed upload, so a connection the test opened does not stay
                // open.
                if (connectionActiveState == false)
                {
                    connection.IsActive = false;
                }
            }
        }

        public override string TestSuccessfullyText
        {
            get
            {
                return LocalStrings.FtpDestinationTestSuccess;
            }
        }

        public override string TestTitle
        {
            get
            {
                return LocalStrings.FtpDestinationTestTitle;
            }
        }
    }
}
