using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BoardClientLibrary
{
    /// <summary>A flat button with no background or border (a row's small arrow or icon); without content it shows its tool tip.</summary>
    public class TransparentImageButton : Button
    {
        public TransparentImageButton()
        {
            Background = Brushes.Transparent;
            BorderThickness = new Thickness(0);
            Padding = new Thickness(2);
            Loaded += (s, e) =>
            {
                if (Content == null)
                    Content = ToolTip;
            };
        }
    }
}
