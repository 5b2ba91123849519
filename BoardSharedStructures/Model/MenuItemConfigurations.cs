using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace BoardSharedStructures
{
    /// <summary>What is done when the user changes how the menu looks (the menu then has changes to save).</summary>
    public interface IActionExecuter
    {
        void Execute(string actionId);
    }

    /// <summary>How the items of a menu level look.</summary>
    [Serializable]
    public class MenuItemConfigurations : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [NonSerialized]
        internal IActionExecuter Executer;

        // Kept as plain values, so that the configurations are copied and stored where no window library is.
        private int _fontWeight = 400;
        private bool _italic;
        [NonSerialized]
        private object _imageVisibility;

        public FontWeight FontWeight
        {
            get { return FontWeight.FromOpenTypeWeight(_fontWeight); }
            set { _fontWeight = value.ToOpenTypeWeight(); Changed("FontWeight"); }
        }

        public FontStyle FontStyle
        {
            get { return _italic ? FontStyles.Italic : FontStyles.Normal; }
            set { _italic = value == FontStyles.Italic; Changed("FontStyle"); }
        }

        /// <summary>Whether the items of the level show their icons.</summary>
        public Visibility ImageVisibility
        {
            get { return _imageVisibility == null ? Visibility.Visible : (Visibility)_imageVisibility; }
            set { _imageVisibility = value; Changed("ImageVisibility"); }
        }

        private void Changed(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            Executer?.Execute(name);
        }
    }

    /// <summary>How the groups of each level and the screens of a menu look; the items of a level share one configuration.</summary>
    [Serializable]
    public class MenuItemsConfigurations
    {
        /// <summary>The configuration of the groups of each level, from the top.</summary>
        public List<MenuItemConfigurations> Items { get; set; } = new List<MenuItemConfigurations>();

        public MenuItemConfigurations ChildConfiguration { get; set; } = new MenuItemConfigurations();

        [NonSerialized]
        private IActionExecuter _actionExecuter;

        [NonSerialized]
        private object _defaultBackground;

        /// <summary>The background of the items that have none of their own.</summary>
        public System.Windows.Media.Brush DefaultBackground
        {
            get { return (System.Windows.Media.Brush)_defaultBackground; }
            set { _defaultBackground = value; }
        }

        public IActionExecuter ActionExecuter
        {
            get { return _actionExecuter; }
            set
            {
                _actionExecuter = value;
                ChildConfiguration.Executer = value;
                Items.ForEach(c => c.Executer = value);
            }
        }

        public MenuItemConfigurations getContainerConfiguration(int level)
        {
            while (Items.Count <= level)
                Items.Add(new MenuItemConfigurations { Executer = _actionExecuter });
            return Items[Math.Max(level, 0)];
        }

        public MenuItemConfigurations getChildConfiguration()
        {
            ChildConfiguration.Executer = _actionExecuter;
            return ChildConfiguration;
        }
    }
}
