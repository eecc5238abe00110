using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// Interface which describes a job. 
  /// </summary>
  public interface IJobDescription : INotifyPropertyChanged
  {
    String VendorName { get; set; }
    String ProductName { get; set; }
    Guid JobId { get; set; }

    /// <summary>
    /// The Cleanup and Remove methods act on the data stored under ExternalCommonPath: cleanup
    /// removes that of destinations no configuration of the job uses, remove all of it.
    /// </summary>
    void CleanupExternalData();
    void RemoveExternalData();
    String ExternalCommonPath { get; }
    Int32 LicenseLevel { get; set; }
    String UpgradeUrl { get; set; }
    String UserId { get; }
    /// <summary>
    /// Unknown is possible until status is known; UpdateStatusAsync refreshes it.
    /// </summary>
    ApplicationExecutionMode ExecutionMode { get; }
    ITrialModeInfo TrialModeInfo { get; }
    IEnumerable<String> ActiveRequests { get; }
    /// <summary>
    /// Carries the error text as a string value.
    /// </summary>
    event EventHandler<ValueFethedEventArgs<String>> RequestTrialModeError;

    void UpdateStatusAsync();
  }
}
