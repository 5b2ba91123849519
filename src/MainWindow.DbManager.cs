using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;

namespace TelriVio
{
    public partial class MainWindow
    {
        /// <summary>Opens the DB Manager as the administrator's workspace tab, or brings it forward.</summary>
        private void DBManager_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var tab = WorkspaceTabs.Items.OfType<BoardAdminTabItem>().FirstOrDefault();
            if (tab == null)
            {
                tab = new BoardAdminTabItem { Content = new DBManagerWindow(CurrentDatabase) };
                var close = new System.Windows.Controls.Button { Content = "\u2715", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(3, 0, 3, 0) };
                close.Click += (s, args) => CloseWorkspaceTab(tab);
                tab.Header = new StackPanel { Orientation = Orientation.Horizontal, Children = { new TextBlock { Text = "DB Manager" }, close } };
                WorkspaceTabs.Items.Add(tab);
            }
            tab.IsSelected = true;
        }

        /// <summary>Closes a workspace tab unless its content keeps it open (the user cancelled saving).</summary>
        private void CloseWorkspaceTab(BoardWorkspaceTabItem tab)
        {
            if (!tab.CanClose())
                return;
            tab.Close();
            tab.Dispose();
            WorkspaceTabs.Items.Remove(tab);
        }
    }
}
