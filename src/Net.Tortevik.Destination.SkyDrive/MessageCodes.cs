/*
 * Numeric codes that mark the test, startup, shutdown and per-operation failures of this
 * destination.
 */
namespace Net.Tortevik.Destination.SkyDrive
{
	// ReSharper disable InconsistentNaming
	static class MessageCodes
	{
		/// <summary>
		/// The codes run from 8000 to 8009 with no gaps or repeats.
		/// </summary>
		internal const int TestError = 8000;
		internal const int InitializationError = 8001;
		internal const int FinalizationError = 8002;
		internal const int FolderExistsError = 8003;
		internal const int FileExistsError = 8004;
		internal const int CreateFolderError = 8005;
		internal const int UploadFileError = 8006;
		internal const int DeleteFileError = 8007;
		internal const int SearchFilesError = 8008;
		internal const int VerifyFilesError = 8009;
	}
}
