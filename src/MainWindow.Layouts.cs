using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardLayoutConfigurator;
using BoardSharedStructures;

namespace TelriVio
{
    public partial class MainWindow
    {
        /// <summary>Designs the layout of the data view selected on the current screen, as a data view's layout command does; OK gives it back to the data view and shows its result.</summary>
        private void Layout_Click(object sender, ExecuteRoutedEventArgs e)
        {
            Screen screen;
            var control = SelectedLayoutControlOrSay(out screen);
            if (control == null)
                return;
            var layoutWindow = new LayoutWindow(control.Layout, screen.Filters, null, null, false);
            var window = new BoardModalWindow(layoutWindow, layoutWindow.OkButton, layoutWindow.CancelButton, layoutWindow.ApplyButton) { Title = "Layout" };
            window.WindowClosed += (s, args) =>
            {
                if (args.ClickedClosingButton == layoutWindow.OkButton || args.ClickedClosingButton == layoutWindow.ApplyButton)
                {
                    control.Layout = layoutWindow.PersistentUserLayout;
                    control.ShowResult();
                    screen.IsChanged = true;
                }
                layoutWindow.Dispose();
            };
            window.ShowDialog(850, 700, true);
        }
    }
}
