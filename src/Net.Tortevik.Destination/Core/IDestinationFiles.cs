using System;
using System.Collections.Generic;
using System.IO;

namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// Interface which represents a facility to work with destination 
  /// when backup archives are stored.
  /// </summary>
  public interface IDestinationFiles
  {
    /// <summary>
    /// File system object destination. 
    /// </summary>
    IBackupDestination Destination { get; }

    #region Uplaod routines

    /// <summary>
    /// Uploads a local file to the destination in a defined file system directory.
    /// </summary>
    /// <param name="localFile">
    /// Local file to upload.
    /// </param>
    void UploadFile(FileInfo localFile);


    /// <summary>
    /// Uploads a local file to the destination in a defined file system directory.
    /// and define remote path for the file.
    /// </summary>
    /// <param name="localFile">
    /// Local file to upload.
    /// </param>
    /// <param name="remotePath">
    /// Remote path is destination specific path for a remote 
    /// file location where local file should be uploaded.
    /// </param>
    void UploadFile(FileInfo localFile, String remotePath);

    /// <summary>
    /// Uploads a collection of a local files to the destination in a defined file system directory.
    /// </summary>
    /// <param name="localFiles">
    /// A collection of local files to upload.
    /// </param>
    void UploadFiles(IEnumerable<FileInfo> localFiles);

    /// <summary>
    /// Uploads a collection of a local files to the destination 
    /// and define collection of a remote paths for the files.
    /// </summary>
    /// <param name="locaFiles">
    /// A collection of local files to upload.
    /// </param>
    /// <param name="remotePaths">
    /// Collection of a remote paths (destination specific) where local files 
    /// from collection <paramref name="locaFiles"/> should be uploaded.
    /// </param>
    void UploadFiles(IEnumerable<FileInfo> locaFiles, IEnumerable<String> remotePaths);

    /// <summary>
    /// Uploads a collectio of a local files to the destination 
    /// and define common remote pass for all files.
    /// </summary>
    /// <param name="localFiles">
    /// A collection of local files to upload.
    /// </param>
    /// <param name="remotePath">
    /// Common remote path where all all files from collection <paramref name="localFiles"/> 
    /// should be uploaded.
    /// </param>
    void UploadFiles(IEnumerable<FileInfo> localFiles, String remotePath);

    /// <summary>
    /// Calls before an individual file has been uploaded.
    /// </summary>
    event EventHandler<FileUploadEventArgs> BeforeUpload;
    /// <summary>
    /// Calls after an individual file has been uploaded.
    /// </summary>
    event EventHandler<FileUploadEventArgs> AfterUpload;
    #endregion

    /// <summary>
    /// Deletes specified file.
    /// </summary>
    /// <param name="remotePath">File to delete.</param>
    void DeleteFile(String remotePath);

    /// <summary>
    /// Search for a file or a files by specified path. 
    /// Support wildcards search.
    /// </summary>
    /// <param name="path">File system path to search for files.</param>
    /// <param name="searchPattern">File name template to search for.</param>
    /// <returns>
    /// Returns a file or a collection of files.
    /// </returns>
    IRemoteFileInfo[] Search(String path, String searchPattern);

    
    /// <summary>
    /// Compares local file with the file stored on the destination.
    /// </summary>
    /// <param name="localFile">Local file to compare.</param>
    /// <param name="remotePath">Remote file to compare.</param>
    /// <param name="message">Extra information that contains explanation about the comparison.</param>
    /// <returns>
    /// Returns <b>true</b> when both: file on the server and local file seems to be the same. The local file is 
    /// uploaded to the destination and remote source does not contains the errors; otherwise,
    /// returns <b>false</b>.
    /// </returns>
    Boolean VerifyFile(FileInfo localFile, String remotePath, out String message);

    /// <summary>
    /// Execute the cleanup routine on the destination. 
    /// </summary>
    /// <param name="cleanupHandler">Cleanup code from <see cref="ICleanupHandler"/> implementation.</param>
    /// <param name="checkCancellation">
    /// Cancellation method. When cleanup routine is running execution, this callback is periodically 
    /// called to determine whether cleanup routine must be terminated.
    /// </param>
    /// <remarks>
    /// The cleanup routine is starting from the root folder defined 
    /// in destination configuration <see cref="IDestinationConfiguration"/> 
    /// file. The code <paramref name="cleanupHandler"/> determines 
    /// whether the folder or a file can be deleted or not. If code
    /// returns <b>false</b> referred folder or a file will be left as is; 
    /// otherwise folder or a file will be deteleted from the destination.
    /// </remarks>
    void Cleanup(ICleanupHandler cleanupHandler, Func<Boolean> checkCancellation);

    /// <summary>
    /// When true, uploads are expected to go through temporary names, which GetTemporaryFileName
    /// and GetTemporaryFileExtansion produce.
    /// </summary>
    Boolean UseSafeUpload { get; set; }
    /// <summary>
    /// Temporary names left behind are what cleanup removes after KeepTemporaryFilesInHours.
    /// </summary>
    String GetTemporaryFileName(String fileName);
    String GetTemporaryFileExtansion(String fileExtension);
    
    /// <summary>
    /// Gets destination specific path separators.
    /// </summary>
    Char[] PathSeparator { get; }
    /// <summary>
    /// Joins paths using the destination's own separators instead of System.IO.Path, since remote
    /// stores may use '/'.
    /// </summary>
    String CombinePaths(String path1, String path2);

    /// <summary>
    /// Paths here are in the destination's own format, not local Windows paths.
    /// </summary>
    Boolean IsFolderExists(String path);
    Boolean IsFileExists(String path);

    /// <summary>
    /// Whether missing parent folders are created too depends on the destination.
    /// </summary>
    void CreateFolder(String path);
  }
}
