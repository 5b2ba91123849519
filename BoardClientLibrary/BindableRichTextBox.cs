/*
 * Hides RichTextBox.Document behind a dependency property of the same name, so that a binding can
 * set the document; the property's change callback copies each new value into the base control's
 * own Document.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BoardClientLibrary
{
    /// <summary>A rich text box whose document can be bound.</summary>
    public class BindableRichTextBox : RichTextBox
    {
        public static readonly new DependencyProperty DocumentProperty = DependencyProperty.Register("Document", typeof(FlowDocument), typeof(BindableRichTextBox),
            new FrameworkPropertyMetadata(null, (d, e) =>
            {
                var box = (BindableRichTextBox)d;
                var document = e.NewValue as FlowDocument ?? new FlowDocument();
                // A null value becomes a new empty FlowDocument, so the base control never gets
                // null, and the same document is not assigned twice.
                if (!ReferenceEquals(((RichTextBox)box).Document, document))
                    ((RichTextBox)box).Document = document;
            }));

        public new FlowDocument Document
        {
            get { return (FlowDocument)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }
    }
}
