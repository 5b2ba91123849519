/*
 * User control that exposes its OK and Cancel buttons to the code hosting it and forwards OK
 * clicks to the ButtonOk_Click of its Hosts element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace TelriVio
{
    public partial class HostsDialogWindow : UserControl
    {
        public Button OkButton
        {
            get
            {
                return ButtonOk;
            }
        }

        public Button CancelButton
        {
            get
            {
                return ButtonCancel;
            }
        }

        public HostsDialogWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes the same sender and event arguments on unchanged.
        /// </summary>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            this.Hosts.ButtonOk_Click(sender, e);
        }
    }
}
