/*
 * Tests a folder destination by writing the current time to a temporary local file, uploading that
 * file and deleting the uploaded copy, then removing the local file. The connection is opened only
 * if it was not already active, and it is returned to that state afterward. A DestinationException
 * passes through unchanged; any other error is wrapped in one with the test error code.
 */
using System;
using System.Globalization;
using System.IO;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.Folder
{
    internal class FolderDestinationTest : DestinationTestBase
    {
        public FolderDestinationTest(IBackupDestination destination) 
            : base(destination)
        {
        }

        protected override void DoTest()
        {
            // Any other configuration type makes the test return without doing anything.
            var configuration = Destination.Configuration as FolderDestinationConfiguration;
            if (configuration != null)
            {
                IDestinationConnection connection = Destination.Connection;
                // Remembered so the finally block closes only a connection that this test opened.
                bool connectionOpenedEarly = connection.IsActive;
                try
                {
                    if (!connectionOpenedEarly)
                    {
                        connection.IsActive = true;
                    }

                    FileInfo file = GetTemporaryLocalFile();
                    // The invariant culture keeps the file content the same whatever the machine's
                    // locale.
                    File.WriteAllText(file.FullName, DateTime.Now.ToString(CultureInfo.InvariantCulture));

                    IDestinationFiles fileManager = Destination.Files;
                    try
                    {
                        fileManager.UploadFile(file);
                        // The remote copy is addressed by the local file's name.
                        fileManager.DeleteFile(file.Name);
                    }
                    finally
                    {
                        try
                        {
                            // A failure to remove the local temporary file is ignored, so it
                            // cannot replace the upload result or its error.
                            File.Delete(file.FullName);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (DestinationException)
                {
                    // Rethrown as is, so the original code is kept instead of being wrapped as a
                    // test error.
                    throw;
                }
                catch (Exception exception)
                {
                    throw new DestinationException(MessageCodes.TestError, LocalStrings.FolderDestinationExceptionMessage, exception);
                }
                finally
                {
                    if (!connectionOpenedEarly)
                    {
                        connection.IsActive = false;
                    }
                }
            }
        }

        public override string TestSuccessfullyText
        {
            get
            {
                return LocalStrings.FolderDestinationTestSuccess;
            }
        }

        public override string TestTitle
        {
            get
            {
                return LocalStrings.FolderDestinationTestTitle;
            }
        }
    }
}
