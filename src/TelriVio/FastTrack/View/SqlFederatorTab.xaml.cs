/*
 * Hosts the SQL federator as a database manager tab: one lazily created MainViewModel is bound to
 * FederatorControl, receives database changes, and decides saving and closing through NeedsSaving
 * and PleaseSave. ChangeUIStatusMessage broadcasts enable or disable the tab's GUI, and no footer
 * or closing buttons are offered.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BoardClientLibrary.BoardBusinessClasses;
using BoardSharedStructures;
using TelriVio.FastTrack.ViewModel;
using TelriVio.FastTrack.ViewModelUtils;
using BoardUtilities;
using GalaSoft.MvvmLight.Messaging;

namespace TelriVio.FastTrack.View
{
    /// <summary>
    /// Interaction logic for SqlFederatorTab.xaml
    /// </summary>
    public partial class SqlFederatorTab : AbstractDBManagerControlWithDBComboBox
    {
        private MainViewModel _mainViewModel;

        public SqlFederatorTab()
        {
            InitializeComponent();
            // Registered with this tab as recipient, so any sender of ChangeUIStatusMessage can
            // switch the whole tab on or off.
            Messenger.Default.Register<ChangeUIStatusMessage>(this, message =>
            {
                if (message.EnableUI)
                    EnableGUI();
                else
                    DisableGUI();
            });
        }

        public MainViewModel MainViewModel
        {
            get
            {
                // Created on first access with the database current at that moment; later changes
                // reach it through DatabaseChanged.
                return _mainViewModel ?? (_mainViewModel = new MainViewModel(CurrentDatabase));
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            // FederatorControl binds to the view model while the tab is its own DataContext for
            // bindings on its properties.
            FederatorControl.DataContext = MainViewModel;
            DataContext = this;
            base.OnInitialized(e);
            EnableGUI();
        }

        public override bool PreviewDatabaseChanged(string oldDBName)
        {
            return true;
        }

        public override void DatabaseChanged()
        {
            base.DatabaseChanged();
            MainViewModel.CurrentDatabase = CurrentDatabase;
        }

        public override Button[] GetFooterButtons()
        {
            return new Button[] { };
        }

        public override Button[] GetClosingButtons()
        {
            return new Button[] { };
        }

        protected override void InitializeButtons()
        {

        }

        public override FrameworkElement ZoomableControl
        {
            get
            {
                return FederatorControl;
            }
        }

        public override bool SaveIsNeeded()
        {
            return MainViewModel.NeedsSaving();
        }

        public override bool CanClose()
        {
            if (!SaveIsNeeded()) return true;
            // Yes returns what Save reports, so a save returning false keeps the tab open; No
            // closes without saving.
            switch (BoardMessageBox.Show("Do you want to save the changes?", "Save Changes", MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
            {
                case MessageBoxResult.Cancel: return false;
                case MessageBoxResult.Yes: return Save();
                default: return true;
            }
        }

        public override bool Save()
        {
            return MainViewModel.PleaseSave();
        }

        public override void Dispose()
        {
            MainViewModel.Cleanup();
            base.Dispose();
        }
    }
}
