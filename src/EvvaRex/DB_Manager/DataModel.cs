/*
 * DataModel wraps a single value that cannot be changed after construction, so it can be bound as
 * a grid cell. CellBackgroundConverter turns a column's version bit check, a cell's version type
 * and the cell itself into a background brush. The converter returns Transparent in each of these
 * cases: the cell is missing, its cube-version data source is missing, the cube has a positive
 * BigDataMode, the bit check is missing, or the bits hold neither prohibited state.
 */
using System;
using System.Globalization;
using System.Windows;
using BoardBaseClasses;
using BoardSharedStructures;
using TelriVio;
using System.Windows.Data;
using System.Windows.Media;
using static LayoutAnalysis.CubeAnalysis;
using EvvaRex.DB_Manager.CubeVersionControl;

namespace EvvaRex.DB_Manager
{
  public class DataModel<T> : BoardBindableClass
  {
    private T _data;
    public T Data { get { return _data; } }
    public DataModel()
    {
    }

    public DataModel(T data)
    {
      _data = data;
    }
  }

  public class CellBackgroundConverter : IMultiValueConverter
  {
    /// <summary>
    /// Expects values[0] to be a VersionBitCheck, values[1] the cell's CellVersionTypeEnum and
    /// values[2] the VirtualizedCell; for example, a Sparsity cell whose Sparse bit is
    /// CheckAndProhibited gets Red, and one whose bit is Prohibited gets Moccasin.
    /// </summary>
    public Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
    {
      VersionBitCheck versionBitCheck = values[0] as VersionBitCheck;

      var cell = values[2] as VirtualizedCell<Entity, DataModel<CellVersionTypeEnum>>;
      if (cell == null)
        return Brushes.Transparent;

      var cubeVersionsDataSource = cell.ItemsSource as CubeVersionsDataSource;
      if (cubeVersionsDataSource == null)
        return Brushes.Transparent;

      var cube = cubeVersionsDataSource.Cube;
      // A cube in big data mode shows no highlighting, whatever its bits hold.
      if (cube != null && cube.BigDataMode > 0)
      {
        return Brushes.Transparent;
      }

      if (versionBitCheck != null && values[1] is CellVersionTypeEnum)
      {

        // Only the bit that matches the cell's type is read: Sparse for Sparsity cells and Normal
        // for Normal cells.
        var cellType = (CellVersionTypeEnum) values[1];

        if (cellType == CellVersionTypeEnum.Sparsity)
        {

          if (versionBitCheck.Sparse == EngineBit.CheckAndProhibited)
          {
            // Both
            return Brushes.Red;
          }
          else if (versionBitCheck.Sparse == EngineBit.Prohibited)
          {
            return Brushes.Moccasin;
          }

        }
        else if (cellType == CellVersionTypeEnum.Normal)
        {

          if (versionBitCheck.Normal == EngineBit.CheckAndProhibited)
          {
            // Both
            return Brushes.Red;
          }
          else if (versionBitCheck.Normal == EngineBit.Prohibited)
          {
            return Brushes.Moccasin;
          }

        }
      }

      return Brushes.Transparent;
    }

    public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture)
    {
      // The converter is one-way, so writing back always throws.
      throw new NotSupportedException();
    }
  }
}
