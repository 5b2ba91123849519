/*
 * Wraps a rich text box so that its flow document can be read and replaced as a string, and
 * exposes the panel that holds the window's buttons.
 */
using System.Windows;
using System.Windows.Controls;
using BoardClientLibrary;
using BoardUtilities.Globalization;
using BoardUtilities;
using BoardSharedStructures;
using BoardBaseClasses;
using TelriVio.EvvaRex;


namespace BoardToolbox.Controls
{
    /// <summary>
    /// Interaction logic for AnnotationWindow.xaml
    /// </summary>
    public partial class AnnotationWindow : BoardBaseClasses.BoardBindableUserControl
    {
        /// <summary>
        /// Setting the value builds a new document from the string and replaces the current one, so
        /// any edits still in the box are lost.
        /// </summary>
        public string SerializedAnnotation
        {
            //here I should return the XAML representing my Flow Doc
            get {
                return BoardClientUtils.FromFlowDocToString(this._boardRichTextBox.Document);

            }
            set
            {
                this._boardRichTextBox.Document = BoardClientUtils.FromStringToFlowDoc(value);

            }
        }

        public AnnotationWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Callers add their own buttons to this panel.
        /// </summary>
        public System.Windows.Controls.StackPanel GetButtonsPlaceHolder()
        {
            return ButtonsPlaceHolder;
        }
    }
}
