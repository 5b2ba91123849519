/*
 * Connects ribbon commands to settings on the query view model in the DataContext. Each CanExecute
 * handler pushes the current value into the ribbon's command parameter, as a check state, text or
 * object, and each Execute handler writes the user's choice back. When the DataContext is not a
 * QueryViewModelBase every command is disabled and every Execute does nothing, and a DataContext
 * change makes WPF query all commands again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelriVio.FastTrack.ViewModel;


namespace TelriVio.FastTrack.View
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView
    {
        #region Private Properties

        /// <summary>
        /// Read fresh on each access, so the handlers act on whatever the DataContext is at that
        /// moment.
        /// </summary>
        private QueryViewModelBase VM
        {
            get
            {
                return DataContext as QueryViewModelBase;
            }
        }

        #endregion //Private Properties

        #region Constructor

        public SettingsView()
        {
            InitializeComponent();
        }

        #endregion

        #region Event handlers

        private void CreateHierarchiesCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (VM == null)
            {
                e.CanExecute = false;
                return;
            }

            GetCheckable(e, VM.CreateHierarchies);
        }

        private void CreateHierarchiesExecute(object sender, ExecutedRoutedEventArgs e)
        {
            if (VM == null)
            {
                return;
            }
            VM.CreateHierarchies = !VM.CreateHierarchies;
        }
           
        private void MaxItemNrMultiplierCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (VM == null)
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
            var param = e.Parameter as ActiproSoftware.Windows.Controls.Ribbon.Input.StringValueCommandParameter;
            // The model's value is pushed only while the text box lacks keyboard focus, so text
            // the user is typing is not overwritten on each requery.
            if (param != null && !MaxItemNrMultiplierTextBox.IsKeyboardFocused)
            {
                param.UpdatedValue = VM.MaxItemNrMultiplier.ToString();
                param.Handled = true;
            }
        }

        private void MaxItemNrMultiplierExecute(object sender, ExecutedRoutedEventArgs e)
        {
            if (VM == null)
            {
                return;
            }

            var param = e.Parameter as ActiproSoftware.Windows.Controls.Ribbon.Input.StringValueCommandParameter;
            if (param != null)
            {
                // The text is compared with the model's current ToString, so an unchanged value is
                // not written back; text that fails to parse is ignored, e.g. with a value of 2
                // and input "abc" the model keeps 2.
                if (param.Value != VM.MaxItemNrMultiplier.ToString())
                {
                    var limit = 0.0d;
                    if (Double.TryParse(param.Value, out limit))
                    {
                        VM.MaxItemNrMultiplier = limit;
                    }
                }
            }
            // Forcing a requery reruns CanExecute, which puts the model's value back into the box
            // once it loses focus, so rejected input is replaced by the stored number.
            CommandManager.InvalidateRequerySuggested();
        }
            
        private void ScanForSparsityCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (VM == null)
            {
                e.CanExecute = false;
                return;
            }

            GetCheckable(e, VM.ScanForSparsity);
        }

        private void ScanForSparsityExecute(object sender, ExecutedRoutedEventArgs e)
        {
            if (VM == null)
            {
                return;
            }
            VM.ScanForSparsity = !VM.ScanForSparsity;
        }

        private void SparsityUpperLimitCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (VM == null)
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
            var param = e.Parameter as ActiproSoftware.Windows.Controls.Ribbon.Input.StringValueCommandParameter;
            if (param != null && !SparsityUpperLimitTextBox.IsKeyboardFocused)
            {
                param.UpdatedValue = VM.SparsityUpperLimit.ToString();
                param.Handled = true;
            }
        }

        private void SparsityUpperLimitExecute(object sender, ExecutedRoutedEventArgs e)
        {
            if (VM == null)
            {
                return;
            }

            var param = e.Parameter as ActiproSoftware.Windows.Controls.Ribbon.Input.StringValueCommandParameter;
            if (param != null)
            {
                // Same rule as the multiplier: only changed, parsable text reaches
                // SparsityUpperLimit, parsed with the current culture.
                if (param.Value != VM.SparsityUpperLimit.ToString())
                {
                    var limit = 0.0d;
                    if (Double.TryParse(param.Value, out limit))
                    {
                        VM.SparsityUpperLimit = limit;
                    }
                }
            }
            CommandManager.InvalidateRequerySuggested();
        }

        private void AggregatedVersionsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (VM == null)
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
            // The mode is pushed on every requery; unlike the text commands there is no focus
            // check.
            var param = e.Parameter as ActiproSoftware.Windows.Controls.Ribbon.Input.ObjectValueCommandParameter;
            if (param != null)
            {
                param.Handled = true;
                param.UpdatedValue = VM.AggregatedVersions;
            }
        }

        private void AggregatedVersionsExecute(object sender, ExecutedRoutedEventArgs e)
        {
            if (VM == null)
            {
                return;
            }

            var param = e.Parameter as ActiproSoftware.Windows.Controls.Ribbon.Input.ObjectValueCommandParameter;
            if (param != null)
            {
                // param.Value is unboxed straight to the mode enum, so the ribbon item must carry
                // a CubeVersionsCreationMode value.
                VM.AggregatedVersions = (BoardSharedStructures.CubeVersionsCreationMode) param.Value;
            }
        }

        #endregion //Event handlers

        #region Private methods

        /// <summary>
        /// Shared by the boolean toggles: enables the command and hands the model's flag to a
        /// checkable ribbon item, whose Execute handler then flips it, e.g. true becomes false.
        /// </summary>
        private void GetCheckable(CanExecuteRoutedEventArgs e, bool value)
        {
            e.CanExecute = true;
            var param = e.Parameter as ActiproSoftware.Windows.Controls.Ribbon.Input.ICheckableCommandParameter;
            if (param != null)
            {
                param.Handled = true;
                param.IsChecked = value;
            }
        }

        #endregion
        
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Commands are reevaluated for the new view model, so they become enabled or disabled
            // at once.
            CommandManager.InvalidateRequerySuggested();
        }

    }
}
