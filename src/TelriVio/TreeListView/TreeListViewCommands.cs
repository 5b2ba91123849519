/*
 * Holds eight routed commands: insert and delete for groups and items, two add-item commands, and
 * expand-all and collapse-all for groups. Each command is created once in a static field with its
 * name and this class as owner, and is exposed through a read-only property. No handlers or key
 * gestures are registered here, so a command does nothing until some element adds a command
 * binding for it.
 */
namespace TelriVio.TreeListView
{
    using System.Windows.Input;

    /// <summary>
    /// Rout ECommands for the application.
    /// </summary>
    public class TreeListViewCommands
    {
        /// <summary>
        /// Static initializers run once, so every read of a property returns the same instance. A
        /// command binding matches on that instance, not on the name string.
        /// </summary>
        private static RoutedCommand _insertGroupCommand = new RoutedCommand("InsertGroupCommand", typeof(TreeListViewCommands));
        private static RoutedCommand _insertItemCommand = new RoutedCommand("InsertItemCommand", typeof(TreeListViewCommands));
        private static RoutedCommand _deleteItemCommand = new RoutedCommand("DeleteItemCommand", typeof(TreeListViewCommands));
        private static RoutedCommand _deleteGroupCommand = new RoutedCommand("DeleteGroupCommand", typeof(TreeListViewCommands));
        private static RoutedCommand _addItemCommand = new RoutedCommand("AddItemCommand", typeof(TreeListViewCommands));
        /// <summary>
        /// This is a distinct instance from AddItemCommand, so a binding for one does not handle
        /// the other.
        /// </summary>
        private static RoutedCommand _buttonAddItemCommand = new RoutedCommand("ButtonAddItemCommand", typeof(TreeListViewCommands));
        private static RoutedCommand _expandAllGroupsCommand = new RoutedCommand("ExpandAllGroupsCommand", typeof(TreeListViewCommands));
        private static RoutedCommand _collapseAllGroupsCommand = new RoutedCommand("CollapseAllGroupsCommand", typeof(TreeListViewCommands));

        /// <summary>
        /// Gets InsertGroupCommand.
        /// </summary>
        public static RoutedCommand InsertGroupCommand
        {
            get
            {
                return _insertGroupCommand;
            }
        }
        /// <summary>
        /// Gets InsertItemCommand.
        /// </summary>
        public static RoutedCommand InsertItemCommand
        {
            get
            {
                return _insertItemCommand;
            }
        }

        /// <summary>
        /// Gets DeleteItemCommand.
        /// </summary>
        public static RoutedCommand DeleteItemCommand
        {
            get
            {
                return _deleteItemCommand;
            }
        }

        /// <summary>
        /// The getter only hands out the shared static instance and creates nothing on access, as
        /// do all the properties in this class.
        /// </summary>
        public static RoutedCommand DeleteGroupCommand
        {
            get
            {
                return _deleteGroupCommand;
            }
        }
        public static RoutedCommand AddItemCommand
        {
            get
            {
                return _addItemCommand;
            }
        }
        public static RoutedCommand ButtonAddItemCommand
        {
            get
            {
                return _buttonAddItemCommand;
            }
        }

        public static RoutedCommand ExpandAllGroupsCommand
        {
            get
            {
                return _expandAllGroupsCommand;
            }
        }
        public static RoutedCommand CollapseAllGroupsCommand
        {
            get
            {
                return _collapseAllGroupsCommand;
            }
        }
    }
}
