using System.Windows;
using System.Windows.Controls;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardUtilities;
using BoardUtilities.Globalization;
using Microsoft.Win32;
using System.Windows.Ink;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for BoardImageGenerator.xaml
    /// </summary>
    public partial class BoardImageGenerator : BoardBindableUserControl
    {
        #region Private fields

        private ExportImageFormat m_destinationFormat;
        private string m_FilePath;

        #endregion

        #region Properties

        public ExportImageFormat DestinationFormat
        {
            get
            {
                return m_destinationFormat;
            }
            set
            {
                m_destinationFormat = value;
                this.NotifyPropertyChanged("DestinationFormat");
            }
        }

        public string FilePath
        {
            get
            {
                return m_FilePath;
            }
            set
            {
                m_FilePath = value;
                NotifyPropertyChanged("FilePath");
            }
        }

        public System.Windows.Controls.Button OKButton { get { return ButtonOk; } }


        public System.Windows.Controls.Button CancelButton { get { return ButtonCancel; } }
        #endregion

        #region Constructors
        public BoardImageGenerator()
        {
            this.InitializeComponent();
        } 
        #endregion


        /// <summary>
        /// Handles the Checked event of the RadioButtonsFormat buttons, to specify the format to export to.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Radio_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is RadioButton)
            {
                RadioButton rbSender = (RadioButton)sender;
                // Matches on the x:Name of each radio button, so renaming one in the XAML silently
                // stops it from changing the format.
                if (rbSender.Name == "RadioJpeg")
                    this.DestinationFormat = ExportImageFormat.Jpeg;
                else if (rbSender.Name == "RadioBmp")
                    this.DestinationFormat = ExportImageFormat.Bmp;
                else if (rbSender.Name == "RadioPng")
                    this.DestinationFormat = ExportImageFormat.Png;
            }
        }

        /// <summary>
        /// Handles the Click event of the ButtonOk control, to generate the image.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // An empty path shows the message and marks the click handled, so the image is not
            // generated.
            if (string.IsNullOrEmpty(this.FilePath))
            {
                e.Handled = true;
                BoardMessageBox.Show("Please insert a file name.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                HardCopyPrint hardCopyPrint = new HardCopyPrint();
                // Renders the page designer of the current screen, not this panel, in the format
                // chosen at the time of the click.
                hardCopyPrint.GenerateImage((System.Windows.UIElement)BoardContext.Current.CurrentScreen.PageDesigner, this.DestinationFormat, this.FilePath);
            }
        }

        /// <summary>
        /// Handles the Click event of the ButtonBrowse control, to get the file name.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonBrowse_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The filter follows the format chosen before browsing; changing the format afterwards
            // does not alter the extension of the path already picked.
            SaveFileDialog dialog = new SaveFileDialog();

            if (this.DestinationFormat == ExportImageFormat.Bmp)
                dialog.Filter = Localize.Me("BMP Image") + " (*.bmp) | *.bmp";
            else if (this.DestinationFormat == ExportImageFormat.Jpeg)
                dialog.Filter = Localize.Me("JPEG Image") + " (*.jpeg) | *.jpeg";
            else if (this.DestinationFormat == ExportImageFormat.Png)
                dialog.Filter = Localize.Me("PNG Image") + " (*.png) | *.png";

            // ShowDialog returns a nullable bool, so only an explicit true updates FilePath;
            // cancelling keeps the previous path.
            if (dialog.ShowDialog() == true)
            {
                this.FilePath = dialog.FileName;
            }

        }
    }
}
