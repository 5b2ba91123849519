/*
 * A text box that re-reads a bound property from its source right after a binding writes it, so
 * any change the source makes to the value shows back in the box.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;

namespace TelriVio.TreeListView
{
    public class NotifiedOnSourceUpdateTextBox : TextBox
    {
        public NotifiedOnSourceUpdateTextBox()
        {
            this.SourceUpdated += new EventHandler<System.Windows.Data.DataTransferEventArgs>(NotifiedOnSourceUpdateTextBox_SourceUpdated);
        }

        void NotifiedOnSourceUpdateTextBox_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            if (sender is FrameworkElement)
            {
                // e.Property names the property that was written, so only that binding is
                // refreshed.
                BindingExpression tbEx = ((FrameworkElement)sender).GetBindingExpression(e.Property);
                tbEx.UpdateTarget();
            }
        }
    }
}
