using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.Grid;
using GalaSoft.MvvmLight;
using BoardSharedStructures;
using BoardBaseClasses;

namespace TelriVio
{
    /// <summary>
    /// The Simple Color Picker provides a simple Color Picker that allows the user to either 
    /// pick a pre-defined Color or access the more options colour picker to pick a colour.
    /// </summary>
    public partial class BoardSimpleColorPicker
    {
        /// <summary>
        /// Define the BoardSimpleColorPicker Dependency Properties the DefaultColor and the SelectedColor
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(string), typeof(BoardSimpleColorPicker), new FrameworkPropertyMetadata(Brushes.Black.ToString()));        
        /// <summary>
        /// Both colour properties hold the text form of a colour rather than a Color, so black is
        /// stored as its "#AARRGGBB" string from Brushes.Black.ToString().
        /// </summary>
        public static readonly DependencyProperty DefaultColorProperty = DependencyProperty.Register("DefaultColor", typeof(string), typeof(BoardSimpleColorPicker), new FrameworkPropertyMetadata(Brushes.Black.ToString()));

        /// <summary>
        /// Initializes a new instance of the <see cref="BoardSimpleColorPicker"/> class.
        /// </summary>
        public BoardSimpleColorPicker()
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Gets or sets the color of the selected.
        /// </summary>
        /// <value>The color of the selected.</value>
        public string SelectedColor
        {
            get { return (string)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the color of the default.
        /// </summary>
        /// <value>The color of the default.</value>
        public string DefaultColor
        {
            get { return (string)GetValue(DefaultColorProperty); }
            set { SetValue(DefaultColorProperty, value); }
        }
        
        /// <summary>
        /// Sets the selected color to transparent.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            // Alpha 00 makes this fully transparent whatever the RGB part, so the white channels
            // only fill out the eight-digit "#AARRGGBB" form.
            SelectedColor = "#00FFFFFF";
        }

        /// <summary>
        /// Gets the corporate color configurations.
        /// </summary>
        /// <value>The corporate color configurations.</value>
        private CorporateColorConfigurations CorporateColorConfigurations
        {
            get
            {
                // This is fetched anew on every read, and the visibility and palette properties
                // below read it up to twice each, so each of those reads calls
                // GetCorporateColorConfigurations more than once.
                return ColorPickerControl.GetCorporateColorConfigurations(BoardContext.Current.CorporateColors, false);
            }
        }

        /// <summary>
        /// Gets the standard palette visibility.
        /// </summary>
        /// <value>The standard palette visibility.</value>
        public Visibility StandardPaletteVisibility
        {
            get
            {
                // Corporate colours replace the standard palette only when at least one is
                // defined; an empty list or no configuration keeps the standard palette shown.
                if (this.CorporateColorConfigurations != null && this.CorporateColorConfigurations.Colors.Count > 0)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Gets the more options visibility.
        /// </summary>
        /// <value>The more options visibility.</value>
        public Visibility MoreOptionsVisibility
        {
            get
            {
                // With no configuration at all, more options stays visible; it is hidden only when
                // a configuration exists and forbids it.
                if (this.CorporateColorConfigurations != null && !this.CorporateColorConfigurations.AllowUseOfMoreOptions)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Gets the transparent option visibility.
        /// </summary>
        /// <value>The transparent option visibility.</value>
        public Visibility TransparenVisibility
        {
            get
            {
                // Same rule as more options: transparent is hidden only when a configuration
                // explicitly disallows it.
                if (this.CorporateColorConfigurations != null && !this.CorporateColorConfigurations.AllowUseOfTransparent)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Gets the main palette header text.
        /// </summary>
        /// <value>The main palette header text.</value>
        public string MainPaletteHeaderText
        {
            get
            {
                // The header must follow the same test as MainPaletteItemsSource so the title
                // matches the colours shown.
                if (this.CorporateColorConfigurations != null && this.CorporateColorConfigurations.Colors.Count > 0)
                {
                    return BoardUtilities.Globalization.Localize.Me("Corporate Colors");
                }
                else
                {
                    return BoardUtilities.Globalization.Localize.Me("Theme Colors");
                }
            }
        }

        /// <summary>
        /// Gets the main palette items source.
        /// </summary>
        /// <value>The main palette items source.</value>
        public System.Collections.IEnumerable MainPaletteItemsSource
        {
            get
            {
                if (this.CorporateColorConfigurations != null && this.CorporateColorConfigurations.Colors.Count > 0)
                {
                    return this.CorporateColorConfigurations.Colors;
                }
                else
                {
                    // Null rather than an empty list, so the palette gets no corporate items when
                    // none are defined.
                    return null;
                }
            }
        }
    }
}
