/*
 * Blocks the closing of a settings window while a field holds an invalid value. Configuration
 * controls that are DependencyObjects are checked, with all their visual descendants, for WPF
 * validation errors; on the first error found a warning is shown and the routed event is marked
 * handled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BoardSharedStructures;
using BoardSharedStructures.BoardBaseClasses;
using BoardUtilities.Globalization;

namespace BoardClientLibrary
{
    public static partial class BoardClientUtils
    {
        /// <summary>Keeps a settings window open (e.Handled) while a field of its configuration controls holds a value that is not valid.</summary>
        public static void CheckSettings(ref RoutedEventArgs e, List<IConfigurationControl> controls)
        {
            // A null list, or no errors, leaves the event untouched; controls that are not
            // DependencyObjects are skipped by OfType.
            if (controls == null || !controls.OfType<DependencyObject>().Any(HasError))
                return;
            ServiceLocator.MessageBoxService.Show(Localize.Me("Some settings have values that are not valid."), Localize.Me("Settings"), MessageBoxButton.OK, MessageBoxImage.Warning, false);
            e.Handled = true;
        }

        private static bool HasError(DependencyObject element)
        {
            // The element itself is tested before its children, and the search stops at the first
            // error.
            if (Validation.GetHasError(element))
                return true;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
                if (HasError(VisualTreeHelper.GetChild(element, i)))
                    return true;
            return false;
        }
    }
}
