/*
 * Hosts a RelationsControl inside MainGrid and passes DbName on to it. On OK it saves the control
 * and marks the click handled when the save fails.
 */
using BoardClientLibrary;
using System;
using System.Windows;
using System.Windows.Controls;


namespace EvvaRex.DB_Manager
{
    /// <summary>
    /// Interaction logic for CustomRelations.xaml
    /// </summary>
    public partial class CustomRelations : UserControl
    {
        string _dbName;
        public string DbName
        {
            get { return _dbName; }
            set
            {
                _dbName = value;
                // If the control is not yet initialized or the child is absent, the name is kept
                // only in the field.
                if (IsInitialized && rel != null)
                {
                    rel.CurrentDatabase = value;
                }
            }
        }

        public Button ButtonOk { get { return okButton; } }
        public Button ButtonCancel { get { return cancelButton; } }



        public CustomRelations()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Searches MainGrid's direct children on each access, so okButton_Click scans twice.
        /// Returns null when no RelationsControl is present.
        /// </summary>
        private RelationsControl rel
        {
            get
            {
                foreach (var ctrl in MainGrid.Children)
                {
                    if (ctrl is RelationsControl)
                    {
                        return (RelationsControl)ctrl;
                    }
                }
                return null;
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            if (rel == null)
            {
                return;
            }

            // Unlike CustomEntities, this saves without first asking whether a save is needed.
            if (!rel.Save())
            {
                e.Handled = true;
            }
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }
    }
}
