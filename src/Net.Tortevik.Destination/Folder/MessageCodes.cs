/*
 * Integer codes for folder destination errors, numbered consecutively from 2000, one for each
 * operation: testing, setup, teardown, copying, existence checks, creating, deleting, searching
 * and verifying.
 */
namespace Net.Tortevik.Destination.Folder
{
    internal class MessageCodes
    {
        internal const int TestError = 2000;
        internal const int InitializationError = 2001;
        internal const int FinalizationError = 2002;
        internal const int CopyFileError = 2003;
        internal const int FolderExistsError = 2004;
        internal const int FileExistsError = 2005;
        internal const int CreateFolderError = 2006;
        internal const int DeleteFileError = 2007;
        internal const int SearchFilesError = 2008;
        internal const int VerifyFilesError = 2009;
    }
}
