using System;

namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// Defines the interface which represents the connection to the backup destination.
  /// </summary>
  public interface IDestinationConnection
  {
    IBackupDestination Destination { get; }
    /// <summary>
    /// Setting it to true connects and setting it to false disconnects.
    /// </summary>
    Boolean IsActive { get; set; }
    /// <summary>
    /// Tells whether the connection is reset.
    /// </summary>
    Boolean IsResetConnection { get; }
    event EventHandler<EventArgs> OnConnect;
    event EventHandler<EventArgs> OnDisconnect;
  }
}
