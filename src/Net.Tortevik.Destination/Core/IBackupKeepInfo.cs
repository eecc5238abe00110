using System;
namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// Contains default keeping data rools
  /// </summary>
  public interface IBackupKeepInfo : ICloneable
  {
    /// <summary>
    /// Keep backup files in month
    /// </summary>
    int KeepMonths { get; set; }

    /// <summary>
    /// Keep backup files in days
    /// </summary>
    int KeepDays { get; set; }
  }
}
