using System;
using System.Collections.Generic;

namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// Interface which represents a facility to check destination consistency.
  /// </summary>
  public interface IDestinationConsistency
  {
    IBackupDestination Destination { get; }
    /// <summary>
    /// Filled by CheckConsistency and CheckConsistencyAsync and emptied by ClearMessages.
    /// </summary>
    IEnumerable<IConsistencyMessage> Messages { get; }

    /// <summary>
    /// Clear optained consistency messages
    /// </summary>
    void ClearMessages();

    /// <summary>
    /// Search for a specified consistency message (by its code).
    /// </summary>
    /// <param name="code">Message code to search for.</param>
    /// <returns>Returns consistency message when code is found; otherwise, returns null reference.</returns>
    /// <exception cref="ArgumentNullException">
    /// Argument <paramref name="code"/> is <b>is null</b> reference
    /// or is empty string.
    /// </exception>
    IConsistencyMessage SearchMessage(String code);

    /// <summary>
    /// Execute consistency check.
    /// </summary>
    void CheckConsistency();

    /// <summary>
    ///  Execute consistency check asyncronously.
    /// </summary>
    void CheckConsistencyAsync();

    /// <summary>
    ///  Cancel consistency check asyncronously.
    /// </summary>
    /// <returns>
    /// Returns <b>true</b> when consistency is cancelled; 
    /// otherwise, returns <b>false</b>.
    /// </returns>
    Boolean CancelConsistencyCheck();

    /// <summary>
    ///  Gets <b>true</b> when destination is busy 
    ///  with consistency check.
    /// </summary>
    Boolean IsBusy { get; }

    /// <summary>
    /// Begin and Complete mark the bounds of a check run; ConsistencyChanged reports message
    /// additions and removals in between.
    /// </summary>
    event EventHandler<EventArgs> ConsistencyCheckBegin;
    event EventHandler<ConsistencyChangedEventArgs> ConsistencyChanged;
    event EventHandler<EventArgs> ConsistencyCheckComplete;
    /// <summary>
    /// The Post methods suggest a message is queued and reported later rather than changed in
    /// place.
    /// </summary>
    void PostAddConsistencyMessage(IConsistencyMessage message);
    void PostRemoveConsistencyMessage(IConsistencyMessage message);
  }
}
