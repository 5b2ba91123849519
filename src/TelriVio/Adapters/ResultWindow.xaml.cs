/*
 * Window that shows a DataTable in a grid by binding the grid to the table's default view.
 */
namespace TelriVio.Adapters
{
  using System.Windows;
  using System.Data;
  using System.Windows.Markup;
  using System.Xml.Serialization;

 
  /// <summary>
  /// Interaction logic for ResultWindow.xaml
  /// </summary>
  public partial class ResultWindow : Window
  {

    #region Fields


    #endregion

    public ResultWindow(DataTable dataTable)
    {
      this.InitializeComponent();
      // With a null table, the grid's DataContext is not set here.
      if (dataTable != null)
      {
        ResultDataGrid.DataContext = dataTable.DefaultView;
      }
    }

  }
}
