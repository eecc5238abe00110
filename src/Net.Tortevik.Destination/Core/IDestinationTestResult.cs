using System;
using System.ComponentModel;

namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// Defines the interface which represents a destination test result.
  /// </summary>
  public interface IDestinationTestResult : INotifyPropertyChanged
  {
    /// <summary>
    /// A change to this value is raised through PropertyChanged.
    /// </summary>
    TestResult Result { get; }
    String Message { get; }
  }
}
