/*
 * Lets the user pick elements of one entity and turns the pick into a UserSelection marked either
 * NewSelection or AnyButSelected. The constructor stores the database name, entity index and
 * current selections, then builds the XAML, and the initialization handler passes the user
 * selection, database name and entity index on to the element panel. The Select and Exclude
 * handlers read the panel's selected elements and store the result in NewUserSelection for the
 * caller to read afterwards. CurrentEntity and CurrentServerSelection look up, on each read, the
 * dictionary entity and the server filter that match EntityIdx.
 */
using BoardBaseClasses;
using BoardSharedStructures;
using TelriVio;
using BoardUtilities;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BoardSelectionConfigurator
{
    /// <summary>
    /// Interaction logic for OccurrencesConfigurationWindow.xaml
    /// </summary>
    public partial class OccurrencesConfigurationWindow : BoardBindableUserControl, IBoardBaseWindow
    {
        string m_databaseName = null;

        int m_entityIdx = 0;

        /// <summary>
        /// Builds a new three-element array on every read, holding Cancel, Exclude and Select in
        /// that order.
        /// </summary>
        public Button[] ClosingButtons
        {
            get
            {
                Button[] buttons = new Button[3];
                buttons[0] = this.Button_Cancel;
                buttons[1] = this.Button_Exclude;
                buttons[2] = this.Button_Select;
                return buttons;
            }
        }

        public Button SelectButton
        {
            get { return Button_Select; }
        }

        public Button ExcludeButton
        {
            get { return Button_Exclude; }
        }
        
        public string DatabaseName
        {
            get { return m_databaseName; }
            set
            {
                m_databaseName = value;
                this.NotifyPropertyChanged("DatabaseName");
            }
        }

        public int EntityIdx
        {
            get { return m_entityIdx; }
            set
            {
                m_entityIdx = value;
                this.NotifyPropertyChanged("EntityIdx");
            }
        }

        List<UserSelection> m_userSelection = null;
        public List<UserSelection> UserSelection
        {
            get
            {
                return m_userSelection;
            }
            set
            {
                m_userSelection = value;
                this.NotifyPropertyChanged("UserSelection");
            }
        }

        List<FilterParams> m_serverSelection = null;
        public List<FilterParams> ServerSelection
        {
            get
            {
                return m_serverSelection;
            }
            set
            {
                m_serverSelection = value;
                this.NotifyPropertyChanged("ServerSelection");
            }
        }

        bool m_isOffice = false;
        public bool IsOfficeAddIn
        {
            get
            {
                return m_isOffice;
            }
            set
            {
                m_isOffice = value;
                this.NotifyPropertyChanged("IsOfficeAddIn");
            }
        }

        /// <summary>
        /// Resolves the data dictionary for DatabaseName through BoardContext on each read and
        /// returns its entity at EntityIdx, or null when no dictionary comes back.
        /// </summary>
        public Entity CurrentEntity
        {
            get
            {
                if (this.CurrentDataDictionary != null)
                {
                    return this.CurrentDataDictionary.GetEntity(EntityIdx);
                }
                return null;
            }
        }

        public DataDictionary CurrentDataDictionary
        {
            get { return BoardContext.Current.GetDataDictionary(DatabaseName); }
        }

        /// <summary>
        /// Returns the first filter whose EntityIdx matches this window's, or null when the list is
        /// null or nothing matches; with filters for entities 3 and 5 and EntityIdx 5, the second
        /// filter is returned.
        /// </summary>
        public FilterParams CurrentServerSelection
        {
            get
            {
                if (this.ServerSelection == null)
                {
                    return null;
                }

                FilterParams serverSelection = null;
                foreach (FilterParams selection in this.ServerSelection)
                {
                    if (selection.EntityIdx == EntityIdx)
                    {
                        serverSelection = selection;
                        break;
                    }
                }
                return serverSelection;
            }
        }

        /// <summary>
        /// Stays null until Select or Exclude runs with a non-null panel selection, and each such
        /// click replaces the previous value.
        /// </summary>
        UserSelection m_newUserSelection = null;
        public UserSelection NewUserSelection
        {
            get
            {
                return m_newUserSelection;
            }
            set
            {
                m_newUserSelection = value;
            }
        }


        public OccurrencesConfigurationWindow(int entityIdx, List<UserSelection> currentUserSelection, List<FilterParams> currentServerSelection, string dbName)
        {
            // Properties are assigned before InitializeComponent so they already hold the caller's
            // values when the initialization handler copies them to the panel.
            DatabaseName = dbName;

            EntityIdx = entityIdx;

            UserSelection = currentUserSelection;
            
            ServerSelection = currentServerSelection;

            InitializeComponent();
        }

        private void This_Initialized(object sender, EventArgs e)
        {
            AllElements_Panel.UserSelection = UserSelection;
            AllElements_Panel.DatabaseName = DatabaseName;
            AllElements_Panel.EntityIdx = EntityIdx;
            AllElements_Panel.IsEnabled = true;
        }

        private void ButtonSelect_Click(object sender, RoutedEventArgs e)
        {           
            // A null panel selection leaves NewUserSelection as it was; an empty but non-null one
            // still yields a UserSelection with no elements.
            if(AllElements_Panel.SelectedElements == null) 
            {
                return;
            }

            // Picking elements with Idx 4 and 7 gives an ElementsList of two entries, 4 then 7, in
            // the panel's order.
            this.m_newUserSelection = new UserSelection(EntityIdx, UserSelectionMode.NewSelection);
           
            foreach(Element element in AllElements_Panel.SelectedElements)
            {
                this.m_newUserSelection.ElementsList.Add(new UserSelectionElement(element.Idx) {  });
            }
        }

        private void ButtonExclude_Click(object sender, RoutedEventArgs e)
        {
            if (AllElements_Panel.SelectedElements == null)
            {
                return;
            }

            // Builds the same element list as Select, but marked AnyButSelected instead of
            // NewSelection.
            this.m_newUserSelection = new UserSelection(EntityIdx, UserSelectionMode.AnyButSelected);
            
            foreach (Element element in AllElements_Panel.SelectedElements)
            {
                this.m_newUserSelection.ElementsList.Add(new UserSelectionElement(element.Idx));
            }
        }
    }
}
