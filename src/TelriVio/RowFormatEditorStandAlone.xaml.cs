/*
 * Dialog content for editing the row formats of one entity at a time, chosen from a list of
 * entities. Setting SelectedEntity replaces the placeholder content with a new
 * RowFormatConfigurator for that entity's core index and database name, and raises a change
 * notification. Dispose copies the style name selected in the current configurator into
 * SelectedStyleName, which is set only there, before dropping the configurator.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BoardBaseClasses;
using BoardSharedStructures;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for RowFormatEditorStandAlone.xaml
    /// </summary>
    public partial class RowFormatEditorStandAlone : BoardBindableUserControl, IDialogWithValidation, IDisposable
    {
        string m_DbName;
        List<Entity> m_Entities;
        Entity selectedEnt;
        string m_selectedStyle;

        public RowFormatEditorStandAlone(string DBName, List<Entity> dvEntities)
        {
            m_DbName = DBName;
            m_Entities = dvEntities;

            InitializeComponent();

            // The list needs at least one entity, because an empty list throws
            // ArgumentOutOfRangeException. The first entity is selected here, so its configurator
            // exists as soon as the dialog is built.
            SelectedEntity = m_Entities[0];
        }

        public Button[] ClosingButtons
        {
            get
            {
                // Each read returns a new array holding the OK and Cancel buttons.
                return new Button[] { this._OKButton, this._CancelButton };
            }
        }

        public List<Entity> Entities
        {
            get
            {
                return m_Entities;
            }
            set
            {
                m_Entities = value;
                NotifyPropertyChanged("Entities");
            }
        }

        public Entity SelectedEntity
        {
            get
            {
                return selectedEnt;
            }
            set
            {
                selectedEnt = value;
                // Each selection builds a fresh configurator, and the previous one is replaced.
                ConfigurationPlaceHolder.Content = new global::EvvaRex.DB_Manager.RowFormatConfigurator(selectedEnt.CoreEntity.Idx, m_DbName, true);
                NotifyPropertyChanged("SelectedEntity");
            }
        }

        public string SelectedStyleName
        {
            get
            {
                return m_selectedStyle;
            }
        }

        #region Dialog members


        public void Dispose()
        {
            // Takes the Description of the configurator's selected style; if no style is selected,
            // m_selectedStyle stays null.
            if (((global::EvvaRex.DB_Manager.RowFormatConfigurator)ConfigurationPlaceHolder.Content).SelectedStyleName != null)
            {
                m_selectedStyle = ((global::EvvaRex.DB_Manager.RowFormatConfigurator)ConfigurationPlaceHolder.Content).SelectedStyleName.Description;
            }
            ConfigurationPlaceHolder.Content = null;
        }

        public bool IsDialogValid(Button sender, BoardModalWindow win)
        {
            // No check is made, so the dialog is always reported as valid.
            return true;
        }

        public void _OKButton_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion
    }
}
