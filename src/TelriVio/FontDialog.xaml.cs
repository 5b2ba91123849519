/*
 * Builds a font picker around a rich-text preview. The constructor reads the font properties at
 * the start of a text selection into a shared WPFFont and preselects the matching list entries.
 * After that, each list's selection handler updates one property of that WPFFont, reapplies the
 * whole font to the preview box and copies the choice into the paired text box. Typing in a text
 * box scrolls to or selects a matching list entry. A right-click context menu offers a "What's
 * this?" tooltip for the clicked control, which the dialog holds in a field between calls.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using BoardBaseClasses;
using BoardUtilities.Globalization;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for FontDialog.xaml
    /// </summary>
    public partial class FontDialog : UserControl, IBoardBaseWindow
    {
        /// <summary>
        /// Gets the foreground brush copied from the selection when its family is found in the
        /// system list; otherwise it stays black.
        /// </summary>
        private SolidColorBrush textcolor = Brushes.Black;
        public bool IsOfficeAddIn { get { return m_isOffice; } set { m_isOffice = value; } }

        /// <summary>
        /// Holds the text selection whose formatting seeds the dialog. InitializeContent reads it
        /// only while it is non-null.
        /// </summary>
        public TextSelection Selection { get; set; }
        /// <summary>
        /// The font being edited. Every selection and decoration handler writes into it, and
        /// ApplyFontOnRange reads all of it back.
        /// </summary>
        private WPFFont CurrentFont;
        /// <summary>
        /// Holds the control that was last right-clicked, so the menu click and tooltip-closed
        /// handlers know which control to act on.
        /// </summary>
        private Control controlForHelp;
        public FontDialog() { }
        public Button ButtonOk { get { return OKButton; } }
        public Button ButtonCancel { get { return CancelButton; } }

        bool m_isOffice;

        public WPFFont SelectedFont { get { return CurrentFont; } set { CurrentFont = value; } }

        public FontDialog(TextSelection s)
            : this()
        {
            // Selection has to be set before InitializeContent, because that method reads the
            // selection's formatting.
            Selection = s;
                
            // The generated named controls (list boxes, text boxes, preview) exist only after this
            // call, and InitializeContent uses them.
            InitializeComponent();
            InitializeContent();
        }


        /// <summary>
        /// Brings every selected list entry into view after rendering. Selections made during
        /// construction may not be visible until the lists have been laid out.
        /// </summary>
        private void OnwindowRendered(object o, EventArgs e)
        {
            ScrollIntoView();
        }

        private void InitializeContent()
        {
            string strFontFamily = null;
            if (null != Selection)
            {
                // The property can come back as a plain string or as a FontFamily. Both are
                // reduced to a name string so it can be compared with each system family's Source.
                object family = Selection.Start.Parent.GetValue(TextElement.FontFamilyProperty);
                if (family is string)
                    strFontFamily = (string)family;
                else
                    strFontFamily = ((FontFamily)family).Source;
                // HACK: remove fallbacks
                int iColon = strFontFamily.IndexOf(',');
                // For example, "Times New Roman, Georgia" becomes "Times New Roman". A comma at
                // index 0 leaves the string unchanged.
                if (iColon > 0)
                    strFontFamily = strFontFamily.Substring(0, iColon);
            }


            var list =
                Fonts.SystemFontFamilies as System.Collections.ICollection;
            // Unless a system family matches below, the fields of this WPFFont keep whatever
            // values the new instance starts with.
            CurrentFont = new WPFFont();
         

            FontFamilyItem item;
            // Every system family is added. The selection's other properties are copied only for
            // the family whose Source equals the trimmed name exactly, so a name that matches
            // nothing leaves CurrentFont unchanged.
            foreach (FontFamily family in list)
            {
                item = new FontFamilyItem(family);
                FontFamilyListBox.Items.Add(item);


                if (family.Source == strFontFamily)
                {
                    CurrentFont.FontFamily = family;
                    CurrentFont.FontStyle = (FontStyle)Selection.Start.Parent.GetValue(TextElement.FontStyleProperty);
                    CurrentFont.FontWeight = (FontWeight)Selection.Start.Parent.GetValue(TextElement.FontWeightProperty);
                    CurrentFont.FontStretch = (FontStretch)Selection.Start.Parent.GetValue(TextElement.FontStretchProperty);
                    CurrentFont.FontSize = (double)Selection.Start.Parent.GetValue(TextElement.FontSizeProperty);
                    CurrentFont.TextDecorationCollection = Selection.Start.Parent.GetValue(Paragraph.TextDecorationsProperty) as TextDecorationCollection;
                    // Builds a new brush from the color rather than keeping the document's brush
                    // object, so the dialog owns its foreground brush.
                    CurrentFont.Foreground = new SolidColorBrush(((SolidColorBrush)Selection.Start.Parent.GetValue(TextElement.ForegroundProperty)).Color);
                    // Copies the selection's background onto the preview box only when one is set.
                    // Otherwise the preview keeps its own background.
                    if (Selection.Start.Parent.GetValue(TextElement.BackgroundProperty) != null)
                        TestRichTextBox.Background = new SolidColorBrush(((SolidColorBrush)Selection.Start.Parent.GetValue(TextElement.BackgroundProperty)).Color);

                    textcolor = CurrentFont.Foreground;
                    FontFamilyListBox.SelectedItem = item;
                    FontFamilyListBox.ScrollIntoView(item);


                }
            }
            // The size list has to be filled after CurrentFont.FontSize is known, because
            // SetTypefaceSize selects the entry equal to it.
            SetTypefaceSize(FontSizeListBox, WPFFont.FontSizes);
            SetTypeFaces(FontStyleListBox);
            SetTypeFaces(FontWeightListBox);
            SetTypeFaces(FontStretchListBox);
            SetDecoration();
            // Refills the style, weight and stretch lists with the values the chosen family
            // actually provides, and reselects the ones CurrentFont holds.
            SetTypeFace2(CurrentFont.FontFamily, FontWeightListBox, FontStretchListBox, FontStyleListBox);
        }

        /// <summary>
        /// These five TextChanged handlers share PerformFiltering and differ only in which list box
        /// they search.
        /// </summary>
        private void FontFamilyChanged(object obj, TextChangedEventArgs args)
        {
            PerformFiltering(obj as TextBox, FontFamilyListBox);
        }

        private void FontWeightChanged(object obj, TextChangedEventArgs args)
        {
            PerformFiltering(obj as TextBox, FontWeightListBox);
        }

        private void FontStretchChanged(object obj, TextChangedEventArgs args)
        {
            PerformFiltering(obj as TextBox, FontStretchListBox);
        }

        private void FontStyleChanged(object obj, TextChangedEventArgs args)
        {
            PerformFiltering(obj as TextBox, FontStyleListBox);
        }

        private void FontSizeChanged(object obj, TextChangedEventArgs args)
        {
            PerformFiltering(obj as TextBox, FontSizeListBox);
        }

        private void FontFamilySelected(object o, SelectionChangedEventArgs args)
        {
            ListBox family = o as ListBox;
            if (family.SelectedItems != null && family.SelectedItems.Count > 0)
            {
                CurrentFont.FontFamily = ((FontFamilyItem)family.SelectedItems[0]).FontFamily;
                ApplyFontOnRange(new TextRange(TestRichTextBox.Document.ContentStart, TestRichTextBox.Document.ContentEnd));
                // Writing the family name into its text box raises FontFamilyChanged.
                // PerformFiltering then finds the exact match already selected and makes no
                // further change.
                FontFamilyTextBox.Text = CurrentFont.FontFamily.Source;
                // Changing the family rebuilds the style, weight and stretch lists, because each
                // family offers its own set of typefaces.
                SetTypeFace2(CurrentFont.FontFamily, FontWeightListBox, FontStretchListBox, FontStyleListBox);
            }
        }

        /// <summary>
        /// Collects the distinct weights, stretches and styles found in the family's typefaces. For
        /// example, a family with Regular, Bold and Bold Italic faces yields two weights and two
        /// styles. Any list whose value CurrentFont already holds gets that entry selected.
        /// </summary>
        void SetTypeFace2(FontFamily fFamily, ListBox lWeight, ListBox lStretch, ListBox lStyle)
        {
            // Clearing the lists clears their selections. The selection handlers ignore a null
            // selection, so CurrentFont is not changed by this step.
            lWeight.Items.Clear();
            lStretch.Items.Clear();
            lStyle.Items.Clear();
            foreach (FamilyTypeface fTypeFace in fFamily.FamilyTypefaces)
            {
                if (!lWeight.Items.Contains(fTypeFace.Weight))
                    lWeight.Items.Add(fTypeFace.Weight);
                if (!lStretch.Items.Contains(fTypeFace.Stretch))
                    lStretch.Items.Add(fTypeFace.Stretch);
                if (!lStyle.Items.Contains(fTypeFace.Style))
                    lStyle.Items.Add(fTypeFace.Style);

                // The check keeps this method from reading a null CurrentFont. Without it, the
                // lists are still filled but nothing is reselected.
                if (CurrentFont != null)
                {
                    if (fTypeFace.Style == CurrentFont.FontStyle)
                        lStyle.SelectedIndex = lStyle.Items.IndexOf(fTypeFace.Style);
                    if (fTypeFace.Weight == CurrentFont.FontWeight)
                        lWeight.SelectedIndex = lWeight.Items.IndexOf(fTypeFace.Weight);
                    if (fTypeFace.Stretch == CurrentFont.FontStretch)
                        lStretch.SelectedIndex = lStretch.Items.IndexOf(fTypeFace.Stretch);
                }
            }
        }

        private void FontStyleSelected(object o, SelectionChangedEventArgs args)
        {
            object newVal = FontStyleListBox.SelectedItem;
            // A null selection, such as while the list is cleared and refilled, leaves the font
            // and the text box untouched.
            if (newVal != null)
            {
                CurrentFont.FontStyle = (FontStyle)newVal;
                ApplyFontOnRange(new TextRange(TestRichTextBox.Document.ContentStart, TestRichTextBox.Document.ContentEnd));
                FontStyleTextBox.Text = newVal.ToString();
            }
        }

        private void FontWeightSelected(object o, SelectionChangedEventArgs args)
        {
            object newVal = FontWeightListBox.SelectedItem;
            if (newVal != null)
            {
                CurrentFont.FontWeight = (FontWeight)newVal;
                ApplyFontOnRange(new TextRange(TestRichTextBox.Document.ContentStart, TestRichTextBox.Document.ContentEnd));
                FontWeightTextBox.Text = newVal.ToString();
            }
        }

        private void FontStretchSelected(object o, SelectionChangedEventArgs args)
        {
            object newVal = FontStretchListBox.SelectedItem;
            if (newVal != null)
            {
                CurrentFont.FontStretch = (FontStretch)newVal;
                ApplyFontOnRange(new TextRange(TestRichTextBox.Document.ContentStart, TestRichTextBox.Document.ContentEnd));
                FontStretchTextBox.Text = newVal.ToString();
            }
        }

        private void FontSizeSelected(object o, SelectionChangedEventArgs args)
        {
            object newVal = FontSizeListBox.SelectedItem;

            if (newVal != null)
            {
                // The selected item is cast straight to double, which relies on the size list
                // holding only doubles.
                double size = (double)FontSizeListBox.SelectedItem;
                CurrentFont.FontSize = (double)FontSizeListBox.SelectedItem;
                ApplyFontOnRange(new TextRange(TestRichTextBox.Document.ContentStart, TestRichTextBox.Document.ContentEnd));
                FontSizeTextBox.Text = FontSizeListBox.SelectedItem.ToString();
            }
        }

        /**
         *      Filters items from ListBox according to text typed in TextBox.
         */
        private void PerformFiltering(TextBox textbox, ListBox listBox)
        {
            // Comparison ignores case under the invariant culture, so typing "arial" matches
            // "Arial".
            string filter = textbox.Text.ToLower(CultureInfo.InvariantCulture);
            for (int i = 0; i < listBox.Items.Count; ++i)
            {
                string s = listBox.Items[i].ToString().ToLower(CultureInfo.InvariantCulture);
                // An exact match selects the entry and stops, unless that entry is already
                // selected; in that case the loop moves on to later entries.
                if (filter == s)
                {
                    if (listBox.SelectedItem != listBox.Items[i])
                    {
                        listBox.SelectedItem = listBox.Items[i];
                        listBox.ScrollIntoView(listBox.Items[i]);
                        break;
                    }

                }
                else
                    if (filter.Length < s.Length)
                    {
                        s = s.Substring(0, filter.Length);
                        if (s == filter)
                        {
                            listBox.ScrollIntoView(listBox.Items[i]);
                            break;
                        }
                    }
            }
        }


        /// <summary>
        /// Appends every value from the collection to the list box. A double equal to
        /// CurrentFont.FontSize becomes the selection and is scrolled into view.
        /// </summary>
        private void SetTypefaceSize(ListBox lBox, System.Collections.ICollection IC)
        {
            if (lBox != null && IC != null)
            {
                foreach (object item in IC)
                {
                    lBox.Items.Add(item);
                    if (item is double && (double)item == CurrentFont.FontSize)
                    {
                        lBox.SelectedItem = lBox.Items[lBox.Items.Count - 1];
                        lBox.ScrollIntoView(lBox.Items[lBox.Items.Count - 1]);
                    }
                }
            }
        }

        /// <summary>
        /// Selects the first entry of a list that has items but no selection. An empty list is left
        /// alone.
        /// </summary>
        private void SetTypeFaces(ListBox lBox)
        {
            if (lBox.SelectedItem == null && lBox.Items.Count > 0)
                lBox.SelectedItem = lBox.Items[0];
        }

        /// <summary>
        /// Rebuilds the decoration set from scratch out of the four check boxes. Decorations that
        /// are not tied to a check box are dropped.
        /// </summary>
        private void DecorationsChanged(object Sender, RoutedEventArgs e)
        {
            TextDecorationCollection textDecoration = new TextDecorationCollection();

            if (StrikeCheckBox.IsChecked == true)
                textDecoration.Add(TextDecorations.Strikethrough[0]);

            if (UnderLineCheckBox.IsChecked == true)
                textDecoration.Add(TextDecorations.Underline[0]);

            if (OverLineCheckBox.IsChecked == true)
                textDecoration.Add(TextDecorations.OverLine[0]);

            if (BaseLineCheckBox.IsChecked == true)
                textDecoration.Add(TextDecorations.Baseline[0]);

            CurrentFont.TextDecorationCollection = textDecoration;

            ApplyFontOnRange(new TextRange(TestRichTextBox.Document.ContentStart, TestRichTextBox.Document.ContentEnd));
        }

        /// <summary>
        /// Applies all seven font properties to the range on every call, not only the one that
        /// changed, so the preview always shows the full current font.
        /// </summary>
        private void ApplyFontOnRange(TextRange range)
        {
            if (range == null)
                return;
            range.ApplyPropertyValue(TextElement.FontFamilyProperty, CurrentFont.FontFamily);
            range.ApplyPropertyValue(TextElement.FontStyleProperty, CurrentFont.FontStyle);
            range.ApplyPropertyValue(TextElement.FontWeightProperty, CurrentFont.FontWeight);
            range.ApplyPropertyValue(TextElement.FontStretchProperty, CurrentFont.FontStretch);
            range.ApplyPropertyValue(TextElement.FontSizeProperty, CurrentFont.FontSize);
            range.ApplyPropertyValue(Paragraph.TextDecorationsProperty, CurrentFont.TextDecorationCollection);
            range.ApplyPropertyValue(TextElement.ForegroundProperty, CurrentFont.Foreground);
        }
        
        private void SetDecoration()
        {

            // When the font has no decoration collection, the check boxes keep their existing
            // state.
            if (CurrentFont.TextDecorationCollection != null)
            {
                bool strike = false;
                bool underline = false;
                bool over = false;
                bool baseline = false;
                TextDecorationCollection dec = CurrentFont.TextDecorationCollection;
                foreach (TextDecoration td in dec)
                {

                    // Each decoration is compared with the first entry of the standard
                    // collections. The first matching kind wins, and a decoration that matches
                    // none of the four sets no box.
                    if (td.Equals(TextDecorations.Strikethrough[0]))
                    {
                        strike = true;
                    }
                    else
                        if (td.Equals(TextDecorations.Underline[0]))
                        {
                            underline = true;
                        }
                        else
                            if (td.Equals(TextDecorations.OverLine[0]))
                            {
                                over = true;
                            }
                            else
                                if (td.Equals(TextDecorations.Baseline[0]))
                                {

                                    baseline = true;
                                }
                }
                if (strike)
                    StrikeCheckBox.IsChecked = true;
                else
                    StrikeCheckBox.IsChecked = false;
                if (underline)
                    UnderLineCheckBox.IsChecked = true;
                else
                    UnderLineCheckBox.IsChecked = false;
                if (over)
                    OverLineCheckBox.IsChecked = true;
                else
                    OverLineCheckBox.IsChecked = false;
                if (baseline)
                    BaseLineCheckBox.IsChecked = true;
                else
                    BaseLineCheckBox.IsChecked = false;

            }
        }

        /// <summary>
        /// Only lists that have a selection are scrolled. Lists with no selection are skipped.
        /// </summary>
        private void ScrollIntoView()
        {

            if (FontFamilyListBox.SelectedItem != null)
                FontFamilyListBox.ScrollIntoView(FontFamilyListBox.SelectedItem);
            if (FontStyleListBox.SelectedItem != null)
                FontStyleListBox.ScrollIntoView(FontStyleListBox.SelectedItem);
            if (FontWeightListBox.SelectedItem != null)
                FontWeightListBox.ScrollIntoView(FontWeightListBox.SelectedItem);
            if (FontStretchListBox.SelectedItem != null)
                FontStretchListBox.ScrollIntoView(FontStretchListBox.SelectedItem);
            if (FontSizeListBox.SelectedItem != null)
                FontSizeListBox.ScrollIntoView(FontSizeListBox.SelectedItem);
        }

        /// <summary>
        /// Attaches a fresh one-item menu to the clicked control each time and records that control
        /// in controlForHelp, which item_Click relies on.
        /// </summary>
        private void CreateContextMenu(object obj, MouseButtonEventArgs e)
        {
            controlForHelp = obj as Control;
            ContextMenu cm = new ContextMenu();
            MenuItem mi = new MenuItem();
            mi.Click += new RoutedEventHandler(item_Click);
            // The menu caption is passed through Localize.Me before display.
            mi.Header = Localize.Me("What's this?");
            cm.Items.Add(mi);
            controlForHelp.ContextMenu = cm;

        }

        /// <summary>
        /// Shows a help tooltip for controlForHelp, looked up by the control's Name, and opens it
        /// at once.
        /// </summary>
        private void item_Click(object o, RoutedEventArgs args)
        {
            ToolTip tp = new ToolTip();
            tp.Content = ToolTipMessage.GetToolTipMessage(controlForHelp.Name);
            controlForHelp.ToolTip = tp;
            tp.IsOpen = true;
            // With StaysOpen set to false, the tooltip closes when focus moves elsewhere, and
            // tp_Closed then removes it.
            tp.StaysOpen = false;
            tp.Closed += new RoutedEventHandler(tp_Closed);
        }

        private void tp_Closed(object obj, RoutedEventArgs e)
        {
            // Detaching the tooltip keeps it from appearing again on a later hover.
            controlForHelp.ToolTip = null;
        }
    }

    /// <summary>
    /// A list entry that draws the family's name in that family itself. The FontFamily is kept in
    /// its own field as well, so ToString gives the plain name.
    /// </summary>
    public class FontFamilyItem : TextBlock
    {
        private FontFamily font;

        public FontFamilyItem(FontFamily Font)
        {
            font = Font;
            FontFamily = Font;
            Text = Font.Source;
            ToolTip = Font.Source;
        }

        /// <summary>
        /// PerformFiltering compares typed text against ToString, so this override is what makes
        /// family filtering work by name.
        /// </summary>
        public override string ToString()
        {
            return font.Source;
        }

    }
}
