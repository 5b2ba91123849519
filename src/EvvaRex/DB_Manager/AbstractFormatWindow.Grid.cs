using Infragistics.Windows.DataPresenter;

namespace EvvaRex.DB_Manager
{
    public partial class AbstractFormatWindow
    {
        /// <summary>The grid of sample cells the window formats: the one its XAML names SourceDataGrid.</summary>
        protected virtual XamDataGrid GetDataGrid()
        {
            return FindName("SourceDataGrid") as XamDataGrid;
        }
    }
}
