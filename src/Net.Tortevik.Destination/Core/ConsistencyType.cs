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
    /// <summary>
    /// A message kept by a control for itself.
    /// </summary>
    Local,
  };
}
