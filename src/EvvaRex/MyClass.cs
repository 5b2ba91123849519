using System;
using System.ComponentModel;
using BoardUtilities;

namespace EvvaRex
{
  /// <summary>
  /// MemberwiseClone also copies the PropertyChanged backing field, so a clone starts with the same
  /// subscribers as its source.
  /// </summary>
  public class MyClass : ICloneable, INotifyPropertyChanged
  {
    public string Name
    {
      get
      {
        return _name;
      }
      set
      {
        _name = value;
        // Raised on every set, even when the value is unchanged.
        this.NotifyPropertyChanged("Name");
      }
    }

    public bool Active
    {
      get
      {
        return _active;
      }
      set
      {
        _active = value;
        this.NotifyPropertyChanged("Active");
      }
    }

    #region Data 
    string _name;
    bool _active;
    #endregion

    #region Utilities

    public MyClass()
    {

    }
    /// <summary>
    /// Makes a shallow copy of the instance of the object      
    /// </summary>
    /// <returns>Returns an object clone of the current one</returns>
    public object Clone()
    {
      // Only shallow copy of the instance is required here.
      return MemberwiseClone();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    void NotifyPropertyChanged(String info)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(info));
      }
    }

    #endregion
  }
}
