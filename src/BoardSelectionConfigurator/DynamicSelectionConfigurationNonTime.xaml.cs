/*
 * Presents a DynamicSelectionViewModel as an OK/Cancel dialog for choosing a dynamic user
 * selection on an entity that has no time dimension. The constructor builds the view model from
 * the caller's selections, entity index and database name and makes it the DataContext. The host
 * reaches the two buttons through the button properties. IsDialogValid blocks OK while the model
 * reports an invalid configuration. NewUserSelection then reads the edited selection back from the
 * model.
 */
using BoardBaseClasses;
using TelriVio;
using BoardUtilities;
using BoardUtilities.Interfaces;
using System.Collections.Generic;
using System.Windows.Controls;

namespace BoardSelectionConfigurator
{
    /// <summary>
    /// Interaction logic for DynamicSelectionConfigurationNonTime.xaml
    /// </summary>
    public partial class DynamicSelectionConfigurationNonTime : BoardBindableUserControl, IBoardBaseWindow, IOkCancelDialog, IDynamicSelectionConfigurationDialog, IDialogWithValidation
    {
        private bool _isOffice;
        private DynamicSelectionViewModel ViewModel { get; set; }

        public Button[] ClosingButtons
        {
            get
            {
                // Cancel comes first and OK second in the returned array.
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
                // Each read runs the view model's write-back step, so it returns null when dynamic
                // selection is unchecked and throws when based-on-cube is checked without a usable
                // cube.
                return ViewModel.GetUserSelection();
            }
        }

        public bool IsOfficeAddIn
        {
            get
            {
                return _isOffice;
            }
            set
            {
                this._isOffice = value;
                // The notification uses a literal property name, so renaming the property also
                // means changing this string.
                NotifyPropertyChanged("IsOfficeAddIn");
            }
        }

        /// <summary>
        /// The view model is built and assigned before InitializeComponent, so the XAML bindings
        /// find it as their DataContext when they are first set up.
        /// </summary>
        public DynamicSelectionConfigurationNonTime(List<BoardSharedStructures.UserSelection> currentUserSelList, int entityIdx, string databaseName)
        {
            ViewModel = new DynamicSelectionViewModel(databaseName, entityIdx, currentUserSelList);
            DataContext = ViewModel;
            InitializeComponent();
        }

        /// <summary>
        /// Only the OK button is validated, and any other sender returns true. An invalid
        /// configuration shows a message box and returns false.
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
