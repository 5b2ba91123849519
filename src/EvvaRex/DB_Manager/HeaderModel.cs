/*
 * Backs one column header of the cube version grid: a version number plus flags, with the cube
 * read live through the owning configuration control's TempCube. The tooltip and InRAM properties
 * find the matching CubeVersion by comparing VersionNumber to this header's version. Setting IsRDB
 * runs CheckVersion, which rewrites every Sparsity cell in this version's column to Normal, and
 * only then raises change notifications. SaveCube and RefreshControl hand their work straight to
 * the control, so they need a header built with a control.
 */
using System;
using System.Text;
using BoardBaseClasses;
using BoardSharedStructures;
using TelriVio;
using BoardUtilities.Globalization;
using static LayoutAnalysis.CubeAnalysis;

namespace EvvaRex.DB_Manager
{
  public class HeaderModel : BoardBindableClass, IColumnHeaderModel
  {

    private readonly CubeVersionsConfigurationControl _cubeVersionControl;
    private readonly Int16 _version;
    private bool _isEnabled;
    private bool _isRDB;
    private VersionBitCheck versionBitCheck;
    public VersionBitCheck VersionBitCheck
    {
      get { return versionBitCheck; }
      set
      {
        versionBitCheck = value; NotifyPropertyChanged("VersionBitCheck");
      }
    }

    public Int16 Version { get { return _version; } }

    public string CurrentDatabase
    {
      get
      {
        if (_cubeVersionControl == null)
          return null;
        return _cubeVersionControl.CurrentDatabase;
      }
    }

    public bool IsEnabled
    {
      get { return _isEnabled; }
      set
      {
        _isEnabled = value;
        NotifyPropertyChanged("IsEnabled");
      }
    }

    /// <summary>
    /// Editing needs an RDB version on a cube that is not rubber; a missing cube counts as not
    /// rubber.
    /// </summary>
    public bool CanEditProtocol { get { return IsRDB && !IsRubberCube; } }

    public bool IsRubberCube
    {
      get
      {
        if (Cube == null)
          return false;
        return Cube.IsRubberCube;
      }
    }

    public bool IsRDB
    {
      get { return _isRDB; }
      set
      {
        _isRDB = value;
        // The rewrite runs on any assignment, true or false, and before the notifications, so
        // bound cells already hold Normal values when listeners react; it is skipped for a header
        // built without a control.
        if (_cubeVersionControl != null)
          CheckVersion();
        NotifyPropertyChanged("IsRDB");
        NotifyPropertyChanged("CanEditProtocol");
      }
    }

    public string ToolTip
    {
      get
      {

        if (Cube != null)
        {
          // Entity names come from the data dictionary of the control's current database.
          DataDictionary dataDictionary = BoardContext.Current.GetDataDictionary(CurrentDatabase);
          foreach (CubeVersion version in Cube.Version)
          {
            if (version.VersionNumber == Version)
            {
              StringBuilder stringBuilder = new StringBuilder();
              stringBuilder.AppendLine(Localize.Me("Dimensions:"));
              // Dimensions whose EntityIdx is not in the dictionary are left out, so the list can
              // be shorter than the version's dimension count.
              foreach (Dimension dim in version.Dimensions)
                if (dataDictionary.Entities.ContainsKey(dim.EntityIdx))
                {
                  stringBuilder.Append("- " + dataDictionary.Entities[dim.EntityIdx].Extended);
                  if (dim.IsSparse)
                  {
                    stringBuilder.Append(" ");
                    stringBuilder.Append(Localize.Me("(Sparse)"));
                  }
                  stringBuilder.AppendLine();
                }
              return stringBuilder.ToString();
            }
          }
        }
        // Null when there is no cube or no version with this number, so no tooltip appears.
        return null;

      }
    }

    public bool InRAM
    {
      get
      {
        if (Cube != null)
        {
          foreach (CubeVersion version in Cube.Version)
          {
            if (version.VersionNumber == Version)
            {
              // The first version whose number matches decides the result; no match reads as
              // false.
              return version.InRAM;
            }
          }
        }
        return false;
      }
      set
      {
        if (Cube != null)
        {
          foreach (CubeVersion version in Cube.Version)
          {
            if (version.VersionNumber == Version)
            {
              version.InRAM = value;
              // Only the first matching version is updated, and InRAM is notified even when
              // nothing matched.
              break;
            }
          }
        }
        NotifyPropertyChanged("InRAM");
      }
    }

    public string Title { get { return _version.ToString(); } }
    public Cube Cube
    {
      get
      {
        if (_cubeVersionControl == null)
          return null;
        // Read from the control on each access, so the header always reflects the control's
        // current TempCube.
        return _cubeVersionControl.TempCube;
      }
    }

    private HeaderModel()
    {
    }

    public HeaderModel(Int16 version, bool isRDB, bool isEnabled, CubeVersionsConfigurationControl control)
    {
      _version = version;
      _isRDB = isRDB;
      _isEnabled = isEnabled;
      _cubeVersionControl = control;
    }

    private void CheckVersion()
    {

      for (Int32 rowIterator = 0;
        rowIterator < _cubeVersionControl.CubeVersionsConfigurationTable.RowsCount;
        rowIterator++)
      {

        // Version numbers start at 1 and table columns at 0: version 3 reads column 2 of every
        // row.
        DataModel<CellVersionTypeEnum> dataModel = _cubeVersionControl.CubeVersionsConfigurationTable.GetData(rowIterator, Version - 1);
        //if sparsity, set Normal version
        if (dataModel.Data == CellVersionTypeEnum.Sparsity)
        {
          // A new DataModel replaces the cell because Data has no setter.
          _cubeVersionControl.CubeVersionsConfigurationTable.SetData(rowIterator, Version - 1, new DataModel<CellVersionTypeEnum>(CellVersionTypeEnum.Normal));
        }
      }


    }

    public bool SaveCube(OperationCallback OnAfterUpdatedDelegate)
    {
      // Passes the callback through unchanged and returns the control's result.
      return _cubeVersionControl.SaveCube(OnAfterUpdatedDelegate);
    }

    public void RefreshControl()
    {
      _cubeVersionControl.Refresh();
    }
  }
}
