/*
 * Hosts the BEAM configuration tab and the value converters its markup uses. The tab is its own
 * DataContext, and MainContainer binds to a BeamViewModel created on first use. Database changes,
 * the save check and saving go to that view model, and Dispose cleans it up. Mouse wheel input
 * over the main container scrolls the outer ScrollViewer by a third of the wheel delta. The
 * converters map an output type to a visibility, map a block type to a bool and back, and show a
 * localized label when a value starts with an integer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using BoardClientLibrary;
using BoardSharedStructures;
using TelriVio;
using BoardUtilities.Globalization;

#pragma warning disable 1591
namespace EvvaRex.DB_Manager
{
    public partial class BEAMConfigurationTabControl : AbstractDBManagerControlWithDBComboBox
    {
        private BeamViewModel _viewModel;

        public BeamViewModel ViewModel
        {
            // The constructor reads this property, so the view model exists before
            // InitializeComponent's bindings need it.
            get { return _viewModel ?? (_viewModel = new BeamViewModel()); }
        }

        #region AbstractDBManagerControl Members

        public override FrameworkElement ZoomableControl
        {
            get { return _ZoomableControl; }
        }

        public BEAMConfigurationTabControl()
        {
            DataContext = this;
            InitializeComponent();
            MainContainer.DataContext = ViewModel;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        public override void DatabaseChanged()
        {
            base.DatabaseChanged();
            EnableGUI();
            // Assigns only when the database differs from the one the view model already holds.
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
            // Reports success once SaveScenarios returns, whatever that call did internally.
            ViewModel.SaveScenarios();
            return true;
        }

        #endregion

        private Button _okButton;

        protected override void InitializeButtons()
        {
        }

        private void RadioButton_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var radioButton = sender as RadioButton;
            // Clicking a checked radio button unchecks it and marks the event handled, so the
            // default click does not check it again; an unchecked button gets normal handling.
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

     

        private void CubeSelectionComboBox_Loaded(object sender, RoutedEventArgs e) {
            // Errors from this layout tweak are swallowed, so failing to find or adjust the inner
            // control does not break loading of the tab.
            try {
                CubeSelectionComboBox combo = sender as CubeSelectionComboBox;
                List<DependencyObject> textBox = BoardClientUtils.FindControl(combo, typeof(AutocompleteComboBox));
                if (textBox != null && textBox.Count > 0)
                    ((FrameworkElement)textBox[0]).Margin = new Thickness(0);
            }
            catch { 
            }
        }

        private void ResultsExpander_Loaded(object sender, RoutedEventArgs e) {
            var expender = sender as Expander;
            if (expender == null) return;
            // Unsubscribes on the first load so the header toggle is aligned only once.
            expender.Loaded -= ResultsExpander_Loaded;
            SetHorziontaAlignmentToLeft(sender as Expander);
        }

        private void SetHorziontaAlignmentToLeft(Expander element) {
            // Left-aligns the first ToggleButton found inside the expander, if there is one.
            List<DependencyObject> toggels = BoardClientUtils.FindControl(element, typeof (ToggleButton));
            if (toggels != null && toggels.Count > 0)
                ((FrameworkElement) toggels[0]).HorizontalAlignment = HorizontalAlignment.Left;
        }

        private void MainContainer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A standard wheel notch reports a delta of 120, which moves the view 40 units here; a
            // positive delta (wheel away from the user) lowers the offset and scrolls up. Marking
            // the event handled ends its routing at this handler.
            ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset - e.Delta/3);
            e.Handled = true;
        }
    }

    public class BeamExpectedTypeVisibileConverter : System.Windows.Data.IValueConverter
    {
        public BeamOutputType ExpectedType { get; set; }

        #region Implementation of IValueConverter

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a BeamOutputType, null included, gives Collapsed.
            if (value is BeamOutputType)
            {
                BeamOutputType type = (BeamOutputType)value;
                return type == ExpectedType ? Visibility.Visible : Visibility.Collapsed;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Used for one-way bindings only.
            throw new System.NotImplementedException();
        }

        #endregion
    }


    /// <summary>
    /// Maps a block type to a bool for a bool-typed target: with ExpectedType Covariate, a
    /// Covariate value gives true and any other type gives false; true converts back to Covariate
    /// and false to Unassigned.
    /// </summary>
    public class BeamBlockTypeConverter : System.Windows.Data.IValueConverter
    {
        public BeamBlockType ExpectedType { get; set; }

        #region Implementation of IValueConverter

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is BeamBlockType)
            {
                BeamBlockType type = (BeamBlockType)value;
                return type == ExpectedType;
            }
            // Input that is not a BeamBlockType gives null, not false.
            return null;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                bool val = (bool)value;
                // false always becomes Unassigned, whatever the type was before.
                return val ? ExpectedType :  BeamBlockType.Unassigned;
            }
            return null;
        }

        #endregion
    }

    public class BeamReconciliationGroupConverter : System.Windows.Data.BaseConverter<BeamReconciliationGroupConverter>, System.Windows.Data.IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Splits the value's text on spaces and checks only the first word: "12 North" yields
            // the label, while "North 12" or an empty string (which splits into one empty word)
            // yields null.
            string[] valuesArray = value.ToString().Split(' ');
            int result = 0;
            if(valuesArray.Count()>0 && int.TryParse(valuesArray[0], out result))
            {
                // Every integer gives the same label; the parsed number is not used.
                return Localize.Me("Cube version MiddleOut");
            }
            return null;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }
}
#pragma warning restore 1591
