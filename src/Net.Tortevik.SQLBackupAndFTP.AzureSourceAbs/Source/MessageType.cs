/*
 * Severity of a HandlerMessage: error, plain message or warning.
 */
namespace Net.Tortevik.SQLBackupAndFTP.AzureSourceAbs.Source
{
    public enum MessageType
    {
        /// <summary>
        /// First member, so an unset MessageType defaults to Error.
        /// </summary>
        Error,
        Message,
        Warning
    }
}
