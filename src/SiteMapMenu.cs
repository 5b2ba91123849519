using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight.Messaging;

namespace TelriVio
{
    /// <summary>An item of the menu tree, with the items under it.</summary>
    public interface TreeAccordionItem<T>
    {
        ObservableCollection<T> Children { get; }
    }

    /// <summary>Does something to each item of the menu tree (TreeAccordionMenuItemViewModel.Accept).</summary>
    public interface ITreeAccordionItemVisitor
    {
        void Visit(TreeAccordionMenuItemViewModel menuItem);
    }

    /// <summary>The icon chosen for the view model that asked for it (null when the choice was cancelled).</summary>
    public class BoardIconMessage : global::ViewModelUtils.Message
    {
        public BoardIconMessage(Guid senderId, ImageBrush icon)
        {
            SenderId = senderId;
            Icon = icon;
        }

        public Guid SenderId { get; private set; }

        public ImageBrush Icon { get; private set; }
    }

    /// <summary>The screens (or screen templates) chosen for the view model that asked for them; none when cancelled.</summary>
    public class ScreensListMessage : global::ViewModelUtils.Message
    {
        public ScreensListMessage(Guid senderId, Dictionary<Guid, string> screensList, ScreenType screenType)
        {
            SenderId = senderId;
            ScreensList = screensList;
            ScreenType = screenType;
        }

        public Guid SenderId { get; private set; }

        public Dictionary<Guid, string> ScreensList { get; private set; }

        public ScreenType ScreenType { get; private set; }
    }

    /// <summary>Asks the sliding panel to give the focus back to its menu.</summary>
    public class SetFocusToSlidingPanelMenu : global::ViewModelUtils.Message
    {
    }

    /// <summary>The dialogs the view models open through ServiceLocator.DialogService; each answers with a message.</summary>
    public class DialogService : IDialogService
    {
        /// <summary>Picks an image as icon; answers with a BoardIconMessage to the sender.</summary>
        public void ShowSelectBoardIconDialog(Guid senderId, ImageBrush icon)
        {
            var picker = new CustomBackgroundConfigurationWindow(icon, BackgroundTabs.Images, true);
            var window = new BoardModalWindow(picker, picker.OkButton, picker.CancelButton) { Title = Localize.Me("Icon") };
            window.WindowClosed += (s, args) => Messenger.Default.Send(new BoardIconMessage(senderId, args.ClickedClosingButton == picker.OkButton ? picker.TempProperties as ImageBrush : null));
            window.ShowDialog();
        }

        /// <summary>Picks screens (or screen templates) of the current capsule; the dialog answers with a ScreensListMessage.</summary>
        public void ShowOpenScreensDialog(Guid senderId, ScreenType screenType)
        {
            var dialog = new OpenScreensDialog(screenType == ScreenType.Masks ? ScreenType.Masks : ScreenType.Screen, senderId);
            new BoardModalWindow(dialog, dialog.OkButton, dialog.CancelButton) { Title = Localize.Me("Screens") }.ShowDialog(360, 420, true);
        }
    }

    /// <summary>A faded copy of the dragged element that follows the mouse over the element it is dragged on.</summary>
    public class DragAdorner : Adorner
    {
        private readonly Rectangle _child;
        private double _left;
        private double _top;

        public DragAdorner(UIElement adornedElement, UIElement dragged)
            : this(adornedElement, dragged.RenderSize, new VisualBrush(dragged))
        {
        }

        public DragAdorner(UIElement adornedElement, Size size, Brush brush)
            : base(adornedElement)
        {
            _child = new Rectangle { Width = size.Width, Height = size.Height, Fill = brush, IsHitTestVisible = false };
            AddVisualChild(_child);
            IsHitTestVisible = false;
        }

        public void SetOffsets(double left, double top)
        {
            _left = left;
            _top = top;
            var layer = Parent as AdornerLayer;
            if (layer != null)
                layer.Update(AdornedElement);
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(_left, _top));
            return result;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _child.Measure(constraint);
            return _child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _child.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return _child;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }
    }
}

namespace TreeAccordionMenuStructures
{
}

namespace objectIDList
{
}

namespace TelriVio.EvvaRex.BoardSitemapCreatorViews
{
}

namespace TelriVio.FastTrack.ViewModel
{
}
