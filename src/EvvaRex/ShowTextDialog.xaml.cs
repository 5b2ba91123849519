using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace EvvaRex
{
    /// <summary>
    /// Window allowing to show in dialog some text
    /// </summary>
    public partial class ShowTextDialog : BoardBaseClasses.BoardBindableUserControl
    {
        #region Data members

        /// <summary>
        /// Title content
        /// </summary>
        private string m_windowTitle;
        /// <summary>
        /// Title icon
        /// </summary>
        private string m_windowIconPath;
        /// <summary>
        /// Text content
        /// </summary>
        private string m_windowText;
        #endregion


        #region Properties
        /// <summary>
        /// Window title information
        /// </summary>
        public string WindowTitle
        {
            get { return m_windowTitle; }
            set 
            {
                m_windowTitle = value;
                // The name passed must match the property name exactly, or bindings such as the
                // ElementName one in the XAML are not refreshed.
                NotifyPropertyChanged("WindowTitle");
            }
        }

        /// <summary>
        /// Window icon path
        /// </summary>
        public string WindowIconPath
        {
            get { return m_windowIconPath; }
            set
            {
                m_windowIconPath = value;
                NotifyPropertyChanged("WindowIconPath");
            }
        }

        /// <summary>
        /// Window text content
        /// </summary>
        public string WindowText
        {
            get { return m_windowText; }
            set
            {
                m_windowText = value;
                NotifyPropertyChanged("WindowText");
            }
        }

        /// <summary>
        /// Ok button reference
        /// </summary>
        public Button OKButton
        {
            // Exposed so the host can attach its own click handling; the dialog itself wires no
            // handler to the button.
            get { return ButtonOk; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for the show text dialog
        /// </summary>
        /// <param name="windowTitle">Title of the dialog</param>
        /// <param name="windowIconPath">Path of the dialog icon</param>
        /// <param name="windowText">Text shown in the dialog</param>
        public ShowTextDialog(string windowTitle, string windowIconPath, string windowText)
        {
            // Init the dialog
            InitializeComponent();

            // Bind all the properties to the content of the controls
            WindowTitle = windowTitle;
            // Set after InitializeComponent so the change notifications reach bindings that
            // already exist.
            WindowIconPath = windowIconPath;
            WindowText = windowText;
        }

        #endregion
    }
}
