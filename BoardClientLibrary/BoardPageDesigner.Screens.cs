using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardSharedStructures.BoardBaseClasses;
using BoardUtilities;

namespace BoardClientLibrary
{
    /// <summary>The controls selected on a screen, each framed while it is.</summary>
    public partial class BoardPageDesigner
    {
        private readonly List<UIElement> _selected = new List<UIElement>();

        public ReadOnlyCollection<UIElement> GetSelectedElements()
        {
            return _selected.AsReadOnly();
        }

        public void SelectControl(UIElement element)
        {
            if (element == null || _selected.Contains(element))
                return;
            _selected.Add(element);
            var layer = AdornerLayer.GetAdornerLayer(element);
            if (layer != null)
                layer.Add(new SelectionAdorner(element));
        }

        public void UnselectAll()
        {
            foreach (var element in _selected)
            {
                var layer = AdornerLayer.GetAdornerLayer(element);
                foreach (var adorner in (layer == null ? null : layer.GetAdorners(element)) ?? new Adorner[0])
                    if (adorner is SelectionAdorner)
                        layer.Remove(adorner);
            }
            _selected.Clear();
        }

        /// <summary>A dashed frame around a selected control.</summary>
        private class SelectionAdorner : Adorner
        {
            private static readonly Pen Frame = new Pen(Brushes.DodgerBlue, 1) { DashStyle = DashStyles.Dash };

            public SelectionAdorner(UIElement element) : base(element)
            {
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext dc)
            {
                dc.DrawRectangle(null, Frame, new Rect(AdornedElement.RenderSize));
            }
        }
    }

    /// <summary>Selection on any drawn screen; a screen that is not a page designer has none.</summary>
    public static class PageDesignerExtensions
    {
        public static void SelectControl(this IBoardPageDesigner page, UIElement element)
        {
            (page as BoardPageDesigner)?.SelectControl(element);
        }

        public static void UnselectAll(this IBoardPageDesigner page)
        {
            (page as BoardPageDesigner)?.UnselectAll();
        }

        public static ReadOnlyCollection<UIElement> GetSelectedElements(this IBoardPageDesigner page)
        {
            var designer = page as BoardPageDesigner;
            return designer == null ? new List<UIElement>().AsReadOnly() : designer.GetSelectedElements();
        }

        /// <summary>Draws the elements over the others of their panel (last of its children).</summary>
        public static void BringToFront(this IBoardToolboxControl control, UIElement[] elements)
        {
            Reorder(elements, (panel, e) => panel.Children.Add(e));
        }

        /// <summary>Draws the elements beneath the others of their panel (first of its children).</summary>
        public static void SendToBack(this IBoardToolboxControl control, UIElement[] elements)
        {
            Reorder(elements, (panel, e) => panel.Children.Insert(0, e));
        }

        private static void Reorder(UIElement[] elements, System.Action<Panel, UIElement> put)
        {
            foreach (var element in elements)
            {
                var panel = VisualTreeHelper.GetParent(element) as Panel;
                if (panel == null)
                    continue;
                panel.Children.Remove(element);
                put(panel, element);
            }
        }

        /// <summary>The control the user dropped in a container for one of its items: the item's content when the container framed it.</summary>
        public static object GetUserDroppedObject(this IBoardBaseContainerControl container, FrameworkElement item)
        {
            var frame = item as ContentControl;
            return frame != null && !(item is IBoardToolboxControl) && frame.Content is UIElement ? frame.Content : item;
        }
    }

    public static partial class BoardClientUtils
    {
        /// <summary>Lays out again the controls that the containers of the screen hold.</summary>
        public static void RearrangeAllContainers(Screen screen)
        {
            if (screen == null || screen.PageDesigner == null)
                return;
            foreach (var container in screen.PageDesigner.Children.OfType<IBoardBaseContainerControl>().OfType<UIElement>())
            {
                container.InvalidateMeasure();
                container.UpdateLayout();
            }
        }
    }
}
