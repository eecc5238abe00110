/*
 * Checks that a Dropbox destination works by uploading a small temporary file and deleting it
 * again, turning the connection on for the test if it was off and back off afterwards. Any failure
 * reaches the caller as a DestinationException, and the success and title texts are localized
 * strings.
 */
using System;
using System.Globalization;
using System.IO;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Dropbox.Resources;

namespace Net.Tortevik.Destination.Dropbox
{
    public class DropboxDestinationTest : DestinationTestBase
    {
        public DropboxDestinationTest(IBackupDestination destination)
            : base(destination)
        {
        }

        protected override void DoTest()
        {
            var connection = Destination.Connection;
            var files = Destination.Files;
            // The prior state is saved so the finally block only turns off a connection that this
            // test turned on.
            var isActiveState = connection.IsActive;
            if (!isActiveState)
            {
                connection.IsActive = true;
            }
            try
            {
                var testFile = GetTemporaryLocalFile();
                File.WriteAllText(testFile.FullName, DateTime.Now.ToString(CultureInfo.InvariantCulture));
                files.UploadFile(testFile);
                files.DeleteFile(testFile.Name);
            }
            catch (DestinationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is wrapped with the TestError code, keeping the original as
                // the inner exception.
                throw new DestinationException(MessageCodes.TestError, LocalStrings.DropboxDestinationException, ex);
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
            get { return LocalStrings.DropboxDestinationTestSuccess; }
        }

        public override string TestTitle
        {
            get { return LocalStrings.DropboxDestinationTestTitle; }
        }
    }
}
