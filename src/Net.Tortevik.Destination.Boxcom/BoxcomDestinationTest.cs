/*
 * Checks the Box.com destination end to end by writing the current time into a temporary local
 * file, uploading it and deleting it again. If the connection was inactive, it is switched on only
 * for the test and switched back off afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using Net.Tortevik.Destination.Boxcom.Resources;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.Boxcom {
    public class BoxcomDestinationTest : DestinationTestBase {
        /// <summary>
        /// Normal constructor
        /// </summary>
        /// <param name="destination">Parent backup destination</param>
        public BoxcomDestinationTest(IBackupDestination destination) 
            : base(destination) {
        }

        protected override void DoTest() {
            var connection = Destination.Connection;
            var files = Destination.Files;
            var isActiveState = connection.IsActive;
            if (!isActiveState) {
                connection.IsActive = true;
            }
            try {
                var testFile = GetTemporaryLocalFile();
                File.WriteAllText(testFile.FullName, DateTime.Now.ToString(CultureInfo.InvariantCulture));
                files.UploadFile(testFile);
                files.DeleteFile(testFile.Name);
            }
            catch (DestinationException) {
                throw;
            }
            catch (Exception ex) {
                throw new DestinationException(MessageCodes.TestError, LocalStrings.BoxDestinationException, ex);
            }
            finally {
                // Runs even when the test fails, so an inactive connection is always returned to
                // its inactive state.
                if (!isActiveState) {
                    connection.IsActive = false;
                }
            }
        }
        /// <summary>
        /// Return success test text
        /// </summary>
        public override string TestSuccessfullyText {
            get { return LocalStrings.BoxcomDestinationTestSuccess; }
        }

        /// <summary>
        /// Return test title
        /// </summary>
        public override string TestTitle {
            get { return LocalStrings.BoxcomDestinationTestTitle; }
        }
    }
}
