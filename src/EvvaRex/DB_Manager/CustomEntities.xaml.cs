/*
 * Hosts an EntityConfigurationControl inside MainGrid and forwards DbName to it. On OK it saves
 * the control's pending changes and marks the click handled when the save fails.
 */
using System;
using System.Windows.Controls;
using System.Windows;


namespace EvvaRex.DB_Manager
{
    /// <summary>
    /// Interaction logic for CustomEntities.xaml
    /// </summary>
    public partial class CustomEntities : UserControl
    {
        string _dbName;

        public string DbName
        {
            get { return _dbName; }
            set 
            { 
                _dbName = value;
                // Before initialization, or when the child control is absent, the name is only
                // stored in the field.
                if( IsInitialized && ent != null )
                {
                    ent.CurrentDatabase = value;
                }
            }
        }

        public Button ButtonOk { get { return okButton; } }
        public Button ButtonCancel { get { return cancelButton; } }

        public CustomEntities()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Scans MainGrid's direct children on every access and returns the first match, or null.
        /// </summary>
        private EntityConfigurationControl ent
        {
            get
            {
                foreach (var ctrl in MainGrid.Children)
                {
                    if (ctrl is EntityConfigurationControl)
                    {
                        return (EntityConfigurationControl)ctrl;
                    }
                }
                return null;
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            if (ent == null)
            {
                return;
            }

            // Save is attempted only when SaveIsNeeded reports changes. With nothing to save, the
            // click passes through unhandled.
            if (ent.SaveIsNeeded() && !ent.Save())
            {
                e.Handled = true;
            }
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }


    }
}
