/*
 * Code-behind for the SQL tables list; it passes every size change on to
 * BoardClientUtils.ResizeListViewAutoColumns with the original sender and arguments.
 */
using BoardClientLibrary;
using System.Windows;
using System.Windows.Controls;

namespace TelriVio.FastTrack.View
{
    /// <summary>
    /// Interaction logic for SQLTablesView.xaml
    /// </summary>
    public partial class SQLTablesView : UserControl
    {
        public SQLTablesView()
        {
            InitializeComponent();
        }

        private void FrameworkElement_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            BoardClientUtils.ResizeListViewAutoColumns(sender, e);
        }
    }
}
