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
    /// <summary>An item of a sliding panel's tree (menu, cart), with the items under it as its own Children.</summary>
    public interface TreeAccordionItem<T>
    {
    }

    /// <summary>Does something to each item of the menu tree (TreeAccordionMenuItemViewModel.Accept).</summary>
    public interface ITreeAccordionItemVisitor
    {
        void Visit(TreeAccordionMenuItemViewModel menuItem);
    }

    /// <summary>The icon chosen for the view model that asked for it (none is sent when the choice is cancelled).</summary>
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
