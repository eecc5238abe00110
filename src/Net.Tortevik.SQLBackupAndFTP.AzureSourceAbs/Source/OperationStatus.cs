/*
 * States an operation can report through AzureProgressEventArgs.Status.
 */
namespace Net.Tortevik.SQLBackupAndFTP.AzureSourceAbs.Source
{
    public enum OperationStatus
    {
        /// <summary>
        /// First member, so an unset OperationStatus defaults to Cancelled.
        /// </summary>
        Cancelled,
        Completed,
        Faulted,
        Pending,
        Running
    }
}
