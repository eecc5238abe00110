namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// Defines a operation modes for the application.
  /// </summary>
  public enum ApplicationExecutionMode
  {
    /// <summary>
    /// Undefined operation mode.
    /// </summary>
    Unknown,
    /// <summary>
    /// Normal operation mode.
    /// </summary>
    Normal,
    /// <summary>
    /// Trial operation mode.
    /// </summary>
    Trial,
  }
}
