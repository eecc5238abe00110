namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// Defines an operation results.
  /// </summary>
  public enum TestResult
  {
    /// <summary>
    /// No result.
    /// </summary>
    None,
    /// <summary>
    /// Success.
    /// </summary>
    Success,
    /// <summary>
    /// Failed.
    /// </summary>
    Failed,
  }
}
