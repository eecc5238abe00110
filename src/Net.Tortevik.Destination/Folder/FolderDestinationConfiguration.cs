/*
 * Holds a folder destination's path, user name and password, and supplies the destination
 * configuration base with the folder's configuration info, destination object and editing control.
 * A clone is created with the same DestinationId and then filled through CopyTo. Each setter
 * raises a change notification only when the value differs, which FolderConfigurationInfo relies
 * on to track whether Path is set.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.Folder
{
  /// <summary>
  /// Represents a minimum required folder destination configuration.
  /// </summary>
  public class FolderDestinationConfiguration : DestinationConfigurationBase 
  {
    /// <summary>
    /// Default constructor for serialization purposes.
    /// </summary>
    public FolderDestinationConfiguration()
    {
      InitializeInstance(this);
    }

    /// <summary>
    /// Constructor for an internal serialization purposes.
    /// </summary>
    /// <param name="destinationId">Destination identification number.</param>
    public FolderDestinationConfiguration(Guid destinationId) 
      : base(destinationId)
    {
      InitializeInstance(this);
    }

    #region Public methods and functions
    /// <summary>
    /// Both constructors start the three strings as empty rather than null. A fresh configuration
    /// therefore reports IsSet and IsNetworkFolder as false.
    /// </summary>
    private static void InitializeInstance(FolderDestinationConfiguration config)
    {
      config.Path = String.Empty;
      config.UserName = String.Empty;
      config.Password = String.Empty;
    }

    public override String Name 
    {
      get { return LocalStrings.FolderConfigurationName; }
    }

    protected override IConfigurationInfo<IDestinationConfiguration> DoCreateConfigurationInfo()
    {
      return new FolderConfigurationInfo(this);
    }

    protected override IBackupDestination DoCreateDestination()
    {
      return new FolderDestination() { Configuration = this };
    }

    protected override Control CreateConfigurationControl()
    {
      return new FolderConfigurationControl();
    }

    protected override DestinationConfigurationBase CreateClone()
    {
      // The copy reuses DestinationId, so a clone identifies the same destination.
      return new FolderDestinationConfiguration(DestinationId);
    }

    public override void CopyTo(IDestinationConfiguration configuration)
    {
      base.CopyTo(configuration);
      // The target must be a FolderDestinationConfiguration, because the result of this cast is
      // used directly.
      var conf = configuration as FolderDestinationConfiguration;
      conf.Path = Path;
      conf.UserName = UserName;
      conf.Password = Password;
    }

    #endregion

    #region Public properties & indexers

    [XmlAttribute("Path")]
    public String Path 
    {
      get { return _path; }
      set 
      {
        if (_path != value)
        {
          _path = value;
          RaisePropertyChanged("Path");
        }
      }
    }

    [XmlAttribute("UserName")]
    public String UserName 
    {
      get { return _userName; }
      set 
      {
        if (_userName != value) 
        {
          _userName = value;
          RaisePropertyChanged("UserName");
        }
      }
    }

    [XmlAttribute("Password"), XmlEncryption("Password")]
    public String Password 
    {
      get { return _password; }
      set 
      {
        if (_password != value) 
        {
          _password = value;
          RaisePropertyChanged("Password");
        }
      }
    }

    public Boolean IsNetworkFolder
    {
      get
      {
        var path = Path;
        if (String.IsNullOrEmpty(path))
          return false;
        // A UNC path such as \\server\share counts as a network folder. A drive path such as
        // D:\Backups does not.
        return path.StartsWith(@"\\");
      }
    }

    #endregion

    #region Private storage

    private String _path;
    private String _userName;
    private String _password;

    #endregion
  }
}
