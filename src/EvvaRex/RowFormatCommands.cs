/*
 * Provides eight static ribbon commands that row formatting controls can bind to: border,
 * background and foreground, each with a default variant, plus cell font family and font size.
 * Each property builds its command the first time it is read and returns that same instance
 * afterwards. Every binding and handler that reads a property therefore shares one object per
 * command name.
 */
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using BoardSharedStructures;
using BoardUtilities;
using System.Windows;
using EvvaRex.DB_Manager;

namespace EvvaRex
{
    public class RowFormatCommands
    {
        /// <summary>
        /// Each backing field stays null until its property is first read, and only that property's
        /// getter assigns it.
        /// </summary>
        private static ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand applyDefaultBorder;
        private static ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand applyBorder;
        private static ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand applyDefaultBackground;
        private static ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand applyBackground;
        private static ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand applyDefaultForeground;
        private static ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand applyForeground;
        private static ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand cellFontFamily;
        private static ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand cellFontSize;

        /// <summary>
        /// Every command is registered with AbstractFormatWindow as owner type; the name string is
        /// its identity, so keep it equal to the property name.
        /// </summary>
        public static ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand ApplyDefaultBorder
        {
            get
            {
                // A null check in place of a static initializer defers creation to first use.
                // Handlers must be attached to the instance this getter returns, because no other
                // instance with this name is ever created here.
                if (applyDefaultBorder == null)
                    applyDefaultBorder = new ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand("ApplyDefaultBorder", typeof(EvvaRex.DB_Manager.AbstractFormatWindow));
                return applyDefaultBorder;
            }
        }

        public static ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand ApplyBorder
        {
            get
            {
                // This is the non-default counterpart of ApplyDefaultBorder. It uses the same lazy
                // creation and the same owner type, and is told apart only by its name string.
                if (applyBorder == null)
                    applyBorder = new ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand("ApplyBorder", typeof(EvvaRex.DB_Manager.AbstractFormatWindow));
                return applyBorder;
            }
        }

        public static ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand ApplyDefaultBackground
        {
            get
            {
                // The background pair follows the border pair's pattern. Renaming the string
                // without renaming the property would break any lookup that goes by name.
                if (applyDefaultBackground == null)
                    applyDefaultBackground = new ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand("ApplyDefaultBackground", typeof(EvvaRex.DB_Manager.AbstractFormatWindow));
                return applyDefaultBackground;
            }
        }

        public static ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand ApplyBackground
        {
            get
            {
                // Like the others, this instance lives for the whole process once created, because
                // the static field is never reset.
                if (applyBackground == null)
                    applyBackground = new ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand("ApplyBackground", typeof(EvvaRex.DB_Manager.AbstractFormatWindow));
                return applyBackground;
            }
        }

        public static ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand ApplyDefaultForeground
        {
            get
            {
                // The foreground default command is created independently of ApplyForeground.
                // Reading one property never creates the other.
                if (applyDefaultForeground == null)
                    applyDefaultForeground = new ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand("ApplyDefaultForeground", typeof(EvvaRex.DB_Manager.AbstractFormatWindow));
                return applyDefaultForeground;
            }
        }

        public static ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand ApplyForeground
        {
            get
            {
                // This is the last of the three default/explicit colour and border pairs. All six
                // share AbstractFormatWindow as owner type.
                if (applyForeground == null)
                    applyForeground = new ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand("ApplyForeground", typeof(EvvaRex.DB_Manager.AbstractFormatWindow));
                return applyForeground;
            }
        }

        public static ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand CellFontFamily
        {
            get
            {
                // The font commands are registered under the same owner type as the colour and
                // border commands, so a single window type is the owner of all eight.
                if (cellFontFamily == null)
                    cellFontFamily = new ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand("CellFontFamily", typeof(EvvaRex.DB_Manager.AbstractFormatWindow));
                return cellFontFamily;
            }
        }

        public static ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand CellFontSize
        {
            get
            {
                // A new command added to this class needs its own null-initialised field and this
                // same getter pattern to keep one shared instance.
                if (cellFontSize == null)
                    cellFontSize = new ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand("CellFontSize", typeof(EvvaRex.DB_Manager.AbstractFormatWindow));
                return cellFontSize;
            }
        }

    }
}
