/*
 * A WPF control that shows a directory tree in the TreeView Tv, either for local drives and
 * folders or for a remote directory tree. The constructors and the Set*Mode methods replace the
 * StartingPath collection and set Location, and the Set*Mode methods then call
 * SelectFavoriteFolder to reopen the folder saved in ClientSettings. TrySelectFolder and
 * TrySelectFile find items by expanding TreeViewItem containers one level at a time and then
 * focusing the match. Each selection change writes Path, raises SelectedItemChanged and sends
 * change notifications for the selection properties. Lazily created static ribbon commands serve
 * the context menu.
 */
namespace TelriVio
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.IO;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Documents;
  using System.Windows.Input;
  using System.Windows.Shapes;
  using BoardUtilities;
  using System.Collections.ObjectModel;
  using BoardSharedStructures;
  using BoardBaseClasses;
  using GalaSoft.MvvmLight.Command;
  using BoardProcedures;
  using ActiproSoftware.Windows.Controls.Ribbon;
  using ActiproSoftware.Windows;
  using ActiproSoftware.Windows.Controls.Ribbon.Input;

  public partial class FolderPickerControl : BoardBindableUserControl
  {
    # region Fields

    /// <summary>
    /// Set only by SetRemoteMode. When true, the remote starting directory is itself the single
    /// top-level item, so SelectFavoriteFolder must put that item's Name in front of stored
    /// favorite paths.
    /// </summary>
    private bool isShowingRoot;

    # endregion Fields

    # region Dependency Properties

    /// <summary>
    /// Registered without metadata, so it defaults to null; Tv_SelectedItemChanged writes it on
    /// every selection change.
    /// </summary>
    public static DependencyProperty PathProperty = DependencyProperty.Register("Path", typeof(string), typeof(FolderPickerControl));

    /// <summary>
    /// Replaced as a whole by each constructor and each Set*Mode method; ContainsPath searches
    /// through it.
    /// </summary>
    protected static DependencyProperty StartingPathProperty = DependencyProperty.Register("StartingPath", typeof(ReadOnlyCollection<ISelectableDirectory>), typeof(FolderPickerControl));

    protected static DependencyProperty LocationProperty = DependencyProperty.Register("Location", typeof(LocationEnum), typeof(FolderPickerControl));

    protected static DependencyProperty ShowFilesProperty = DependencyProperty.Register("ShowFiles", typeof(bool), typeof(FolderPickerControl));

    /// <summary>
    /// Only this flag has explicit metadata, giving it a default of true; ShowFiles defaults to
    /// false.
    /// </summary>
    protected static DependencyProperty ShowContextMenuProperty = DependencyProperty.Register("ShowContextMenu", typeof(bool), typeof(FolderPickerControl), new PropertyMetadata(true));

    # endregion Dependency Properties

    # region Events

    public event RoutedEventHandler ItemDoubleClicked;

    public event RoutedEventHandler SelectedItemChanged;

    # endregion

    # region Properties

    # region Public Properties

    public string Path
    {
      get
      {
        return (string)GetValue(PathProperty);
      }

      set
      {
        SetValue(PathProperty, value);
      }
    }

    public bool IsShowingRoot
    {
      get
      {
        return this.isShowingRoot;
      }
    }

    /// <summary>
    /// The cast throws if the selected item does not implement ISelectableDirectory, and the catch
    /// turns that case into false.
    /// </summary>
    public bool IsFileSelected
    {
      get
      {
        try
        {
        return Tv.SelectedItem != null && ((ISelectableDirectory)Tv.SelectedItem).IsFile;
        }
        catch
        {
          return false;
        }
      }
    }

    public bool IsItemSelected
    {
      get
      {
        return !(Tv.SelectedItem == null);
      }
    }

    # endregion Public Properties

    # region Protected Properties

    protected ReadOnlyCollection<ISelectableDirectory> StartingPath
    {
      get
      {
        return (ReadOnlyCollection<ISelectableDirectory>)GetValue(StartingPathProperty);
      }

      set
      {
        SetValue(StartingPathProperty, value);
      }
    }

    protected LocationEnum Location
    {
      get
      {
        return (LocationEnum)GetValue(LocationProperty);
      }

      set
      {
        SetValue(LocationProperty, value);
      }
    }

    public bool ShowFiles
    {
      get
      {
        return (bool)GetValue(ShowFilesProperty);
      }

      set
      {
        SetValue(ShowFilesProperty, value);
      }
    }

    public bool ShowContextMenu
    {
      get
      {
        return (bool)GetValue(ShowContextMenuProperty);
      }

      set
      {
        SetValue(ShowContextMenuProperty, value);
      }
    }

    /// <summary>
    /// Returns null instead of throwing when Tv does not exist yet, when nothing is selected, or
    /// when the selection is some other type.
    /// </summary>
    public ISelectableDirectory SelectedItem
    {
      get
      {
        if (Tv == null)
        {
          return null;
        }
        else if ((Tv.SelectedItem == null) || (!(Tv.SelectedItem is ISelectableDirectory)))
        {
          return null;
        }
        else
        {
          return (ISelectableDirectory)Tv.SelectedItem;
        }
      }
    }

    # endregion Protected Properties

    # endregion Properties

    # region Constructors

    /// <summary>
    /// Lists every drive except NoRootDirectory ones. Unlike SetLocalMode(), it does not call
    /// SelectFavoriteFolder.
    /// </summary>
    public FolderPickerControl()
    {
      this.InitializeComponent();
      this.InitBinding();

      this.Location = LocationEnum.Local;

      List<ISelectableDirectory> dirItems = new List<ISelectableDirectory>();
      DriveInfo[] lcDrives = DriveInfo.GetDrives();
      foreach (DriveInfo d in lcDrives)
      {
        if (d.DriveType != DriveType.NoRootDirectory)
        {
          dirItems.Add(new SelectableDirectory(d));
        }
      }

      this.StartingPath = new ReadOnlyCollection<ISelectableDirectory>(dirItems);
    }

    /// <summary>
    /// Wraps the one given local path as the only top-level item.
    /// </summary>
    public FolderPickerControl(string startingPath)
    {
      this.InitializeComponent();
      this.InitBinding();

      this.Location = LocationEnum.Local;

      List<ISelectableDirectory> dirItems = new List<ISelectableDirectory>();

      dirItems.Add(new SelectableDirectory(startingPath));

      this.StartingPath = new ReadOnlyCollection<ISelectableDirectory>(dirItems);
    }

    /// <summary>
    /// Here the remote directory is always the single top item, but isShowingRoot stays false,
    /// unlike SetRemoteMode(dir, true).
    /// </summary>
    public FolderPickerControl(FullSelectableDirectory startingDir)
    {
      this.InitializeComponent();
      this.InitBinding();

      this.Location = LocationEnum.Remote;

      List<ISelectableDirectory> dirItems = new List<ISelectableDirectory>();

      dirItems.Add(startingDir);

      this.StartingPath = new ReadOnlyCollection<ISelectableDirectory>(dirItems);
    }

    # endregion Constructors

    # region Initialized

    private void InitBinding()
    {
      // Must run after InitializeComponent, because Tv is created there.
      this.Tv.SelectedItemChanged += this.Tv_SelectedItemChanged;
    }

    private void Tv_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      // Drive items take their own Path. All other items take the string form of SelectedValue.
      if (this.Tv.SelectedItem is SelectableDirectory && ((SelectableDirectory)this.Tv.SelectedItem).IsDrive)
      {
        Path = ((SelectableDirectory)this.Tv.SelectedItem).Path;
      }
      else
      {
        // SelectedValue is null when the selection is cleared, so Path is cleared as well if nothing
        // is selected.
        Path = this.Tv.SelectedValue == null ? null : this.Tv.SelectedValue.ToString();
      }

      // Subscribers are notified before the IsItemSelected, IsFileSelected and SelectedItem
      // notifications go out.
      if (this.SelectedItemChanged != null)
      {
        this.SelectedItemChanged(this, new RoutedEventArgs());
      }

      this.NotifyPropertyChanged("IsItemSelected");
      this.NotifyPropertyChanged("IsFileSelected");
      this.NotifyPropertyChanged("SelectedItem");
    }

    # endregion Initialized

    # region Public methods

    /// <summary>
    /// Walks the tree one path segment at a time and returns false if any segment has no realized
    /// match. Segments are compared case-insensitively: drives by Path, folders by Name, and files
    /// are skipped. Expanding each match and calling UpdateLayout generates its child containers,
    /// so the next segment can be looked up in them.
    /// </summary>
    public bool TrySelectFolder(string fullPath)
    {
      if (this.Tv == null || this.Tv.Items == null || this.Tv.Items.Count == 0) { return false; }

      if (string.IsNullOrEmpty(fullPath)) { return false; }

      string[] foldersFromRoot = null;
      // For example, "C:\Users\Me" splits into "C:", "Users" and "Me". The step below turns "C:"
      // into "C:\" so it can match a drive's Path.
      foldersFromRoot = fullPath.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);

      // Normalize drive letters to include the slash.
      if (foldersFromRoot[0].EndsWith(":"))
      {
        foldersFromRoot[0] = foldersFromRoot[0] + "\\";
      }

      List<TreeViewItem> parentElements = new List<TreeViewItem>();
      bool found;
      ItemCollection currentItemCollection = Tv.Items;
      for (int ii = 0; ii < foldersFromRoot.Length; ii++)
      {
        found = false;
        foreach (ISelectableDirectory dir in currentItemCollection)
        {
          if ((dir.IsFile == false) &&
              ((dir.IsDrive && (dir.Path.ToLower() == foldersFromRoot[ii].ToLower())) || (!dir.IsDrive && (dir.Name.ToLower() == foldersFromRoot[ii].ToLower()))))
          {
            ItemsControl parentElement;
            if (parentElements.Count == 0)
            {
              parentElement = Tv;
            }
            else
            {
              parentElement = parentElements[parentElements.Count - 1];
            }

            // ContainerFromItem gives null when no container has been generated for the item. In
            // that case the loop keeps looking at the other items at this level.
            TreeViewItem treeItem = (parentElement.ItemContainerGenerator.ContainerFromItem(dir) as TreeViewItem);
            if (treeItem != null)
            {
              found = true;
              parentElements.Add(treeItem);
              treeItem.IsExpanded = true;
              treeItem.UpdateLayout();

              break;
            }
          }
        }

        // Runs after each segment and collapses every top-level container outside the matched
        // chain, so only the branch being opened stays expanded. Deeper levels are left alone.
        foreach (var containerItem in Tv.Items)
        {
          var container = Tv.ItemContainerGenerator.ContainerFromItem(containerItem) as TreeViewItem;
          if ((container != null) && (!parentElements.Contains(container)))
          {
            container.IsExpanded = false;
          }
        }

        // if an element in the middle isn't found then error out
        if (found == false)
        {
          return false;
        }

        // The next segment is looked up among the children of the item matched just now.
        currentItemCollection = parentElements[parentElements.Count - 1].Items;
      }

      // Show it!
      parentElements[parentElements.Count - 1].Focus();
      
      return true;
    }

    public void TrySelectFile(string fileName)
    {
      // Only remote trees are searched; in Local mode the call does nothing.
      if (this.Location == LocationEnum.Local)
      {
        return;
      }

      if (this.Tv == null || this.Tv.Items == null || this.Tv.Items.Count == 0) { return; }

      if (string.IsNullOrEmpty(fileName)) { return; }



      TreeViewItem container;
      // Searches each top-level item in order and stops at the first one whose subtree has a
      // match. The pattern is lowercased once here.
      foreach (ISelectableDirectory containerItem in Tv.Items)
      {
        container = Tv.ItemContainerGenerator.ContainerFromItem(containerItem) as TreeViewItem;
        if ((container != null) && (Contains(containerItem, container, fileName.ToLower()) == true))
        {
          break;
        }
      }
    }

    /// <summary>
    /// A depth-first search. Each container is expanded before its children are visited so that
    /// their containers exist. A file matches when its lowercased name starts with the pattern; for
    /// example, "rep" matches "Report.txt". On a match the item is focused and all its ancestors
    /// stay expanded. On a miss the container's earlier IsExpanded state is restored. A null
    /// container makes the whole subtree count as not found.
    /// </summary>
    private bool Contains(ISelectableDirectory item, TreeViewItem container, string searchPattern)
    {
      if (container == null)
      {
        return false;
      }

      bool oldExpanded = container.IsExpanded;
      container.IsExpanded = true;

      container.UpdateLayout();

      if (item.IsFile && item.Name.ToLower().StartsWith(searchPattern))
      {
        container.Focus();

        return true;
      }

      TreeViewItem subContainer;
      // SubDirectories is checked for null before it is enumerated.
      if (item.SubDirectories != null)
      {
        foreach (ISelectableDirectory subItem in item.SubDirectories)
        {
          subContainer = (container.ItemContainerGenerator.ContainerFromItem(subItem) as TreeViewItem);
          if (Contains(subItem, subContainer, searchPattern) == true)
          {
            return true;
          }
        }
      }

      container.IsExpanded = oldExpanded;

      return false;
    }

    /// <summary>
    /// With includeRoot set, the starting directory is the single top item. Otherwise its
    /// SubDirectories become the top items. isShowingRoot is set before SelectFavoriteFolder runs,
    /// because that method depends on it.
    /// </summary>
    public void SetRemoteMode(FullSelectableDirectory startingDir, bool includeRoot)
    {
      this.Location = LocationEnum.Remote;

      List<ISelectableDirectory> dirItems = new List<ISelectableDirectory>();

      dirItems.Add(startingDir);

      this.isShowingRoot = includeRoot;
      if (this.isShowingRoot)
      {
        this.StartingPath = new ReadOnlyCollection<ISelectableDirectory>(dirItems);
      }
      else
      {
        this.StartingPath = startingDir.SubDirectories;
      }

      this.SelectFavoriteFolder();
    }

    /// <summary>
    /// Same as the string constructor, except that it then restores the favorite folder.
    /// </summary>
    public void SetLocalMode(string startingDir)
    {
      this.Location = LocationEnum.Local;

      List<ISelectableDirectory> dirItems = new List<ISelectableDirectory>();

      dirItems.Add(new SelectableDirectory(startingDir));

      this.StartingPath = new ReadOnlyCollection<ISelectableDirectory>(dirItems);

      this.SelectFavoriteFolder();
    }

    /// <summary>
    /// Builds the same drive list as the default constructor, then restores the favorite folder.
    /// </summary>
    public void SetLocalMode()
    {
      this.Location = LocationEnum.Local;

      List<ISelectableDirectory> dirItems = new List<ISelectableDirectory>();
      DriveInfo[] lcDrives = DriveInfo.GetDrives();
      foreach (DriveInfo d in lcDrives)
      {
        if (d.DriveType != DriveType.NoRootDirectory)
        {
          dirItems.Add(new SelectableDirectory(d));
        }
      }

      this.StartingPath = new ReadOnlyCollection<ISelectableDirectory>(dirItems);

      this.SelectFavoriteFolder();
    }

    # endregion Public methods

    # region Favorites

    /// <summary>
    /// In Local mode it tries the saved local favorite, and if there is none or it cannot be
    /// selected, falls back to the user's Personal (Documents) folder. In remote mode it does
    /// nothing without a connected host. When the root is shown, it first opens the root item by
    /// name, then opens the favorite stored for that host.
    /// </summary>
    public void SelectFavoriteFolder()
    {
      if (this.Location == LocationEnum.Local)
      {
        bool bTryMyDocs = true;
        if (!string.IsNullOrEmpty(BoardSharedStructures.ClientSettings.Default.FavoriteLocalFolder))
        {
          bTryMyDocs = !TrySelectFolder(BoardSharedStructures.ClientSettings.Default.FavoriteLocalFolder);
        }

        if (bTryMyDocs)
        {
          TrySelectFolder(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
        }
      }
      else
      {
        if (BoardContext.Current.ConnectedHost == null) { return; }

        if (this.isShowingRoot)
        {
          if ((this.StartingPath != null) && (this.StartingPath.Count > 0))
          {
            TrySelectFolder(this.StartingPath[0].Name);
          }
        }

        if (BoardSharedStructures.ClientSettings.Default.FavoriteRemoteFolders != null && BoardSharedStructures.ClientSettings.Default.FavoriteRemoteFolders.ContainsKey(BoardContext.Current.ConnectedHost))
        {
          string path = BoardSharedStructures.ClientSettings.Default.FavoriteRemoteFolders[BoardContext.Current.ConnectedHost];
          if (this.isShowingRoot)
          {
            if ((this.StartingPath != null) && (this.StartingPath.Count > 0))
            {
              // The stored favorite is relative to the root. For example, with root Name "Share"
              // and favorite "a\b", the path becomes "Share\a\b".
              path = this.StartingPath[0].Name + "\\" + path;
            }
          }

          TrySelectFolder(path);
        }
      }
    }

    /// <summary>
    /// Local mode stores dir.Path as the single local favorite. Remote mode stores one favorite per
    /// connected host: any earlier entry is removed, and an empty Path leaves the host with no
    /// favorite. Settings are saved unless the method returns early for having no host.
    /// </summary>
    public void SaveFavoriteFolder(ISelectableDirectory dir)
    {
      if (this.Location == LocationEnum.Local)
      {
        BoardSharedStructures.ClientSettings.Default.FavoriteLocalFolder = dir.Path;
      }
      else
      {
        if (BoardContext.Current.ConnectedHost == null) { return; }

        if (BoardSharedStructures.ClientSettings.Default.FavoriteRemoteFolders == null)
        {
          // The table is created on first use so that the ContainsKey and Add calls below have a
          // target.
          BoardSharedStructures.ClientSettings.Default.FavoriteRemoteFolders = new StringStringHashtable();
        }

        if (BoardSharedStructures.ClientSettings.Default.FavoriteRemoteFolders.ContainsKey(BoardContext.Current.ConnectedHost))
        {
          BoardSharedStructures.ClientSettings.Default.FavoriteRemoteFolders.Remove(BoardContext.Current.ConnectedHost);
        }

        if (!string.IsNullOrEmpty(dir.Path))
        {
          BoardSharedStructures.ClientSettings.Default.FavoriteRemoteFolders.Add(BoardContext.Current.ConnectedHost, dir.Path);
        }
      }

      BoardSharedStructures.ClientSettings.Default.Save(true);
    }

    # endregion Favorites

    // wpf said they meant to set the double-click command for the treeview but still haven't done it
    private void Tv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // The original sender is passed through, so handlers get the TreeView or item that raised
      // the double-click rather than this control.
      if ((this.ItemDoubleClicked != null))
      {
        this.ItemDoubleClicked(sender, new RoutedEventArgs(Control.MouseDoubleClickEvent));
      }
    }

    /// <summary>
    /// Is this path within the scope of what we are showing?
    /// </summary>
    /// <param name="path">full path of item in question</param>
    /// <returns>True if this path is somewhere inside the starting paths</returns>
    public bool ContainsPath(string path)
    {
      // Returns true only on an exact, case-sensitive match with the Path of some directory among
      // the starting items or their loaded SubDirectories.
      if (this.StartingPath == null)
      {
        return false;
      }

      foreach (ISelectableDirectory dir in this.StartingPath)
      {
        if (this.ContainsPath(path, dir))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Is this path within the scope of what we are showing?
    /// </summary>
    /// <param name="path">full path of item in question</param>
    /// <returns>True if this path is somewhere inside the given start path</returns>
    private bool ContainsPath(string path, ISelectableDirectory directory)
    {
      // Recurses depth-first through SubDirectories and stops at the first equal Path. Directories
      // whose children are not loaded are not searched below.
      if (directory.Path == path)
      {
        return true;
      }
      else
      {
        if (directory.SubDirectories != null && directory.SubDirectories.Count > 0)
        {
          foreach (ISelectableDirectory subDirectory in directory.SubDirectories)
          {
            if (this.ContainsPath(path, subDirectory))
            {
              return true;
            }
          }
        }
      }

      return false;
    }

    #region Context Menu

    /// <summary>
    /// Shared by every instance of the control and created on first access through the properties
    /// below.
    /// </summary>
    private static RibbonCommand _createFolderCommand;
    private static RibbonCommand _renameCommand;
    private static RibbonCommand _deleteCommand;
    private static RibbonCommand _setFavoriteCommand;

    #region Commands
    public static RibbonCommand CreateFolderCommand
    {
      get
      {
        if (_createFolderCommand == null)
        {
          _createFolderCommand = new RibbonCommand("CreateFolderCommand", typeof(FolderPickerControl), "Create Folder", "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/32/NewGroup.png", null);
        }
        return _createFolderCommand;
      }
    }

    public static RibbonCommand RenameCommand
    {
      get
      {
        if (_renameCommand == null)
        {
          _renameCommand = new RibbonCommand("RenameCommand", typeof(FolderPickerControl), "Rename", "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/32/Rename.png", null);
          // F2 triggers rename wherever this command's bindings are active.
          _renameCommand.InputGestures.Add(new KeyGesture(Key.F2, ModifierKeys.None));
        }
        return _renameCommand;
      }
    }

    public static RibbonCommand DeleteCommand
    {
      get
      {
        if (_deleteCommand == null)
        {
          _deleteCommand = new RibbonCommand("DeleteCommand", typeof(FolderPickerControl), "Delete", "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/32/Delete.png", null);
          // The Delete key is bound with no modifiers.
          _deleteCommand.InputGestures.Add(new KeyGesture(Key.Delete, ModifierKeys.None));
        }
        return _deleteCommand;
      }
    }

    public static RibbonCommand SetFavoriteCommand
    {
      get
      {
        if (_setFavoriteCommand == null)
        {
          _setFavoriteCommand = new RibbonCommand("SetFavoriteCommand", typeof(FolderPickerControl), "Set As Favorite", "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/32/SetFavoriteFolder.png", null);
        }
        return _setFavoriteCommand;
      }
    }

    #endregion
    #endregion

    private void panel_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      // The sender's Tag must hold a TreeViewItem, or the cast throws. Focusing it selects the
      // right-clicked item, so the context-menu commands act on that item.
      TreeViewItem panel = (TreeViewItem)((FrameworkElement)sender).Tag;
      panel.Focus();
    }

    # region DynamicDrives

    private void TvItem_Expanded(object sender, RoutedEventArgs e)
    {
      if (e.OriginalSource != null && e.OriginalSource is TreeViewItem)
      {
        // ItemFromContainer on Tv's own generator only resolves top-level containers. Nested items
        // yield something that is not a SelectableDirectory, so only top-level drives get
        // populated when they are expanded.
        object o = this.Tv.ItemContainerGenerator.ItemFromContainer((TreeViewItem)e.OriginalSource);
        if (o != null && o is SelectableDirectory)
        {
          SelectableDirectory dir = (SelectableDirectory)o;
          if (dir.IsDrive)
          {
            // Drive contents are filled in only when the drive is first expanded.
            dir.PopulateDrive();
          }
        }
      }
    }

    private void TvItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // if the mouse up is over the expander image, or over the margin image
      // then just leave it alone (otherwise it gets double expanded)
      if ((e.OriginalSource is Shape && ((Shape)e.OriginalSource).Name == "ExpandPath") || (e.OriginalSource is Border))
        return;

      if (sender != null && sender is TreeViewItem)
      {
        // A click elsewhere on an item only expands it; this handler never collapses an item.
        if (!((TreeViewItem)sender).IsExpanded)
        {
          ((TreeViewItem)sender).IsExpanded = true;
        }
      }
    }

    # endregion DynamicDrives
  }
}
