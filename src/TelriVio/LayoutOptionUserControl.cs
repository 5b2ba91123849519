/*
 * Base control for layout option tabs: its data context is the layout being edited, and subclasses
 * call NotifyStoplightChanged to raise StopLightChangeEvent with the control as sender.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using BoardSharedStructures;

namespace TelriVio
{
    public class LayoutOptionUserControl : UserControl, ILayoutOptionsTab
    {

        #region Events

        public event RoutedEventHandler StopLightChangeEvent;

        #endregion

        public Layout TempUserLayout
        {
            // The cast throws if DataContext holds anything other than a Layout; a null
            // DataContext gives null.
            get { return (Layout)this.DataContext; }
        }

        #region protected methods

        protected void NotifyStoplightChanged()
        {
            if (StopLightChangeEvent != null)
                this.StopLightChangeEvent(this, new RoutedEventArgs());
        }

        #endregion

    }
}
