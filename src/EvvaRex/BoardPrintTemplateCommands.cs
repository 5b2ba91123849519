/*
 * Holds the ribbon commands used by the print template editor's menus as static properties. They
 * are grouped into template, insert, cell fill, alignment, border and text sections. Every
 * property follows the same pattern: a private static field starts out null, and the getter builds
 * a RibbonCommand on the first read and hands back that same object on every later read, so all
 * callers share one instance per command. Each command gets a name string equal to its property
 * name, typeof(Ribbon) as owner, a label, two image arguments and a description string. Icons come
 * either from IconsBaseDir plus a file name, from a full pack URI, or not at all.
 */
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using BoardUtilities.Globalization;

namespace EvvaRex{
    /// <summary>
    /// All members are static, so every use of the commands goes through the type itself and no
    /// instance state is involved.
    /// </summary>
    public class BoardPrintTemplateCommands{
        /// <summary>
        /// Pack URI of an image folder inside the TelriVio assembly, and the prefix for most icons
        /// below. File names are appended by plain string concatenation, so IconsBaseDir +
        /// "Header.png" is this path followed directly by Header.png, and the trailing slash is
        /// required. Being static readonly, it is set by the type's field initializer before any
        /// getter reads it.
        /// </summary>
        public static readonly string IconsBaseDir = "pack://application:,,,/TelriVio;component/DortaDex/Common/Images/";
        #region Template Menu
        /// <summary>
        /// Stays null until ResetToDefaults is first read; after that it holds the one shared
        /// command.
        /// </summary>
        private static RibbonCommand m_resetToDefaults;
        public static RibbonCommand ResetToDefaults {
            get {
                // The null check makes creation lazy: the command and its strings are only built
                // when something first asks for it, and later reads skip the constructor.
                if (m_resetToDefaults == null) {
                    // The same HeaderFooter.png path is passed for both image arguments, so the
                    // command shows one icon in either image slot.
                    m_resetToDefaults = new RibbonCommand("ResetToDefaults", typeof(Ribbon), Localize.Me("Reset To Defaults"), IconsBaseDir + "HeaderFooter.png", IconsBaseDir + "HeaderFooter.png", Localize.Me("Reset to defaults."));
                }
                return m_resetToDefaults;
            }
        }

        private static RibbonCommand m_resetHeaderDefaults;
        public static RibbonCommand ResetHeaderDefaults {
            get {
                if (m_resetHeaderDefaults == null) {
                    // Same lazy pattern as ResetToDefaults, with Header.png used for both images.
                    m_resetHeaderDefaults = new RibbonCommand("ResetHeaderDefaults", typeof(Ribbon), Localize.Me("Reset Header To Defaults"), IconsBaseDir + "Header.png", IconsBaseDir + "Header.png", Localize.Me("Reset header to defaults."));
                }
                return m_resetHeaderDefaults;
            }
        }

        private static RibbonCommand m_resetFooterDefaults;
        public static RibbonCommand ResetFooterDefaults {
            get {
                if (m_resetFooterDefaults == null) {
                    // Footer counterpart of ResetHeaderDefaults, using Footer.png for both images.
                    m_resetFooterDefaults = new RibbonCommand("ResetFooterDefaults", typeof(Ribbon), Localize.Me("Reset Footer To Defaults"), IconsBaseDir + "Footer.png", IconsBaseDir + "Footer.png", Localize.Me("Reset footer to defaults."));
                }
                return m_resetFooterDefaults;
            }
        }

        private static RibbonCommand m_clearSelectedCellContent;
        public static RibbonCommand ClearSelectedCellContent {
            get {
                if (m_clearSelectedCellContent == null) {
                    // The (ImageSource)null casts select the constructor overload that takes
                    // ImageSource values. A bare null in both image slots would match both the
                    // string and the ImageSource overloads, and the call would not compile. The
                    // command is therefore created with no icon.
                    m_clearSelectedCellContent = new RibbonCommand("ClearSelectedCellContent", typeof(Ribbon), Localize.Me("Clear Selected Cell Content"), (ImageSource)null, (ImageSource)null, Localize.Me("Clear selected cell content."));
                }
                return m_clearSelectedCellContent;
            }
        }

        private static RibbonCommand m_clearSelectedCellFormattings;
        public static RibbonCommand ClearSelectedCellFormattings {
            get {
                if (m_clearSelectedCellFormattings == null) {
                    // Built through the ImageSource overload with no icon, like
                    // ClearSelectedCellContent.
                    m_clearSelectedCellFormattings = new RibbonCommand("ClearSelectedCellFormattings", typeof(Ribbon), Localize.Me("Clear Selected Cell Formattings"), (ImageSource)null, (ImageSource)null, Localize.Me("Clear selected cell formattings."));
                }
                return m_clearSelectedCellFormattings;
            }
        }

        private static RibbonCommand m_clearAllCellsContent;
        public static RibbonCommand ClearAllCellsContent {
            get {
                if (m_clearAllCellsContent == null) {
                    // Also icon-free. The name string "ClearAllCellsContent" must stay equal to
                    // the property name to keep the naming scheme used by every command here.
                    m_clearAllCellsContent = new RibbonCommand("ClearAllCellsContent", typeof(Ribbon), Localize.Me("Clear All Cells Content"), (ImageSource)null, (ImageSource)null, Localize.Me("Clear all cells content."));
                }
                return m_clearAllCellsContent;
            }
        }

        private static RibbonCommand m_clearAllCellsFormattings;
        public static RibbonCommand ClearAllCellsFormattings {
            get {
                if (m_clearAllCellsFormattings == null) {
                    // Last of the template menu commands; like the other clear commands, it passes
                    // null ImageSource values.
                    m_clearAllCellsFormattings = new RibbonCommand("ClearAllCellsFormattings", typeof(Ribbon), Localize.Me("Clear All Cells Formattings"), (ImageSource)null, (ImageSource)null, Localize.Me("Clear all cells formattings."));
                }
                return m_clearAllCellsFormattings;
            }
        }
        
        #endregion

        #region Insert Menu
        private static RibbonCommand m_insertPageNumber;
        public static RibbonCommand InsertPageNumber {
            get {
                if (m_insertPageNumber == null) {
                    // Insert menu commands all take their icon from IconsBaseDir, repeating the
                    // file name (here PageNumber.png) for both image arguments.
                    m_insertPageNumber = new RibbonCommand("InsertPageNumber", typeof(Ribbon), Localize.Me("Insert Page Number"), IconsBaseDir + "PageNumber.png", IconsBaseDir + "PageNumber.png", Localize.Me("Insert the page number."));
                }
                return m_insertPageNumber;
            }
        }

        private static RibbonCommand m_insertCurrentDate;
        public static RibbonCommand InsertCurrentDate {
            get {
                if (m_insertCurrentDate == null) {
                    // The icon name Calendar-Day.png includes a hyphen. Because the URI is built
                    // by concatenation, the text must match the resource file name exactly.
                    m_insertCurrentDate = new RibbonCommand("InsertCurrentDate", typeof(Ribbon), Localize.Me("Insert Current Date"), IconsBaseDir + "Calendar-Day.png", IconsBaseDir + "Calendar-Day.png", Localize.Me("Insert the current date."));
                }
                return m_insertCurrentDate;
            }
        }

        private static RibbonCommand m_insertCurrentTime;
        public static RibbonCommand InsertCurrentTime {
            get {
                if (m_insertCurrentTime == null) {
                    // Uses Clock.png from IconsBaseDir for both images.
                    m_insertCurrentTime = new RibbonCommand("InsertCurrentTime", typeof(Ribbon), Localize.Me("Insert Current Time"), IconsBaseDir + "Clock.png", IconsBaseDir + "Clock.png", Localize.Me("Insert the current time."));
                }
                return m_insertCurrentTime;
            }
        }

        private static RibbonCommand m_insertCapsuleName;
        public static RibbonCommand InsertCapsuleName {
            get {
                if (m_insertCapsuleName == null) {
                    // Same pattern, with CapsuleName.png as its icon.
                    m_insertCapsuleName = new RibbonCommand("InsertCapsuleName", typeof(Ribbon), Localize.Me("Insert Capsule Name"), IconsBaseDir + "CapsuleName.png", IconsBaseDir + "CapsuleName.png", Localize.Me("Insert the capsule name."));
                }
                return m_insertCapsuleName;
            }
        }

        private static RibbonCommand m_insertScreenName;
        public static RibbonCommand InsertScreenName {
            get {
                if (m_insertScreenName == null) {
                    // Same pattern, with ScreenName.png as its icon.
                    m_insertScreenName = new RibbonCommand("InsertScreenName", typeof(Ribbon), Localize.Me("Insert Screen Name"), IconsBaseDir + "ScreenName.png", IconsBaseDir + "ScreenName.png", Localize.Me("Insert the screen name."));
                }
                return m_insertScreenName;
            }
        }

        private static RibbonCommand m_insertTitle;
        public static RibbonCommand InsertTitle {
            get {
                if (m_insertTitle == null) {
                    m_insertTitle = new RibbonCommand("InsertTitle", typeof(Ribbon), Localize.Me("Insert Title"), IconsBaseDir + "Title.png", IconsBaseDir + "Title.png", Localize.Me("Insert the title."));
                }
                return m_insertTitle;
            }
        }

        private static RibbonCommand m_insertDatabaseName;
        public static RibbonCommand InsertDatabaseName {
            get {
                if (m_insertDatabaseName == null) {
                    // Uses DatabaseName.png for both image arguments.
                    m_insertDatabaseName = new RibbonCommand("InsertDatabaseName", typeof(Ribbon), Localize.Me("Insert Database Name"), IconsBaseDir + "DatabaseName.png", IconsBaseDir + "DatabaseName.png", Localize.Me("Insert the database name."));
                }
                return m_insertDatabaseName;
            }
        }

        private static RibbonCommand m_insertSelection;
        public static RibbonCommand InsertSelection {
            get {
                if (m_insertSelection == null) {
                    // The icon file is Select.png, not a name derived from the command name, so
                    // icon and command names do not always line up.
                    m_insertSelection = new RibbonCommand("InsertSelection", typeof(Ribbon), Localize.Me("Insert Selection"), IconsBaseDir + "Select.png", IconsBaseDir + "Select.png", Localize.Me("Insert the current selection."));
                }
                return m_insertSelection;
            }
        }

        private static RibbonCommand m_insertImage;
        public static RibbonCommand InsertImage {
            get {
                if (m_insertImage == null) {
                    // Same pattern, with Image.png as the icon.
                    m_insertImage = new RibbonCommand("InsertImage", typeof(Ribbon), Localize.Me("Insert Image"), IconsBaseDir + "Image.png", IconsBaseDir + "Image.png", Localize.Me("Insert an image."));
                }
                return m_insertImage;
            }
        }
        
        private static RibbonCommand m_insertUserName;
        public static RibbonCommand InsertUserName {
            get {
                if (m_insertUserName == null) {
                    // Last insert command; its icon file is Users.png.
                    m_insertUserName = new RibbonCommand("InsertUserName", typeof(Ribbon), Localize.Me("Insert User Name"), IconsBaseDir + "Users.png", IconsBaseDir + "Users.png", Localize.Me("Insert the user name."));
                }
                return m_insertUserName;
            }
        } 
        #endregion

        #region Cell Color Fill Menu
        private static RibbonCommand m_applyBackground;
        public static RibbonCommand ApplyBackground {
            get {
                if (m_applyBackground == null) {
                    // The cell fill commands carry no icons and use the ImageSource overload with
                    // null values. Each color target has a pair: one command for the chosen color
                    // and one for the default.
                    m_applyBackground = new RibbonCommand("ApplyBackground", typeof(Ribbon), Localize.Me("Apply Background"), (ImageSource)null, (ImageSource)null, Localize.Me("Apply the selected color as Background."));
                }
                return m_applyBackground;
            }
        }

        private static RibbonCommand m_applyDefaultBackground;
        public static RibbonCommand ApplyDefaultBackground {
            get {
                if (m_applyDefaultBackground == null) {
                    // Default counterpart of ApplyBackground, following the same lazy pattern.
                    m_applyDefaultBackground = new RibbonCommand("ApplyDefaultBackground", typeof(Ribbon), Localize.Me("Apply Default Background"), (ImageSource)null, (ImageSource)null, Localize.Me("Reset the default Background color."));
                }
                return m_applyDefaultBackground;
            }
        }

        private static RibbonCommand m_applyForeground;
        public static RibbonCommand ApplyForeground {
            get {
                if (m_applyForeground == null) {
                    // Foreground pair begins here, matching the background pair's form.
                    m_applyForeground = new RibbonCommand("ApplyForeground", typeof(Ribbon), Localize.Me("Apply Foreground"), (ImageSource)null, (ImageSource)null, Localize.Me("Apply the selected color as Foreground."));
                }
                return m_applyForeground;
            }
        }

        private static RibbonCommand m_applyDefaultForeground;
        public static RibbonCommand ApplyDefaultForeground {
            get {
                if (m_applyDefaultForeground == null) {
                    m_applyDefaultForeground = new RibbonCommand("ApplyDefaultForeground", typeof(Ribbon), Localize.Me("Apply Default Foreground"), (ImageSource)null, (ImageSource)null, Localize.Me("Reset the default Foreground color."));
                }
                return m_applyDefaultForeground;
            }
        }
        #endregion

        #region Cell Alignment Menu
        private static RibbonCommand m_alignLeft;
        public static RibbonCommand AlignLeft {
            get {
                if (m_alignLeft == null) {
                    // Alignment commands skip IconsBaseDir and give a full pack URI into
                    // Images/WorkspaceIcons/32. The second image argument is a bare null. Because
                    // the first image argument is a string, only the string overload applies, so
                    // no cast is needed here, unlike the icon-free commands above.
                    m_alignLeft = new RibbonCommand("AlignLeft", typeof(Ribbon), Localize.Me("Left"), "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/32/AlignLefts.png", null, Localize.Me("Align the selected objects to the left."));
                }
                return m_alignLeft;
            }
        }

        private static RibbonCommand m_alignCenter;
        public static RibbonCommand AlignCenter {
            get {
                if (m_alignCenter == null) {
                    // Same full-URI form, with AlignCenters.png as the only image given.
                    m_alignCenter = new RibbonCommand("AlignCenter", typeof(Ribbon), Localize.Me("Center"), "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/32/AlignCenters.png", null, Localize.Me("Align the selected objects in center."));
                }
                return m_alignCenter;
            }
        }

        private static RibbonCommand m_alignRight;
        public static RibbonCommand AlignRight {
            get {
                if (m_alignRight == null) {
                    // Same full-URI form, with AlignRights.png.
                    m_alignRight = new RibbonCommand("AlignRight", typeof(Ribbon), Localize.Me("Right"), "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/32/AlignRights.png", null, Localize.Me("Align the selected objects to the right."));
                }
                return m_alignRight;
            }
        }

        private static RibbonCommand m_alignTop;
        public static RibbonCommand AlignTop {
            get {
                if (m_alignTop == null) {
                    // Vertical alignment begins here with AlignTops.png, again with null for the
                    // second image.
                    m_alignTop = new RibbonCommand("AlignTop", typeof(Ribbon), Localize.Me("Top"), "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/32/AlignTops.png", null, Localize.Me("Align top the selected objects to the top."));
                }
                return m_alignTop;
            }
        }

        private static RibbonCommand m_alignMiddle;
        public static RibbonCommand AlignMiddle {
            get {
                if (m_alignMiddle == null) {
                    // Same full-URI form, with AlignMiddles.png.
                    m_alignMiddle = new RibbonCommand("AlignMiddle", typeof(Ribbon), Localize.Me("Middle"), "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/32/AlignMiddles.png", null, Localize.Me("Align the selected objects to the middle."));
                }
                return m_alignMiddle;
            }
        }

        private static RibbonCommand m_alignBottom;
        public static RibbonCommand AlignBottom {
            get {
                if (m_alignBottom == null) {
                    // Same full-URI form, with AlignBottoms.png.
                    m_alignBottom = new RibbonCommand("AlignBottom", typeof(Ribbon), Localize.Me("Bottom"), "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/32/AlignBottoms.png", null, Localize.Me("Align the selected objects to the bottom."));
                }
                return m_alignBottom;
            }
        } 
        #endregion

        #region Cell Border Menu
        private static RibbonCommand m_applyBorder;
        public static RibbonCommand ApplyBorder {
            get {
                if (m_applyBorder == null) {
                    // The border pair mirrors the fill pairs: no icons, and one command for the
                    // chosen color and one for the default.
                    m_applyBorder = new RibbonCommand("ApplyBorder", typeof(Ribbon), Localize.Me("Apply Border"), (ImageSource)null, (ImageSource)null, Localize.Me("Apply the selected color as Border."));
                }
                return m_applyBorder;
            }
        }

        private static RibbonCommand m_applyDefaultBorder;
        public static RibbonCommand ApplyDefaultBorder {
            get {
                if (m_applyDefaultBorder == null) {
                    m_applyDefaultBorder = new RibbonCommand("ApplyDefaultBorder", typeof(Ribbon), Localize.Me("Apply Default Border"), (ImageSource)null, (ImageSource)null, Localize.Me("Reset the default Border color."));
                }
                return m_applyDefaultBorder;
            }
        } 
        #endregion

        #region Cell Text Menu
        private static RibbonCommand m_cellFontSize;
        public static RibbonCommand CellFontSize {
            get {
                if (m_cellFontSize == null) {
                    // Font size and family commands have no icons; like the other commands, each
                    // is built once on first read.
                    m_cellFontSize = new RibbonCommand("CellFontSize", typeof(Ribbon), Localize.Me("Font Size"), (ImageSource)null, (ImageSource)null, Localize.Me("Apply this font size."));
                }
                return m_cellFontSize;
            }
        }

        private static RibbonCommand m_cellFontFamily;
        public static RibbonCommand CellFontFamily {
            get {
                 if (m_cellFontFamily == null) {
                     // Same lazy null check as every other getter, creating the font family
                     // command on first access.
                     m_cellFontFamily = new RibbonCommand("CellFontFamily", typeof(Ribbon), Localize.Me("Font Family"), (ImageSource)null, (ImageSource)null, Localize.Me("Apply this font family."));
                }
                return m_cellFontFamily;
            }
        }
        #endregion
    }   
}
