using System;
using System.Windows;
using System.Windows.Media;
using BoardSharedStructures;

namespace BoardClientLibrary
{
    public static partial class BoardClientUtils
    {
        /// <summary>
        /// The nearest element of the given type above the element, through the logical tree or, where an
        /// element has no logical parent (in a template), the visual one; null when there is none. The
        /// logical tree leads out of popups.
        /// </summary>
        public static DependencyObject FindParent(DependencyObject element, Type type)
        {
            for (var parent = Parent(element); parent != null; parent = Parent(parent))
                if (type.IsInstanceOfType(parent))
                    return parent;
            return null;
        }

        private static DependencyObject Parent(DependencyObject element)
        {
            if (element == null)
                return null;
            return LogicalTreeHelper.GetParent(element) ?? (element is Visual ? VisualTreeHelper.GetParent(element) : null);
        }

        public static HorizontalAlign ToHorizontalAlign(TextAlignment alignment)
        {
            return alignment == TextAlignment.Right ? HorizontalAlign.RIGHT : alignment == TextAlignment.Center ? HorizontalAlign.CENTER : HorizontalAlign.LEFT;
        }

        public static TextAlignment ToTextAlignment(HorizontalAlign alignment)
        {
            return alignment == HorizontalAlign.RIGHT ? TextAlignment.Right : alignment == HorizontalAlign.CENTER ? TextAlignment.Center : TextAlignment.Left;
        }
    }
}
