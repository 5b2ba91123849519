using System.Windows.Media;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;

namespace TelriVio
{
    /// <summary>
    /// Builds the list from Fonts.SystemFontFamilies, one ComboBoxItem per family.
    /// </summary>
    public class SafeFontFamilyComboBox : FontFamilyComboBox
    {	
        public override void RefreshFontFamilies()
        {
            // Cleared first so that repeated refreshes do not duplicate entries.
            this.Items.Clear();

            // Loop through the sorted fonts
            foreach (FontFamily family in System.Windows.Media.Fonts.SystemFontFamilies)
            {
                // Create the item quickly by not using the default container
                ComboBoxItem item = new ComboBoxItem();
                item.Content = family;

                // Check if needed to load in preview
                if (this.UsePreviewInItemRendering)
                {
                    item.FontFamily = family;
                    // Preview items are 3 units larger than the combo box font, so 12 becomes 15.
                    item.FontSize = this.FontSize + 3;
                }

                // Set tooltip
                item.ToolTip = family.ToString();

                // Add item
                this.Items.Add(item);
            }
        }
    }
}
