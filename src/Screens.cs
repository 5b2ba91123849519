using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using BoardUtilities;

// Namespaces the sliding panel's files import that hold none of the types they use.
namespace ScriptManager { }
namespace BoardProcedures.EntityDims { }
namespace KeyFileController { }
namespace BoardGoal { }

namespace ViewModelUtils
{
    /// <summary>The database the workspace (or a panel) works on changed.</summary>
    public class DatabaseChangedMessage : Message
    {
        public DatabaseChangedMessage(string database)
        {
            Database = database;
        }

        public string Database { get; private set; }
    }
}

namespace TelriVio
{
    /// <summary>A layout drop area: what it holds of its control's layout, and what may be dropped on it.</summary>
    public interface ILayoutDropTargetViewModel
    {
        IBoardToolboxControlWithLayout OwnerControl { get; set; }

        bool CanDropItem(ReportConfiguratorItem droppedItem);

        void ResetDroppability();

        bool ContentDropped(ReportConfiguratorItem droppedItem, int position);

        void LayoutEdited();

        void Refresh();
    }

    /// <summary>Does something to each item of the cart (CartItem.Accept).</summary>
    public interface CartItemVisitor
    {
        void Visit(CartItem cartItem);
    }

    /// <summary>An item of a tree that gives its children to whoever walks it.</summary>
    public interface IVisitableItem
    {
        IEnumerable GetChildren();
    }

    /// <summary>The kinds of sparkline: bars, or a line along periods.</summary>
    public enum SparklineType
    {
        Normal,
        Temporal
    }

    /// <summary>Where an item of a menu leads.</summary>
    public enum NavigationType
    {
        None,
        Folder,
        Screen
    }

    /// <summary>Makes the lists a view model gives its view.</summary>
    public abstract class PortabilityFactory
    {
        public abstract Collection<T> CreateList<T>();
    }

    /// <summary>A drag of a Layout panel's item started; the layouts on the current screen show their drop areas.</summary>
    public class LayoutDragStartedMessage : global::ViewModelUtils.Message
    {
        public LayoutDragStartedMessage(ReportConfiguratorItem draggedObject)
        {
            DraggedObject = draggedObject;
        }

        public ReportConfiguratorItem DraggedObject { get; private set; }
    }

    public class LayoutDragCompletedMessage : global::ViewModelUtils.Message
    {
    }

    /// <summary>Something happened to the drop area of that Id.</summary>
    public abstract class LayoutDropAreaMessage : global::ViewModelUtils.Message
    {
        protected LayoutDropAreaMessage(Guid controlId)
        {
            ControlId = controlId;
        }

        public Guid ControlId { get; private set; }
    }

    public class LayoutDragEnteredMessage : LayoutDropAreaMessage
    {
        public LayoutDragEnteredMessage(Guid controlId) : base(controlId) { }
    }

    public class LayoutDragLeftMessage : LayoutDropAreaMessage
    {
        public LayoutDragLeftMessage(Guid controlId) : base(controlId) { }
    }

    public class LayoutDragOpenedMessage : LayoutDropAreaMessage
    {
        public LayoutDragOpenedMessage(Guid controlId) : base(controlId) { }
    }

    /// <summary>The layout of the control of that Id was changed and is to run again.</summary>
    public class LayoutNeedsRefreshingMessage : LayoutDropAreaMessage
    {
        public LayoutNeedsRefreshingMessage(Guid controlId) : base(controlId) { }
    }

    /// <summary>The Edit command of the Layout panel: the layouts on the current screen show their drop areas.</summary>
    public class ShowLayoutDropTargetsMessage : global::ViewModelUtils.Message
    {
    }

    /// <summary>The drop areas place themselves again (the window moved or was activated).</summary>
    public class InvalidateLayoutDropTargetPositionMessage : global::ViewModelUtils.Message
    {
        public bool ForceIsActive { get; set; }

        public bool DelayNeeded { get; set; }
    }

    /// <summary>A layout of the screen of that Guid was changed.</summary>
    public class LayoutModifiedMessage : global::ViewModelUtils.Message
    {
        public LayoutModifiedMessage(Guid screen)
        {
            Screen = screen;
        }

        public Guid Screen { get; private set; }
    }

    /// <summary>An item dragged from a drop area was dropped on another.</summary>
    public class ItemDroppedMessage : global::ViewModelUtils.Message
    {
        public ItemDroppedMessage(ReportConfiguratorItem draggedObject)
        {
            DraggedObject = draggedObject;
        }

        public ReportConfiguratorItem DraggedObject { get; private set; }
    }

    /// <summary>The capsule open in the workspace (null when none is).</summary>
    public class CurrentCapsuleMessage : global::ViewModelUtils.Message
    {
        public CurrentCapsuleMessage(Capsule currentCapsule)
        {
            CurrentCapsule = currentCapsule;
        }

        public Capsule CurrentCapsule { get; private set; }
    }

    /// <summary>The screen of the selected workspace tab (null when none is).</summary>
    public class CurrentScreenMessage : global::ViewModelUtils.Message
    {
        public CurrentScreenMessage(Screen currentScreen)
        {
            CurrentScreen = currentScreen;
        }

        public Screen CurrentScreen { get; private set; }
    }

    /// <summary>Whether the screens are being edited.</summary>
    public class IsDesignModeMessage : global::ViewModelUtils.Message
    {
        public IsDesignModeMessage(bool isDesignMode)
        {
            IsDesignMode = isDesignMode;
        }

        public bool IsDesignMode { get; private set; }
    }

    /// <summary>What the crawler found on the database.</summary>
    public class CrawlerResultsMessage : global::ViewModelUtils.Message
    {
        public CrawlerResultsMessage(string defaultDatabase, List<ICrawlerResult> results)
        {
            DefaultDatabase = defaultDatabase;
            Results = results;
        }

        public string DefaultDatabase { get; private set; }

        public List<ICrawlerResult> Results { get; private set; }
    }

    public class ClearCrawlerResultsMessage : global::ViewModelUtils.Message
    {
    }

    /// <summary>The client connected to a server.</summary>
    public class ServerConnectedMessage : global::ViewModelUtils.Message
    {
    }

    /// <summary>Asks the sliding panel to give the focus back to its cart.</summary>
    public class SetFocusToSlidingPanelCart : global::ViewModelUtils.Message
    {
    }

    /// <summary>The name the cart proposes for a new desktop (room).</summary>
    public class GetNewBookNameMessage : global::ViewModelUtils.Message
    {
        public GetNewBookNameMessage(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>Shows the XAML of a text block (a screen's notes) as a document.</summary>
    public class XamlTextToDocumentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var document = new FlowDocument();
            var text = value as string;
            if (!string.IsNullOrEmpty(text))
                document.Blocks.Add((System.Windows.Documents.Block)XamlReader.Parse(text));
            return document;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

namespace TelriVio
{
    /// <summary>Ends the renaming of a cart item (its parameter): the cart's name box loses the focus or takes Return.</summary>
    public static class CartEditing
    {
        public static readonly System.Windows.Input.ICommand EndEdit = new GalaSoft.MvvmLight.Command.RelayCommand<CartItem>(item =>
        {
            if (item != null && item.IsInEditMode)
                item.IsInEditMode = false;
        });
    }
}
