/*
 * Asks for a new group name bound to Groupname, puts the keyboard focus in the name box once the
 * control is initialized, and refuses the OK click while the name is empty. A hosting window reads
 * Groupname after OK.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using BoardClientBase;
using BoardBaseClasses;
using BoardUtilities;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for NewWinGroupDialog.xaml
    /// </summary>
    public partial class NewWinGroupDialog : BoardBindableUserControl
    {
        private string _groupname;
        /// <summary>
        /// Raises a property change notification on every set so that bindings to it stay in step.
        /// </summary>
        public string Groupname
        {
            get { return _groupname; }
            set
            {
                _groupname = value;
                NotifyPropertyChanged("Groupname");
            }
        }

        public NewWinGroupDialog()
        {
            // Attached before InitializeComponent so the handler is in place before initialization
            // finishes.
            this.Initialized += new EventHandler(NewWinGroupDialog_Initialized);  
            InitializeComponent();
        }

        #region Event Handlers
        private void NewWinGroupDialog_Initialized(object sender, EventArgs e)
        {
            this.txtGroupname.Focus();
        }


        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Both null and "" are rejected, but a name of only spaces is accepted.
            if (string.IsNullOrEmpty(this.Groupname))
            {
                BoardMessageBox.Show("Please enter a name for the group.");
                // Marks the routed click as handled, so further handlers on its route that ignore
                // handled events do not run.
                e.Handled = true;
            }
        }




        #endregion
    }
}
