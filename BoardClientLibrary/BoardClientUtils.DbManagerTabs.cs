/*
 * Collects the visual descendants of an element that are instances of a type. Each child is tested
 * and then searched itself, so matches come out in depth-first pre-order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace BoardClientLibrary
{
    public static partial class BoardClientUtils
    {
        /// <summary>The descendants of the element (in the visual tree) of the type, depth first.</summary>
        public static List<DependencyObject> FindControl(DependencyObject element, Type type)
        {
            var found = new List<DependencyObject>();
            // A null element gives an empty list.
            for (int i = 0; element != null && i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (type.IsInstanceOfType(child))
                    found.Add(child);
                // Matches are searched into as well, so a nested match follows its matching
                // ancestor.
                found.AddRange(FindControl(child, type));
            }
            return found;
        }
    }
}
