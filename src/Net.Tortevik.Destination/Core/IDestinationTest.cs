/*
 * Runs a test of a destination, either directly or in the background. Reports its outcome through
 * the exception, cancelled and success events, and keeps the last outcome in Result.
 */
using System;

namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// Interface which represents a facility to test destination object.
  /// </summary>
  public interface IDestinationTest
  {
    IBackupDestination Destination { get; }

    void Test();
    void TestAsync();
    Boolean CancelTest();
    Boolean IsBusy { get; }

    event EventHandler<DestinationExceptionEventArgs> TestException;
    event EventHandler<EventArgs> TestCancelled;
    event EventHandler<EventArgs> TestSuccess;
    String TestSuccessfullyText { get; }
    String TestTitle { get; }
    IDestinationTestResult Result { get; }
  }
}
