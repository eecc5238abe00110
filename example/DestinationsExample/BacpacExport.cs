using System;
using System.IO;
using Net.Tortevik.Destination.Utils;
using Net.Tortevik.SQLBackupAndFTP.AzureSource.Source;

namespace DestinationsExample
{
    /// <summary>
    /// The export-bacpac command: exports a database to a .bacpac file through the Azure SQL
    /// backup handler, printing its progress and messages as they come, then the file's size.
    /// </summary>
    internal static class BacpacExport
    {
        internal const string Command = "export-bacpac";
        internal const string Usage = "DestinationsExample export-bacpac <connection string> <database> <file>";

        internal static int Run(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine(Usage);
                return 1;
            }

            var handler = new BackupHandler { ConnectionString = args[0] };
            handler.ProgressChanged += (sender, e) => Console.WriteLine("[{0}] {1} {2}", e.OperationId, e.Status, e.Message);
            handler.Message += (sender, e) => Console.WriteLine("{0} {1}{2}: {3}", e.Message.Type, e.Message.Prefix, e.Message.Number, e.Message.Message);
            try
            {
                handler.ExportBacpac(args[2], args[1]);
            }
            catch (Exception e)
            {
                Console.WriteLine("Export failed: {0}: {1}", e.GetType().FullName, e.GetFullMessage());
                return 1;
            }
            Console.WriteLine("{0}: {1}", args[2], FileTool.GetSizeReadable(new FileInfo(args[2]).Length));
            return 0;
        }
    }
}
