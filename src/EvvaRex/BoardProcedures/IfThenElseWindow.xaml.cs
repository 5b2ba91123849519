/*
 * Code-behind for a control that edits an if-then-else action of a procedure. The constructor
 * stores the procedure and the passed-in action and gives the bindings a clone, TempAction, to
 * work on, so the passed-in action is unchanged while the user edits. The then and else properties
 * wrap TempAction's GoToGroupAction branches and expose them as ActionsGroup objects looked up
 * through the procedure. Cube and data-dictionary lookups are resolved again on each read from
 * TempAction's database and cube names. The filter button opens a modal selection configurator,
 * and its close handler copies filters back only when OK was pressed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using BoardBaseClasses;
using BoardClientLibrary.Desktop.SecuritySheet;
using BoardProcedures;
using BoardSelectionConfigurator;
using BoardServerInterface.ServerActions;
using BoardSharedStructures;
using BoardSharedStructures.DataDictionaryDynamicMembers;
using BoardSharedStructures.Grouping;
using BoardSilverlightSharedStructures;
using TelriVio;
using TelriVio.EvvaRex.DataDictionaryItemsWindow;
using BoardUtilities;
using BoardUtilities.Globalization;
using Procedures;
using Procedures.Action;

namespace EvvaRex.BoardProcedures
{
    /// <summary>
    /// Interaction logic for IfThenElseWindow.xaml
    /// </summary>
    public partial class IfThenElseWindow : UserControl, INotifyPropertyChanged, IBoardBaseWindow
    {
        public IfThenElseWindow(IfThenElseAction action, Procedure procedure)
        {
            _procedure = procedure;
            _persistentAction = action;
            // The clone is assigned before InitializeComponent, so XAML bindings find TempAction
            // set when they are first evaluated.
            TempAction = action.Clone();

            InitializeComponent();
        }

        private readonly Procedure _procedure;
        public Procedure Procedure
        {
            get { return _procedure; }
        }

        private readonly IfThenElseAction _persistentAction;
        public IfThenElseAction PersistentAction
        {
            get { return _persistentAction; }
        }

        private IfThenElseAction _tempAction;
        public IfThenElseAction TempAction
        {
            get { return _tempAction; }
            set
            {
                _tempAction = value;
                NotifyPropertyChanged("TempAction");
            }
        }

        public List<Cube> Cubes
        {
            get { return DataDictionary.Cubes; }
        }

        private bool m_isOffice;
        public bool IsOfficeAddIn
        {
            get { return m_isOffice; }
            set
            {                
                m_isOffice = value;
                NotifyPropertyChanged("IsOfficeAddIn");
            }
        }

        public DataDictionary DataDictionary
        {
            // The dictionary is fetched from the current context on every read, using the database
            // name stored on TempAction; Cubes and SelectedCube depend on it.
            get { return BoardContext.Current.GetDataDictionary(TempAction.DatabaseName); }
        }

        public Button OkButton
        {
            get { return _okButton; }
        }

        public Button CancelButton
        {
            get { return _cancelButton; }
        }

        public ActionsGroup ThenConditionSelectedGroup
        {
            get
            {
                if (ThenCondition != null)
                {
                    // The stored GoToID is turned back into a group object through the procedure,
                    // so the selection follows the group's ID.
                    return Procedure.GetGroup(ThenCondition.GoToID);
                }
                return null;

            }
            set
            {
                if (ThenCondition != null)
                {
                    // The setter reads value directly, so assigning null throws once a then branch
                    // exists; both the ID and the group's description are copied onto the branch.
                    ThenCondition.GoToID = value.ID;
                    ThenCondition.GroupName = value.Description;
                }
                NotifyPropertyChanged("ThenConditionSelectedGroup");
            }
        }

        public ActionsGroup ElseConditionSelectedGroup
        {
            get
            {
                if (ElseCondition != null)
                {
                    return Procedure.GetGroup(ElseCondition.GoToID);
                }

                return null;
            }
            set
            {
                if (ElseCondition != null)
                {
                    ElseCondition.GoToID = value.ID;
                    ElseCondition.GroupName = value.Description;
                }
                // When TempAction has no else branch, the setter only raises the notification and
                // stores nothing.
                NotifyPropertyChanged("ElseConditionSelectedGroup");
            }
        }

        public GoToGroupAction ThenCondition
        {
            // The first read creates an empty branch on TempAction, so merely displaying the
            // window gives the clone a then branch.
            get { return TempAction.ThenCondition ?? (TempAction.ThenCondition = new GoToGroupAction()); }
            set
            {
                TempAction.ThenCondition = value;
                NotifyPropertyChanged("ThenCondition");
            }
        }

        public GoToGroupAction ElseCondition
        {
            // Unlike ThenCondition, this returns null when TempAction has no else branch, and
            // ElseConditionSelectedGroup then yields null.
            get { return TempAction.ElseCondition; }
            set
            {
                TempAction.ElseCondition = value;
                NotifyPropertyChanged("ElseCondition");
            }
        }

        public Cube SelectedCube
        {
            get
            {
                // A null or empty cube name gives null without consulting the dictionary.
                return !String.IsNullOrEmpty(TempAction.CubeName) ? DataDictionary.GetCube(TempAction.CubeName) : null;
            }
            set
            {
                // Only the cube's name is kept, and the getter looks the cube up again from it.
                TempAction.CubeName = value.Name;
                NotifyPropertyChanged("SelectedCube");
            }
        }

        private void OpenSelectionWindow_Click(object sender, RoutedEventArgs e)
        {
            // The database must be in the available list before the security flag is checked; a
            // missing database only shows a message.
            if (BoardContext.Current.AvailableDatabases.Contains(TempAction.DatabaseName))
            {
                if (BoardContext.Current.DenySelect)
                {
                    BoardMessageBox.Show("Your security profile does not allow this operation.", "Operation Denied", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    // The configurator starts from TempAction's current filters and the action's
                    // database.
                    var selectConfigurator = new SelectionConfigurationWindow(false, TempAction.Filters,
                        TempAction.DatabaseName, null);
                    var windowConfig = new BoardModalWindow(selectConfigurator, selectConfigurator.Button_Ok,
                        selectConfigurator.Button_Cancel)
                    {
                        Title = Localize.Me("Select Configurator")
                    };
                    // The handler is attached before ShowDialog, so it is in place when the dialog
                    // closes.
                    windowConfig.WindowClosed += SelectionWindowClosed;
                    windowConfig.ShowDialog(668, 700, true);

                }
            }
            else
            {
                BoardMessageBox.Show("This database does not exist");
            }
        }

        private void SelectionWindowClosed(object sender, DialogCloseEventArgs args)
        {
            // Only the OK button writes ClientFilters into TempAction; any other way of closing
            // keeps the previous filters.
            if (args.ClickedClosingButton == ((SelectionConfigurationWindow)args.DialogContent).Button_Ok)
            {
                TempAction.Filters = ((SelectionConfigurationWindow)args.DialogContent).ClientFilters;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The names passed in must match the property names exactly, or bound controls will not
        /// refresh.
        /// </summary>
        protected virtual void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
