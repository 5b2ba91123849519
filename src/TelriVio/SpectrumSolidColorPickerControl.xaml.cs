using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using ActiproSoftware.Windows.Controls.ColorSelection;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for SpectrumSolidColorPickerControl.xaml
    /// </summary>
    public partial class SpectrumSolidColorPickerControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SpectrumSolidColorPickerControl"/> class.
        /// </summary>
        public SpectrumSolidColorPickerControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the solid opacity.
        /// </summary>
        /// <value>The solid opacity.</value>
        public int SolidOpacity
        {
            // Maps the 0 to 255 alpha byte to a 0 to 100 percentage, truncating: an alpha of 128
            // gives 50.
            get { return (int)(SpectrumColorPicker.A / 2.55); }
            set
            {
                // 100 is special-cased because 100 * 2.55 can come out just below 255 in floating
                // point and truncate to 254; values above 100 overflow the byte cast.
                SpectrumColorPicker.A = value == 100 ? (byte)255 : (byte)(value * 2.55);
                this.NotifyPropertyChanged("SolidOpacity");
            }
        }

        /// <summary>
        /// Gets or sets the color selected.
        /// </summary>
        /// <value>The selected color.</value>
        public System.Windows.Media.Color SelectedColor
        {
            get { return SpectrumColorPicker.SelectedColor; }
            set { SpectrumColorPicker.SelectedColor = value; }
        }

        /// <summary>
        /// Handles the SelectedColorChanged event of the spectrumColorPicker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Color>"/> instance containing the event data.</param>
        private void spectrumColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            ActiproSoftware.Windows.Controls.ColorSelection.SpectrumColorPicker spectrumColorPicker = ((ActiproSoftware.Windows.Controls.ColorSelection.SpectrumColorPicker)sender);
            System.Windows.Media.Color col = spectrumColorPicker.SelectedColor;
            // A picker starting from transparent has alpha 0, so the first picked colour would
            // stay invisible; alpha is forced to full in that one case.
            if (e.OldValue.ToString() == System.Windows.Media.Brushes.Transparent.ToString())
                col.A = 255;
            // Writing the colour back raises this handler again, but by then the old value is no
            // longer transparent so the alpha is left alone.
            spectrumColorPicker.SelectedColor = col;
            // The opacity is derived from the picker's alpha, so bindings must refresh after every
            // colour change.
            this.NotifyPropertyChanged("SolidOpacity");

        }

        /// <summary>
        /// Gets the color of the selected.
        /// </summary>
        /// <value>The color of the selected.</value>
        public System.Windows.Media.Brush SelectedColorBrush
        {
            get { return SpectrumColorPicker.SelectedColorBrush; }
        }

        /// <summary>
        /// Property changed event hander
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <param name="info">The info.</param>
        public void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
