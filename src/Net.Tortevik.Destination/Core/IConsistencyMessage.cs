namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// Inteface which represents a consistency check result message.
  /// </summary>
  public interface IConsistencyMessage
  {
    /// <summary>
    /// Used to order messages; the lowest comes first.
    /// </summary>
    int Priority { get; }
    string Code { get; }
    ConsistencyType Type { get; }
    /// <summary>
    /// Settable, so the message text can be changed after creation.
    /// </summary>
    string Text { get; set; }
  };
}
