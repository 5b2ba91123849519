/*
 * Backs a site-map editor in which the user builds a folder tree of screens by adding, renaming,
 * removing, reordering and giving icons to folders, and by dragging screens from a list into the
 * tree. InitializeSiteMap must run first: it fills the SiteMap, Screens and NewScreens collections
 * that the XAML binds to through MainGrid's DataContext and that the add, remove and drop handlers
 * use. Context-menu handlers find the clicked container through the menu's PlacementTarget
 * DataContext. New screens are named through a NewScreenDialog, recorded as TemporaryScreen
 * entries, and added to the screen list as SiteMapNode items with fresh GUID IDs.
 */
#region
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DragEventArgs = System.Windows.DragEventArgs;
using ListBox = System.Windows.Controls.ListBox;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;
using TreeView = System.Windows.Controls.TreeView;
using UserControl = System.Windows.Controls.UserControl;

#endregion

namespace TelriVio
{
    /// <summary>
    /// Logica di interazione per TreeCreator.xaml
    /// </summary>
    public partial class TreeCreator: UserControl
    {
        /// <summary>
        /// Replaced with a new dialog on every add-screen click, so ButtonOk_Click always refers to
        /// the dialog currently shown.
        /// </summary>
        NewScreenDialog scrDlg = new NewScreenDialog();

        private BoardModalWindow mWin;
        /// <summary>
        /// Reset to false before the new-screen dialog opens and set to true only by
        /// ButtonOk_Click, so it tells Button_AddScreenClick whether to create the screen.
        /// </summary>
        private bool isOk;
        /// <summary>
        /// The container whose icon is being edited; ButtonSetImage_Click sets it and
        /// mWin_WindowClosed reads it later.
        /// </summary>
        private SiteMapContainer temcontainer;

        public ObservableCollection<SiteMapFolder> SiteMap { get; set; }
        public ObservableCollection<SiteMapNode> Screens { get; set; }
        public ObservableCollection<TemporaryScreen> NewScreens { get; set; }

        public bool IsOk
        {
            get
            {
                return isOk;
            }
            private set
            {
                isOk = value;
            }
        }
        public TreeCreator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This runs during InitializeComponent, so the grid's DataContext and both drag-drop
        /// helpers are in place before any user input arrives.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            MainGrid.DataContext = this;
            // Drops from the tree onto itself go to fromTreeToTree_OnDrop, and drops from the
            // screen list onto the tree go to fromListToTreeview_OnDrop.
            var dragDropTreeView = new TreeViewItemDragDrop<TreeViewItem, TreeView, TreeViewItem, TreeView>(treeView1, treeView1, false, false, false);
            dragDropTreeView.OnDrop += fromTreeToTree_OnDrop;
            var dragDropList = new TreeViewItemDragDrop<ListViewItem, ListView, TreeViewItem, TreeView>(listView, treeView1, false, false, false);
            dragDropList.OnDrop += fromListToTreeview_OnDrop;
        }

        /// <summary>
        /// Moves a container to another folder by cloning it into the target folder and then
        /// removing the original from its old parent's Folders.
        /// </summary>
        private static void fromTreeToTree_OnDrop(object sender, DragDropEventArgs ev)
        {
            if (ev.DragDropData == null)
                return;

            var srcsc = (SiteMapContainer)((TreeViewItem)ev.DragDropData).Header;
            var tv = sender as TreeViewItem;
            if (tv == null)
                return;
            var destsc = tv.Header as SiteMapContainer;
            SiteMapFolder smf = null;

            // Dropping onto a screen node targets the folder that holds that node.
            if (destsc is SiteMapFolder)
                smf = (SiteMapFolder)destsc;
            else if (destsc is SiteMapNode)
                smf = destsc.Parent;

            if (srcsc == null || smf == null)
                return;

            // Walks up from the target folder and cancels the move if the dragged container is the
            // target or one of its ancestors, which would put a folder inside itself.
            var p = smf;
            while (p != null)
            {
                if (srcsc == p)
                    return;
                p = p.Parent;
            }

            // Also ignores a drop into the container's current parent and any attempt to move the
            // root, which has no parent.
            if (srcsc == smf || srcsc.Parent == smf || srcsc.Parent == null)
                return;

            var clone = BoardUtilities.Cloner.XamlClone(srcsc);
            // The clone's child links are set again through SetParent so that later moves and
            // removals inside it can reach the right parents.
            if (clone is SiteMapFolder)
                SiteMapDefinition.SetParent((SiteMapFolder)clone);
            smf.AddContainer(clone);
            srcsc.Parent.Folders.Remove(srcsc);
        }

        /// <summary>
        /// Copies a screen from the list into the tree; the list entry stays in place, so the same
        /// screen can be added more than once.
        /// </summary>
        private void fromListToTreeview_OnDrop(object sender, DragDropEventArgs ev)
        {
            if(ev.DragDropData == null)
                return;

            var smnold= (SiteMapNode)(((ListViewItem) ev.DragDropData).Content);

            if (smnold == null)
                return;

            SiteMapContainer destsc;

            // A drop that does not land on a tree item goes into the root folder SiteMap[0].
            var tv = sender as TreeViewItem;
            if (tv == null)
                destsc = SiteMap.ElementAt(0);
            else
                destsc = tv.Header as SiteMapContainer;

           if (smnold != null && destsc != null)
           {
                if (destsc is SiteMapFolder)
                    ((SiteMapFolder) destsc).AddContainer(BoardUtilities.Cloner.XamlClone(smnold));
                else if (destsc is SiteMapNode)
                    destsc.Parent.AddContainer((BoardUtilities.Cloner.XamlClone(smnold)));
            }
        }

        private void OnListViewDrop(object sender, DragEventArgs e)
        {
            var dragged = e.Data.GetData(typeof(SiteMapNode)) as SiteMapNode;
            var sitmenode = new SiteMapNode(dragged.ID);
            var target = ((TreeViewItem)sender).Header as SiteMapFolder;
            if (target == null)
                return;
            
            target.AddContainer(sitmenode);

            e.Handled = true;
        }

        /// <summary>
        /// Edits happen on the result of XamlClone rather than on the passed folder, and SetParent
        /// rebuilds its parent links; the root is always at SiteMap[0].
        /// </summary>
        public void InitializeSiteMap(SiteMapFolder sitemap, List<SiteMapNode> screenlist)
        {
            SiteMap = new ObservableCollection<SiteMapFolder>();
            var clone = BoardUtilities.Cloner.XamlClone(sitemap);
            SiteMapDefinition.SetParent(clone);
            SiteMap.Add(clone);
            Screens = new ObservableCollection<SiteMapNode>(screenlist);
            NewScreens = new ObservableCollection<TemporaryScreen>();
        }

        
        /// <summary>
        /// Adds a folder named with the localized "Group" under the given folder, or under the root
        /// when none is selected, and gives it a new GUID as ID.
        /// </summary>
        private void AddItem(SiteMapFolder folder)
        {
            SiteMapFolder tsmf;

            if (folder == null)
            {
                tsmf = new SiteMapFolder(Localize.Me("Group"), SiteMap[0]);
                SiteMap[0].AddContainer(tsmf);
            }
            else
            {
                tsmf = new SiteMapFolder(Localize.Me("Group"), folder);
                folder.AddContainer(tsmf);
            }
            tsmf.ID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The root cannot remove itself: choosing it clears all of its children instead.
        /// </summary>
        private void RemoveItem(SiteMapContainer folder)
        {
            if (folder == null)
                return;

            if (folder.Parent == null)
                SiteMap[0].Folders.Clear();
            else
                folder.Parent.RemoveContainer(folder);
        }

        private void Button_AddClick(object sender, RoutedEventArgs e)
        {
            var folder = treeView1.SelectedItem as SiteMapFolder;
            AddItem(folder);
        }

        /// <summary>
        /// Clears the selection as soon as an item is chosen, so the list never keeps a selected
        /// entry; items are only dragged from it.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(e.AddedItems.Count>0)
            ((ListBox) sender).SelectedItem = null;
        }

        private void treeView1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                var folder = treeView1.SelectedItem as SiteMapContainer;
                RemoveItem(folder);
            }
        }

        /// <summary>
        /// The context menu's PlacementTarget is the right-clicked text block, whose DataContext is
        /// the folder that gets the new child.
        /// </summary>
        private void ButtonAdd_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var cm = BoardClientUtils.FindVisualParent((FrameworkElement)sender, typeof(ContextMenu));

            var tb = ((ContextMenu)cm).PlacementTarget as EditableTextBlock;
            AddItem((SiteMapFolder) (tb.DataContext));
        }

        private void ButtonRemove_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var cm = BoardClientUtils.FindVisualParent((FrameworkElement)sender, typeof(ContextMenu));
            var folder = (SiteMapContainer)((FrameworkElement)((ContextMenu)cm).PlacementTarget).DataContext;
            if (folder != null)
                RemoveItem(folder);
        }

        /// <summary>
        /// Applies the picked brush only when the dialog closed through its OK button; in every
        /// case it unhooks this handler and disposes the window.
        /// </summary>
        protected virtual void mWin_WindowClosed(object sender, DialogCloseEventArgs args)
        {
            if (args.DialogContent is CustomBackgroundConfigurationWindow &&
                args.ClickedClosingButton == ((CustomBackgroundConfigurationWindow)args.DialogContent).OkButton)
            {
                var param = new BrushValueCommandParameter
                {
                    Value = (Brush)((CustomBackgroundConfigurationWindow)args.DialogContent).TempProperties
                };
                temcontainer.Icon = ((ImageBrush)(param.Value));
            }

            if (mWin != null)
            {
                mWin.WindowClosed -= mWin_WindowClosed;
                mWin.Dispose();
                mWin = null;
            }
        }


        /// <summary>
        /// Stores the right-clicked container in temcontainer so mWin_WindowClosed can give it the
        /// chosen image after the modal window closes.
        /// </summary>
        private void ButtonSetImage_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var cm = BoardClientUtils.FindVisualParent((FrameworkElement)sender, typeof(ContextMenu));

            temcontainer = (((ContextMenu)cm).PlacementTarget as FrameworkElement).DataContext as SiteMapContainer;
            if (temcontainer != null)
            {
                var vm = new CustomBackgroundConfigurationWindow(temcontainer.Icon, BackgroundTabs.LocalImage, true);
                mWin = new BoardModalWindow(vm, vm.OkButton, vm.CancelButton);
                mWin.Title = Localize.Me("Custom Background");
                mWin.WindowClosed += mWin_WindowClosed;
                mWin.ShowDialog();
            }
        }

        private void ButtonDeleteImage_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var cm = BoardClientUtils.FindVisualParent((FrameworkElement)sender, typeof(ContextMenu));

            var temcontainer = (((ContextMenu)cm).PlacementTarget as FrameworkElement).DataContext as SiteMapContainer;
            if (temcontainer != null)
            {
                temcontainer.Icon = null;
            }
        }

        /// <summary>
        /// Moves the container one place earlier among its siblings, for example from index 2 to 1;
        /// the first item and the root, which has no parent, stay where they are.
        /// </summary>
        private void MoveUp_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var cm = BoardClientUtils.FindVisualParent((FrameworkElement)sender, typeof(ContextMenu));

            var temcontainer = (((ContextMenu)cm).PlacementTarget as FrameworkElement).DataContext as SiteMapContainer;

            if (temcontainer != null)
                if (temcontainer.Parent != null)
                    if (temcontainer.Parent.Folders.IndexOf(temcontainer) != 0)
                    {
                        var folders = temcontainer.Parent.Folders;
                        var index = folders.IndexOf(temcontainer);
                        folders.Move(index, index - 1);
                    }
        }

        /// <summary>
        /// Mirror of MoveUp_Click: for example, index 1 of 3 moves to 2, and the last item stays
        /// where it is.
        /// </summary>
        private void MoveDown_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var cm = BoardClientUtils.FindVisualParent((FrameworkElement)sender, typeof(ContextMenu));

            var temcontainer = (((ContextMenu)cm).PlacementTarget as FrameworkElement).DataContext as SiteMapContainer;

            if (temcontainer != null)
                if (temcontainer.Parent != null)
                    if (temcontainer.Parent.Folders.IndexOf(temcontainer) != temcontainer.Parent.Folders.Count() - 1)
                    {
                        var folders = temcontainer.Parent.Folders;
                        var index = folders.IndexOf(temcontainer);
                        folders.Move(index, index + 1);
                    }
        }

        private void Button_AddScreenClick(object sender, RoutedEventArgs e)
        {
            // Numbers already used by names created in this session.
            var taken = new HashSet<int>();
            var num = 1;
            var tocheck = false;
            string prefix="";
            
            IsOk = false;
            scrDlg = new NewScreenDialog();

            // Each name's digits are joined and parsed, so "Screen12" gives 12; a name with no
            // digits makes Parse throw, which stops the scan and turns off renaming.
            foreach (var scr in NewScreens)
            {
                try
                {
                    num = Int32.Parse(String.Join(null, System.Text.RegularExpressions.Regex.Split(scr.Name, "[^\\d]")));
                }
                catch
                {
                    tocheck = false;
                    break;
                }

                // Renaming is needed only when a screen made in this session already has the
                // dialog's default name; the prefix is that name with its digits removed.
                if (scr.Name == scrDlg.ScreenName)
                {
                    tocheck = true;
                    prefix = System.Text.RegularExpressions.Regex.Replace(scrDlg.ScreenName, @"\d", "");
                }

                taken.Add(num);
            }

            if (tocheck)
            {
                // Counts up from the last parsed number until it finds one not taken: with
                // "Screen1" and "Screen2" and default "Screen1", taken is {1,2}, num goes from 2
                // to 3, giving "Screen3".
                for (; taken.Contains(num); num++); 
                scrDlg.ScreenName = prefix + num;
            }

            scrDlg.ButtonOk.Click += ButtonOk_Click;
            var nscrWin = new BoardModalWindow(scrDlg, scrDlg.OkButton, scrDlg.CancelButton);
            nscrWin.ShowDialog(360, 300, false);

            // Stays false if the user cancelled or ButtonOk_Click rejected the name.
            if (!IsOk)
                return;

            NewScreens.Add(new TemporaryScreen { Name = scrDlg.ScreenName, Db = scrDlg.DefaultDatabase, Mask = scrDlg.Mask });
            var tsmn = new SiteMapNode(Guid.NewGuid().ToString()) { RealName = scrDlg.ScreenName, Name = scrDlg.ScreenName};
            Screens.Add(tsmn);
        }

        /// <summary>
        /// With a current capsule, rejects a name that matches one already in NewScreens, ignoring
        /// case, by showing a message and marking the click handled while IsOk stays false.
        /// </summary>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            if (BoardContext.Current.CurrentCapsule != null)
            {
                foreach (var scr in NewScreens)
                {
                    if (scr.Name.ToLower().Equals(scrDlg.ScreenName.ToLower()))
                    {
                        BoardMessageBox.Show("A screen with this name already exists in this capsule.");
                        e.Handled = true;
                        return;
                    }
                }
            }
            IsOk = true;
        }
    }

    /// <summary>
    /// A screen created in this editor but not yet stored elsewhere, with the name, database and
    /// mask chosen in the dialog.
    /// </summary>
    public class TemporaryScreen
    {
        public string Name { get; set; }
        public string Db { get; set; }
        public Guid Mask { get; set; }

        public bool DoNotCheckLicense { get; set; }
    }
}
