/*
 * Models one node of a navigation tree built from a site-map container, either a folder or a
 * screen. The constructor picks the configuration, display name and action executer by the
 * container's kind. ExecuteActionCommand passes the node's Id to that executer when invoked.
 * Children form a lazily created observable collection that GetChildren exposes for visitors, and
 * Dispose walks it recursively before dropping its references.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using GalaSoft.MvvmLight.Command;


namespace TelriVio
{
    public class SimpleMenuItem : TreeAccordionItem<SimpleMenuItem> ,IDisposable,IVisitableItem
    {
        #region properties
        public NavigationType NavigationType;
        public BoardSharedStructures.SiteMapContainer Model;
        public MenuItemConfigurations ItemConfigurations { get; set; }

        public string ImagePath{
            get;
            set;
        }

        public bool IsDragDropEnabled
        {
            get;
            set;
        }

        private ObservableCollection<SimpleMenuItem> mChildren;
        public new System.Collections.ObjectModel.Collection<SimpleMenuItem> Children
        {
            get {
                // Lazily created, so the getter never returns null, even right after Dispose sets
                // it to null.
                return mChildren ?? (mChildren = new ObservableCollection<SimpleMenuItem>());
            }
            // Only an ObservableCollection or null can be assigned; any other Collection fails the
            // cast.
            set { mChildren = (ObservableCollection<SimpleMenuItem>)value;}
        }

        public bool IsExpanded { get; set; }
        public bool IsSelected { get; set; }

        public string Name { get; set; }

        public Visibility DefaultIconVisibility
        {
            // Needs ItemConfigurations, so it throws after Dispose or on an item built with the
            // parameterless constructor. The default icon shows only when images are enabled and
            // no Icon brush is set.
            get { return ItemConfigurations.ImageVisibility == Visibility.Visible && Icon == null ? Visibility.Visible : Visibility.Collapsed; }
        }

        private Brush mIcon;

        public Brush Icon
        {
            get { return mIcon; }
            set { mIcon = value; }
        }

        public RelayCommand ExecuteActionCommand { get; set; }

        public string Id;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves ItemConfigurations, Executer and ExecuteActionCommand null.
        /// </summary>
        public SimpleMenuItem() { }

        public SimpleMenuItem(BoardSharedStructures.SiteMapContainer container, MenuItemConfigurations containerConf, MenuItemConfigurations childConf, BoardSharedStructures.IActionExecuter executer, BoardSharedStructures.IActionExecuter containerExecuter)
        {
            Model = container;
            this.Id = container.ID;
           
            // Anything that is not a SiteMapFolder is cast to SiteMapNode, so a container of
            // another kind throws InvalidCastException; a null container throws earlier, on
            // container.ID.
            if (container is SiteMapFolder)
            {
                this.ItemConfigurations = containerConf;

                BoardSharedStructures.SiteMapFolder smFolder = (BoardSharedStructures.SiteMapFolder)container;
                this.Name = smFolder.RealName;
                this.NavigationType = NavigationType.Folder;
                Executer = containerExecuter;
            }
            else
            {
                this.ItemConfigurations = childConf;

                BoardSharedStructures.SiteMapNode smNode = (BoardSharedStructures.SiteMapNode)container;
                Executer = executer;
                this.Name = smNode.RealName;
                this.NavigationType = NavigationType.Screen;
            }
            this.Icon = container.Icon;

            ExecuteActionCommand = new RelayCommand(ExecuteAction);
        }

        #endregion


        void ExecuteAction() {
            // Does nothing when no executer was supplied, or after Dispose.
            if (Executer != null){
                Executer.Execute(this.Id);
            }
        }

        private BoardSharedStructures.IActionExecuter Executer;

        public void Dispose()
        {
                // Depth-first: each child releases its own subtree before this node clears its
                // list.
                foreach (SimpleMenuItem x in Children)
                {
                    x.Dispose();
                }
                Children.Clear();
                Children = null;
                ItemConfigurations = null;
                Model = null;
                Executer = null;
        }

        public System.Collections.IEnumerable GetChildren()
        {
            return Children;
        }
    }

}
