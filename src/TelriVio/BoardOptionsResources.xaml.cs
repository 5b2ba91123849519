/*
 * Information panel with two web links, an About dialog and a version string for binding. Each
 * link is opened by passing the address to rundll32 with url.dll's FileProtocolHandler, which
 * hands it to the handler Windows has registered for that protocol.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BoardUtilities.Globalization;
using System.ComponentModel;


namespace TelriVio
{
	/// <summary>
	/// Interaction logic for BoardOptionsResources.xaml
	/// </summary>
    public partial class BoardOptionsResources : BoardBaseClasses.BoardBindableUserControl, IBoardOptionsPanel
    {
        private const string URL_CONTACT = "http://contact.vendor.example";
        private const string URL_GOONLINE = "http://www.vendor.example";
        public string Description
        {
            get { return Localize.Me("Get informations about this product"); }
        }

        public string OptionImagePath
        {
            get { return "pack://application:,,,/TelriVio;component/DortaDex/Common/Images/LogoBoard.png"; }
        }

        public string Version
        {
            get { return " Board " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString(4); }
        }

        public BoardOptionsResources()
        {
            InitializeComponent();
        }

        public override string ToString()
        {
            return Localize.Me("Resources");
        }

        private void Contact_Button_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("rundll32.exe", "url.dll,FileProtocolHandler " + URL_CONTACT);
        }

        private void GoOnline_Button_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("rundll32.exe", "url.dll,FileProtocolHandler " + URL_GOONLINE);
        }

        private void About_Button_Click(object sender, RoutedEventArgs e)
        {
            var about = new BoardAbout();
            // Only the OK button is passed to the modal wrapper, unlike the two-button PreloadedDB
            // dialog. The window title is set here rather than inside BoardAbout.
            var modalWindow = new BoardModalWindow(about, about.OkButton);
            modalWindow.Title = Localize.Me("About Board 10");
            modalWindow.ShowDialog();
        }
    }
}
