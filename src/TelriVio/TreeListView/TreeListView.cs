/*
 * Hosts tree items in a grid whose columns come from the resource "gvcc". A number of leading
 * columns stay frozen, and the Offset dependency property hides or restores the columns just after
 * them, so the rest appear to scroll sideways. OnApplyTemplate wires the template's DDUp and
 * DDDown rectangles to DispatcherTimers, which step MainScrollViewer up or down while the mouse
 * rests on them during a drag. ParseIdxGroups builds the grouped model from stored groups by
 * matching item Idx values, and plain properties raise PropertyChanged through
 * NotifyPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using BoardSharedStructures.Grouping;
using System.Windows.Shapes;
using BoardSharedStructures;
using System.Text.RegularExpressions;
using System.Windows.Controls.Primitives;
using BoardSharedStructures.DBManagement;
using BoardUtilities.Globalization;

namespace TelriVio.TreeListView
{
    public abstract class TreeListView : ListView, INotifyPropertyChanged
    {
        /// <summary>
        /// Widths of hidden ordinary columns, keyed by absolute column index. OffsetChanged saves a
        /// width here when it hides a column and reads it back when it restores it; the
        /// ColumnSizeDic getter creates the dictionary on first use.
        /// </summary>
        Dictionary<int, double> _columnSizeDic;
        ScrollViewer myScrollViewer;
        Rectangle DDUp;
        Rectangle DDDown;
        /// <summary>
        /// The autoscroll timer that is running, or null once ScrollingEnded has stopped it.
        /// </summary>
        DispatcherTimer TimerClock;
        string _menuItemLabel = Localize.Me("New item");

        public string MenuItemLabel
        {
            get
            {
                return _menuItemLabel;
            }
            set
            {
                _menuItemLabel = value;
                NotifyPropertyChanged("MenuItemLabel");
            }
        }

        /// <summary>
        /// Defaults to 3 frozen columns; any change makes ScrollableColumnNumber be raised again.
        /// </summary>
        public static readonly DependencyProperty FrozenColumnNumberProperty =
            DependencyProperty.Register("FrozenColumnNumber",
                                        typeof(int),
                                        typeof(TreeListView),
                                        new PropertyMetadata(3,
                                                             FrozenColumnChanged));

        /// <summary>
        /// How many columns after the frozen ones are hidden; the int default is 0, so nothing is
        /// hidden until it is set.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register("Offset",
                                        typeof(int),
                                        typeof(TreeListView),
                                        new PropertyMetadata(OffsetChanged));

        public static readonly DependencyProperty IsGroupingEnabledProperty =
            DependencyProperty.Register("IsGroupingEnabled",
                                        typeof(bool),
                                        typeof(TreeListView));

        public static readonly DependencyProperty CanEditGroupsProperty =
            DependencyProperty.Register("CanEditGroups",
                                        typeof(bool),
                                        typeof(TreeListView), new PropertyMetadata(true));

        private Dictionary<int, double> ColumnSizeDic
        {
            get
            {
                if (_columnSizeDic == null)
                {
                    _columnSizeDic = new Dictionary<int, double>();
                }

                return _columnSizeDic;
            }
        }

        /// <summary>
        /// FindResource throws if no style keyed by this type can be reached, so the resource
        /// dictionary must already be loaded when an instance is made.
        /// </summary>
        public TreeListView() 
        {
            this.IsGroupingEnabled = true;
            this.Style = (Style)this.FindResource(typeof(TelriVio.TreeListView.TreeListView));
        }

        /// <summary>
        /// Detaches the template rectangle handlers and drops the references to the template parts
        /// and the timer.
        /// </summary>
        ~TreeListView()
        {
            if (DDUp != null)
            {
                DDUp.MouseEnter -= new MouseEventHandler(ScrollUp);
                DDUp.MouseLeave -= new MouseEventHandler(ScrollingEnded);
            }
            if (DDDown != null)
            {
                DDDown.MouseEnter -= new MouseEventHandler(ScrollDown);
                DDDown.MouseLeave -= new MouseEventHandler(ScrollingEnded);
            }
            myScrollViewer = null;
            DDUp = null;
            DDDown = null;
            TimerClock = null;
        }

        public abstract void DoDragAndDrop(object source, object destination);

        /// <summary>
        /// Counts the columns minus the frozen ones minus one; for example, 10 columns with 3
        /// frozen gives 6.
        /// </summary>
        public int ScrollableColumnNumber
        {
            get
            {
                if (this.GridViewColumnCollection != null)
                {
                    return this.GridViewColumnCollection.Count - this.FrozenColumnNumber - 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Looks the resource up again on each access. A missing key makes FindResource throw,
        /// which becomes a BoardClientException, while a resource of another type yields null
        /// through the as cast.
        /// </summary>
        private GridViewColumnCollection GridViewColumnCollection
        {
            get
            {
                try
                {
                    GridViewColumnCollection gvcc = this.FindResource("gvcc") as GridViewColumnCollection;
                    return gvcc;
                }
                catch
                {
                    throw new BoardClientException(Localize.Me("Columns for TreeListView are not found."));
                }
            }
        }

        public GridView GridView
        {
            get
            {
                return this.View as GridView;
            }
        }

        #region FrozenColumnsNumberProperty

        public int FrozenColumnNumber
        {
            get
            {
                return (int)GetValue(FrozenColumnNumberProperty);
            }

            set
            {
                SetValue(FrozenColumnNumberProperty, value);
            }
        }

        /// <summary>
        /// Static callback: it reaches the instance only to raise ScrollableColumnNumber, because
        /// that value depends on FrozenColumnNumber.
        /// </summary>
        public static void FrozenColumnChanged(DependencyObject currentInstance, DependencyPropertyChangedEventArgs e)
        {
            TreeListView TLV = currentInstance as TreeListView;
            TLV.NotifyPropertyChanged("ScrollableColumnNumber");
        }

        #endregion

        #region OffsetProperty

        public int Offset
        {
            get
            {
                return (int)GetValue(OffsetProperty);
            }

            set
            {
                SetValue(OffsetProperty, value);
            }
        }

        /// <summary>
        /// Only the columns between the old and new offsets change. With 3 frozen, going from 0 to
        /// 2 hides columns 3 and 4, and going back to 0 restores 4 and then 3. FrozenColumnNumber
        /// plus Offset must stay within the column count, or the indexing throws.
        /// </summary>
        public static void OffsetChanged(DependencyObject currentInstance, DependencyPropertyChangedEventArgs e)
        {
            TreeListView TLV = currentInstance as TreeListView;

            if (TLV.GridViewColumnCollection != null)
            {
                int oldOffset = (int)e.OldValue;
                int newOffset = (int)e.NewValue;

                int difference = newOffset - oldOffset;

                if (difference > 0)
                {
                    // Index FrozenColumnNumber + oldOffset + i is the i-th column to be newly
                    // hidden, counted from the first column that was still shown.
                    for (int i = 0; i < difference; i++)
                    {
                        // A MinWidthColumn hides itself through IsVisible and keeps its own width.
                        // Other columns are hidden by setting Width to 0, after the old width has
                        // been saved.
                        if (TLV.GridViewColumnCollection[TLV.FrozenColumnNumber + oldOffset + i] is MinWidthColumn)
                        {
                            ((MinWidthColumn)TLV.GridViewColumnCollection[TLV.FrozenColumnNumber + oldOffset + i]).IsVisible = false;
                        }
                        else
                        {
                            // The entry is made if missing, then overwritten, so hiding the same
                            // column again stores its latest width.
                            if (!TLV.ColumnSizeDic.ContainsKey(TLV.FrozenColumnNumber + oldOffset + i))
                            {
                                TLV.ColumnSizeDic.Add(TLV.FrozenColumnNumber + oldOffset + i, 0.0);
                            }
                            TLV.ColumnSizeDic[TLV.FrozenColumnNumber + oldOffset + i] = TLV.GridViewColumnCollection[TLV.FrozenColumnNumber + oldOffset + i].Width;
                            TLV.GridViewColumnCollection[TLV.FrozenColumnNumber + oldOffset + i].Width = 0;
                        }
                       
                    }
                }
                else if (difference < 0)
                {
                    // Walks down from the last hidden column to newOffset. For example, from 3 to
                    // 1 it restores the columns at FrozenColumnNumber+2 and then
                    // FrozenColumnNumber+1.
                    for (int i = oldOffset - 1; i >= newOffset; i--)
                    {
                        if (TLV.GridViewColumnCollection[TLV.FrozenColumnNumber + i] is MinWidthColumn)
                        {
                            ((MinWidthColumn)TLV.GridViewColumnCollection[TLV.FrozenColumnNumber + i]).IsVisible = true;
                        }
                        else
                        {
                            // Needs a width saved by the hiding branch; a column that was never
                            // hidden this way has no key, and the lookup throws
                            // KeyNotFoundException.
                            TLV.GridViewColumnCollection[TLV.FrozenColumnNumber + i].Width = TLV.ColumnSizeDic[TLV.FrozenColumnNumber + i];
                        }
                        
                    }
                }
            }
        }
        #endregion

        #region GroupingProperty
        public bool IsGroupingEnabled
        {
            get
            {
                return (bool)GetValue(IsGroupingEnabledProperty);
            }

            set
            {
                SetValue(IsGroupingEnabledProperty, value);
            }
        }
        #endregion

        #region CanEditGroupsProperty
        public bool CanEditGroups
        {
            get
            {
                return (bool)GetValue(CanEditGroupsProperty);
            }

            set
            {
                SetValue(CanEditGroupsProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// Raised once initialization is done, so that bindings read the column count after the
        /// columns resource can be found.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.NotifyPropertyChanged("ScrollableColumnNumber");
        }

        #region TreeListView IsItemOwnContainer Methods

        /// <summary>
        /// Each generated row container is a TreeListViewItem; items that are already
        /// TreeListViewItem are used as their own containers.
        /// </summary>
        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewItem;
        }

        #endregion

        #region Group generating

        /// <summary>
        /// Builds one Group per DB_Group, in the same order and with the same Description. Each
        /// positive Idx goes to the first item in list with that Idx. Items that were never placed
        /// go to an "Unassigned items" group, which is reused if a stored group already has that
        /// name. When list is null, oldGroup is not read and only "Main group" is returned. When
        /// list is not null, oldGroup must not be null.
        /// </summary>
        public static GroupContainer<T, Group<T>> ParseIdxGroups<T>(List<DB_Group> oldGroup, IEnumerable<T> list, bool ignore0Idx) where T : class, IIdxItem
        {
            GroupContainer<T, Group<T>> groups = new GroupContainer<T, Group<T>>();
            if (list != null)
            {
                List<int> parsedIdx = new List<int>();
                Group<T> unassignedItemsGroup = null;
                foreach (DB_Group g in oldGroup)
                {
                    Group<T> group = new Group<T>(g.Description);
                    // Matches the stored description exactly and without localization. If several
                    // groups have this name, the last one receives the unassigned items.
                    if (g.Description == "Unassigned items")
                    {
                        unassignedItemsGroup = group;
                    }

                    groups.AdvancedObservableDataModel.ObservableDataModel.Add(group);

                    // Non-positive indexes are collected here and removed after the loop, so that
                    // g.Items is not changed while the foreach walks it. This removal changes the
                    // caller's DB_Group.
                    List<int> forRemoving = new List<int>();
                    foreach (int idx in g.Items)
                    {
                        if (idx > 0)
                        {
                            foreach (T item in list)
                            {
                                if (item.Idx == idx)
                                {
                                    // An Idx listed in two groups puts the same item into both. If
                                    // two items share an Idx, only the first one is placed, yet
                                    // the second is also treated as parsed and never becomes
                                    // unassigned.
                                    parsedIdx.Add(idx);
                                    group.AdvancedObservableDataModel.ObservableDataModel.Add(item);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (ignore0Idx)
                            {
                                forRemoving.Add(idx);
                            }
                        }
                    }

                    foreach (int idx in forRemoving)
                    {
                        g.Items.Remove(idx);
                    }
                }

                // Items that no positive index claimed; an item with Idx 0 is always left here,
                // because such indexes are never matched.
                foreach (T item in list)
                {
                    if (!parsedIdx.Contains(item.Idx))
                    {
                        if (unassignedItemsGroup == null)
                        {
                            unassignedItemsGroup = new Group<T>("Unassigned items");
                            groups.AdvancedObservableDataModel.ObservableDataModel.Add(unassignedItemsGroup);
                        }
                        unassignedItemsGroup.AdvancedObservableDataModel.ObservableDataModel.Add(item);
                    }
                }
            }

            // Also covers a null list or an empty oldGroup, so callers always get at least one
            // group.
            if (groups.AdvancedObservableDataModel.Count == 0)
            {
                groups.AdvancedObservableDataModel.ObservableDataModel.Add(new Group<T>("Main group"));
            }

            return groups;
        }

        #endregion End

        /// <summary>
        /// The template must contain Rectangles named DDUp and DDDown and a ScrollViewer named
        /// MainScrollViewer. A missing rectangle yields null and the following += throws, and a
        /// missing viewer makes the timer ticks throw. The scroll bars start collapsed until
        /// IsDragging is set.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            DDUp = (Rectangle)this.Template.FindName("DDUp", this);
            DDUp.MouseEnter += new MouseEventHandler(ScrollUp);
            DDUp.MouseLeave += new MouseEventHandler(ScrollingEnded);

            DDDown = (Rectangle)this.Template.FindName("DDDown", this);
            DDDown.MouseEnter += new MouseEventHandler(ScrollDown);
            DDDown.MouseLeave += new MouseEventHandler(ScrollingEnded);

            ScrollBarsVisibility = Visibility.Collapsed;

            myScrollViewer = (ScrollViewer)this.Template.FindName("MainScrollViewer", this);
        }
        /// <summary>
        /// Stops and detaches any timer already running, then starts a new one that scrolls down
        /// once per second.
        /// </summary>
        private void ScrollDown(object sender, MouseEventArgs e)
        {
            if (TimerClock != null)
            {
                TimerClock.Stop();
                TimerClock.Tick -= TimerClockDown_Tick;
                TimerClock.Tick -= TimerClockUp_Tick;
            }
            TimerClock = new DispatcherTimer();
            TimerClock.Interval = new TimeSpan(0, 0, 1);
            TimerClock.Tick += new EventHandler(TimerClockDown_Tick);
            TimerClock.Start();
        }
        /// <summary>
        /// Starts a one-second timer whose ticks scroll up.
        /// </summary>
        private void ScrollUp(object sender, MouseEventArgs e)
        {
            TimerClock = new DispatcherTimer();
            TimerClock.Interval = new TimeSpan(0, 0, 1);
            TimerClock.Tick += new EventHandler(TimerClockUp_Tick);
            TimerClock.Start();
        }
        /// <summary>
        /// Each tick moves the offset by 5 units; these are items when the content scrolls
        /// logically and pixels otherwise.
        /// </summary>
        private void TimerClockDown_Tick(object sender, EventArgs e)
        {
            double x = 5;
            x += myScrollViewer.VerticalOffset;
            myScrollViewer.ScrollToVerticalOffset(x);
        }
        private void TimerClockUp_Tick(object sender, EventArgs e)
        {
            double x = -5;
            x += myScrollViewer.VerticalOffset;
            myScrollViewer.ScrollToVerticalOffset(x);
        }
        /// <summary>
        /// Expects a timer started by the matching MouseEnter; both tick handlers are removed
        /// because either one may be attached.
        /// </summary>
        private void ScrollingEnded(object sender, MouseEventArgs e)
        {
            TimerClock.Stop();
            TimerClock.Tick -= TimerClockDown_Tick;
            TimerClock.Tick -= TimerClockUp_Tick;
            TimerClock = null;
        }

        #region ScrollBarsVisibilityProperty

        /// <summary>
        /// Set to Collapsed in OnApplyTemplate and switched by the IsDragging setter.
        /// </summary>
        public static DependencyProperty ScrollBarsVisibilityProperty =
            DependencyProperty.Register("ScrollBarsVisibility",
                                        typeof(Visibility),
                                        typeof(TreeListView));

        public Visibility ScrollBarsVisibility
        {
            get { return (Visibility)GetValue(ScrollBarsVisibilityProperty); }
            set { SetValue(ScrollBarsVisibilityProperty, value); }
        }

        #endregion

        #region IsDraggingProperty

        public static DependencyProperty IsDraggingProperty =
            DependencyProperty.Register("IsDragging",
                                        typeof(bool),
                                        typeof(TreeListView));
        /// <summary>
        /// Set-only wrapper. Only a set through this CLR setter also switches ScrollBarsVisibility;
        /// a binding or a direct SetValue changes IsDragging alone.
        /// </summary>
        public bool IsDragging
        {
            set
            {
                ScrollBarsVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                SetValue(IsDraggingProperty, value);
            }
        }
        #endregion End

        #region INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public so that the static dependency property callbacks and derived classes can raise it
        /// for plain properties.
        /// </summary>
        public void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

    }
}
