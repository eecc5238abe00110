using System;
using System.ComponentModel;

namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// Interface which represents a single backup destination object.
  /// </summary>
  public interface IBackupDestination : INotifyPropertyChanged
  {
    /// <summary>
    /// Text tells where the destination points, such as its path; Name names it in reports and messages.
    /// </summary>
    String Text { get; }
    String Name { get; }
    IDestinationConfiguration Configuration { get; set; }
    IDestinationConnection Connection { get; }
    IDestinationConsistency Consistency { get; }
    IDestinationFiles Files { get; }
    IDestinationTest Test { get; }
    ILogger Logger { get; }
    Boolean IsBusy { get; }

    /// <summary>
    /// Returns false with an explanation in message when execution cannot proceed.
    /// </summary>
    Boolean CheckExecution(out String message);
  }
}
