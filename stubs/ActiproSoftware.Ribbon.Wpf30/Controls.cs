// Stand-in for the Actipro ribbon controls (vendor library not served by any registry): WPF buttons, combo boxes, text box, menus and galleries that run RibbonCommands with ribbon command parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Ribbon.Controls.Commands;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using ActiproSoftware.Windows.Controls.Ribbon.UI;

namespace ActiproSoftware.Windows.Controls.Ribbon.Controls
{
    public class ExecuteRoutedEventArgs : RoutedEventArgs
    {
        public ExecuteRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((EventHandler<ExecuteRoutedEventArgs>)genericHandler)(genericTarget, this);
        }
    }

    public class Button : Primitives.ButtonBase
    {
    }

    public class ToggleButton : Primitives.ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked", typeof(bool?), typeof(ToggleButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsCheckedChanged));

        private readonly EventHandler canExecuteChanged;

        public ToggleButton()
        {
            canExecuteChanged = (s, e) => UpdateFromCommand();
            Loaded += (s, e) => UpdateFromCommand();
        }

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        // The parameter carries the state from before the click; handlers report the new state on requery.
        protected override void OnExecute()
        {
            if (Command != null)
            {
                CommandHelper.Execute(Command, new CheckableCommandParameter { IsChecked = IsChecked, Tag = Tag }, CommandTarget ?? this);
                if (UpdateFromCommand())
                {
                    return;
                }
            }
            IsChecked = IsChecked != true;
        }

        protected override void OnCommandChanged(ICommand oldCommand, ICommand newCommand)
        {
            base.OnCommandChanged(oldCommand, newCommand);
            CommandHelper.Rehook(oldCommand, newCommand, canExecuteChanged);
            UpdateFromCommand();
        }

        private bool UpdateFromCommand()
        {
            if (Command == null)
            {
                return false;
            }
            var parameter = new CheckableCommandParameter { IsChecked = IsChecked, Tag = Tag };
            CommandHelper.CanExecute(Command, parameter, CommandTarget ?? this);
            if (parameter.Handled)
            {
                IsChecked = parameter.IsChecked;
            }
            return parameter.Handled;
        }

        /// <summary>
        /// In this stub a checked button shows only the system dark control brush as its
        /// background, while the Actipro toggle button shows its checked state through its themed
        /// template.
        /// </summary>
        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (ToggleButton)d;
            if ((bool?)e.NewValue == true)
            {
                button.SetResourceReference(BackgroundProperty, SystemColors.ControlDarkBrushKey);
            }
            else
            {
                button.ClearValue(BackgroundProperty);
            }
        }
    }

    [ContentProperty("PopupContent")]
    public class PopupButton : Primitives.ButtonBase
    {
        public static readonly DependencyProperty PopupContentProperty = DependencyProperty.Register(
            "PopupContent", typeof(object), typeof(PopupButton), new FrameworkPropertyMetadata(null, OnPopupContentChanged));

        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(
            "IsPopupOpen", typeof(bool), typeof(PopupButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly RoutedEvent PopupOpenedEvent = EventManager.RegisterRoutedEvent(
            "PopupOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PopupButton));

        private readonly Popup popup;

        public PopupButton()
        {
            popup = new Popup { PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
            popup.SetBinding(Popup.IsOpenProperty, new Binding("IsPopupOpen") { Source = this, Mode = BindingMode.TwoWay });
            popup.Opened += (s, e) => RaiseEvent(new RoutedEventArgs(PopupOpenedEvent, this));
            AddLogicalChild(popup);
            AddHandler(ClickEvent, new EventHandler<ExecuteRoutedEventArgs>(OnPopupItemClick));
            UpdateContent();
        }

        public event RoutedEventHandler PopupOpened
        {
            add { AddHandler(PopupOpenedEvent, value); }
            remove { RemoveHandler(PopupOpenedEvent, value); }
        }

        public object PopupContent
        {
            get { return GetValue(PopupContentProperty); }
            set { SetValue(PopupContentProperty, value); }
        }

        public bool IsPopupOpen
        {
            get { return (bool)GetValue(IsPopupOpenProperty); }
            set { SetValue(IsPopupOpenProperty, value); }
        }

        internal override bool ShowsPopupArrow
        {
            get { return true; }
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new List<object> { popup };
                var content = base.LogicalChildren;
                while (content != null && content.MoveNext())
                {
                    children.Add(content.Current);
                }
                return children.GetEnumerator();
            }
        }

        protected override void OnExecute()
        {
            IsPopupOpen = !IsPopupOpen;
            base.OnExecute();
        }

        // A click on a button inside the popup closes it.
        private void OnPopupItemClick(object sender, ExecuteRoutedEventArgs e)
        {
            if (e.OriginalSource != this && !(e.OriginalSource is PopupButton))
            {
                IsPopupOpen = false;
            }
        }

        private static void OnPopupContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (PopupButton)d;
            button.popup.Child = new Border
            {
                Background = SystemColors.MenuBrush,
                BorderBrush = SystemColors.ActiveBorderBrush,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(2),
                Child = e.NewValue as UIElement ?? new ContentPresenter { Content = e.NewValue }
            };
        }
    }

    public class ComboBox : System.Windows.Controls.ComboBox
    {
    }

    public class FontSizeComboBox : System.Windows.Controls.ComboBox
    {
        private static readonly double[] Sizes = { 8, 9, 10, 10.5, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };

        public FontSizeComboBox()
        {
            ItemsSource = Sizes;
            // A path (rather than none) makes SelectedValue match sizes given as other number types.
            SelectedValuePath = ".";
        }
    }

    public class FontFamilyComboBox : System.Windows.Controls.ComboBox
    {
        public FontFamilyComboBox()
        {
            UsePreviewInItemRendering = true;
            SelectedValuePath = "Content";
        }

        // Shows each family's name in its own font.
        public bool UsePreviewInItemRendering { get; set; }

        public static FontFamily GetFontFamily(string familyName)
        {
            return Fonts.SystemFontFamilies.FirstOrDefault(f => string.Equals(f.Source, familyName, StringComparison.OrdinalIgnoreCase))
                ?? new FontFamily(familyName);
        }

        public virtual void RefreshFontFamilies()
        {
            Items.Clear();
            foreach (var family in Fonts.SystemFontFamilies.OrderBy(f => f.Source, StringComparer.CurrentCultureIgnoreCase))
            {
                var item = new ComboBoxItem { Content = family, ToolTip = family.Source };
                if (UsePreviewInItemRendering)
                {
                    item.FontFamily = family;
                }
                Items.Add(item);
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            RefreshFontFamilies();
        }
    }

    public class TextBox : System.Windows.Controls.TextBox
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(TextBox), new FrameworkPropertyMetadata(null, OnCommandChanged));

        private readonly EventHandler canExecuteChanged;
        private bool canExecute = true;
        private string committedText = string.Empty;

        public TextBox()
        {
            canExecuteChanged = (s, e) => UpdateFromCommand();
            Loaded += (s, e) => UpdateFromCommand();
        }

        // Runs with a StringValueCommandParameter holding the text when Enter is pressed or focus leaves;
        // requeries fill the text from the parameter's UpdatedValue.
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected override bool IsEnabledCore
        {
            get { return base.IsEnabledCore && canExecute; }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter)
            {
                Commit();
                e.Handled = true;
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            Commit();
        }

        private void Commit()
        {
            if (Command != null && Text != committedText)
            {
                committedText = Text;
                CommandHelper.Execute(Command, new StringValueCommandParameter { Value = Text }, this);
            }
        }

        private void UpdateFromCommand()
        {
            var parameter = new StringValueCommandParameter { Value = Text };
            canExecute = Command == null || CommandHelper.CanExecute(Command, parameter, this);
            CoerceValue(IsEnabledProperty);
            if (parameter.Handled)
            {
                Text = parameter.UpdatedValue;
                committedText = Text;
            }
        }

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBox = (TextBox)d;
            CommandHelper.Rehook(e.OldValue, e.NewValue, textBox.canExecuteChanged);
            textBox.UpdateFromCommand();
        }
    }

    public class Menu : ItemsControl
    {
    }

    public class ContextMenu : System.Windows.Controls.ContextMenu
    {
        public ContextMenu()
        {
            AddHandler(Primitives.ButtonBase.ClickEvent, new EventHandler<ExecuteRoutedEventArgs>((s, e) => IsOpen = false));
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is UIElement;
        }
    }

    public class PopupGallery : Primitives.GalleryBase
    {
        public static readonly DependencyProperty CategoryProperty = DependencyProperty.RegisterAttached(
            "Category", typeof(string), typeof(PopupGallery));

        public static readonly DependencyProperty CategorizedItemsSourceProperty = DependencyProperty.Register(
            "CategorizedItemsSource", typeof(IEnumerable), typeof(PopupGallery), new FrameworkPropertyMetadata(null, OnCategorizedItemsSourceChanged));

        public PopupGallery()
        {
            var header = new FrameworkElementFactory(typeof(TextBlock));
            header.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            header.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            header.SetValue(MarginProperty, new Thickness(2, 4, 2, 2));
            GroupStyle.Add(new GroupStyle { HeaderTemplate = new DataTemplate { VisualTree = header } });
        }

        // Items are shown grouped by the Category attached to each item.
        public IEnumerable CategorizedItemsSource
        {
            get { return (IEnumerable)GetValue(CategorizedItemsSourceProperty); }
            set { SetValue(CategorizedItemsSourceProperty, value); }
        }

        private static void OnCategorizedItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gallery = (PopupGallery)d;
            var items = e.NewValue as IEnumerable;
            if (items == null)
            {
                gallery.ItemsSource = null;
                return;
            }
            var view = new ListCollectionView(items as IList ?? items.Cast<object>().ToList());
            view.GroupDescriptions.Add(new CategoryGroupDescription());
            gallery.ItemsSource = view;
        }

        private class CategoryGroupDescription : GroupDescription
        {
            public override object GroupNameFromItem(object item, int level, CultureInfo culture)
            {
                var element = item as DependencyObject;
                return element != null ? element.GetValue(CategoryProperty) : null;
            }
        }
    }

    public class ColorPickerGallery : PopupGallery
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(ColorPickerGallery), new FrameworkPropertyMetadata(null, OnCommandChanged));

        public static readonly DependencyProperty CommandTargetProperty = DependencyProperty.Register(
            "CommandTarget", typeof(IInputElement), typeof(ColorPickerGallery));

        private readonly EventHandler canExecuteChanged;
        private bool canExecute = true;

        public ColorPickerGallery()
        {
            canExecuteChanged = (s, e) => UpdateFromCommand();
            Loaded += (s, e) => UpdateFromCommand();
            ScrollViewer.SetHorizontalScrollBarVisibility(this, ScrollBarVisibility.Disabled);

            var panel = new FrameworkElementFactory(typeof(WrapPanel));
            panel.SetValue(WidthProperty, 180.0);
            ItemsPanel = new ItemsPanelTemplate(panel);

            var swatch = new FrameworkElementFactory(typeof(Border));
            swatch.SetValue(WidthProperty, 14.0);
            swatch.SetValue(HeightProperty, 14.0);
            swatch.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            swatch.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            swatch.SetBinding(Border.BackgroundProperty, new Binding { Converter = new SwatchBrushConverter() });
            swatch.SetBinding(ToolTipProperty, new Binding { Path = new PropertyPath(ScreenTipService.ScreenTipHeaderProperty) });
            ItemTemplate = new DataTemplate { VisualTree = swatch };
        }

        // Runs with a BrushValueCommandParameter holding the clicked brush; requeries select the
        // brush the handler puts in the parameter's UpdatedValue.
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }

        protected override bool IsEnabledCore
        {
            get { return base.IsEnabledCore && canExecute; }
        }

        protected override void OnItemClick(object item)
        {
            base.OnItemClick(item);
            var brush = ToBrush(item);
            if (Command != null && brush != null)
            {
                CommandHelper.Execute(Command, new BrushValueCommandParameter { Value = brush }, CommandTarget ?? this);
            }
        }

        private void UpdateFromCommand()
        {
            var parameter = new BrushValueCommandParameter();
            canExecute = Command == null || CommandHelper.CanExecute(Command, parameter, CommandTarget ?? this);
            CoerceValue(IsEnabledProperty);
            if (parameter.Handled)
            {
                var selected = parameter.UpdatedValue as SolidColorBrush;
                SelectedItem = selected == null ? null : Items.Cast<object>().FirstOrDefault(i =>
                {
                    var brush = ToBrush(i) as SolidColorBrush;
                    return brush != null && brush.Color == selected.Color;
                });
            }
        }

        private static Brush ToBrush(object item)
        {
            return item is Color ? new SolidColorBrush((Color)item) : item as Brush;
        }

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gallery = (ColorPickerGallery)d;
            CommandHelper.Rehook(e.OldValue, e.NewValue, gallery.canExecuteChanged);
            gallery.UpdateFromCommand();
        }

        private class SwatchBrushConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return ToBrush(value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }
    }
}
