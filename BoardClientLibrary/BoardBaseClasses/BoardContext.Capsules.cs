using BoardSharedStructures;

namespace BoardBaseClasses
{
    public partial class BoardContext
    {
        private Capsule _currentCapsule;

        /// <summary>The capsule open in the workspace; null when none is.</summary>
        public Capsule CurrentCapsule
        {
            get { return _currentCapsule; }
            set { _currentCapsule = value; NotifyPropertyChanged("CurrentCapsule"); }
        }

        /// <summary>The capsule of the blackboard's rooms.</summary>
        public Capsule CurrentBlackBoardCapsule { get; set; }

        private Screen _currentScreen;

        /// <summary>The screen of the selected workspace tab.</summary>
        public Screen CurrentScreen
        {
            get { return _currentScreen; }
            set { _currentScreen = value; NotifyPropertyChanged("CurrentScreen"); }
        }

        private bool _isDesignMode;

        /// <summary>Whether the screens are being edited rather than used.</summary>
        public bool IsDesignMode
        {
            get { return _isDesignMode; }
            set { _isDesignMode = value; NotifyPropertyChanged("IsDesignMode"); }
        }

        /// <summary>The address of the connected server; null when not connected.</summary>
        public string ConnectedHost
        {
            get { return IsConnected ? SelectedHost.Host : null; }
        }

        /// <summary>The server's toolbox customization (XML of the tools), read once per connection; null for the default toolbox.</summary>
        public string ToolboxCustomization
        {
            get { return Cached("TOOLBOX", () => BoardServerInterface.BoardServerInterface.GetToolboxCustomization()); }
            set
            {
                lock (Cache)
                    Cache["TOOLBOX"] = value;
                NotifyPropertyChanged("ToolboxCustomization");
            }
        }

        /// <summary>The server's corporate colour palette (XML), read once per connection; null for none.</summary>
        public string CorporateColors
        {
            get { return Cached("COLORS", () => BoardServerInterface.BoardServerInterface.GetColorCustomization()); }
            set
            {
                lock (Cache)
                    Cache["COLORS"] = value;
                NotifyPropertyChanged("CorporateColors");
            }
        }
    }
}
