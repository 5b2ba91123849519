/*
 * Shows one entity through a data template and keeps the owner object given at construction; the
 * viewer creates one per drawn entity and reads the entity back from Content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using BoardSilverlightSharedStructures;

namespace HierarchicalGraph
{
    public class BoardGraphNode : ContentPresenter
    {
        public object Owner { get; private set; }

        public BoardGraphNode(IEntity entity, object owner, DataTemplate template)
        {
            this.Content = entity;
            this.ContentTemplate = template;
            Owner = owner;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // Lays out the content at its measured size rather than the size the panel offers.
            Size ret = base.ArrangeOverride(this.DesiredSize);
            return ret;
        }
    }
}
