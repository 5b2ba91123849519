using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows;

namespace TelriVio.TreeListView
{
    /// <summary>
    /// Used to determine what is being hit when the mouse is moved over a list view
    /// </summary>
    public class VisualHitTest
    {
        /// <summary>
        /// Holds the result of the last query, so each instance serves one query at a time.
        /// </summary>
        DependencyObject m_TempControl;

        /// <summary>
        /// Returns a control object which is being hit
        /// </summary>
        /// <param name="source">Control object on which the hit test is to be performed</param>
        /// <returns>dependency object for any visual element coming under the hit test.</returns>
        public DependencyObject FindHitTestControl<Source,ItemType>(Source source) where Source: System.Windows.Media.Visual, IInputElement where ItemType:DependencyObject
        {
            // Hit-tests at the mouse position relative to source. Returns the first visited
            // element of type ItemType, or null if none is met before the walk stops.
            VisualTreeHelper.HitTest(source, new HitTestFilterCallback(FilterHitTestResultsCallback<ItemType>), new HitTestResultCallback(HitTestResultCallback), new PointHitTestParameters(Mouse.PrimaryDevice.GetPosition(source as IInputElement)));                                                                   
            return m_TempControl;
        }

        private HitTestFilterBehavior FilterHitTestResultsCallback<ItemType>(DependencyObject target) where ItemType:DependencyObject
        {
            // Cleared on every visited element, so only a match that stops the walk is returned.
            m_TempControl = null;
            if (target is ItemType)
            {
                m_TempControl = (FrameworkElement)target;
                return HitTestFilterBehavior.Stop;
            }
            return HitTestFilterBehavior.Continue;
        }
        private HitTestResultBehavior HitTestResultCallback(HitTestResult result)
        {
            // The walk ends at the first hit.
            return HitTestResultBehavior.Stop;
        }

    }

    
}
