/*
 * Exposes five ribbon commands for the settings view, each built on the first read of its property
 * and then cached in a private static field, so every later read returns the same instance. Every
 * command is constructed the same way: a string identifier matching the property name,
 * typeof(SettingsView) as its owner type, a localized display text, two null arguments and a
 * localized empty string.
 */
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using BoardSharedStructures.FastTrack;
using TelriVio.FastTrack.View;
using BoardUtilities.Globalization;

namespace TelriVio.FastTrack.ViewModel
{
    public static class SettingsCommands
    {
        private static RibbonCommand createHierarchies;
        /// <summary>
        /// The ?? assigns the backing field only while it is null, so the constructor runs once and
        /// the identifier "CreateHierarchies" stays tied to this one object.
        /// </summary>
        public static RibbonCommand CreateHierarchies
        {
            get
            {
                return createHierarchies ?? (createHierarchies = new RibbonCommand("CreateHierarchies", typeof(SettingsView), Localize.Me("Create Hierarchies"), null, null, Localize.Me("")));
            }
        }

        private static RibbonCommand maxItemNrMultiplier;
        public static RibbonCommand MaxItemNrMultiplier
        {
            get
            {
                return maxItemNrMultiplier ?? (maxItemNrMultiplier = new RibbonCommand("MaxItemNrMultiplier", typeof(SettingsView), Localize.Me("Max Item Number Multiplier"), null, null, Localize.Me("")));
            }
        }

        private static RibbonCommand scanForSparsity;
        public static RibbonCommand ScanForSparsity
        {
            get
            {
                return scanForSparsity ?? (scanForSparsity = new RibbonCommand("ScanForSparsity", typeof(SettingsView), Localize.Me("Scan for Sparsity"), null, null, Localize.Me("")));
            }
        }

        private static RibbonCommand sparsityUpperLimit;
        public static RibbonCommand SparsityUpperLimit
        {
            get
            {
                // The property and identifier say SparsityUpperLimit while the displayed text is
                // "Density Threshold"; code that matches on the identifier must use the former.
                return sparsityUpperLimit ?? (sparsityUpperLimit = new RibbonCommand("SparsityUpperLimit", typeof(SettingsView), Localize.Me("Density Threshold"), null, null, Localize.Me("")));
            }
        }

        private static RibbonCommand aggregatedVersion;
        public static RibbonCommand AggregatedVersion
        {
            get
            {
                return aggregatedVersion ?? (aggregatedVersion = new RibbonCommand("AggregatedVersion", typeof(SettingsView), Localize.Me("Aggregated Versions"), null, null, Localize.Me("")));
            }
        }
    }
}
