/*
 * Keeps IsSet in step with the Path of a folder configuration. SetConfiguration subscribes to the
 * configuration's property changes and DropConfiguration unsubscribes. Each later change of Path
 * re-evaluates whether the path is non-empty.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.Folder
{
  /// <summary>
  /// Information about the configuration.
  /// </summary>
  public class FolderConfigurationInfo : ConfigurationInfoBase<FolderDestinationConfiguration> 
  {
    /// <summary>
    /// Default constructor.
    /// </summary>
    /// <param name="configuration">Destination configuration for this information.</param>
    public FolderConfigurationInfo(FolderDestinationConfiguration configuration) 
      : base(configuration) 
    {
    }

    #region Private methods and functions

    protected override void SetConfiguration(IDestinationConfiguration configuration)
    {
      configuration.PropertyChanged += new PropertyChangedEventHandler(OnConfigurationPropertyChanged);
      // IsSet is evaluated once on attach, so it is correct before any change event arrives. A
      // configuration of another type becomes null in the cast and gives false.
      IsSet = EvaluateIsSet(configuration as FolderDestinationConfiguration);
    }

    protected override void DropConfiguration(IDestinationConfiguration configuration)
    {
      // A new delegate instance still removes the handler, because removal matches delegates by
      // target and method.
      configuration.PropertyChanged -= new PropertyChangedEventHandler(OnConfigurationPropertyChanged);
    }

    private void OnConfigurationPropertyChanged(Object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName != "Path")
        return;
      IsSet = EvaluateIsSet(Configuration);
    }

    private static Boolean EvaluateIsSet(FolderDestinationConfiguration configuration)
    {
      if (configuration == null)
        return false;
      return !String.IsNullOrEmpty(configuration.Path);
    }

    #endregion
  }
}
