/*
 * Describes the state of a destination configuration: the configuration itself, whether it is set
 * and an optional maximum file size. It also has key-based methods to save, load, check and delete
 * string data stored outside the configuration.
 */
using System;
using System.ComponentModel;

namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// Interface which represents current configuration status.
  /// </summary>
  /// <typeparam name="T">Type of configuration.</typeparam>
  public interface IConfigurationInfo<out T> : INotifyPropertyChanged
    where T : class, IDestinationConfiguration
  {
    T Configuration { get; }
    Boolean IsSet { get; }
    /// <summary>
    /// Being nullable, this property can leave the maximum file size unstated.
    /// </summary>
    Int64? MaxFileSize { get; }

    void SaveExternalCommonData(String key, String value);
    String LoadExternalCommonData(String key);
    String LoadExternalCommonData(String key, String defValue);
    Boolean ExistsExternalCommonData(String key);
    void DeleteExternalCommonData(String key);
  }
}
