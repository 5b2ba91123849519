/*
 * Declares the workspace's routed UI commands as static readonly fields of the partial class, next
 * to the icon folder's address. A RoutedUICommand holds no handler of its own: WPF routes it from
 * the command target up the element tree until a CommandBinding for the same instance handles it,
 * and where no binding is found its CanExecute is false, so the buttons bound to it are disabled.
 */
using System.Windows.Input;

namespace BoardClientLibrary
{
    /// <summary>The commands that the workspace of the main window handles.</summary>
    public static partial class WorkspaceCommands
    {
        /// <summary>Shows its parameter, a Notification.</summary>
        public static readonly RoutedUICommand ShowNotification = new RoutedUICommand("Show Notification", "ShowNotification", typeof(WorkspaceCommands));
        /// <summary>
        /// The first constructor argument is the text a bound menu item shows when it sets no
        /// header of its own; the second is the command's name, which in this file always matches
        /// the field's name.
        /// </summary>
        public static readonly RoutedUICommand Disconnect = new RoutedUICommand("Disconnect", "Disconnect", typeof(WorkspaceCommands));
        public static readonly RoutedUICommand CloseCapsule = new RoutedUICommand("Close Capsule", "CloseCapsule", typeof(WorkspaceCommands));

        /// <summary>The folder of the workspace icons, e.g. IconsBaseDir + "32/Key.png".</summary>
        public const string IconsBaseDir = "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/";

        /// <summary>Commands that the options page handles itself.</summary>
        public static readonly RoutedUICommand ThemeBlack = new RoutedUICommand("ThemeBlack", "ThemeBlack", typeof(WorkspaceCommands));
        /// <summary>
        /// Every theme command is a separate instance, so each needs a CommandBinding of its own;
        /// one binding does not catch them all.
        /// </summary>
        public static readonly RoutedUICommand ThemeBlue = new RoutedUICommand("ThemeBlue", "ThemeBlue", typeof(WorkspaceCommands));
        public static readonly RoutedUICommand ThemeSilver = new RoutedUICommand("ThemeSilver", "ThemeSilver", typeof(WorkspaceCommands));
        public static readonly RoutedUICommand ThemeClassic = new RoutedUICommand("ThemeClassic", "ThemeClassic", typeof(WorkspaceCommands));
        public static readonly RoutedUICommand ThemeAero = new RoutedUICommand("ThemeAero", "ThemeAero", typeof(WorkspaceCommands));
        public static readonly RoutedUICommand ThemeHighContrast = new RoutedUICommand("ThemeHighContrast", "ThemeHighContrast", typeof(WorkspaceCommands));
        public static readonly RoutedUICommand ThemeLunaHome = new RoutedUICommand("ThemeLunaHome", "ThemeLunaHome", typeof(WorkspaceCommands));
        public static readonly RoutedUICommand ThemeLunaMetallic = new RoutedUICommand("ThemeLunaMetallic", "ThemeLunaMetallic", typeof(WorkspaceCommands));
        public static readonly RoutedUICommand ThemeLunaNormal = new RoutedUICommand("ThemeLunaNormal", "ThemeLunaNormal", typeof(WorkspaceCommands));
        public static readonly RoutedUICommand ThemeRoyale = new RoutedUICommand("ThemeRoyale", "ThemeRoyale", typeof(WorkspaceCommands));
        /// <summary>
        /// These texts are the bare names with no spaces, so a control that shows the command's own
        /// text shows, for example, "ClearSlidingPanelSettings".
        /// </summary>
        public static readonly RoutedUICommand ClearCache = new RoutedUICommand("ClearCache", "ClearCache", typeof(WorkspaceCommands));
        public static readonly RoutedUICommand ClearImageCache = new RoutedUICommand("ClearImageCache", "ClearImageCache", typeof(WorkspaceCommands));
        public static readonly RoutedUICommand ClearSlidingPanelSettings = new RoutedUICommand("ClearSlidingPanelSettings", "ClearSlidingPanelSettings", typeof(WorkspaceCommands));
    }
}
