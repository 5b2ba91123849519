using ActiproSoftware.Windows.Controls.Ribbon.Controls;

namespace TelriVio
{
    public partial class MainWindow
    {
        /// <summary>Users, groups, security, database and folder profiles: OK and Apply save them, Cancel drops the changes.</summary>
        private void Security_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var security = new SecurityConfigurator();
            new BoardModalWindow(security, security.OkButton, security.CancelButton) { Title = "Security" }.ShowDialog(900, 640, true);
            security.Dispose();
        }
    }
}
