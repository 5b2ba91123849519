/*
 * Options panel for broadcasting settings. It gives the options host, through IBoardOptionsPanel,
 * a localized caption, description and icon. It also writes the password typed in the panel
 * straight into the shared client settings.
 */
using System.Windows;
using System.Windows.Controls;
using BoardUtilities.Globalization;
using System.ComponentModel;
using BoardClientLibrary;
using BoardSharedStructures;

namespace TelriVio
{
	/// <summary>
	/// Interaction logic for BoardOptionsBroadcasting.xaml
	/// </summary>
    public partial class BoardOptionsBroadcasting : BoardBaseClasses.BoardBindableUserControl, IBoardOptionsPanel
    {

        public string Description
        {
            get { return Localize.Me("Set the Broadcasting parameters"); }
        }

        public string OptionImagePath
        {
            get { return "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/64/Mail-Account.png"; }
        }


        public BoardOptionsBroadcasting()
        {
            InitializeComponent();
        }

        public override string ToString()
        {
            return Localize.Me("Broadcasting");
        }

        /// <summary>
        /// PasswordBox.Password is not a dependency property and cannot be data-bound, so every
        /// change copies the whole current password into ClientSettings.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ClientSettings.Default.BroadcastingPassword = txtPwd.Password;
        }
    }
}
