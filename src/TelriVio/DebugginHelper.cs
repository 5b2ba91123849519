/*
 * Builds plain-text dumps of a WPF element tree for debugging, one line per element, with the ID
 * of any BoardBaseControl in front. GetVisualTree follows the visual tree through
 * VisualTreeHelper. GetLogicalTree and NavigateUIStructure call each other recursively and find
 * children by reflection, trying Children, then Child, then Content. Each FrameworkElement visited
 * has its layout forced first, and the walk stops with an exception if arrangement is still
 * invalid, so it must be called after layout has run.
 */
namespace TelriVio
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Media;

    using BoardBaseClasses;

    using BoardUtilities;
    using BoardUtilities.Globalization;

    /// <summary>
    /// The debuggin helper.
    /// </summary>
    public class DebugginHelper
    {
        #region Public Methods and Operators

        /// <summary>
        /// The get visual tree.
        /// </summary>
        /// <param name="childUiEl">
        /// The child ui el.
        /// </param>
        /// <returns>
        /// System.String.
        /// </returns>
        /// <exception cref="Exception">Exception.</exception>
        public static string GetVisualTree(DependencyObject childUiEl)
        {
            // Non-FrameworkElement objects skip the layout check and are walked as they are.
            if (childUiEl is FrameworkElement)
            {
                var el = childUiEl as FrameworkElement;
                // UpdateLayout forces a synchronous measure and arrange pass, so an element that
                // can be laid out now is no longer reported as unmeasured.
                el.UpdateLayout();
                if (!el.IsArrangeValid)
                {
                    throw new
                        Exception(
                        Localize.Me(
                            "(debug) The element has not yet been measured. The complete control hierarchy has not yet been created. You need to perform this operation after the layout has been determined (for example in the OnRender method)"));
                }

              
            }

            // Stays empty for a leaf, so a leaf child contributes its own text followed by two
            // line breaks.
            string output = string.Empty;
            // The child count is read once, before the loop, and then used as the bound for every
            // index.
            for (int i = 0, number = VisualTreeHelper.GetChildrenCount(childUiEl); i < number; i++)
            {
                DependencyObject dependencyObject = VisualTreeHelper.GetChild(childUiEl, i);
                // Only BoardBaseControl children get their ID and a " - " separator before their
                // ToString text.
                if (dependencyObject is BoardBaseControl)
                {
                    output = output + ((BoardBaseControl)dependencyObject).ID + " - ";
                }

                // Depth-first recursion: each child's whole subtree is appended straight after the
                // child's own line, with no indentation between levels.
                output = output + dependencyObject + "\r\n"
                         + GetVisualTree(dependencyObject) + "\r\n";
            }

            return output;
        }

        /// <summary>
        /// The get logical tree.
        /// </summary>
        /// <param name="child">
        /// The child.
        /// </param>
        /// <returns>
        /// System.String.
        /// </returns>
        public static string GetLogicalTree(UIElement child)
        {
            string str = "";
            // Checked only on the element passed in; elements found deeper by NavigateUIStructure
            // get no ID prefix.
            if (child is BoardBaseControl)
            {
                str += ((BoardBaseControl)child).ID + " - ";
            }

            // With a null child this adds an empty string, because NavigateUIStructure returns ""
            // for null.
            str += NavigateUIStructure(child);

            return str;
        }

        /// <summary>
        /// The get logical tree.
        /// </summary>
        /// <param name="children">
        /// The children.
        /// </param>
        /// <returns>
        /// System.String.
        /// </returns>
        public static string GetLogicalTree(System.Windows.Controls.UIElementCollection children)
        {
            string str = "";
            foreach (UIElement child in children)
            {
                // Each element of the collection is walked in turn, and a line break ends each
                // subtree.
                str += NavigateUIStructure(child) + "\r\n";
            }

            return str;
        }

        #endregion

        #region Methods

        [SuppressMessage(
            "Microsoft.Maintainability", 
            "CA1502:AvoidExcessiveComplexity", 
            Justification = "Reviewed. Suppression is OK here.")]
        private static string NavigateUIStructure(UIElement el)
        {
            // Null fails this type test, so the null check below is still reached for a null
            // element.
            if (el is FrameworkElement)
            {
                var element = el as FrameworkElement;
                element.UpdateLayout();
                if (!element.IsArrangeValid)
                {
                    throw new
                        Exception(
                        Localize.Me(
                            "(debug) The element has not yet been measured. The complete control hierarchy has not yet been created. You need to perform this operation after the layout has been determined (for example in the OnRender method)"));
                }

               
            }

            // Returning "" lets a Child or Content property that holds null end the recursion
            // without output.
            if (el == null)
            {
                return "";
            }

            // handle visual elements
            if (el.GetType().GetProperty("Children") != null)
            {
                // Children is tried first, so an element that also has Child or Content is walked
                // only through its Children collection.
                return el.GetType() + "\r\n"
                       + GetLogicalTree(
                           (System.Windows.Controls.UIElementCollection)
                           el.GetType().GetProperty("Children").GetValue(el, null));
            }

            // handle UIElement.Child property
            if (el.GetType().GetProperty("Child") != null)
            {
                return el.GetType() + "\r\n"
                       + GetLogicalTree((UIElement)el.GetType().GetProperty("Child").GetValue(el, null));
            }

            // handle CONTENT property
            if (el.GetType().GetProperty("Content") != null)
            {
                // The value is read by reflection, so any type that exposes a public Content
                // property is handled, not just ContentControl.
                var cntnt = el.GetType().GetProperty("Content").GetValue(el, null);
                if (cntnt != null)
                {
                    // UIElement content is listed under its own type name, and the host element's
                    // type is left out of the output.
                    if (cntnt is UIElement)
                    {
                        return cntnt.GetType() + "\r\n" + GetLogicalTree((UIElement)cntnt);
                    }

                    if (!(cntnt is String))
                    {
                        // Content that is neither a UIElement nor a string shows its type name in
                        // a message box, then falls through and returns the host element's type
                        // line.
                        BoardMessageBox.Show(cntnt.GetType().ToString());
                    }
                    else
                    {
                        return cntnt.GetType() + "\r\n";
                    }
                }
            }

            // Reached by elements with none of the three properties, by null Content, and by the
            // message-box case above.
            return el.GetType() + "\r\n";
        }   

        #endregion
    }
}
