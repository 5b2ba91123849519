using System.Windows;
using BoardBaseClasses;

namespace TelriVio
{
    /// <summary>
    /// Mini panel used to display inline license information
    /// </summary>
    public partial class LicenseMiniPanel : BoardBindableUserControl
    {
        #region Construction
        /// <summary>
        /// LicenseMiniPanel constructor
        /// </summary>
        public LicenseMiniPanel()
        {
            // Required to initialize variables
            InitializeComponent();
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Used and Available are not checked against each other; the panel shows whatever pair is
        /// set as "used / available".
        /// </summary>
        private int _used;
        /// <summary>
        /// License quantity used
        /// </summary>
        public int Used
        {
            get { return _used; }
            set
            {
                _used = value;
                NotifyPropertyChanged("Used");
            }
        }

        private int _available;
        /// <summary>
        /// Total license quantity available
        /// </summary>
        public int Available
        {
            get { return _available; }
            set
            {
                _available = value;
                NotifyPropertyChanged("Available");
            }
        }

        /// <summary>
        /// Typed as object because it is shown through a ContentPresenter, so it may be text or any
        /// element.
        /// </summary>
        private object _description;
        /// <summary>
        /// Description of license
        /// </summary>
        public object Description
        {
            get { return _description; }
            set
            {
                _description = value;
                NotifyPropertyChanged("Description");
            }
        }
        #endregion
    }
}
