using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BoardClientLibrary
{
    /// <summary>A RichTextBox whose document can be set through a binding.</summary>
    public class BindableRichTextBox : RichTextBox
    {
        public static readonly DependencyProperty BoundDocumentProperty = DependencyProperty.Register("BoundDocument", typeof(FlowDocument), typeof(BindableRichTextBox),
            new FrameworkPropertyMetadata(null, (d, e) => ((BindableRichTextBox)d).Document = (FlowDocument)e.NewValue ?? new FlowDocument()));

        public FlowDocument BoundDocument
        {
            get { return (FlowDocument)GetValue(BoundDocumentProperty); }
            set { SetValue(BoundDocumentProperty, value); }
        }
    }
}
