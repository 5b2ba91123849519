/*
 * Runs a modal dialog for editing an accordion menu tree held by a NewTreeCreatorViewModel built
 * from a capsule. The tree's selection is passed to the view model. Cancel calls Cleanup. OK first
 * checks the whole tree for groups without a name and saves only when none are found.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TelriVio
{
    /// <summary>
    /// Logica di interazione per TreeCreatorWindow.xaml
    /// </summary>
    public partial class TreeCreatorWindow: IDialogWithValidation
    {
        public Button OkButton
        {
            get { return BtnOk; }
        }

        public Button CancelButton
        {
            get { return BtnCancel; }
        }

        public NewTreeCreatorViewModel viemodel { get; set; }

        /// <summary>
        /// The view model is created before InitializeComponent because OnInitialized, which binds
        /// it to the menu, runs inside that call.
        /// </summary>
        public TreeCreatorWindow(BoardSharedStructures.Capsule capsule)
        {
            viemodel = new NewTreeCreatorViewModel(capsule);
            InitializeComponent();
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            menu.DataContext = viemodel;
        }

        void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            viemodel.SelectedTreeItem = e.NewValue as TreeAccordionMenuItemViewModel;
        }

        void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            viemodel.Cleanup();
        }

        /// <summary>
        /// Checks depth first, so nested groups are tested before their parent; the first group
        /// with an empty name shows a message and stops the check with false.
        /// </summary>
        bool CheckMenuStructure(System.Collections.IEnumerable coll)
        {
            foreach (var collItem in coll.OfType<TreeAccordionMenuContainerViewModel>())
            {
                if (collItem.Children.Count != 0)
                {
                   var res= CheckMenuStructure(collItem.Children);
                    if (!res)
                    return false;
                }

                if (string.IsNullOrEmpty(collItem.Name))
                {
                    BoardSharedStructures.ServiceLocator.MessageBoxService.Show("One or more groups have no name: please double click on them and specify one");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only OK is validated, and saves the map when it is valid; Cancel or any other button always closes the dialog.
        /// </summary>
        public bool IsDialogValid(Button sender, BoardModalWindow win)
        {
            if (sender == BtnOk)
            {
                if (!CheckMenuStructure(viemodel.Children))
                    return false;
                viemodel.Save();
            }
            return true;
        }
    }
}
