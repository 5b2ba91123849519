/*
 * Hosts the control for adding a folder rule, using a view model built from the panel model and
 * created on first access. Model is set before InitializeComponent and DataContext so that the
 * view model receives it. When the folder picker loads, it is filled with the full capsules tree
 * from the server and given the tree's selectability test.
 */
using System.Windows;
using System.Windows.Controls;
using BoardBaseClasses;
using BoardSharedStructures;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using BoardSharedStructures.Security;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for AddFolderProfileRule.xaml
    /// </summary>
    public partial class AddFolderProfileRule : UserControl
    {
        private FolderProfilePanelViewModel _model;
        private AddFolderProfileRuleViewModel _viewModel;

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
        public AddFolderProfileRuleViewModel ViewModel
        {
            get
            {
                // The view model is created on first read only, so later changes to Model do not
                // reach an existing view model.
                return (_viewModel) ?? (_viewModel = new AddFolderProfileRuleViewModel(Model));
            }
        }

        public AddFolderProfileRule(FolderProfilePanelViewModel model)
        {
            Model = model;
            InitializeComponent();
            this.DataContext = ViewModel;
        }

        private void FPicker_OnLoaded(object sender, RoutedEventArgs e)
        {
            var tree = BoardServerInterface.BoardServerInterface.GetFullCapsulesTree();
            FPicker.SetRemoteMode(tree, tree.IsSelectable);
        }
    }
}
