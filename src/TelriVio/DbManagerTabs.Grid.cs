using System;
using System.Windows;
using System.Windows.Controls;

namespace TelriVio
{
    /// <summary>The rows, columns and cells a GenericVirtualizedGridView shows.</summary>
    public interface IDataSource<RowHeaderContentType, CellContentType>
    {
        int RowsCount { get; }
        int ColumnsCount { get; }
        RowHeaderContentType GetRowHeader(int row);
        IColumnHeaderModel GetColumnHeader(int column);
        CellContentType GetData(int row, int column);
        void SetData(int row, int column, CellContentType data);
        event DataSourceRowChangeEventHandler DataSourceRowChanged;
        event DataSourceColumnChangeEventHandler DataSourceColumnChanged;
    }

    /// <summary>What a column header of a GenericVirtualizedGridView shows.</summary>
    public interface IColumnHeaderModel
    {
        string Title { get; }
    }

    public delegate void DataSourceRowChangeEventHandler(object sender, DataSourceRowChangeEventArgs e);

    public delegate void DataSourceColumnChangeEventHandler(object sender, DataSourceColumnChangeEventArgs e);

    /// <summary>What happened to a row of a data source.</summary>
    public enum DataSourceRowAction
    {
        RefreshAll,
        Added,
        Removed
    }

    /// <summary>A check a binding's validation rule runs on the value entered.</summary>
    public delegate ValidationResult CustomDelegate(object value);

    /// <summary>The value a dictionary (values[0]) holds under an integer key (values[1]); empty when it holds none.</summary>
    public class DictionaryValueConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var dictionary = values[0] as System.Collections.IDictionary;
            if (dictionary == null || !(values[1] is IConvertible))
                return string.Empty;
            var key = System.Convert.ToInt32(values[1]);
            return dictionary.Contains(key) ? System.Convert.ToString(dictionary[key], culture) : string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

namespace TelriVio
{
    /// <summary>What the input box does when the text typed is one of its forbidden texts.</summary>
    public enum ForbiddenTextAction
    {
        Refuse,
        AskOverwrite
    }
}
