namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// File types for backup destination.
  /// </summary>
  public enum FileType
  {
    /// <summary>
    /// Unknown file type (undefined).
    /// </summary>
    Unknown = 0,
    /// <summary>
    /// Regular file type.
    /// </summary>
    File = 1,
    /// <summary>
    /// folder.
    /// </summary>
    Folder = 2,
  }
}
