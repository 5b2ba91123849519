/*
 * Lets the user pick which variance modes a cube has, and clear stored variances on the server.
 * The constructor copies the cube's modes into SelectedVariances; checkbox handlers add or remove
 * modes and raise IsButtonOkEnabled. OK writes the set back to the cube, sends it to the server
 * and installs the returned data dictionary. The two converters turn the selected set and one mode
 * into checkbox state and reset-button enablement.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;

using BoardBaseClasses;

using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Controls.Primitives;

using BoardSharedStructures;

using BoardUtilities;
using BoardUtilities.Globalization;

using Button = ActiproSoftware.Windows.Controls.Ribbon.Controls.Button;

namespace TelriVio
{
    public partial class CubeVarianceConfigurationControl : UserControl, INotifyPropertyChanged
    {
        public Cube Cube { get; set; }
        private string DbName { get; set; }

        public CubeVarianceConfigurationControl(string dbName, Cube cube)
        {
            InitializeComponent();
            Cube = cube;
            DbName = dbName;
            // A copy, so checkbox changes do not touch the cube until OK, and IsButtonOkEnabled
            // can compare both.
            SelectedVariances = new HashSet<VarianceModeEnum>(cube.VarianceModeList);
            // Bindings in the XAML resolve against this control's own properties.
            this.DataContext = this;
        }

        public HashSet<VarianceModeEnum> _selectedVariances;
        public ObservableCollection<VarianceModeEnum> _availableVariances;

        public ObservableCollection<VarianceModeEnum> AvailableVariances
        {
            get
            {
                // Rebuilt on each read with every enum value except None.
                _availableVariances = new ObservableCollection<VarianceModeEnum>();
                var values = Enum.GetValues(typeof(VarianceModeEnum));
                foreach (VarianceModeEnum value in values)
                {
                    if (value != VarianceModeEnum.None)
                        _availableVariances.Add(value);
                }


                return _availableVariances;
            }
        }

        public HashSet<VarianceModeEnum> SelectedVariances
        {
            get { return _selectedVariances; }
            set { _selectedVariances = value; }
        }

        public System.Windows.Controls.Button[] GetClosingButtons()
        {
            // Returned so a hosting window can treat these buttons as its closing buttons.
            return new System.Windows.Controls.Button[] {_okButton, _cancelButton};
        }

        private void _okButton_Click(object sender, RoutedEventArgs e)
        {
            Cube.VarianceModeList = SelectedVariances;
            var response = ServiceLocator.BoardServerService.CubeDefineVariances(DbName, Cube);
            // Groups are assigned on the returned dictionary before it is installed for this
            // database.
            response.DD.AssignEntityGroups();
            response.DD.AssignCubesGroups();
            BoardContext.Current.SetDataDictionary(DbName, response.DD);
        }

        private void cbVarianceCube_OnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each checkbox's DataContext is the mode it stands for; adding a mode already in the
            // set has no effect.
            SelectedVariances.Add((VarianceModeEnum) ((CheckBox) e.OriginalSource).DataContext);
            NotifyPropertyChanged("IsButtonOkEnabled");
        }

        private void cbVarianceCube_OnUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            SelectedVariances.Remove((VarianceModeEnum)((CheckBox)e.OriginalSource).DataContext);
            NotifyPropertyChanged("IsButtonOkEnabled");
        }

        private void ResetVariance_OnClick(object sender, RoutedEventArgs e)
        {
            var variance = (VarianceModeEnum) ((Button) sender).Tag;
            // Clears one mode's variance on the server; local selection is not changed.
            ServiceLocator.BoardServerService.ClearVariance(DbName, Cube.Name, variance);
        }

        private void _clearAllButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // None is passed here to ask the server to clear every variance of the cube.
                ServiceLocator.BoardServerService.ClearVariance(DbName, Cube.Name, VarianceModeEnum.None);
                BoardMessageBox.Show(Localize.Me("All the selected variances have been cleared successfully."));
            }
            catch (Exception exception)
            {
                BoardMessageBox.Show(Localize.Me("An error occured during the ClearAll operation [" + exception.Message + "]"));
            }
        }

        public bool IsButtonOkEnabled
        {
            // True only when the selection differs from the cube's modes as sets; e.g. {A, B}
            // against {B, A} gives false.
            get { return !SelectedVariances.SetEquals(Cube.VarianceModeList); }
        }

        public bool IsClearAllEnabled
        {
            get { return Cube.VarianceModeList.Count > 0; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    public class EnumBooleanConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] must be the selected set and values[1] the mode; any other first value
            // yields false.
            if (values[0] == null)
                return false;
            var myType = values[0] as HashSet<VarianceModeEnum>;
            if (myType == null)
                return false;
            var parameterString = (VarianceModeEnum)values[1];
            return myType.Contains(parameterString);
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class ButtonEnableConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] == null)
                return false;
            var myType = values[0] as HashSet<VarianceModeEnum>;
            if (myType == null)
                return false;
            // values[2] is a loaded flag; e.g. a selected mode with the flag false gives false,
            // and an unselected mode always gives false.
            var var = (VarianceModeEnum) values[1];
            var fileLoaded = (bool) values[2];
            if (!myType.Contains(var))
                return false;
            return fileLoaded;
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
