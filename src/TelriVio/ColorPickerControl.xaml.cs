/*
 * A ribbon color picker that sends chosen colors to a bound RibbonCommand and switches its palette
 * between the default colors and a corporate list. Corporate settings come from
 * BoardContext.Current.CorporateColors, an XML string parsed into a static cache that the
 * visibility converters also read. A change to that property rebuilds the palette on the
 * dispatcher and forces a reparse. Typed hex colors go through SolidColorBrushCommand, which runs
 * ResetDefaultCommand and then Command. The More Options button installs a command binding whose
 * CanExecute opens a modal Custom Background window; closing it with OK executes Command with the
 * chosen brush.
 */
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;
using FrameworkElement = System.Windows.FrameworkElement;

namespace TelriVio
{
	/// <summary>
	/// This is the implementation for the ColorPickerControl.
	/// </summary>
	public partial class ColorPickerControl : ICommandSource
	{
		#region Public Fields

		public static readonly DependencyProperty CommandParameterProperty =
			DependencyProperty.Register(
			@"CommandParameter",
			typeof(Object),
			typeof(ColorPickerControl),
			new FrameworkPropertyMetadata((PropertyChangedCallback)null));

		public static readonly DependencyProperty CommandProperty =
			DependencyProperty.Register(
			@"Command",
			typeof(ICommand),
			typeof(ColorPickerControl));

		public static readonly DependencyProperty CommandTargetProperty =
			DependencyProperty.Register(
			@"CommandTarget",
			typeof(IInputElement),
			typeof(ColorPickerControl),
			new FrameworkPropertyMetadata((PropertyChangedCallback)null));

		public static readonly DependencyProperty ResetDefaultCommandParameterProperty =
			DependencyProperty.Register(
			@"ResetDefaultCommandParameter",
			typeof(Object),
			typeof(ColorPickerControl),
			new FrameworkPropertyMetadata((PropertyChangedCallback)null));

		public static readonly DependencyProperty ResetDefaultCommandProperty =
			DependencyProperty.Register(
			@"ResetDefaultCommand",
			typeof(ICommand),
			typeof(ColorPickerControl));

		public static readonly DependencyProperty ResetDefaultCommandTargetProperty =
			DependencyProperty.Register(
			@"ResetDefaultCommandTarget",
			typeof(IInputElement),
			typeof(ColorPickerControl),
			new FrameworkPropertyMetadata((PropertyChangedCallback)null));

		/// <summary>
		/// Passed to the Custom Background window to pick its starting tab; defaults to the
		/// custom-image tab.
		/// </summary>
		public static readonly DependencyProperty CustomBackgroundActiveTabProperty =
			DependencyProperty.Register(
			@"CustomBackgroundActiveTab",
			typeof(BackgroundTabs),
			typeof(ColorPickerControl),
			new FrameworkPropertyMetadata(BackgroundTabs.CustomImage));

		public static readonly DependencyProperty ResetDefaultButtonVisibilityProperty =
			DependencyProperty.Register(
			@"ResetDefaultButtonVisibility",
			typeof(Visibility),
			typeof(ColorPickerControl),
			new FrameworkPropertyMetadata(Visibility.Visible));

		public static readonly DependencyProperty TransparentButtonVisibilityProperty =
			DependencyProperty.Register(
			@"TransparentButtonVisibility",
			typeof(Visibility),
			typeof(ColorPickerControl),
			new FrameworkPropertyMetadata(Visibility.Visible));

		public static readonly DependencyProperty MoreOptionsButtonVisibilityProperty =
			DependencyProperty.Register(
			@"MoreOptionsButtonVisibility",
			typeof(Visibility),
			typeof(ColorPickerControl),
			new FrameworkPropertyMetadata(Visibility.Visible));

		/// <summary>
		/// Its value carries no meaning; SetColorAndButtonsOptionVisibility flips it each time the
		/// palette is rebuilt.
		/// </summary>
		public static readonly DependencyProperty TriggerVisibilityUpdateProperty =
			DependencyProperty.Register(
			@"TriggerVisibilityUpdate",
			typeof(Boolean),
			typeof(ColorPickerControl),
			new FrameworkPropertyMetadata(true));

		public static readonly DependencyProperty ColorTextboxVisibilityProperty =
			DependencyProperty.Register(
			@"ColorTextboxVisibility",
			typeof(Visibility),
			typeof(ColorPickerControl),
			new FrameworkPropertyMetadata(Visibility.Visible));

		#endregion

		#region Fields

		/// <summary>
		/// Dialog opened by ApplyCommandCanExecute, then unsubscribed, disposed and cleared in
		/// mWin_WindowClosed.
		/// </summary>
		BoardModalWindow m_Win;

		/// <summary>
		/// Execute applies a color typed as text; CanExecute writes the current color back as text.
		/// </summary>
		public RelayCommand<StringValueCommandParameter> SolidColorBrushCommand { get; private set; }

		/// <summary>
		/// Static, so it is shared by every instance and by both converters; it is filled on first
		/// parse and replaced only when a reload is forced.
		/// </summary>
		private static CorporateColorConfigurations ccConfig;

		#endregion

		#region Public Properties

		/// <summary>
		/// Every Execute or CanExecute call on it casts to RibbonCommand, so a plain ICommand
		/// binding makes those calls throw InvalidCastException.
		/// </summary>
		[Category(@"Action"), Localizability(LocalizationCategory.NeverLocalize), Bindable(true)]
		public ICommand Command
		{
			get
			{
				return (ICommand)this.GetValue(ColorPickerControl.CommandProperty);
			}
			set
			{
				this.SetValue(ColorPickerControl.CommandProperty, value);
			}
		}

		[Category(@"Action"), Localizability(LocalizationCategory.NeverLocalize), Bindable(true)]
		public Object CommandParameter
		{
			get
			{
				return this.GetValue(ColorPickerControl.CommandParameterProperty);
			}
			set
			{
				this.SetValue(ColorPickerControl.CommandParameterProperty, value);
			}
		}

		[Category(@"Action"), Bindable(true)]
		public IInputElement CommandTarget
		{
			get
			{
				return (IInputElement)this.GetValue(ColorPickerControl.CommandTargetProperty);
			}
			set
			{
				this.SetValue(ColorPickerControl.CommandTargetProperty, value);
			}
		}

		/// <summary>
		/// Executed before Command whenever a typed color is applied; it is also cast to
		/// RibbonCommand.
		/// </summary>
		[Category(@"Action"), Localizability(LocalizationCategory.NeverLocalize), Bindable(true)]
		public ICommand ResetDefaultCommand
		{
			get
			{
				return (ICommand)this.GetValue(ColorPickerControl.ResetDefaultCommandProperty);
			}
			set
			{
				this.SetValue(ColorPickerControl.ResetDefaultCommandProperty, value);
			}
		}

		[Category(@"Action"), Localizability(LocalizationCategory.NeverLocalize), Bindable(true)]
		public Object ResetDefaultCommandParameter
		{
			get
			{
				return this.GetValue(ColorPickerControl.ResetDefaultCommandParameterProperty);
			}
			set
			{
				this.SetValue(ColorPickerControl.ResetDefaultCommandParameterProperty, value);
			}
		}

		[Category(@"Action"), Bindable(true)]
		public IInputElement ResetDefaultCommandTarget
		{
			get
			{
				return (IInputElement)this.GetValue(ColorPickerControl.ResetDefaultCommandTargetProperty);
			}
			set
			{
				this.SetValue(ColorPickerControl.ResetDefaultCommandTargetProperty, value);
			}
		}

		[Category(@"Action"), Bindable(true)]
		public BackgroundTabs CustomBackgroundActiveTab
		{
			get
			{
				return (BackgroundTabs)this.GetValue(ColorPickerControl.CustomBackgroundActiveTabProperty);
			}
			set
			{
				this.SetValue(ColorPickerControl.CustomBackgroundActiveTabProperty, value);
			}
		}

		[Category(@"Action"), Bindable(true)]
		public Visibility TransparentButtonVisibility
		{
			get
			{
				return (Visibility)this.GetValue(ColorPickerControl.TransparentButtonVisibilityProperty);
			}
			set
			{
				this.SetValue(ColorPickerControl.TransparentButtonVisibilityProperty, value);
			}
		}

		[Category(@"Action"), Bindable(true)]
		public Visibility ResetDefaultButtonVisibility
		{
			get
			{
				return (Visibility)this.GetValue(ColorPickerControl.ResetDefaultButtonVisibilityProperty);
			}
			set
			{
				this.SetValue(ColorPickerControl.ResetDefaultButtonVisibilityProperty, value);
			}
		}

		[Category(@"Action"), Bindable(true)]
		public Boolean TriggerVisibilityUpdate
		{
			get
			{
				return (Boolean)this.GetValue(ColorPickerControl.TriggerVisibilityUpdateProperty);
			}
			set
			{
				this.SetValue(ColorPickerControl.TriggerVisibilityUpdateProperty, value);
			}
		}

		[Category(@"Action"), Bindable(true)]
		public Visibility MoreOptionsButtonVisibility
		{
			get
			{
				return (Visibility)this.GetValue(ColorPickerControl.MoreOptionsButtonVisibilityProperty);
			}
			set
			{
				this.SetValue(ColorPickerControl.MoreOptionsButtonVisibilityProperty, value);
			}
		}

		[Category(@"Action"), Bindable(true)]
		public Visibility ColorTextboxVisibility
		{
			get
			{
				return (Visibility)this.GetValue(ColorPickerControl.ColorTextboxVisibilityProperty);
			}
			set
			{
				this.SetValue(ColorPickerControl.ColorTextboxVisibilityProperty, value);
			}
		}

		#endregion

		#region Constructors

		public ColorPickerControl()
		{
			this.SolidColorBrushCommand = new RelayCommand<StringValueCommandParameter>(x =>
			{
				try
				{
					// WPF ColorConverter accepts forms such as "#FF0000" or "Red", both giving
					// opaque red; bad text throws, the catch swallows it, and Handled stays false.
					var sc = (Color)ColorConverter.ConvertFromString(x.Value);
					var param = new BrushValueCommandParameter { Value = new SolidColorBrush(sc) };
					((RibbonCommand)this.ResetDefaultCommand).Execute(this.ResetDefaultCommandParameter, this.ResetDefaultCommandTarget);
					((RibbonCommand)this.Command).Execute(param, this.CommandTarget);
					x.Handled = true;
				}
				catch
				{
				}
			}, x =>
			{
				// CanExecute always returns true, so the text box stays enabled; x is only filled
				// in when it is non-null.
				if (x != null)
				{
					// While the user is typing, the text is left alone so it is not overwritten
					// mid-edit.
					if (_solidColorBrushTextBox.IsFocused)
					{
						return true;
					}
					// Command's CanExecute fills UpdatedValue with the current brush. Only a
					// SolidColorBrush yields text, e.g. red becomes "#FFFF0000"; any other brush,
					// or none, yields null.
					var brushParam = new BrushValueCommandParameter();
					((RibbonCommand)this.Command).CanExecute(brushParam, this.CommandTarget);
					var solidBrush = brushParam.UpdatedValue as SolidColorBrush;
					x.UpdatedValue = solidBrush != null ? solidBrush.Color.ToString() : null;
					x.Handled = true;
				}
				return true;
			});
			// Must run before the palette setup below, because it assigns picker and
			// DefaultColors.
			this.InitializeComponent();
            BoardContext.Current.PropertyChanged += Current_PropertyChanged;
            // No forced reload here, so a configuration already cached by another instance is
            // reused.
            SetColorAndButtonsOptionVisibility();
        }
        #endregion

        #region Event Handlers

        private void Current_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		    if (e.PropertyName == @"CorporateColors")
		    {
		        // Deferred to this control's dispatcher at Background priority; passing true makes
		        // the static cache reparse the new XML instead of returning the old result.
		        Dispatcher.InvokeAsync(() => { SetColorAndButtonsOptionVisibility(true); }, DispatcherPriority.Background);
            }
		}

        public void RemoveMoreOptionsClickEvent()
        {
            // Detaches the handler that InitializeComponent wired, so the button no longer
            // installs the dialog binding.
            MoreOptionsBtn.Click -= MoreOptions_Click;
        }

        public void SetColorAndButtonsOptionVisibility(bool forceCustomizationReload = false)
        {
            List<SolidColorBrush>  corporateColors;
            var corporateColorsConfig = BoardContext.Current.CorporateColors;
            // corporateColors is assigned only when the string is non-empty; the corporate palette
            // is used only if it yields at least one color, so an empty Colors list falls back to
            // the defaults. Malformed XML makes the deserializer throw out of this method.
            if (!string.IsNullOrEmpty(corporateColorsConfig) && (corporateColors = GetCorporateColors(corporateColorsConfig, forceCustomizationReload)).Count > 0)
            {
                this.picker.CategorizedItemsSource = corporateColors;
            }
            else
            {
                // Items of the array declared in XAML and connected by InitializeComponent.
                this.picker.CategorizedItemsSource = this.DefaultColors.Items;
            }

            //This is done in order to notify converter that data is changed
            this.TriggerVisibilityUpdate = !this.TriggerVisibilityUpdate;
        }

        public static List<SolidColorBrush> GetCorporateColors(string corporateColorsConfig, bool forceCustomizationReload = false)
        {
            // An empty string returns null. Otherwise each configured color becomes one brush,
            // tagged with the localized "Corporate Colors" gallery category and with its Comment
            // as the screen-tip header.
            return string.IsNullOrEmpty(corporateColorsConfig) ? null : GetCorporateColorConfigurations(corporateColorsConfig, forceCustomizationReload).Colors.Select(
                color =>
                {
                    var brush = new SolidColorBrush(color.Color);
                    brush.SetValue(PopupGallery.CategoryProperty, Localize.Me("Corporate Colors"));
                    brush.SetValue(ActiproSoftware.Windows.Controls.Ribbon.UI.ScreenTipService.ScreenTipHeaderProperty, color.Comment);
                    return brush;
                }).ToList();
        }

        public static CorporateColorConfigurations GetCorporateColorConfigurations(string corporateColorsConfig, bool forceCustomizationReload = false)
        {
            if (string.IsNullOrEmpty(corporateColorsConfig))
            {
                return null;
            }
            // The cache ignores the argument: passing a different string without
            // forceCustomizationReload still returns the earlier result.
            if (ccConfig != null && !forceCustomizationReload)
            {
                return ccConfig;
            }
            using (var reader = new StringReader(corporateColorsConfig))
            using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                var deserializer = new XmlSerializer(typeof(CorporateColorConfigurations));
                // Overwrites the shared cache that every instance and both converters read.
                ccConfig = (CorporateColorConfigurations)deserializer.Deserialize(xmlReader);
            }
            return ccConfig;
        }

        private void MoreOptions_Click(object sender, ExecuteRoutedEventArgs e)
        {
            // Replaces every existing binding with a single one for Command, so the next time
            // Command's CanExecute is routed to this control, ApplyCommandCanExecute opens the
            // dialog.
            this.CommandBindings.Clear();
            this.CommandBindings.Add(new CommandBinding(this.Command, this.ApplyCommandExecute, this.ApplyCommandCanExecute));
        }

        public void ApplyCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Clearing first makes the binding fire once; later CanExecute queries no longer reach
            // this handler.
            this.CommandBindings.Clear();

            Brush brush;
            // The parameter type sets the dialog's starting brush: a ColorPickerControl gives
            // none, and any other unknown type throws after the bindings have already been
            // cleared.
            if (e.Parameter is BrushValueCommandParameter)
            {
                brush = ((BrushValueCommandParameter)e.Parameter).UpdatedValue;
            }
            else if (e.Parameter is ObjectValueCommandParameter)
            {
                brush = (Brush)((ObjectValueCommandParameter)e.Parameter).UpdatedValue;
            }
            else if (e.Parameter is ColorPickerControl)
            {
                brush = null;
            }
            else
            {
                throw new NotImplementedException();
            }
            
            var content = new CustomBackgroundConfigurationWindow(brush, this.CustomBackgroundActiveTab);
            
            this.m_Win = new BoardModalWindow(content, content.OkButton, content.CancelButton)
            {
                Title = Localize.Me(@"Custom Background"),
            };
            
            // The handler unsubscribes itself and disposes the window.
            m_Win.WindowClosed += mWin_WindowClosed;
            m_Win.ShowDialog();
        }

        /// <summary>
        /// Does nothing; the dialog's result is applied in mWin_WindowClosed.
        /// </summary>
        public void ApplyCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            
        }

        protected virtual void mWin_WindowClosed(object sender, DialogCloseEventArgs args)
        {
            // Only the OK button applies a brush; closing any other way just disposes.
            // TempProperties is cast to Brush, so it must hold one.
            if (args.DialogContent is CustomBackgroundConfigurationWindow && args.ClickedClosingButton == ((CustomBackgroundConfigurationWindow)args.DialogContent).OkButton)
            {
                var param = new BrushValueCommandParameter { Value = (Brush)((CustomBackgroundConfigurationWindow)args.DialogContent).TempProperties };
                ((RibbonCommand)this.Command).Execute(param, Application.Current.MainWindow);
                ((RibbonCommand)this.Command).Execute(param, this);
            }
            
            // m_Win is cleared after disposal, so a second call skips this block.
            if (this.m_Win != null)
            {
                this.m_Win.WindowClosed -= this.mWin_WindowClosed;
                ((IDisposable)this.m_Win).Dispose();
                this.m_Win = null;
            }
        }

        #endregion
    }
  }
