using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using BoardSharedStructures;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for CubeTypeHierarchicalCombo.xaml
    /// </summary>
    public partial class CubeTypeHierarchicalCombo : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Event raised when the current selected menu item changed
        /// </summary>
        public event EventHandler SelectionChanged;

        #region SelectedValueProperty

        /// <summary>
        /// Defaults to Textual, and its change callback checks the matching menu item.
        /// </summary>
        static DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(DataTypeEnum), typeof(CubeTypeHierarchicalCombo), new PropertyMetadata(DataTypeEnum.Textual, SelectedValuePropertyChanged,null));

        /// <summary>
        /// SelectedValue property gets or sets the current selcted value in the CubeTypeHierarchicalCombo
        /// </summary>
        public DataTypeEnum SelectedValue
        {
            get
            {
                return (DataTypeEnum)GetValue(SelectedValueProperty);
            }
            set
            {
                SetValue(SelectedValueProperty, value);
            }
        }

        /// <summary>
        /// Handle the SelectedValueProperty changed
        /// </summary>
        /// <param name="obj">The source object</param>
        /// <param name="e">Event information</param>
        static void SelectedValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Reassigning the current value does not search the menu again.
            if (e.NewValue == e.OldValue)
            {
                return;
            }

            // if SelectedValue has been set to a non null value (i.e. One of the enumeration values)
            // then select the corresponding value in the combo.
            if (obj != null && obj is CubeTypeHierarchicalCombo && e.NewValue != null && e.NewValue is DataTypeEnum)
            {
                ((CubeTypeHierarchicalCombo)obj).SelectValue((DataTypeEnum)e.NewValue);
            }
        }

        /// <summary>
        /// Select and check the menu item corresponding to the input value
        /// </summary>
        /// <param name="val">The value to select</param>
        void SelectValue(DataTypeEnum val)
        {
            // First, when can find and select the given value
            FindAndCheck(this.RootMenuItem, val);
        }

        /// <summary>
        /// Find the menu item corresponding to the given value
        /// </summary>
        /// <param name="root">The element to propagate the search on</param>
        /// <param name="findValue">The value to search</param>
        /// <returns>True if a menu item contains the searched value</returns>
        bool FindAndCheck(MenuItem root, DataTypeEnum findValue)
        {
            // Only checkable items whose Tag is the searched DataTypeEnum match; the depth-first
            // search stops at the first match.
            if (root.IsCheckable && root.Tag != null && root.Tag is DataTypeEnum && (DataTypeEnum)root.Tag == findValue)
            {
                root.IsChecked = true;
                return true;
            }

            if (root.Items != null)
            {
                // The cast in the foreach throws if a child is not a MenuItem.
                foreach (MenuItem mi in root.Items)
                {
                    if (FindAndCheck(mi, findValue))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion SelectedValueProperty

        #region CurrentItem

        MenuItem _currentItem;

        public MenuItem CurrentItem
        {
            get { return _currentItem; }

            set
            {
                // Items without a DataTypeEnum Tag become current but leave SelectedValue
                // unchanged and raise no SelectionChanged.
                _currentItem = value;
                NotifyPropertyChanged("CurrentItem");

                // Update the selected value property
                if (_currentItem.Tag != null && _currentItem.Tag is DataTypeEnum)
                {
                    // Setting SelectedValue runs FindAndCheck, which raises Checked again; that
                    // nested Menu_Checked still runs because disableEvents is only set afterwards.
                    this.SelectedValue = (DataTypeEnum)_currentItem.Tag;
                    if (SelectionChanged != null)
                    {
                        SelectionChanged(this, new EventArgs());
                    }
                }
            }
        }

        public string Text64String
        {
            get
            {
                return BoardUtilities.Globalization.Localize.Me("Text");
            }
        }

        public Visibility Text224Visibility
        {
            get
            {
                return Visibility.Collapsed;
            }
        }
        #endregion CurrentItem

        #region Constructor

        /// <summary>
        /// Create and initialize the CubeTypeHierarchicalCombo
        /// </summary>
        public CubeTypeHierarchicalCombo()
        {
            InitializeComponent();
        }
        #endregion Constructor

        #region MenuHandling

        /// <summary>
        /// Called when a menu contained in a CubeTypeHierarchicalCombo changes. 
        /// </summary>
        /// <param name="sender">Notification generator</param>
        /// <param name="e">Event information</param>
        void Menu_Checked(object sender, RoutedEventArgs e)
        {

            // Checks caused by the code's own unchecking or rechecking are ignored.
            if (disableEvents)
            {
                return;
            }

            MenuItem recoveredMI = e.Source as MenuItem;

            if (recoveredMI == null)
            {
                return;
            }

            // Set before unchecking the others, so SelectedValue and SelectionChanged reflect the
            // new item even if the sender is not a Menu.
            CurrentItem = recoveredMI;

            Menu menuToHandle = sender as Menu;

            if (menuToHandle == null)
            {
                return;
            }

            // Uncheck selected menu items
            disableEvents = true;
            // Only the first top-level item is walked; this clears every checked item except the
            // new one, so at most one item stays checked.
            Uncheck(menuToHandle.Items[0] as MenuItem, recoveredMI);
            disableEvents = false;
        }

        /// <summary>
        /// Called when a menu contained in a CubeTypeHierarchicalCombo is unchecked
        /// We want to challenge this attempt
        /// </summary>
        /// <param name="sender">The notification sender</param>
        /// <param name="e">Event information</param>
        void Menu_Unchecked(object sender, RoutedEventArgs e)
        {
            // Avoid handling event deriving from programatical changes
            if (disableEvents)
            {
                return;
            }

            // Recover the sender
            MenuItem recoveredMI = e.Source as MenuItem;

            if (recoveredMI == null)
            {
                return;
            }

            // Recheck the corresponding menu item
            disableEvents = true;
            // Unchecking by the user is undone, so an item can only be replaced by checking
            // another, never cleared.
            recoveredMI.IsChecked = true;
            disableEvents = false;
        }

        /// <summary>
        /// Incrusive uncheck all of the default menu items
        /// </summary>
        /// <param name="root">The root item</param>
        /// <param name="except">The menu not to uncheck</param>
        void Uncheck(MenuItem root, MenuItem except)
        {
            // Guards the first call, where Items[0] may not be a MenuItem.
            if (root == null) return;

            if (root.IsCheckable && root != except)
            {
                root.IsChecked = false;
            }

            if (root.Items != null)
            {
                foreach (MenuItem mi in root.Items)
                {
                    Uncheck(mi, except);
                }
            }
        }

        /// <summary>
        /// Set while the handlers change IsChecked themselves, so their own Checked and Unchecked
        /// events are skipped.
        /// </summary>
        bool disableEvents;

        #endregion MenuHandling

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Event raised for any property changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify a property has changed
        /// </summary>
        /// <param name="pName">Name of the changed property</param>
        public void NotifyPropertyChanged(string pName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pName));
            }
        }
        #endregion INotifyPropertyChanged Members
    }
}
