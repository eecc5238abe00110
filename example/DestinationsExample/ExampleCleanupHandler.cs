/*
 * Decides which remote files a cleanup deletes. A file qualifies when its extension is one of
 * BackupExtensions and its last update is older than the keep period. The same extensions, turned
 * into wildcard patterns, are offered as FilesForCleaning, and only the root folder is cleaned,
 * with no subfolders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Net.Tortevik.Destination.Core;

namespace DestinationsExample
{
    /// <summary>
    /// Selects the backup files of the destination's root folder that are older than the keep
    /// months and days; temporary files older than KeepTemporaryFilesInHours go as well.
    /// </summary>
    public class ExampleCleanupHandler : ICleanupHandler
    {
        public ExampleCleanupHandler()
        {
            BackupExtensions = new[] { ".zip", ".bak", ".7z" };
            KeepTemporaryFilesInHours = 24;
        }

        public IEnumerable<IRemoteFileInfo> SelectToDelete(IEnumerable<IRemoteFileInfo> files, IBackupKeepInfo keepInfo)
        {
            // Example: KeepMonths 2 and KeepDays 5 put the limit two months and five days before
            // now; the limit is computed once for each call.
            var limit = DateTime.Now.AddMonths(-keepInfo.KeepMonths).AddDays(-keepInfo.KeepDays);
            // Folders, other extensions and files without an update time are kept; extensions
            // match case-insensitively, so "db.BAK" counts.
            return files.Where(x => x.Type == FileType.File
                                    && BackupExtensions.Contains(Path.GetExtension(x.Name), StringComparer.OrdinalIgnoreCase)
                                    && x.Attributes != null && x.Attributes.UpdatedDateTime != null
                                    && x.Attributes.UpdatedDateTime.Value < limit).ToList();
        }

        public IEnumerable<string> FilesForCleaning
        {
            // Rebuilt from BackupExtensions on each read, so ".zip" gives "*.zip".
            get { return BackupExtensions.Select(x => "*" + x); }
        }

        public IEnumerable<string> BackupExtensions { get; set; }

        public int KeepTemporaryFilesInHours { get; set; }

        public IEnumerable<string> GetSubFolders()
        {
            return Enumerable.Empty<string>();
        }

        public bool IsRootCleanup
        {
            get { return true; }
        }
    }
}
