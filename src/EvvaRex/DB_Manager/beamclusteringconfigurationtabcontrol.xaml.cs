/*
 * Hosts the clustering configuration tab. The control is its own DataContext, and its main
 * container binds to a ClusterViewModel created on first use. DatabaseChanged passes the selected
 * database to the view model, which then reloads its clusterings; the save check and saving are
 * handed to it too. Dispose cleans up the view model and drops it. Loaded handlers adjust the
 * layout of parts found inside a combo box and an expander.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using BoardClientLibrary;
using TelriVio;
using BoardUtilities.Globalization;

#pragma warning disable 1591
namespace EvvaRex.DB_Manager
{
    public partial class BEAMClusteringConfigurationTabControl : AbstractDBManagerControlWithDBComboBox
    {
        private ClusterViewModel _viewModel;

        public ClusterViewModel ViewModel
        {
            // The constructor reads this property, so the view model exists before any handler
            // runs.
            get { return _viewModel ?? (_viewModel = new ClusterViewModel()); }
        }

        #region AbstractDBManagerControl Members

        public override FrameworkElement ZoomableControl
        {
            get { return _ZoomableControl; }
        }

        public BEAMClusteringConfigurationTabControl()
        {
            DataContext = this;
            InitializeComponent();
            _mainContainer.DataContext = ViewModel;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        public override void DatabaseChanged()
        {
            base.DatabaseChanged();
            EnableGUI();
            // Assigns only on a real change, because setting CurrentDatabase reloads the
            // clusterings from the server on every assignment.
            if (ViewModel.CurrentDatabase != CurrentDatabase)
                ViewModel.CurrentDatabase = CurrentDatabase;
        }

        public override Button[] GetFooterButtons()
        {
            return new Button[0];
        }

        public override Button[] GetClosingButtons()
        {
            return new Button[0];
        }

        public override bool SaveIsNeeded()
        {
            return ViewModel.IsSaveNeed();
        }

        public override bool Save() {
            // Reports success once SaveScenarios returns, including when it stopped early because
            // the user chose Cancel at a consistency warning.
            ViewModel.SaveScenarios();
            return true;
        }

        private void CubeSelectionComboBox_Loaded(object sender, RoutedEventArgs e) {
            CubeSelectionComboBox combo = sender as CubeSelectionComboBox;
            // Removes the margin of the first AutocompleteComboBox found inside the combo box, if
            // there is one.
            List<DependencyObject> textBox = BoardClientUtils.FindControl(combo, typeof(AutocompleteComboBox));
            if (textBox != null && textBox.Count > 0)
                ((FrameworkElement)textBox[0]).Margin = new Thickness(0);

        }

      

        #endregion

        private Button _okButton;

        protected override void InitializeButtons()
        {
        }

        /// <summary>
        /// Lets the user uncheck a checked radio button by clicking it again: marking the event
        /// handled blocks the default click that would keep it checked, and an unchecked button
        /// gets normal handling.
        /// </summary>
        private void RadioButton_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var radioButton = sender as RadioButton;
            if (radioButton.IsChecked.GetValueOrDefault())
            {
                radioButton.IsChecked = false;
                e.Handled = true;
            }
            else
            {
                e.Handled = false;
            }

        }

        
        public override void Dispose() {
            base.Dispose();
            ViewModel.Cleanup();
            // With the field cleared, a later ViewModel read creates a new view model.
            _viewModel = null;
        }

        private void ResultsExpander_Loaded(object sender, RoutedEventArgs e)
        {
            var expender = sender as Expander;
            if (expender == null) return;
            // Unsubscribes on the first load so the alignment change runs only once.
            expender.Loaded -= ResultsExpander_Loaded;
            SetHorziontaAlignmentToLeft(sender as Expander);
        }

        private void SetHorziontaAlignmentToLeft(Expander element)
        {
            // Left-aligns the first ToggleButton found inside the expander, if there is one.
            List<DependencyObject> toggels = BoardClientUtils.FindControl(element, typeof(ToggleButton));
            if (toggels != null && toggels.Count > 0)
                ((FrameworkElement)toggels[0]).HorizontalAlignment = HorizontalAlignment.Left;
        }
    }
}

#pragma warning restore 1591
