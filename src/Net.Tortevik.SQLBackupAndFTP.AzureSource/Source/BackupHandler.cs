/*
 * Exports a database to a bacpac file through DacServices and forwards that library's progress and
 * message events as this handler's own event types. ConnectionString must be set before
 * ExportBacpac, which builds a new DacServices from it on each call.
 */
using System;
using Microsoft.SqlServer.Dac;
using Net.Tortevik.SQLBackupAndFTP.AzureSourceAbs.Source;

namespace Net.Tortevik.SQLBackupAndFTP.AzureSource.Source
{
    public class BackupHandler : IBackupHandler
    {
        #region IBackupHandler Members

        public string ConnectionString { get; set; }
        public void ExportBacpac(string packageFileName, string databaseName)
        {
            var dacServices = new DacServices(this.ConnectionString);
            // Handlers are attached before the export starts so events raised during it are
            // forwarded.
            dacServices.ProgressChanged += (sender, args) => RaiseProgressChanged(args);            
            dacServices.Message += (sender, args) => RaiseMessage(args);
            dacServices.ExportBacpac(packageFileName, databaseName);
        }

        #endregion

        #region Event Handling
        public event EventHandler<AzureProgressEventArgs> ProgressChanged;
        private void RaiseProgressChanged(DacProgressEventArgs e)
        {
            // Copying the delegate to a local prevents a race if the last subscriber detaches
            // between the null check and the call.
            var handler = ProgressChanged;
            if (handler != null)
            {
                OperationStatus status;
                // Statuses are matched by member name, and an unmatched name leaves status at its
                // default value.
                Enum.TryParse(e.Status.ToString(),out status);
                handler(this, new AzureProgressEventArgs(e.OperationId, e.Message, status));
            }
        }

        public event EventHandler<HandlerMessageEventArgs> Message;
        private void RaiseMessage(DacMessageEventArgs e)
        {
            var handler = Message;
            if (handler != null)
            {
                MessageType type;
                // Message types use the same name-based mapping with the same default fallback.
                Enum.TryParse(e.Message.MessageType.ToString(), out type);
                handler(this, new HandlerMessageEventArgs(new HandlerMessage()
                    { Type = type, 
                        Number = e.Message.Number,
                        Prefix = e.Message.Prefix,
                        Message = e.Message.Message
                    }));
            }
        }
        #endregion
    }
}
