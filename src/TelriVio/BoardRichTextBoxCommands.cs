/*
 * Provides one shared ribbon command for picking a rich text font family, whose label comes from
 * the localization helper.
 */
using BoardUtilities.Globalization;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using ActiproSoftware.Windows.Controls.Ribbon;


namespace TelriVio
{
    public class BoardRichTextBoxCommands
    {
        private static RibbonCommand boardRichTextBoxFontFamily;

        public static RibbonCommand BoardRichTextBoxFontFamily
        {
            get
            {
                // The first get creates the command; every later get returns that same instance.
                if (boardRichTextBoxFontFamily == null)
                    boardRichTextBoxFontFamily = new RibbonCommand("BoardRichTextBoxFontFamily", typeof(Ribbon), Localize.Me("Font Family"));

                return boardRichTextBoxFontFamily;
            }
        }
    }
}
