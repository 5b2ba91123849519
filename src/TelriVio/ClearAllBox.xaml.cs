using System.Windows;
using System.Windows.Controls;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for ClearAllBox.xaml
    /// </summary>
    public partial class ClearAllBox : UserControl
    {
        /// <summary>
        /// Gets or sets the text prompt for the user.
        /// </summary>
        public string Text { get; set; }
                
        /// <summary>
        /// Get the ok button.
        /// </summary>
        public Button OkButton
        {
            get 
            {
                // The caller uses these buttons to tell the confirm choice from the cancel choice
                // when the box closes.
                return ButtonOk;
            }
        }

        /// <summary>
        /// Get the cancel button
        /// </summary>
        public Button CancelButton
        {
            get { return ButtonCancel; }
        }

        /// <summary>
        /// Initializes an instance of the <see cref="ClearAllBox"/> class.
        /// </summary>
        /// <param name="text">The text prompt.</param>
        /// <param name="pageSize">The page size enum.</param>
        public ClearAllBox(string text, BoardUtilities.PageSize pageSize)
        {
            // Text and the page size are set before InitializeComponent so the bindings read them
            // on load; neither raises change notification, so later changes do not show.
            this.Text = text;
            this.SelectedPageSizeEnum = pageSize;            
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the selected enum value for the page size.
        /// </summary>
        public BoardUtilities.PageSize SelectedPageSizeEnum { get; set; }
        
    }
}
