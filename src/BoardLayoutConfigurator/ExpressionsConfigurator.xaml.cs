/*
 * Lists the expressions of one database's data dictionary so they can be removed, working on a
 * sorted list produced by Cloner.Clone. Each remove action reads its expression from the sender's
 * Tag, drops it from the displayed list and records it in a removed list. The OK and Cancel
 * buttons are exposed as properties for the hosting code to wire up.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardUtilities;
using Button = System.Windows.Controls.Button;

namespace BoardLayoutConfigurator
{
    /// <summary>
    /// Interaction logic for ExpressionsConfigurator.xaml
    /// </summary>
    public partial class ExpressionsConfigurator : BoardBindableUserControl
    {
        private readonly List<string> m_CurrentExpressions;
        private readonly List<string> m_RemovedExpressions = new List<string>();

        public Button OKButton { get { return ButtonOk; } }

        public Button CancelButton { get { return ButtonCancel; } }

        public List<string> CurrentExpressions
        {
            get { return m_CurrentExpressions; }
        }

        public ExpressionsConfigurator(string dbName)
        {
            m_CurrentExpressions = Cloner.Clone(BoardContext.Current.GetDataDictionary(dbName).Expressions);
            m_CurrentExpressions.Sort();
            InitializeComponent();
        }

        private void RemoveRule(object sender, ExecuteRoutedEventArgs args)
        {
            // A missing or non-string Tag gives null, and nothing is removed.
            string expression = ((FrameworkElement)sender).Tag as string;
            if (expression != null)
            {
                m_CurrentExpressions.Remove(expression);
                m_RemovedExpressions.Add(expression);
                NotifyPropertyChanged("CurrentExpressions");
                // Needed because a List raises no change events, so the ListView would not drop
                // the item by itself.
                RulesListView.Items.Refresh();
            }
        }
    }
}
