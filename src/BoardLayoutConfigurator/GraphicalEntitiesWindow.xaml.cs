/*
 * Drives a window where data dictionary entities are shown in a graph tree and dragged onto the
 * row or column axis lists of a layout. The second constructor stores the roots, the layout and
 * its CoreLayout; the parameterless one leaves them null. A drag starts from a graph entry or an
 * axis item and carries the bound object. Dropping an Entity on an axis list adds it through
 * LayoutUtilities, and delete buttons remove axis entries by index. CoreLayout is changed in
 * place, so each change raises PropertyChanged for it by hand, and the expand state is saved to
 * ClientSettings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using BoardBaseClasses;
using TelriVio;

using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using Button = System.Windows.Controls.Button;
namespace BoardLayoutConfigurator
{
    public partial class GraphicalEntitiesWindow : BoardBindableUserControl, IBoardBaseWindow
    {
        Layout _fullLayout;
        CoreLayout _coreLayout;

        bool m_isOffice;
        public bool IsOfficeAddIn { get { return m_isOffice; } set { m_isOffice = value; } }

        public Button ButtonOk { get { return Button_Ok; } }

        public Layout FullLayout
        {
            get
            {
                return _fullLayout;
            }
            set
            {
                _fullLayout = value;
                NotifyPropertyChanged("FullLayout");
            }
        }

        public CoreLayout CoreLayout
        {
            get { return _coreLayout; }
            set
            {
                _coreLayout = value;
                NotifyPropertyChanged("CoreLayout");
            }
        }

        private HierarchicalGraph.HierarchicalGraphDirection m_graphDirection;
        public HierarchicalGraph.HierarchicalGraphDirection GraphDirection
        {
            get { return m_graphDirection; }
            set { m_graphDirection = value; NotifyPropertyChanged("GraphDirection"); }
        }
        
        /// <summary>
        /// Builds a new two-item list on every read, offering only left-to-right and bottom-up
        /// layouts.
        /// </summary>
        public List<HierarchicalGraph.HierarchicalGraphDirection> Directions
        {
            get
            {
                return new List<HierarchicalGraph.HierarchicalGraphDirection>()
                {
                    HierarchicalGraph.HierarchicalGraphDirection.LeftToRight,
                    HierarchicalGraph.HierarchicalGraphDirection.BottomUp
                };
            }
        }

        private bool m_IsGraphTreeExpanded;
        public bool IsGraphTreeExpanded
        {
            get { return m_IsGraphTreeExpanded; }
            set
            {
                m_IsGraphTreeExpanded = value;
                NotifyPropertyChanged("IsGraphTreeExpanded");
            }
        }

        /// <summary>
        /// Looked up on every read from the current BoardContext by the core layout's database
        /// name, so CoreLayout must be set before this is read.
        /// </summary>
        public IDataDictionary DataDictionary { get { return BoardContext.Current.GetDataDictionary(_coreLayout.DatabaseName); } }
        private ICollection<Entity> m_DataDictionaryRoots;
        public ICollection<Entity> DataDictionaryRoots
        {
            get { return m_DataDictionaryRoots; }
            set
            {
                m_DataDictionaryRoots = value;
                NotifyPropertyChanged("DataDictionaryRoots");
            }
        }

        public GraphicalEntitiesWindow()
        {                
            InitializeComponent();

            // The click handler is called directly with null arguments because it uses neither;
            // this restores the expanded state saved by the last expand or collapse.
            if (ClientSettings.Default.AutoExpandEntities)
            {
                ButtonExpandGraph_Click(null, null);
            }
        }

        public GraphicalEntitiesWindow(ICollection<Entity> dataDictionaryRoots, Layout UserLayout)
        {
            InitializeComponent();
            this.DataDictionaryRoots = dataDictionaryRoots;
            this.CoreLayout = UserLayout.CoreLayout;
            this.FullLayout = UserLayout;

            if (ClientSettings.Default.AutoExpandEntities)
            {
                ButtonExpandGraph_Click(null, null);
            }
        }

        /// <summary>
        /// Refreshes the tree's items and sets IsGraphTreeExpanded for bindings. It then saves the
        /// choice so the next window built starts expanded.
        /// </summary>
        private void ButtonExpandGraph_Click(object sender, RoutedEventArgs e)
        {            
            TreeViewGraphs.Items.Refresh();
            IsGraphTreeExpanded = true;
            ClientSettings.Default.AutoExpandEntities = true;
        }

        /// <summary>
        /// Mirror of the expand handler; saving false stops later windows from auto-expanding.
        /// </summary>
        private void ButtonCollapseGraph_Click(object sender, RoutedEventArgs e)
        {
            TreeViewGraphs.Items.Refresh();
            IsGraphTreeExpanded = false;
            ClientSettings.Default.AutoExpandEntities = false;
        }

        /// <summary>
        /// Prevents any item from being selected in the TreeView.
        /// </summary>
        private void TreeViewGraphs_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewUtils.UnselectItems((TreeView)sender);
        }
        
        private void GraphEntity_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BoardBindableClass data;
            // The dragged object is the content of the ContentPresenter that templates the clicked
            // TextBlock or Border; clicks on any other element start no drag.
            if (e.Source is TextBlock)
            {
                data = (BoardBindableClass)((ContentPresenter)((TextBlock)e.Source).TemplatedParent).Content;
            }
            else if (e.Source is Border)
            {
                data = (BoardBindableClass)((ContentPresenter)((Border)e.Source).TemplatedParent).Content;
            }
            else
                return;
            // DoDragDrop does not return until the drag ends; a drop on an axis list is handled by
            // ListViewAxisEntities_Drop.
            DragDrop.DoDragDrop((DependencyObject)e.Source, data, DragDropEffects.Move);
        }

        #region Axes

        private void RemoveRowEntity_Click(object sender, ExecuteRoutedEventArgs e)
        {
            // The delete button's Tag must hold the entry's row index as a boxed int, or the
            // unboxing cast throws.
            CoreLayout.RemoveEntityByRow((int)((DeleteButton)sender).Tag);

            // The layout was changed in place, so this notification is what makes bindings re-read
            // it.
            NotifyPropertyChanged("CoreLayout");   
        }

        private void RemoveColEntity_Click(object sender, ExecuteRoutedEventArgs e)
        {
            CoreLayout.RemoveEntityByCol((int)((DeleteButton)sender).Tag);

            NotifyPropertyChanged("CoreLayout");
        }

        private void ListBoxItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on an image or the delete button return early, so they act as buttons and
            // start no drag.
            if (e.OriginalSource is Image || e.OriginalSource is DeleteButton)
                return;
            
            if(!(e.Source is ContentPresenter)) 
                return;
            ((ListBoxItem)sender).IsSelected = true;
            BoardBindableClass data = (BoardBindableClass)((ContentPresenter)e.Source).Content;
            // The drag source is the presenter's logical parent, not the presenter itself.
            DependencyObject _dragSource = ((ContentPresenter)e.Source).Parent;
            DragDrop.DoDragDrop(_dragSource, data, DragDropEffects.Move);
        }

        private void ListViewAxisEntities_Drop(object sender, DragEventArgs e)
        {
            // Ignores drops on any other control that shares this handler.
            if (sender != Axes_ListViewByRow && sender != Axes_ListViewByColumn)
                return;

            // GetData gives null when the payload is not stored as an Entity, and the drop is then
            // ignored.
            Entity entityToMove = (Entity)e.Data.GetData(typeof(Entity));
            if (entityToMove == null)
                return;
            
            // The column list adds to the column axis; every other accepted sender is the row
            // list.
            if (sender == Axes_ListViewByColumn)
            {
                LayoutUtilities.AddEntityByCol(entityToMove, CoreLayout);
            }
            else
            {
                LayoutUtilities.AddEntityByRow(entityToMove, CoreLayout);
            }

            NotifyPropertyChanged("CoreLayout");
            // Also notifies the full layout, which is only set by the second constructor.
            FullLayout.NotifyStoplightChanged();
            // Marks the drop handled so it does not bubble to parent drop handlers.
            e.Handled = true;
        }
        #endregion
    }
}
