/*
 * Hosts a TimeRangeConfigurationControl inside MainGrid. On OK it validates and saves that
 * control, marking the click handled if either step fails.
 */
using BoardClientLibrary;
using BoardUtilities;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvvaRex.DB_Manager
{
    /// <summary>
    /// Interaction logic for NewDb.xaml
    /// </summary>
    public partial class NewDb : UserControl
    {
        public Button ButtonOk { get { return okButton; } }
        public Button ButtonCancel { get { return cancelButton; } }

        public NewDb()
        {
            this.InitializeComponent();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            var timeRangeConfigControls = BoardClientUtils.FindControl(MainGrid, typeof(TimeRangeConfigurationControl)).OfType<TimeRangeConfigurationControl>();
            // Only the first control found is used. When none exists, the click passes through
            // without saving.
            var timeRangeControl = timeRangeConfigControls.FirstOrDefault();

            if (timeRangeControl == null)
            {
                return;
            }

            // CanSave is checked first, so Save is not called on a control that reports it cannot
            // save.
            if (!timeRangeControl.CanSave())
            {
                e.Handled = true;
                return;
            }

            if (!timeRangeControl.Save())
            {
                e.Handled = true;
            }
        }
    }
}
