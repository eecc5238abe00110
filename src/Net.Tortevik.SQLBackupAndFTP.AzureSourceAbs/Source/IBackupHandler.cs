/*
 * Contract for exporting a named database to a bacpac file using ConnectionString, with events for
 * progress and handler messages.
 */
using System;

namespace Net.Tortevik.SQLBackupAndFTP.AzureSourceAbs.Source
{
    public interface IBackupHandler
    {
        string ConnectionString { get; set; }
        void ExportBacpac(string packageFileName, string databaseName);
        event EventHandler<AzureProgressEventArgs> ProgressChanged;
        event EventHandler<HandlerMessageEventArgs> Message;
    }
}
