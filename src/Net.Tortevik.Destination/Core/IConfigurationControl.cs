using System;

namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// Configuration controlsshould implemet this interface
	/// </summary>
  public interface IConfigurationControl
  {
    /// <summary>
    /// Gets/Sets the configuration file
    /// </summary>
    IDestinationConfiguration Configuration { get; set; }

    /// <summary>
    /// Gets the destination file
    /// </summary>
    IBackupDestination Destination { get; }

    /// <summary>
    /// Updates the configuration depending from controls data
    /// </summary>
    void UpdateConfiguration();

    /// <summary>
    /// Return current license level.
    /// </summary>
    Int32 LicenseLevel { get; set; }
  }
}
