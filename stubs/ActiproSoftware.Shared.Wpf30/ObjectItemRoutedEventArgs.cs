// Stand-in for the Actipro ObjectItemRoutedEventArgs (vendor library not served by any registry): routed event data carrying one item.
using System;
using System.Windows;

namespace ActiproSoftware.Windows
{
    public class ObjectItemRoutedEventArgs : RoutedEventArgs
    {
        public ObjectItemRoutedEventArgs(RoutedEvent routedEvent, object source, object item)
            : base(routedEvent, source)
        {
            Item = item;
        }

        public object Item { get; private set; }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((EventHandler<ObjectItemRoutedEventArgs>)genericHandler)(genericTarget, this);
        }
    }
}
