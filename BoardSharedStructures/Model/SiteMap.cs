using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Windows.Markup;
using System.Windows.Media;

namespace BoardSharedStructures
{
    /// <summary>The capsule's site map: groups of screens under a root, shown as the sliding menu.</summary>
    [Serializable]
    public class SiteMapDefinition
    {
        public SiteMapFolder Root { get; set; } = new SiteMapFolder();

        [field: NonSerialized]
        public event EventHandler Changed;

        /// <summary>Tells the menus showing the site map that it changed.</summary>
        public void NotifyChanges()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void SetParents()
        {
            SetParent(Root);
        }

        /// <summary>Sets the Parent of everything under the folder, which copies and files leave unset.</summary>
        public static void SetParent(SiteMapFolder folder)
        {
            foreach (var container in folder.Folders)
            {
                container.Parent = folder;
                if (container is SiteMapFolder)
                    SetParent((SiteMapFolder)container);
            }
        }
    }

    /// <summary>A group or a screen of the site map.</summary>
    [Serializable]
    public abstract class SiteMapContainer : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; NotifyPropertyChanged("Name"); }
        }

        /// <summary>A Guid: the group's own, or the screen's.</summary>
        public string ID { get; set; }

        // The icon is kept as XAML, so that the site map is stored and loaded where no window library is.
        private string _iconXaml;

        public ImageBrush Icon
        {
            get { return string.IsNullOrEmpty(_iconXaml) ? null : (ImageBrush)XamlReader.Parse(_iconXaml); }
            set { _iconXaml = value == null ? null : XamlWriter.Save(value); NotifyPropertyChanged("Icon"); }
        }

        internal string IconXaml
        {
            get { return _iconXaml; }
            set { _iconXaml = value; }
        }

        /// <summary>The image shown when there is no icon.</summary>
        public virtual string DefaultIcon
        {
            get { return null; }
        }

        [NonSerialized]
        private SiteMapFolder _parent;

        public SiteMapFolder Parent
        {
            get { return _parent; }
            internal set { _parent = value; }
        }
    }

    [Serializable]
    public class SiteMapFolder : SiteMapContainer
    {
        public SiteMapFolder()
        {
        }

        public SiteMapFolder(string name) : this(name, null)
        {
        }

        public SiteMapFolder(string name, SiteMapFolder parent)
        {
            Name = name;
            Parent = parent;
            ID = Guid.NewGuid().ToString();
        }

        public ObservableCollection<SiteMapContainer> Folders { get; set; } = new ObservableCollection<SiteMapContainer>();

        public override string DefaultIcon
        {
            get { return "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/16/OpenCapsule.png"; }
        }

        /// <summary>The group's name, as a screen's RealName is its screen's.</summary>
        public string RealName
        {
            get { return Name; }
        }

        public void AddContainer(SiteMapContainer container)
        {
            container.Parent = this;
            Folders.Add(container);
        }

        public void RemoveContainer(SiteMapContainer container)
        {
            Folders.Remove(container);
            container.Parent = null;
        }
    }

    /// <summary>A screen in the site map; its ID is the screen's Guid.</summary>
    [Serializable]
    public class SiteMapNode : SiteMapContainer
    {
        public SiteMapNode()
        {
        }

        public SiteMapNode(string id)
        {
            ID = id;
        }

        private string _realName;

        /// <summary>The screen's name; the node's Name when it was not given.</summary>
        public string RealName
        {
            get { return _realName ?? Name; }
            set { _realName = value; }
        }

        public override string DefaultIcon
        {
            get { return "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/16/screen_16.png"; }
        }
    }
}

namespace BoardSharedStructures
{
    /// <summary>
    /// A group or screen of the site map as the capsule file keeps it: plain data, so that capsules are
    /// read and written where no window library is.
    /// </summary>
    [Serializable]
    public class SiteMapItem
    {
        public bool IsFolder { get; set; }

        public string Name { get; set; }

        public string RealName { get; set; }

        public string ID { get; set; }

        public string IconXaml { get; set; }

        public List<SiteMapItem> Items { get; set; } = new List<SiteMapItem>();

        public static SiteMapItem From(SiteMapContainer container)
        {
            var node = container as SiteMapNode;
            var folder = container as SiteMapFolder;
            return new SiteMapItem
            {
                IsFolder = folder != null,
                Name = container.Name,
                RealName = node == null ? null : node.RealName,
                ID = container.ID,
                IconXaml = container.IconXaml,
                Items = folder == null ? new List<SiteMapItem>() : folder.Folders.Select(From).ToList()
            };
        }

        public SiteMapContainer ToContainer()
        {
            SiteMapContainer container;
            if (IsFolder)
            {
                var folder = new SiteMapFolder();
                foreach (var item in Items)
                    folder.Folders.Add(item.ToContainer());
                container = folder;
            }
            else
                container = new SiteMapNode(ID) { RealName = RealName };
            container.Name = Name;
            container.ID = ID;
            container.IconXaml = IconXaml;
            return container;
        }
    }
}
