using BoardSharedStructures;

namespace BoardBaseClasses
{
    public partial class BoardContext
    {
        private Capsule _currentCapsule;
        private Screen _currentScreen;
        private bool _isDesignMode;

        /// <summary>The capsule open in the workspace; null when none is.</summary>
        public Capsule CurrentCapsule
        {
            get { return _currentCapsule; }
            set { _currentCapsule = value; NotifyPropertyChanged("CurrentCapsule"); }
        }

        public Screen CurrentScreen
        {
            get { return _currentScreen; }
            set { _currentScreen = value; NotifyPropertyChanged("CurrentScreen"); }
        }

        /// <summary>Whether the screens are being designed (else they run).</summary>
        public bool IsDesignMode
        {
            get { return _isDesignMode; }
            set { _isDesignMode = value; NotifyPropertyChanged("IsDesignMode"); }
        }
    }
}
