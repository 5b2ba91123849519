/*
 * Dialog content for editing a screen's on-open and on-close trigger procedures. The constructor
 * stores XamlClone results of both of the screen's procedures, and all edits go to these working
 * objects, which callers read back through TempOnOpenProcedure and TempOnCloseProcedure. Once
 * initialized, the control shows each working procedure in its selector and sets the matching
 * enabled flag. It then wraps each newly selected procedure in a new trigger object that keeps the
 * previous option flag. The two triggers are handled the same way but independently, and turning
 * one off drops its working procedure and clears its selector.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BoardBaseClasses;
using BoardUtilities;
using Procedures;
using BoardProcedures.DataFlow;
using BoardProcedures.DataFlow.Kino;
using BoardSharedStructures;

namespace EvvaRex.BoardProcedures
{
    /// <summary>
    /// Interaction logic for ScreenTriggersControl.xaml
    /// </summary>
    public partial class ScreenTriggersControl : BoardBindableUserControl
    {
        #region Fields (7)

        private bool m_IsOnOpenEnabled;
        private bool m_IsOnCloseEnabled;
        /// <summary>
        /// Null means the trigger is off.
        /// </summary>
        private OnOpenCoreProcedure m_TempOnOpenProcedure;
        private OnCloseCoreProcedure m_TempOnCloseProcedure;

        #endregion Fields

        #region Properties (3)

        /// <summary>
        /// Gets the TempOnOpenProcedure.
        /// </summary>
        /// <value>The temp on open procedure.</value>
        public OnOpenCoreProcedure TempOnOpenProcedure
        {
            get
            {
                return m_TempOnOpenProcedure;
            }
        }

        /// <summary>
        /// Gets the TempOnCloseProcedure.
        /// </summary>
        /// <value>The temp on close procedure.</value>
        public OnCloseCoreProcedure TempOnCloseProcedure
        {
            get
            {
                return m_TempOnCloseProcedure;
            }
        }

        #endregion Properties

        #region Constructors (1)

        public ScreenTriggersControl(Screen currentScreen)
        {
            // Each trigger is cloned on its own, so one may be null while the other is set.
            m_TempOnOpenProcedure = Cloner.XamlClone(currentScreen.OnOpenProcedure);
            m_TempOnCloseProcedure = Cloner.XamlClone(currentScreen.OnCloseProcedure);

            Initialized += ScreenTriggersControl_Loaded;

            this.InitializeComponent();
        }

        #endregion Constructors

        #region Methods (3)

        void ScreenTriggersControl_Loaded(object sender, EventArgs e)
        {
            Initialized -= ScreenTriggersControl_Loaded;

            // Selection comes first; if the procedure is null, the false assignment then also runs
            // SelectProcedure(null).
            this.ProcedureOnOpenSelector.SelectProcedure(m_TempOnOpenProcedure);
            IsOnOpenEnabled = m_TempOnOpenProcedure != null;

            this.ProcedureOnCloseSelector.SelectProcedure(m_TempOnCloseProcedure);
            IsOnCloseEnabled = m_TempOnCloseProcedure != null;

            // A null selection is ignored and keeps the current on-open procedure.
            this.ProcedureOnOpenSelector.NewProcedureSelected += (CoreProcedure cp) =>
            {
                if (cp != null)
                {
                    //SWITCH BETWEEN PROCEDURES
                    var executeBeforeLayouts = m_TempOnOpenProcedure != null ? m_TempOnOpenProcedure.ExecuteBeforeLayouts : false;
                    // No notification is raised here, so the bound flag keeps showing the
                    // carried-over value it already had.
                    m_TempOnOpenProcedure = new OnOpenCoreProcedure(cp);
                    m_TempOnOpenProcedure.ExecuteBeforeLayouts = executeBeforeLayouts;
                }
            };

            this.ProcedureOnCloseSelector.NewProcedureSelected += (CoreProcedure cptemp) =>
            {
                if (cptemp != null)
                {
                    //SWITCH BETWEEN PROCEDURES
                    var executeOnlyOnChanged = m_TempOnCloseProcedure != null ? m_TempOnCloseProcedure.ExecuteOnlyOnChanged : false;
                    m_TempOnCloseProcedure = new OnCloseCoreProcedure(cptemp);
                    m_TempOnCloseProcedure.ExecuteOnlyOnChanged = executeOnlyOnChanged;
                }
            };


        }
        #endregion Methods

        #region Properties (6)
        // Public Properties (4) 

        /// <summary>
        /// Gets the cancel button.
        /// </summary>
        /// <value>The cancel button.</value>
        public Button CancelButton
        {
            get { return _CancelButton; }
        }

        /// <summary>
        /// Gets the OK button.
        /// </summary>
        /// <value>The OK button.</value>
        public Button OKButton
        {
            get { return _OKButton; }
        }

        public bool OnOpenExecuteBeforeLayouts
        {
            get
            {
                // Reads false whenever there is no on-open procedure.
                return m_TempOnOpenProcedure != null ? m_TempOnOpenProcedure.ExecuteBeforeLayouts : false;
            }
            set
            {
                // With no procedure the value is dropped, but bindings are still notified and read
                // back false.
                if (m_TempOnOpenProcedure != null)
                {
                    m_TempOnOpenProcedure.ExecuteBeforeLayouts = value;
                }
                NotifyPropertyChanged("OnOpenExecuteBeforeLayouts");
            }
        }

        public bool OnCloseExecuteBeforeLayouts
        {
            get
            {
                // Reads and writes the on-close procedure's ExecuteOnlyOnChanged flag, and reads
                // false when there is no on-close procedure.
                return m_TempOnCloseProcedure != null ? m_TempOnCloseProcedure.ExecuteOnlyOnChanged : false;
            }
            set
            {
                if (m_TempOnCloseProcedure != null)
                {
                    m_TempOnCloseProcedure.ExecuteOnlyOnChanged = value;
                }
                NotifyPropertyChanged("OnCloseExecuteBeforeLayouts");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is on open enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is on open enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsOnOpenEnabled
        {
            get
            {
                return m_IsOnOpenEnabled;
            }
            set
            {
                m_IsOnOpenEnabled = value;
                // Only false changes anything; true leaves the procedure as it is until the
                // selector picks one.
                if (!value)
                {
                    m_TempOnOpenProcedure = null;
                    this.ProcedureOnOpenSelector.SelectProcedure(null);
                }
                // Only IsOnOpenEnabled is notified; OnOpenExecuteBeforeLayouts is not re-raised.
                NotifyPropertyChanged("IsOnOpenEnabled");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is on close enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is on close enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsOnCloseEnabled
        {
            get
            {
                return m_IsOnCloseEnabled;
            }
            set
            {
                m_IsOnCloseEnabled = value;
                // Same rule as the on-open flag: false drops the on-close procedure and clears its
                // selector.
                if (!value)
                {
                    m_TempOnCloseProcedure = null;
                    this.ProcedureOnCloseSelector.SelectProcedure(null);
                }
                NotifyPropertyChanged("IsOnCloseEnabled");
            }
        }

        #endregion Properties
    }
}
