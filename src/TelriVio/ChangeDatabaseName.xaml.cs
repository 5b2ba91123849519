using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardCapsuleManager;
using BoardUtilities;
using BoardClientLibrary;
using Button = System.Windows.Controls.Button;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for ChangeDatabaseName.xaml
    /// </summary>
    public partial class ChangeDatabaseName : UserControl, INotifyPropertyChanged
    {
        private ObservableCollection<RenameDatabaseName> _renameDatabaseNames;

        /// <summary>
        /// Returns null when disconnected, which leaves the combo boxes empty. No change notice is
        /// raised, so connecting later does not refill them.
        /// </summary>
        public ObservableCollection<string> AvailableDatabases
        {
            get
            {
                if (!BoardBaseClasses.BoardContext.Current.IsConnected)
                {
                    return null;
                }
                else
                {
                    return BoardBaseClasses.BoardContext.Current.AvailableDatabases;
                }
            }

        }

        /// <summary>
        /// Add to this collection rather than replacing it: the setter raises no change notice for
        /// the bound list.
        /// </summary>
        public ObservableCollection<RenameDatabaseName> RenameDatabaseNames
        {
            get
            {
                if (this._renameDatabaseNames == null)
                {
                    this._renameDatabaseNames = new ObservableCollection<RenameDatabaseName>();
                }

                return this._renameDatabaseNames;
            }
            set
            {
                this._renameDatabaseNames = value;
            }
        }

        private Visibility m_ButtonsVisibility = Visibility.Collapsed;
        public Visibility ButtonsVisibility
        {
            get
            {
                return this.m_ButtonsVisibility;
            }
            set
            {
                this.m_ButtonsVisibility = value;
                this.NotifyPropertyChanged("ButtonsVisibility");
            }
        }

        //read only properites which allow the inheriting class to save these button events
        public Button OkButton { get { return this.ButtonOk; } }
        public Button CancelButton { get { return this.ButtonCancel; } }

        public ChangeDatabaseName() : this(false)
        {
            
        }

        /// <summary>
        /// Visibility is set before InitializeComponent so that the first binding pass already sees
        /// it. Buttons are hidden by default for hosts that supply their own.
        /// </summary>
        public ChangeDatabaseName(bool showButtons)
        {
            if (showButtons)
            {
                this.ButtonsVisibility = Visibility.Visible;
            }
            else
            {
                this.ButtonsVisibility = Visibility.Collapsed;
            }
            InitializeComponent();
        }

        private void AddDatabaseRenameButton_Click(object sender, RoutedEventArgs e)
        {
            this.RenameDatabaseNames.Add(new RenameDatabaseName());
        }

        /// <summary>
        /// Rows are matched by the Id bound into the delete button's Tag. When no row matches,
        /// nothing is removed.
        /// </summary>
        private void RemoveDatabaseRename_Click( object sender, ExecuteRoutedEventArgs e )
        {
            if (this.RenameDatabaseNames.Count == 0)
            {
                return;
            }

            int index = -1;
            foreach (var renameBlock in this.RenameDatabaseNames)
            {
                if (renameBlock.Id == ((DeleteButton)e.Source).Tag as Guid? )
                {
                    index = this.RenameDatabaseNames.IndexOf( renameBlock );
                }
            }

            if (index != -1)
            {
                this.RenameDatabaseNames.RemoveAt( index );
            }
        }

        /// <summary>
        /// On invalid data, Handled stops Click handlers added later, such as one attached through
        /// OkButton.
        /// </summary>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            MouseManager.SetWait();
            if (!IsDataValid())
            {
                e.Handled = true;
            }
            MouseManager.SetToNull();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Requires at least one row, and every row must have both names. An empty string counts as
        /// missing. Duplicate names are not checked.
        /// </summary>
        private bool IsDataValid()
        {
            if (this.RenameDatabaseNames.Count == 0)
            {
                BoardMessageBox.Show("Please provide a list of database names to be renamed", true);
                return false;
            }

            foreach (var renameDb in this.RenameDatabaseNames)
            {
                if (string.IsNullOrEmpty(renameDb.NewDbName) || string.IsNullOrEmpty(renameDb.OldDbName))
                {
                    BoardMessageBox.Show("Please choose the original database name and the new one on all items in the list", true);
                    return false;
                }
            }

            return true;

        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propname)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propname));
            }
        }
    }
}
