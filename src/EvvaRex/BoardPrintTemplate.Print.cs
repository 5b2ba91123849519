/*
 * Connects the print template's ribbon font controls to its command handlers and routed commands,
 * always targeting the template itself.
 */
using System.Windows.Controls;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Input;

namespace EvvaRex
{
    // The font boxes of the template's ribbon raise its font commands with the chosen value; its bold,
    // italic and font size buttons run their commands' handlers.
    public partial class BoardPrintTemplate
    {
        /// <summary>
        /// The handlers are called with null arguments, so they must not depend on their event
        /// args.
        /// </summary>
        private void Bold_Click(object sender, ExecuteRoutedEventArgs e) { ToggleBoldCommandExecute(sender, null); }
        private void Italic_Click(object sender, ExecuteRoutedEventArgs e) { ToggleItalicCommandExecute(sender, null); }
        private void IncreaseFontSize_Click(object sender, ExecuteRoutedEventArgs e) { IncreaseFontSizeCommandExecute(sender, null); }
        private void DecreaseFontSize_Click(object sender, ExecuteRoutedEventArgs e) { DecreaseFontSizeCommandExecute(sender, null); }

        private void FontFamilyCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection that is not a FontFamily, null included, does nothing.
            var family = FontFamilyCB.SelectedValue as FontFamily;
            // CanExecute is asked with a null parameter, while Execute gets the chosen family
            // wrapped in a parameter object.
            if (family != null && BoardPrintTemplateCommands.CellFontFamily.CanExecute(null, this))
                BoardPrintTemplateCommands.CellFontFamily.Execute(new FontFamilyValueCommandParameter { Value = family }, this);
        }

        private void FontSizeCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The is-double test skips both null and values of other types before the unboxing
            // cast.
            if (FontSizeCB.SelectedValue is double && BoardPrintTemplateCommands.CellFontSize.CanExecute(null, this))
                BoardPrintTemplateCommands.CellFontSize.Execute(new DoubleValueCommandParameter { Value = (double)FontSizeCB.SelectedValue }, this);
        }
    }
}
