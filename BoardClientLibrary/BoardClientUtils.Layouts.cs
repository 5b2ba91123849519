using System;
using System.Windows;
using System.Windows.Media;
using BoardSharedStructures;

namespace BoardClientLibrary
{
    public static partial class BoardClientUtils
    {
        /// <summary>The nearest element of the given type above the element, through the visual tree or else the logical one; null when there is none.</summary>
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
            return (element is Visual ? VisualTreeHelper.GetParent(element) : null) ?? LogicalTreeHelper.GetParent(element);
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
