using System.Collections.Generic;
using System;

namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// Provides the method and properties for the cleanup routine.
  /// </summary>
  public interface ICleanupHandler
  {
    /// <summary>
    /// Determine the files to be deleted according to the keep information.
    /// </summary>
    IEnumerable<IRemoteFileInfo> SelectToDelete(IEnumerable<IRemoteFileInfo> files, IBackupKeepInfo keepInfo);
    /// <summary>
    /// The names of files that cleanup may remove.
    /// </summary>
    IEnumerable<String> FilesForCleaning { get; }
    /// <summary>
    /// The extensions that identify backup archives to check against the keep rules.
    /// </summary>
    IEnumerable<String> BackupExtensions { get; }
    /// <summary>
    /// Age in hours after which leftover temporary files may be deleted.
    /// </summary>
    Int32 KeepTemporaryFilesInHours { get; }
    /// <summary>
    /// Gets the list of sub-folders which can be removed.
    /// </summary>
    /// <returns>Gets the list of sub-folders which can be removed.</returns>
    IEnumerable<String> GetSubFolders();
    /// <summary>
    /// Returns <b>true</b> when cleanup is performed at root level; otherwise, returns <b>false</b>.
    /// </summary>
    Boolean IsRootCleanup { get; }
  }
}
