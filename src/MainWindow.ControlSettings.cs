/*
 * Opens the control configurator on the current screen's controls. It uses the selected ones, or
 * every control of the designer when none is selected, and disposes the configurator once the
 * window's ShowDialog returns.
 */
using System.Linq;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardToolboxControlConfigurator;
using BoardUtilities;
using BoardUtilities.Globalization;

namespace TelriVio
{
    public partial class MainWindow
    {
        /// <summary>The settings of the controls selected on the current screen (all its controls when none is selected).</summary>
        private void ControlSettings_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var screen = BoardContext.Current.CurrentScreen;
            var designer = screen == null ? null : screen.PageDesigner as BoardPageDesigner;
            // Needs an open capsule and a screen whose designer is a BoardPageDesigner; otherwise
            // it returns without a message.
            if (CurrentCapsule() == null || designer == null)
                return;
            var controls = designer.GetSelectedElements().OfType<BoardBaseControl>().ToList();
            if (controls.Count == 0)
                controls = designer.Children.OfType<BoardBaseControl>().ToList();
            if (controls.Count == 0)
            {
                BoardMessageBox.Show(Localize.Me("The screen has no controls to configure."));
                return;
            }
            // The name is passed only for a single control; for two or more controls it is null.
            var configurator = new ToolboxControlConfiguratorWindow(controls, controls.Count == 1 ? controls[0].Name : null);
            new BoardModalWindow(configurator, configurator.OkButton, configurator.CancelButton) { Title = configurator.Title }.ShowDialog(520, 420, true);
            configurator.Dispose();
        }
    }
}
