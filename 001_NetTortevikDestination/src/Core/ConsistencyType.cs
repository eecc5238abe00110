namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// Defines consistency message types.
  /// </summary>
  public enum ConsistencyType
  {
    /// <summary>
    /// Warning type.
    /// </summary>
    Warning,
    /// <summary>
    /// Error type.
    /// </summary>
    Error,
  };
}
