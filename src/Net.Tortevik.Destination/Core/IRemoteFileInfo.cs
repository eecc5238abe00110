namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// Interface which represents a single remote file.
  /// </summary>
  public interface IRemoteFileInfo
  {
		string Path { get; set; }
		string Name { get; set; }
		/// <summary>
		/// Unknown (0) is the default when the kind of entry is not known.
		/// </summary>
		FileType Type { get; set; }
    IRemoteFileAttributes Attributes { get; set; }
  }
}
