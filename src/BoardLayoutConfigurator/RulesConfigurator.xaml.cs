/*
 * Edits a block's data entry validation rules and its ValidateOnlyChangedValues flag on working
 * values, writing both back to the block only in the OK click handler. Adding and removing change
 * the list produced by Cloner.Clone. Each change refreshes the ListView by hand, since a List
 * raises no change events. The OK and Cancel buttons are exposed as properties for the hosting
 * code.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardUtilities;
using Button = System.Windows.Controls.Button;

namespace BoardLayoutConfigurator
{
    /// <summary>
    /// Interaction logic for RulesConfigurator.xaml
    /// </summary>
    public partial class RulesConfigurator : BoardBindableUserControl
    {
        private readonly Block m_TmpBlock;        
        private readonly List<DataEntryValidationRule> m_CurrentRules;
        /// <summary>
        /// Starts from the block's own flag; the property setter raises a notification so bindings
        /// update.
        /// </summary>
        private bool m_validateOnlyChangedValues;

        public Button OKButton { get { return ButtonOk; } }

        public Button CancelButton { get { return ButtonCancel; } }

        public List<DataEntryValidationRule> CurrentRules
        {
            get { return m_CurrentRules; }
        }

        public bool ValidateOnlyChangedValues
        {
            get { return m_validateOnlyChangedValues; }
            set 
            {
                m_validateOnlyChangedValues = value;
                NotifyPropertyChanged("ValidateOnlyChangedValues");
            }
        }

        public RulesConfigurator(Block tmpBlock)
        {
            m_TmpBlock = tmpBlock;
            // Rules are edited on this list, not on tmpBlock.ValidationRules, until OK assigns it
            // back.
            m_CurrentRules = Cloner.Clone(tmpBlock.ValidationRules);
            m_validateOnlyChangedValues = tmpBlock.ValidateOnlyChangedValues;
            InitializeComponent();
        }

        private void RemoveRule(object sender, ExecuteRoutedEventArgs args)
        {
            // The rule comes from the clicked element's Tag; a missing or wrong-typed Tag gives
            // null, and nothing is removed.
            DataEntryValidationRule rule = ((FrameworkElement)sender).Tag as DataEntryValidationRule;
            if (rule != null)
            {
                m_CurrentRules.Remove(rule);
                NotifyPropertyChanged("CurrentRules");
                RulesListView.Items.Refresh();               
            }
        }

        private void ButtonAddRule(object sender, RoutedEventArgs args)
        {
            // Adds a blank rule for the user to fill in; if it is left empty it is dropped when OK
            // is clicked.
            m_CurrentRules.Add(new DataEntryValidationRule());
            NotifyPropertyChanged("CurrentRules");
            RulesListView.Items.Refresh();
        }
        
        private void ButtonOk_Click(object sender, RoutedEventArgs args)
        {
            // Discards rules whose text is null or empty, including added ones never filled in,
            // before the list becomes the block's rule list.
            m_CurrentRules.RemoveAll(x => string.IsNullOrEmpty(x.Rule));
            m_TmpBlock.ValidationRules = m_CurrentRules;
            m_TmpBlock.ValidateOnlyChangedValues = m_validateOnlyChangedValues;
        }
    }
}
