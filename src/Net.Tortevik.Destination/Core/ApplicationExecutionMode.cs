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
    /// <summary>
    /// Running a scheduled job.
    /// </summary>
    Job,
    /// <summary>
    /// Running a test.
    /// </summary>
    Test,
    /// <summary>
    /// Demo operation mode.
    /// </summary>
    Demo,
    /// <summary>
    /// Running as a service.
    /// </summary>
    Service,
  }
}
