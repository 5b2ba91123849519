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

        private FontWeight _fontWeight = FontWeights.Normal;
        private FontStyle _fontStyle = FontStyles.Normal;

        public FontWeight FontWeight
        {
            get { return _fontWeight; }
            set { _fontWeight = value; Changed("FontWeight"); }
        }

        public FontStyle FontStyle
        {
            get { return _fontStyle; }
            set { _fontStyle = value; Changed("FontStyle"); }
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
        public List<MenuItemConfigurations> ContainerConfigurations { get; set; } = new List<MenuItemConfigurations>();

        public MenuItemConfigurations ChildConfiguration { get; set; } = new MenuItemConfigurations();

        [NonSerialized]
        private IActionExecuter _actionExecuter;

        public IActionExecuter ActionExecuter
        {
            get { return _actionExecuter; }
            set
            {
                _actionExecuter = value;
                ChildConfiguration.Executer = value;
                ContainerConfigurations.ForEach(c => c.Executer = value);
            }
        }

        public MenuItemConfigurations getContainerConfiguration(int level)
        {
            while (ContainerConfigurations.Count <= level)
                ContainerConfigurations.Add(new MenuItemConfigurations { Executer = _actionExecuter });
            return ContainerConfigurations[Math.Max(level, 0)];
        }

        public MenuItemConfigurations getChildConfiguration()
        {
            ChildConfiguration.Executer = _actionExecuter;
            return ChildConfiguration;
        }
    }
}
