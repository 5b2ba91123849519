/*
 * Dialog that suggests a numbered mini-screen name, lets the user edit it, and on OK broadcasts a
 * NewMiniScreenMessage through MVVM Light's default Messenger. The constructor builds the
 * suggestion and keeps the toolbox control and filters it was given. The Loaded handler then puts
 * the suggestion in the text box, focused and fully selected, so typing replaces it. The click
 * handler sends the box's current text together with the stored control and filters.
 */
#region

using System;
using BoardSharedStructures;
using TelriVio;
using BoardUtilities;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight.Messaging;

#endregion

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for NewMiniScreenDialog.xaml
    /// </summary>
    public partial class NewMiniScreenDialog
    {
        /// <summary>
        /// Shared by every dialog in the process and never reset, so suggestions keep counting up
        /// across dialogs.
        /// </summary>
        private static int tempCount;
        public string MiniScreenName { get; set; }
        private readonly IBoardToolboxControlWithLayout mControl;
        private readonly ClientFilters mFilters;

        public string DialogName
        {
            get { return Localize.Me("New " + CartConstants.DEFAULT_MINISCREEN_NAME); }
        }

        public string DialogTitle
        {
            get { return Localize.Me("Name : "); }
        }

        public System.Windows.Controls.Button OkButton
        {
            get { return BtnOk; }
        }

        public System.Windows.Controls.Button CancelButton
        {
            get { return BtnCancel; }
        }

        public NewMiniScreenDialog(IBoardToolboxControlWithLayout pControl, ClientFilters pFilters, String pName)
        {
            // Pre-increment makes the first suggestion end in 1; for example, a third dialog
            // opened with "Screen" suggests "Screen - 3".
            MiniScreenName = pName + " - " + (++tempCount);
            mControl = pControl;
            mFilters = pFilters;
            InitializeComponent();
            // Binds the dialog to itself, so bindings resolve against its own properties.
            DataContext = this;
            Loaded += NewMiniScreenDialog_Loaded;
        }

        private void NewMiniScreenDialog_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            text.Text = MiniScreenName;
            text.Focus();
            text.SelectAll();
        }

        private void BtnOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Sends the edited text rather than MiniScreenName, which only seeds the box.
            Messenger.Default.Send(new NewMiniScreenMessage(text.Text, mControl, mFilters));
        }
    }
}
