/*
 * Carries an operation id, a text message and an OperationStatus as event data; each value is set
 * once in the constructor and is read-only outside the class.
 */
using System;

namespace Net.Tortevik.SQLBackupAndFTP.AzureSourceAbs.Source
{
    public class AzureProgressEventArgs : EventArgs
    {
 
        public AzureProgressEventArgs(int operationId, string message, OperationStatus status)
        {
            OperationId = operationId;
            Message = message;
            Status = status;

        }
        public int OperationId { get; private set; }
        public string Message { get; private set; }
        public OperationStatus Status { get; private set; }
    }
}
