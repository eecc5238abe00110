namespace Net.Tortevik.Destination.Core
{
    /// <summary>
    /// Error codes of the destinations, taken from the MessageCodes classes of Core and Folder.
    /// </summary>
    public static class DestinationErrors
    {
        /// <summary>
        /// Each constant takes its value from the MessageCodes classes at compile time, so a code
        /// raised under either name is the same number.
        /// </summary>
        public const int GeneralDestination = MessageCodes.GeneralDestinationError;

        public const int FolderDestinationConnectionError = Folder.MessageCodes.InitializationError;
        public const int FolderDestinationFolderExists = Folder.MessageCodes.FolderExistsError;
        public const int FolderDestinationFileExists = Folder.MessageCodes.FileExistsError;
        public const int FolderCreation = Folder.MessageCodes.CreateFolderError;
        public const int FolderDestinationDeletion = Folder.MessageCodes.DeleteFileError;
        public const int FolderDestinationDeleteOld = Folder.MessageCodes.SearchFilesError;
        public const int FolderDestinationVerification = Folder.MessageCodes.VerifyFilesError;
    }
}
