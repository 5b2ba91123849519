/*
 * Presents a DynamicSelectionViewModel as an OK/Cancel dialog for choosing a dynamic user
 * selection on a time-based entity. The constructor creates the view model from the given
 * selections, entity index and database name and sets it as the DataContext before the XAML loads.
 * The host gets OK and Cancel through the button properties. It calls IsDialogValid, which rejects
 * OK while the model's configuration is invalid. It then reads NewUserSelection, which makes the
 * model write its checkbox state into the selection it returns.
 */
using BoardBaseClasses;
using BoardClientLibrary;
using TelriVio;
using BoardUtilities;
using BoardUtilities.Interfaces;
using GalaSoft.MvvmLight;
using System.Collections.Generic;
using System.Windows.Controls;

namespace BoardSelectionConfigurator
{
    /// <summary>
    /// Interaction logic for DynamicSelectionConfigurationTime.xaml
    /// </summary>
    public partial class DynamicSelectionConfigurationTime : BoardBindableUserControl, IBoardBaseWindow, IOkCancelDialog, IDynamicSelectionConfigurationDialog, IDialogWithValidation
    {
        private DynamicSelectionViewModel ViewModel { get; set; }

        public Button[] ClosingButtons
        {
            get
            {
                // The array holds Cancel first and OK second.
                List<Button> buttons = new List<Button> { this.ButtonCancel, this.ButtonOk };
                return buttons.ToArray();
            }
        }

        public Button OKButton
        {
            get { return this.ButtonOk; }
        }

        public Button CancelButton
        {
            get { return this.ButtonCancel; }
        }

        public BoardSharedStructures.DynamicUserSelection NewUserSelection
        {
            get
            {
                // Writes the model's current option state into its selection before returning it.
                // The result is null if dynamic selection is off, and the call throws when
                // based-on-cube is checked without a cube.
                return ViewModel.GetUserSelection();
            }
        }

        public DynamicSelectionConfigurationTime(List<BoardSharedStructures.UserSelection> currentUserSelList, int entityIdx, string databaseName)
        {
            // DataContext is assigned before InitializeComponent so the bindings declared in XAML
            // pick up this view model.
            ViewModel = new DynamicSelectionViewModel(databaseName, entityIdx, currentUserSelList);
            DataContext = ViewModel;
            InitializeComponent();
        }

        private bool _isOffice;
        public bool IsOfficeAddIn
        {
            get
            {
                return _isOffice;
            }
            set
            {
                this._isOffice = value;
                NotifyPropertyChanged("IsOfficeAddIn");
            }
        }

        /// <summary>
        /// The check runs only for the OK button. Any other sender returns true. When the model is
        /// invalid, a message box is shown and false is returned.
        /// </summary>
        public bool IsDialogValid(Button sender, TelriVio.BoardModalWindow win)
        {
            if (sender == OKButton)
            {
                if (!ViewModel.IsConfigurationValid)
                {
                    BoardMessageBox.Show("The configuration is not valid.", "Invalid configuration", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return false;
                }
            }
            return true;
        }
    }
}
