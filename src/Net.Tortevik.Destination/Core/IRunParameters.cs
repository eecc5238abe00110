using System;

namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// Defines the run parameters for the backup operation.
  /// </summary>
  public interface IRunParameters
  {
    /// <summary>
    /// Name of a sub-folder where to place backup.
    /// </summary>
    String SubFolder { get; set; }
  }
}
