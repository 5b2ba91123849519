using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for Footer.xaml
    /// </summary>
    public partial class Footer : StackPanel
    {
        /// <summary>
        /// Creates a new Footer object.
        /// </summary>
        public Footer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets whether the footer is visible.
        /// </summary>
        /// <param name="visibility">The visibility to set.</param>
        public void SetVisibility(Visibility visibility)
        {
            this.Visibility = visibility;
        }

        /// <summary>
        /// Adds buttons objects to the footer.
        /// </summary>
        /// <param name="buttons">The buttons to add.</param>
        public void AddButtons(Button[] buttons)
        {
            // Every button after the first gets a 10-unit left gap, including buttons added in
            // later calls, because the check uses the panel's current child count.
            foreach (Button button in buttons)
            {
                if (this.Children.Count > 0)
                {
                    // set margin
                    button.Margin = new Thickness(10, 0, 0, 0);
                }
                else
                {
                    button.Margin = new Thickness(0);
                }

                // set width
                button.Width = 60;

                // add the newly adjusted button to this window
                this.Children.Add(button);
            }
        }
    }
}
