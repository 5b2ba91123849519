/*
 * Options panel for printing. One button runs the printer configuration dialog and keeps its
 * result in ClientSettings.PrintSettings. The other clears that setting to null.
 */
using System.Windows;
using System.Windows.Controls;
using BoardUtilities.Globalization;
using System.ComponentModel;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardUtilities;


namespace TelriVio
{
	/// <summary>
	/// Interaction logic for BoardOptionsPrint.xaml
	/// </summary>
    public partial class BoardOptionsPrint : BoardBaseClasses.BoardBindableUserControl, IBoardOptionsPanel
    {

        public string Description
        {
            get { return Localize.Me("Print options"); }
        }

        public string OptionImagePath
        {
            get { return "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/32/Print-Options.png"; }
        }

        public BoardOptionsPrint()
        {
            InitializeComponent();
        }

        private void PrinterSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            BoardPrintJobSettings ps = ClientSettings.Default.PrintSettings;
            // ConfigurePrinterSettings fills ps through its out parameter and returns whether the
            // settings changed. Only then is the new value written back, so an unchanged or
            // cancelled dialog keeps the stored settings.
            bool bSettingsChanged = ReportingUtilities.ConfigurePrinterSettings(out ps);
            if (bSettingsChanged)
            {
                ClientSettings.Default.PrintSettings = ps;
            }
        }

        private void RestoreDefaultSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Assigns null to the stored print settings.
            ClientSettings.Default.PrintSettings = null;
        }

        public override string ToString()
        {
            return Localize.Me("Print");
        }
    }
}
