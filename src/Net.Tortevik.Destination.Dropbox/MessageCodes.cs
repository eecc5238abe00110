/*
 * Integer codes that identify which Dropbox destination operation failed; the test, for example,
 * passes TestError into DestinationException.
 */
namespace Net.Tortevik.Destination.Dropbox
{
    internal static class MessageCodes
    {
        /// <summary>
        /// Codes are numbered consecutively from 5000, one for each destination operation.
        /// </summary>
        internal const int TestError = 5000;
        internal const int InitializationError = 5001;
        internal const int FinalizationError = 5002;
        internal const int FolderExistsError = 5003;
        internal const int FileExistsError = 5004;
        internal const int CreateFolderError = 5005;
        internal const int UploadFileError = 5006;
        internal const int DeleteFileError = 5007;
        internal const int SearchFilesError = 5008;
        /// <summary>
        /// A new code takes the next number, 5010, so the sequence stays unbroken.
        /// </summary>
        internal const int VerifyFilesError = 5009;
    }
}
