namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// File attributes (this is an extra information about the remote file).
  /// </summary>
  public interface IRemoteFileAttributes
  {
    /// <summary>
    /// Nullable because some destinations cannot report these times.
    /// </summary>
    System.DateTime? CreatedDateTime { get; set; }
    System.DateTime? UpdatedDateTime { get; set; }
  }
}
