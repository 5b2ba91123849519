using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardLayoutConfigurator;
using BoardSharedStructures;

namespace TelriVio
{
    public partial class MainWindow
    {
        /// <summary>The layout designed last, opened again while its database stays the current one.</summary>
        private DataViewLayout _designedLayout;

        /// <summary>Designs a layout of the current database, as a data view's layout command does; OK keeps it.</summary>
        private void Layout_Click(object sender, ExecuteRoutedEventArgs e)
        {
            if (CurrentDatabase == null) return;
            if (_designedLayout == null || _designedLayout.CoreLayout.DatabaseName != CurrentDatabase)
                _designedLayout = new DataViewLayout(CurrentDatabase);
            var layoutWindow = new LayoutWindow(_designedLayout, BoardContext.Current.ClientFilters, null, null, false);
            var window = new BoardModalWindow(layoutWindow, layoutWindow.OkButton, layoutWindow.CancelButton, layoutWindow.ApplyButton) { Title = "Layout" };
            window.WindowClosed += (s, args) =>
            {
                if (args.ClickedClosingButton == layoutWindow.OkButton || args.ClickedClosingButton == layoutWindow.ApplyButton)
                    _designedLayout = (DataViewLayout)layoutWindow.PersistentUserLayout;
                layoutWindow.Dispose();
            };
            window.ShowDialog(850, 700, true);
        }
    }
}
