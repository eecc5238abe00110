using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// Interface which represents a backup destination configuration.
  /// </summary>
  public interface IDestinationConfiguration : ICloneable, INotifyPropertyChanged
  {
    String Name { get; }
    /// <summary>
    /// Read-only status object built from this configuration; for folders, see
    /// DoCreateConfigurationInfo.
    /// </summary>
    IConfigurationInfo<IDestinationConfiguration> ConfigurationInfo { get; }
    IJobDescription JobDescription { get; set; }

    /// <summary>
    /// Each call may return a new destination that is bound to this configuration.
    /// </summary>
    IBackupDestination CreateDestination();
    Control GetConfigurationControl();

    /// <summary>
    /// Kept when cloning, so a clone refers to the same destination.
    /// </summary>
    Guid DestinationId { get; set; }

    /// <summary>
    /// Default keep rools.
    /// It's rool for all destinations.
    /// </summary>
    IBackupKeepInfo KeepInfo { get; set; }

    /// <summary>
    /// The target is expected to be the same concrete type; the folder implementation casts to its
    /// own type without checking.
    /// </summary>
    void CopyTo(IDestinationConfiguration configuration);
  }
}
