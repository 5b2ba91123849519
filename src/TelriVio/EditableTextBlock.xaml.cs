/*
 * Provides a text display that turns into an edit box, entered by double-click or by a Rename item
 * added to its context menu, and left by Enter, Escape or loss of focus. IsInEditMode holds the
 * edit state: entering records the current text, and leaving compares against it to set
 * TextChanged, while Escape uses the same saved text to restore it. The watermark shows only while
 * the control is editable and its text is empty. Two converters decide from a site-map value
 * whether a tree item is enabled, and a multi-value converter wraps the first value in parentheses
 * when it differs from the second.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using TextBox = System.Windows.Controls.TextBox;
using BoardClientLibrary;
using BoardUtilities.Globalization;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for EditableTextBlock.xaml
    /// </summary>
    public partial class EditableTextBlock : IDisposable
    {
        #region ContextMenu

        /// <summary>
        /// Created on the first opening and reused for every later opening.
        /// </summary>
        ActiproSoftware.Windows.Controls.Ribbon.Controls.Menu m_renameMenuItem;
        /// <summary>
        /// Set by the Rename button's PreviewClick and consumed when the menu closes.
        /// </summary>
        bool renameing = false;
        private void EditableTextBlock_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (m_renameMenuItem == null)
            {
                var rb1 = new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button { Label = Localize.Me("Rename") };
                rb1.PreviewClick += Button_PreviewClick;
                rb1.ImageSourceSmall = (System.Windows.Media.ImageSource)BoardClientUtils.GetImageFromPath("pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/32/Rename.png");

                m_renameMenuItem = new ActiproSoftware.Windows.Controls.Ribbon.Controls.Menu
                {
                    Items =
                    {
                        rb1
                    }
                };
            }

            // Creates a menu when none is set, so there is always one to add Rename to.
            if (this.ContextMenu == null)
            {
                this.ContextMenu = new ActiproSoftware.Windows.Controls.Ribbon.Controls.ContextMenu();
            }
            this.ContextMenu.Closed += contextmenu_Closed;

            // Rename is added only when this instance is absent and no existing submenu already
            // holds a button whose label equals the literal text Rename.
            if (!this.ContextMenu.Items.Contains(m_renameMenuItem))
            {
                bool saveMenuExists = false;
                foreach (object submenu in this.ContextMenu.Items)
                {
                    var submenu2 = submenu as ActiproSoftware.Windows.Controls.Ribbon.Controls.Menu;
                    if (submenu2 == null)
                    {
                        continue;
                    }

                    foreach (object item in submenu2.Items)
                    {
                        if (item == null || !(item is ActiproSoftware.Windows.Controls.Ribbon.Controls.Button) ||
                            ((ActiproSoftware.Windows.Controls.Ribbon.Controls.Button)item).Label != "Rename")
                        {
                            continue;
                        }

                        saveMenuExists = true;
                    }
                }

                if (!saveMenuExists)
                {
                    this.ContextMenu.Items.Add(m_renameMenuItem);
                }
            }

            // Opens the menu directly from this handler.
            this.ContextMenu.IsOpen = true;
        }

        private void Button_PreviewClick(object sender, ExecuteRoutedEventArgs e)
        {
            // Only records the click; edit mode starts once the menu has closed.
            renameing = true;
        }

        void contextmenu_Closed(object sender, RoutedEventArgs e)
        {
            // Menu closings not caused by Rename leave edit mode untouched.
            if (!renameing)
            {
                return;
            }

            renameing = false;
            IsInEditMode = true;
        }
        #endregion ContextMenu

        #region Dependency Properties

        /// <summary>
        /// Stays Collapsed until a Text read or an IsEditable change recomputes it.
        /// </summary>
        public static readonly DependencyProperty WatermarkTextVisibilityProperty = DependencyProperty.Register("WatermarkTextVisibility", typeof(Visibility), typeof(EditableTextBlock), new UIPropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock), new PropertyMetadata(""));

        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("WatermarkText", typeof(string), typeof(EditableTextBlock), new PropertyMetadata(""));

        /// <summary>
        /// Its change callback recomputes watermark visibility whenever editability changes.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(true, OnCurrentTimePropertyChanged));

        public static readonly DependencyProperty IsEditableOnDoubleClickProperty = DependencyProperty.Register("IsEditableOnDoubleClick", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(true, null));

        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false));

        public static readonly DependencyProperty TextChangedProperty = DependencyProperty.Register("TextChanged", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false));

        /// <summary>
        /// Composite format applied to Text by FormattedText; the default shows the text unchanged.
        /// </summary>
        public static readonly DependencyProperty TextFormatProperty = DependencyProperty.Register("TextFormat", typeof(string), typeof(EditableTextBlock), new PropertyMetadata("{0}"));

        #endregion

        #region Constructor
        public EditableTextBlock()
        {
            this.InitializeComponent();
            // Focusable with no focus visual, so the control can take keyboard focus without a
            // focus outline.
            this.Focusable = true;
            this.FocusVisualStyle = null;
        }
        #endregion
        #region initialize
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }
        #endregion

        #region overloadings
        #region properties
        public Visibility WatermarkTextVisibility
        {
            get { return (Visibility)GetValue(WatermarkTextVisibilityProperty); }
            set { SetValue(WatermarkTextVisibilityProperty, value); }
        }

        public string Text
        {
            get
            {
                // Reading Text through this property also refreshes the watermark: visible only
                // when editable and the text is null or empty.
                WatermarkTextVisibility = IsEditable && string.IsNullOrEmpty((string)GetValue(TextProperty)) ? Visibility.Visible : Visibility.Collapsed;
                return (string)GetValue(TextProperty);
            }
            set { SetValue(TextProperty, value); }
        }

        public string WatermarkText
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }
        public bool IsEditableOnDoubleClick
        {
            get { return (bool)GetValue(IsEditableOnDoubleClickProperty); }
            set { SetValue(IsEditableOnDoubleClickProperty, value); }
        }

        public bool IsInEditMode
        {
            // Always reads false while IsEditable is false, whatever value is stored.
            get { return IsEditable && (bool)GetValue(IsInEditModeProperty); }
            set
            {
                // Writes are ignored while not editable. Entering resets TextChanged and saves the
                // text; leaving sets TextChanged only if the text differs, for example Q1 edited
                // to Q2 gives true, while Q1 left as Q1 keeps false.
                if (IsEditable)
                {
                    if (value)
                    {
                        SetValue(TextChangedProperty, false);
                        oldText = Text;
                    }
                    else
                    {
                        if (oldText != Text) { SetValue(TextChangedProperty, true); }
                    }
                    SetValue(IsInEditModeProperty, value);
                }
            }
        }


        public bool TextChanged
        {
            get { return (bool)GetValue(TextChangedProperty); }
            set { SetValue(TextChangedProperty, value); }
        }
        /// <summary>
        /// Runs when IsEditable changes and applies the same watermark rule as the Text getter.
        /// </summary>
        static void OnCurrentTimePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var ctrlSRC = source as EditableTextBlock;
            if (ctrlSRC != null)
            {
                ctrlSRC.WatermarkTextVisibility = ctrlSRC.IsEditable && string.IsNullOrEmpty(ctrlSRC.Text) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string TextFormat
        {
            get { return (string)GetValue(TextFormatProperty); }
            set
            {
                // An empty format becomes {0} so FormattedText still shows the text; null is
                // stored as given.
                if (value == "")
                {
                    value = "{0}";
                }

                SetValue(TextFormatProperty, value);
            }
        }

        public string FormattedText
        {
            // For example TextFormat ({0}) with Text Q1 gives (Q1).
            get { return string.Format(TextFormat, Text); }
        }
        #endregion
        // retrieve textbox
        void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var txt = sender as TextBox;
            // A 100 ms timer defers select-all and focus until after loading; the tick stops the
            // timer before acting, so it fires once.
            var OpeningTimer = new DispatcherTimer();

            OpeningTimer.Interval = TimeSpan.FromMilliseconds(100);
            OpeningTimer.Tick += ((s, ec) =>
            {
                OpeningTimer.Stop();
                txt.SelectAll();
                txt.Focus();
            });
            OpeningTimer.Start();
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus ends the edit the same way as Enter.
            IsInEditMode = false;
        }
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter ends the edit and marks the key handled so other handlers do not act on it.
            if (e.Key == Key.Return)
            {
                IsInEditMode = false;
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Escape)
            {
                // Escape leaves edit mode, then puts back the text saved on entry.
                IsInEditMode = false;
                Text = oldText;
                e.Handled = true;
            }
        }
        #endregion
        #region IDisposable Members
        /// <summary>
        /// Text saved when edit mode is entered; compared on leaving and restored by Escape.
        /// </summary>
        String oldText;
        public void Dispose()
        {
            // Detaches the context-menu handler so later openings no longer add the Rename item.
            this.ContextMenuOpening -= EditableTextBlock_ContextMenuOpening;
        }

        private void mainControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Enters edit mode only if double-click editing is on; the IsInEditMode setter still
            // requires IsEditable.
            if (IsEditableOnDoubleClick) { IsInEditMode = true; }
        }

        #endregion
    }
    public class Treeenabledconverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var sitemapValue = value as BoardSharedStructures.SiteMapContainer;

            // Returns true for null, for a SiteMapFolder, and for any value that is not a
            // SiteMapContainer; other containers give false.
            if (sitemapValue == null || sitemapValue is BoardSharedStructures.SiteMapFolder)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// One-way only; converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    public class Treeenabledconverter2 : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns true only for a SiteMapFolder or SiteMapNode; null and all other values give
            // false.
            if (value is BoardSharedStructures.SiteMapFolder || value is BoardSharedStructures.SiteMapNode)
            {
                return true;
            }
            return false;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    public class VisibleIfNotSameConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns null when either value is null or both have the same string form; otherwise
            // it returns the first in parentheses, for example Sales and Total give (Sales).
            if (values[0] == null || values[1] == null || (values[0].ToString() == values[1].ToString()))
            {
                return null;
            }

            return "(" + values[0] + ")";
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
