/*
 * Wraps a rich text box with a font picker. The constructor fills the combo box with the source
 * name of each system font family. Choosing one applies that font to the current selection. Each
 * text change writes the rich text box's document into the Document property. That property binds
 * two-way by default, so a bound source receives the edited document without an explicit binding
 * mode. IsEditable is stored but has an empty change callback, so setting it has no effect here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using BoardClientLibrary;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for BoardSimpleRichTextBox.xaml
    /// </summary>    
    public partial class BoardSimpleRichTextBox : UserControl
    {
        /// <summary>
        /// Binds two-way by default and is journaled; the change callback is empty, so a new value
        /// is stored without being pushed into the inner rich text box.
        /// </summary>
        public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register("Document", typeof(FlowDocument), typeof(BoardSimpleRichTextBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, OnDocumentChanged));

        public FlowDocument Document
        {
            set { SetValue(DocumentProperty, value); }
            get { return GetValue(DocumentProperty) as FlowDocument; }
        }

        private static void OnDocumentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(BoardSimpleRichTextBox), new PropertyMetadata(false, new PropertyChangedCallback(OnCurrentTimePropertyChanged)));

        public bool IsEditable
        {
            set { SetValue(IsEditableProperty, value); }
            get { return (bool)GetValue(IsEditableProperty); }
        }

        private static void OnCurrentTimePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {

        }

        public BoardSimpleRichTextBox()
        {
            this.InitializeComponent();

            // Add all the different fonts in the font drop down list menu
            foreach (FontFamily fontFamily in Fonts.SystemFontFamilies)
            {
                // Each entry is a font's source name, so SelectedValue is that string rather than
                // a FontFamily object.
                FontsComboBox.Items.Add(fontFamily.Source);
            }
        }

        private void FontsComboBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Apply the selected font to the selected text
            this._bindableRichTextBox.Selection.ApplyPropertyValue(RichTextBox.FontFamilyProperty, this.FontsComboBox.SelectedValue);
        }
    
        private void _bindableRichTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every edit, keeping Document pointed at the inner box's document so a
            // two-way bound source receives it.
            this.Document = this._bindableRichTextBox.Document;
        }        
    }
}
