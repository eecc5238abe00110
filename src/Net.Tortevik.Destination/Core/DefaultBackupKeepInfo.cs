using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.Destination.Settings.Defaults;

namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// Contains default keeping data rools
  /// </summary>
  public class DefaultBackupKeepInfo: IBackupKeepInfo, INotifyPropertyChanged
  {
    /// <summary>
    /// Keep backup files in month
    /// </summary>
    [XmlAttribute("KeepMonths"), DefaultConfiguration("KeepMonths", Key = "All", DefaultValue = "6")]
    public int KeepMonths
    {
      // The DefaultConfiguration attribute gives a default of 6 months under the key All; this
      // field itself starts at 0.
      get { return _keepMonths; }
      set
      {
        if (_keepMonths != value)
        {
          _keepMonths = value;
          RaisePropertyChanged("KeepMonths");
        }
      }
    }


    /// <summary>
    /// Keep backup files in days
    /// </summary>
    [XmlAttribute("KeepDays"), DefaultConfiguration("KeepDays", Key = "All")]
    public int KeepDays
    {
      get { return _keepDays; }
      set
      {
        if (_keepDays != value)
        {
          _keepDays = value;
          RaisePropertyChanged("KeepDays");
        }
      }
    }

    /// <summary>
    /// Notifies that object's property values are changed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises <see cref="PropertyChanged"/> event.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    protected void RaisePropertyChanged(PropertyChangedEventArgs e)
    {
      // Copying the delegate to a local first keeps a handler removed on another thread from
      // causing a null call.
      var ev = PropertyChanged;
      if (ev != null)
        ev(this, e);
    }

    /// <summary>
    /// Raises <see cref="PropertyChanged"/> event.
    /// </summary>
    /// <param name="propertyName">Property name.</param>
    protected void RaisePropertyChanged(string propertyName)
    {
      RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
    }

    #region IClonable Membrs

    /// <summary>
    /// Makes a copy in two steps, CreateClone and then CopyTo, so a subclass can override both and
    /// still copy its own fields.
    /// </summary>
    public object Clone()
    {
      var result = CreateClone();
      CopyTo(result);
      return result;
    }

    /// <summary>
    /// A subclass must override this, or Clone returns a base instance without its extra fields.
    /// </summary>
    protected virtual DefaultBackupKeepInfo CreateClone()
    {
      return new DefaultBackupKeepInfo();
    }

    protected virtual void CopyTo(DefaultBackupKeepInfo keepInfo)
    {
      // A null target is rejected instead of leaving the copy unfinished.
      if (keepInfo == null)
        throw new System.ArgumentNullException("keepInfo");

      keepInfo.KeepMonths = KeepMonths;
      keepInfo.KeepDays = KeepDays;
    }
    
    #endregion
    #region Private Fields

    private int _keepMonths;
    private int _keepDays;
    
    #endregion
  }
}
