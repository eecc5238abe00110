using System;

namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// Interface which definies trail mode information.
  /// </summary>
  public interface ITrialModeInfo
  {
    /// <summary>
    /// The start and end dates only matter while IsTrial is true.
    /// </summary>
    Boolean IsTrial { get; }
    DateTime StartDate { get; }
    DateTime EndDate { get; }
  }
}
