/*
 * Shows the folder profiles in a data grid bound to a view model that is built from the panel
 * model on first access. Activating a grid record sends a SelectFolderProfileMessage carrying that
 * record's profile through the default messenger. SelectedItem is a dependency property whose
 * changes are also raised as PropertyChanged events through the static ProfilePropertyChanged
 * callback. Dispose clears Model and calls Cleanup on the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using BoardBaseClasses;
using BoardSharedStructures;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using BoardSharedStructures.Security;
using GalaSoft.MvvmLight.Messaging;
using BoardUtilities.Globalization;
using BoardUtilities;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for AvailableFolderProfiles.xaml
    /// </summary>
    public partial class AvailableFolderProfiles : UserControl, IDisposable, INotifyPropertyChanged
    {
        private FolderProfilePanelViewModel _model;
        private AvailableFolderProfilesViewModel _viewModel;

        /// <summary>
        /// Every change of the value calls ProfilePropertyChanged, which raises
        /// PropertyChanged("SelectedItem") on the owning control.
        /// </summary>
        public static DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(FolderProfile), typeof(AvailableFolderProfiles),
            new PropertyMetadata(ProfilePropertyChanged));

        public FolderProfile SelectedItem
        {
            get { return (FolderProfile)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public static void ProfilePropertyChanged( DependencyObject dpo, DependencyPropertyChangedEventArgs dpe )
        {
            // The as-cast yields null for any other object, so such callbacks are ignored.
            AvailableFolderProfiles control = dpo as AvailableFolderProfiles;
            if (control != null)
                control.NotifyPropertyChanged("SelectedItem");
        }
        
        /// <summary>
        /// PropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// NotifyPropertyChanged
        /// </summary>
        /// <param name="name"></param>
        public void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Model
        /// </summary>
        public FolderProfilePanelViewModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
            }
        }

        /// <summary>
        /// ViewModel
        /// </summary>
        public AvailableFolderProfilesViewModel ViewModel
        {
            get
            {
                // The view model is created once from the Model value at first read, which is why
                // the constructor sets Model before assigning DataContext.
                return (_viewModel) ?? (_viewModel = new AvailableFolderProfilesViewModel(Model));
            }
        }

        public AvailableFolderProfiles(FolderProfilePanelViewModel model)
        {
            Model = model;
            InitializeComponent();
            this.DataContext = ViewModel;
            this.FolderProfilesDataGrid.RecordActivated += FolderProfilesDataGrid_RecordActivated;
        }

        /// <summary>
        /// FolderProfilesDataGrid_RecordActivated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FolderProfilesDataGrid_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            // The cast assumes the activated record is a DataRecord whose item is a FolderProfile;
            // any other record type throws InvalidCastException.
            var dataRecord = (DataRecord)e.Record;
            Messenger.Default.Send(new SelectFolderProfileMessage { CurrentFolderProfile = (FolderProfile)dataRecord.DataItem });
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Model = null;
            ViewModel.Cleanup();
        }

        private void DataGrid_TargetUpdated(object sender,DataTransferEventArgs e)
        {
            // Binding updates on targets other than a TextBox are marked handled and go no
            // further.
            var textBox = e.TargetObject as TextBox;
            if (textBox == null)
            {
                e.Handled = true;
                return;
            }
            var folderProfile = (FolderProfile)textBox.DataContext;
            var folderProfileCollection = ((DataGrid)sender).ItemsSource;
            // Scans the grid's items for another profile, with a different Id, that has the same
            // name, and stops at the first one found.
            foreach (FolderProfile folderProf in folderProfileCollection)
            {
                if (folderProf.Id != folderProfile.Id && folderProf.Name == folderProfile.Name)
                    return;
            }
        }

        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
