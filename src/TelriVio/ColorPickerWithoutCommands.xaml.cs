/*
 * Wraps a color picker in a user control that exposes a selected brush and a default brush as
 * dependency properties and handles apply and reset routed commands itself. The apply handler
 * copies a brush out of the command parameter into SelectedBrush, and the reset handler copies
 * DefaultBrush into it. Several visibility and tab properties are stored on this control and are
 * also pushed onto the inner colorPicker when set through their CLR setters. Two lazily created
 * static ribbon commands give callers shared command objects with a localized label, icon and
 * tooltip.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using BoardUtilities;
using BoardUtilities.Globalization;

namespace TelriVio{
    /// <summary>
    /// Interaction logic for ColorPickerWithoutCommands.xaml
    /// </summary>
    public partial class ColorPickerWithoutCommands : UserControl{
        public ColorPickerWithoutCommands()
        {
            InitializeComponent();
        }           

        /// <summary>
        /// Registered without metadata, so it reads null until something assigns it; the command
        /// handlers below are what change it.
        /// </summary>
        public Brush SelectedBrush
        {
            get { return (Brush)GetValue(SelectedBrushProperty); }
            set { SetValue(SelectedBrushProperty, value); }
        }
        public static readonly DependencyProperty SelectedBrushProperty = DependencyProperty.Register(
            "SelectedBrush",
            typeof(Brush),
            typeof(ColorPickerWithoutCommands));

        /// <summary>
        /// Also defaults to null; ResetCommandExecute copies whatever it holds, null included, into
        /// SelectedBrush.
        /// </summary>
        public Brush DefaultBrush
        {
            get { return (Brush)GetValue(DefaultBrushProperty); }
            set { SetValue(DefaultBrushProperty, value); }
        }

        public static readonly DependencyProperty DefaultBrushProperty = DependencyProperty.Register(
            "DefaultBrush",
            typeof(Brush),
            typeof(ColorPickerWithoutCommands));


        /// <summary>
        /// Backing fields for the static command properties; each stays null until its getter first
        /// runs, and after that the getter returns the same instance on every read.
        /// </summary>
        static RibbonCommand applyDefaultBackground;
        static RibbonCommand selectedBackground;

        public static RibbonCommand ApplyDefaultBackground
        {
            get
            {
                // The command is built on first access with localized text and the same image URI
                // for both icon sizes.
                if (applyDefaultBackground == null) applyDefaultBackground = new RibbonCommand("ApplyDefaultBackground", typeof(Ribbon), Localize.Me("Color"), "pack://application:,,,/TelriVio;component/Images/Ribb/Shading16.png", "pack://application:,,,/TelriVio;component/Images/Ribb/Shading16.png", Localize.Me("Apply the default background color."));
                return applyDefaultBackground;
            }
        }

        public static RibbonCommand SelectedBackground
        {
            get
            {
                if (selectedBackground == null) selectedBackground = new RibbonCommand("SelectedBackground", typeof(Ribbon), Localize.Me("Color"), "pack://application:,,,/TelriVio;component/Images/Ribb/Shading16.png", "pack://application:,,,/TelriVio;component/Images/Ribb/Shading16.png", Localize.Me("Apply the default background color."));
                return selectedBackground;
            }
        }


        [Bindable(true)]
        [Category("Action")]
        public BackgroundTabs CustomBackgroundActiveTab
        {
            get
            {
                return (BackgroundTabs)GetValue(CustomBackgroundActiveTabProperty);
            }
            set
            {
                SetValue(CustomBackgroundActiveTabProperty, value);
                // The forward to colorPicker happens only in this setter; WPF bindings, styles and
                // XAML set the dependency property through SetValue without calling it, so in
                // those cases the inner picker keeps its own value.
                colorPicker.CustomBackgroundActiveTab = value;
            }
        }

        /// <summary>
        /// Defaults to BackgroundTabs.TransparentAndMore until a value is assigned.
        /// </summary>
        public static readonly DependencyProperty CustomBackgroundActiveTabProperty = DependencyProperty.Register(
            "CustomBackgroundActiveTab2",
            typeof(BackgroundTabs),
            typeof(ColorPickerWithoutCommands),
            new FrameworkPropertyMetadata(BackgroundTabs.TransparentAndMore));

        [Category("Action")]
        [Bindable(true)]
        public Visibility TransparentButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(TransparentButtonVisibilityProperty);
            }
            set
            {
                SetValue(TransparentButtonVisibilityProperty, value);
                colorPicker.TransparentButtonVisibility = value;
            }
        }

        /// <summary>
        /// All three visibility properties on this control default to Visible.
        /// </summary>
        public static readonly DependencyProperty TransparentButtonVisibilityProperty = DependencyProperty.Register(
            "TransparentButtonVisibility2",
            typeof(Visibility),
            typeof(ColorPickerWithoutCommands),
            new FrameworkPropertyMetadata(Visibility.Visible));


        [Bindable(true)]
        [Category("Action")]
        public Visibility MoreOptionsButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(MoreOptionsButtonVisibilityProperty);
            }
            set
            {
                SetValue(MoreOptionsButtonVisibilityProperty, value);
                colorPicker.MoreOptionsButtonVisibility = value;
            }
        }

        public static readonly DependencyProperty MoreOptionsButtonVisibilityProperty = DependencyProperty.Register(
            "MoreOptionsButtonVisibility2",
            typeof(Visibility),
            typeof(ColorPickerWithoutCommands),
            new FrameworkPropertyMetadata(Visibility.Visible));


        [Category("Action")]
        [Bindable(true)]
        public Visibility ColorTextboxVisibility
        {
            get
            {
                return (Visibility)GetValue(ColorTextboxVisibilityProperty);
            }
            set
            {
                SetValue(ColorTextboxVisibilityProperty, value);
                colorPicker.ColorTextboxVisibility = value;
            }
        }

        public static readonly DependencyProperty ColorTextboxVisibilityProperty = DependencyProperty.Register(
            "ColorTextboxVisibility2",
            typeof(Visibility),
            typeof(ColorPickerWithoutCommands),
            new FrameworkPropertyMetadata(Visibility.Visible));


        public void RemoveMoreOptionsClickEvent()
        {
            // Passes straight through to the inner picker; this control keeps no state of its own
            // for it.
            colorPicker.RemoveMoreOptionsClickEvent();
        }

        #region Context Command

        // Commands
        public void ApplyCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled; unusable parameters are filtered out in ApplyCommandExecute instead.
            e.CanExecute = true;
        }

        // Commands
        public void ApplyCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Two parameter shapes are accepted: a BrushValueCommandParameter with a non-null
            // Value, or an ObjectValueCommandParameter whose Value is a Brush. Any other
            // parameter, or a null value, leaves SelectedBrush unchanged.
            if (e.Parameter is BrushValueCommandParameter
                && ((BrushValueCommandParameter)e.Parameter).Value != null)
            {
                this.SelectedBrush = ((BrushValueCommandParameter)e.Parameter).Value;
            }
            else if (e.Parameter is ObjectValueCommandParameter
                     && ((ObjectValueCommandParameter)e.Parameter).Value is Brush)
            {
                this.SelectedBrush = (Brush)((ObjectValueCommandParameter)e.Parameter).Value;
            }

        }

        // Commands
        public void ResetCommandExecute(object sender, ExecutedRoutedEventArgs e){
            // Reset is a plain copy of DefaultBrush, so if DefaultBrush was never set, the
            // selection becomes null.
            this.SelectedBrush = this.DefaultBrush;
        }

        #endregion
    }
}
