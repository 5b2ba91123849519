// Stand-in for the Telerik RadTreeView and RadPanelBar (vendor library not served by any registry): WPF tree views whose items the user drags onto other items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A WPF TreeView whose items can be dragged onto other items (or onto empty space, which moves them to
    /// the top level). PreviewDragEnded comes first; handling it cancels the move and DragEnded.
    /// </summary>
    public class RadTreeView : TreeView
    {
        public static readonly RoutedEvent PreviewDragEndedEvent = EventManager.RegisterRoutedEvent(
            "PreviewDragEnded", RoutingStrategy.Tunnel, typeof(EventHandler<RadTreeViewDragEndedEventArgs>), typeof(RadTreeView));

        public static readonly RoutedEvent DragEndedEvent = EventManager.RegisterRoutedEvent(
            "DragEnded", RoutingStrategy.Bubble, typeof(EventHandler<RadTreeViewDragEndedEventArgs>), typeof(RadTreeView));

        private RadTreeViewItem pressedItem;
        private Point pressedPoint;

        public RadTreeView()
        {
            AllowDrop = true;
            SelectedItems = new ObservableCollection<object>();
        }

        public event EventHandler<RadTreeViewDragEndedEventArgs> PreviewDragEnded
        {
            add { AddHandler(PreviewDragEndedEvent, value); }
            remove { RemoveHandler(PreviewDragEndedEvent, value); }
        }

        public event EventHandler<RadTreeViewDragEndedEventArgs> DragEnded
        {
            add { AddHandler(DragEndedEvent, value); }
            remove { RemoveHandler(DragEndedEvent, value); }
        }

        /// <summary>
        /// The selected item, kept as a list; empty when nothing is selected.
        /// </summary>
        public ObservableCollection<object> SelectedItems { get; }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadTreeViewItem;
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            SelectedItems.Clear();
            if (e.NewValue != null)
            {
                SelectedItems.Add(e.NewValue);
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            pressedItem = ItemAt(e.OriginalSource as DependencyObject);
            pressedPoint = e.GetPosition(this);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (pressedItem == null || e.LeftButton != MouseButtonState.Pressed || !DragGesture.Started(pressedPoint, e.GetPosition(this)))
            {
                return;
            }

            var item = pressedItem;
            pressedItem = null;
            System.Windows.DragDrop.DoDragDrop(item, new DataObject(typeof(RadTreeViewItem), item), DragDropEffects.Move);
        }

        protected override void OnDrop(System.Windows.DragEventArgs e)
        {
            var dragged = e.Data.GetData(typeof(RadTreeViewItem)) as RadTreeViewItem;
            if (dragged == null || dragged.ParentOfType<RadTreeView>() != this)
            {
                base.OnDrop(e);
                return;
            }

            e.Handled = true;
            var target = ItemAt(e.OriginalSource as DependencyObject);
            if (target == dragged || (target != null && dragged.IsAncestorOf(target)))
            {
                return;
            }

            var preview = new RadTreeViewDragEndedEventArgs(PreviewDragEndedEvent, this, target);
            RaiseEvent(preview);
            if (preview.Handled)
            {
                return;
            }

            var parent = ItemsControl.ItemsControlFromItemContainer(dragged);
            ItemsSourceMover.Move(parent.ItemContainerGenerator.ItemFromContainer(dragged), parent, (ItemsControl)target ?? this);
            RaiseEvent(new RadTreeViewDragEndedEventArgs(DragEndedEvent, this, target));
        }

        private static RadTreeViewItem ItemAt(DependencyObject element)
        {
            return element as RadTreeViewItem ?? element?.ParentOfType<RadTreeViewItem>();
        }
    }

    public class RadTreeViewItem : TreeViewItem
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadTreeViewItem;
        }
    }

    public class RadTreeViewDragEndedEventArgs : RadRoutedEventArgs
    {
        public RadTreeViewDragEndedEventArgs(RoutedEvent routedEvent, object source, RadTreeViewItem targetDropItem)
            : base(routedEvent, source)
        {
            TargetDropItem = targetDropItem;
        }

        /// <summary>
        /// The item the dragged item was dropped on; null when it was dropped outside every item.
        /// </summary>
        public RadTreeViewItem TargetDropItem { get; }
    }
}

namespace Telerik.Windows.Controls.Navigation
{
    /// <summary>
    /// An accordion menu: a RadTreeView whose top-level items are the groups of the panel.
    /// </summary>
    public class RadPanelBar : RadTreeView
    {
        /// <summary>
        /// The scroll viewer of the panel's template (the outermost one), or null before the template is applied.
        /// </summary>
        public ScrollViewer ScrollViewer
        {
            get
            {
                var pending = new Queue<DependencyObject>();
                pending.Enqueue(this);
                while (pending.Count > 0)
                {
                    var current = pending.Dequeue();
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                    {
                        var child = VisualTreeHelper.GetChild(current, i);
                        if (child is ScrollViewer viewer)
                        {
                            return viewer;
                        }

                        pending.Enqueue(child);
                    }
                }

                return null;
            }
        }
    }
}

namespace Telerik.Windows.Data
{
    /// <summary>
    /// Moves an item from one items control's list to another's: between their ItemsSource lists when the
    /// first is data bound, else between their Items. Lists that are missing or cannot change are left as they are.
    /// </summary>
    internal static class ItemsSourceMover
    {
        internal static void Move(object item, ItemsControl from, ItemsControl to)
        {
            bool bound = from.ItemsSource != null;
            var source = ListOf(from, bound);
            var target = ListOf(to, bound);
            if (source == null || target == null || source.IsReadOnly || target.IsReadOnly || source.IsFixedSize || target.IsFixedSize)
            {
                return;
            }

            source.Remove(item);
            target.Add(item);
        }

        private static IList ListOf(ItemsControl control, bool bound)
        {
            return bound ? control.ItemsSource as IList : control.Items;
        }
    }
}
