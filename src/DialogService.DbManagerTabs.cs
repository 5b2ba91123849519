using BoardSharedStructures;
using BoardUtilities.Globalization;
using EvvaRex.DB_Manager;

namespace TelriVio
{
    public partial class DialogService
    {
        /// <summary>Opens the cube versions configurator of the DB Manager on the cube; saving goes through the owner.</summary>
        public void ShowCubeVersionsConfigurator(Cube cube, ICubeVersionsOwner owner)
        {
            var control = new CubeVersionsConfigurationControl(cube, owner);
            new BoardModalWindow(control, control.GetClosingButtons()) { Title = Localize.Me("Cube Versions") }.ShowDialog();
        }

        /// <summary>Shows the values the server computed for the layout, a row per member.</summary>
        public void ShowModifiableLayoutInDrill(DataViewLayout layout, LayoutResponse response)
        {
            var grid = new System.Windows.Controls.DataGrid { ItemsSource = response.Table.DefaultView, IsReadOnly = true, MinWidth = 400, MinHeight = 300 };
            var close = new System.Windows.Controls.Button { Content = Localize.Me("Close"), IsCancel = true, MinWidth = 75, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new System.Windows.Thickness(6) };
            var panel = new System.Windows.Controls.DockPanel();
            System.Windows.Controls.DockPanel.SetDock(close, System.Windows.Controls.Dock.Bottom);
            panel.Children.Add(close);
            panel.Children.Add(grid);
            new BoardModalWindow(panel, close) { Title = layout.CoreLayout.Title ?? Localize.Me("Preview") }.ShowDialog(true);
        }
    }
}
