/*
 * Shows one notification as a short animated banner. The message text and an icon are set from the
 * Notification, the panel is made visible, and the ShowAnimation storyboard runs, collapsing the
 * panel again when it completes. The storyboard comes from the control's resources, so the
 * resource key must exist.
 */
namespace TelriVio
{
    using System.Windows;
    using System.Windows.Controls;

    using BoardClientLibrary;

    public partial class NotificationPanel
    {
        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="NotificationPanel" /> class.
        /// </summary>
        public NotificationPanel()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The show notification.
        /// </summary>
        /// <param name="notification">
        /// The notification.
        /// </param>
        public void ShowNotification(Notification notification)
        {
            // A null notification leaves the panel as it is, with no text, image or animation
            // change.
            if (notification == null)
            {
                return;
            }

            this.TextBoxText.Text = notification.Message;
            try
            {
                // The icon URI is built from GetImageFileName plus ".png" inside the
                // BoardMessageBox images folder of the BoardSharedStructures assembly.
                this.Img.Source =
                    (System.Windows.Media.ImageSource)
                    new System.Windows.Media.ImageSourceConverter().ConvertFromString(
                        "pack://application:,,,/BoardSharedStructures;component/Utilities/BoardMessageBox/Images/"
                        + notification.GetImageFileName() + ".png");
            }
            catch (System.IO.IOException)
            {
                // If loading the named image throws an IOException, the Info icon is shown
                // instead.
                this.Img.Source =
                    (System.Windows.Media.ImageSource)
                    new System.Windows.Media.ImageSourceConverter().ConvertFromString(
                        "pack://application:,,,/BoardSharedStructures;component/Utilities/BoardMessageBox/Images/Info.png");
            }

            // FindResource throws if no ShowAnimation resource can be found.
            var sb = (System.Windows.Media.Animation.Storyboard)this.FindResource("ShowAnimation");
            this.Visibility = Visibility.Visible;
            // Collapsing on completion hides the panel when the animation ends.
            sb.Completed += delegate { this.Visibility = Visibility.Collapsed; };
            sb.Begin(this);
        }

        #endregion
    }
}
