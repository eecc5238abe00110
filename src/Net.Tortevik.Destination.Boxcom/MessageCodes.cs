/*
 * Integer codes from 7000 to 7009, one for each kind of failure this destination reports:
 * connection test, initialization, finalization, existence checks, folder creation, upload,
 * delete, search and verification.
 */
namespace Net.Tortevik.Destination.Boxcom
{
    internal static class MessageCodes
    {
        internal const int TestError = 7000;
        internal const int InitializationError = 7001;
        internal const int FinalizationError = 7002;
        internal const int FolderExistsError = 7003;
        internal const int FileExistsError = 7004;
        internal const int CreateFolderError = 7005;
        internal const int UploadFileError = 7006;
        internal const int DeleteFileError = 7007;
        internal const int SearchFilesError = 7008;
        internal const int VerifyFilesError = 7009;
    }
}
