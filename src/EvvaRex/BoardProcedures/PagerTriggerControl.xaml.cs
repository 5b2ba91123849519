/*
 * Dialog content for editing a pager's on-select trigger procedure. The constructor stores the
 * result of Cloner.XamlClone on the pager's procedure, and every edit goes to that working object,
 * which callers read back through TempOnSelectProcedure. Once initialized, the control shows the
 * working procedure in the selector and sets the enabled flag from it. It then wraps each newly
 * selected procedure in a new PagerTriggerCoreProcedure that carries over the two option flags.
 * Turning the trigger off drops the working procedure and clears the selector.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BoardBaseClasses;
using BoardUtilities;
using Procedures;
using BoardProcedures.DataFlow;
using BoardProcedures.DataFlow.Kino;

namespace EvvaRex.BoardProcedures
{
    /// <summary>
    /// Interaction logic for PagerTriggerControl.xaml
    /// </summary>
    public partial class PagerTriggerControl : BoardBindableUserControl
    {
        #region Fields (3)

        private bool m_IsOnSelectEnabled;
        /// <summary>
        /// Null means the pager has no on-select trigger.
        /// </summary>
        private PagerTriggerCoreProcedure m_TempOnSelectProcedure;

        #endregion Fields

        #region Properties (3)

        /// <summary>
        /// Gets the TempOnSelectProcedure.
        /// </summary>
        /// <value>The temp on select procedure.</value>
        public PagerTriggerCoreProcedure TempOnSelectProcedure
        {
            get
            {
                return m_TempOnSelectProcedure;
            }
        }

        public PagerTriggerControl(IPagerWithTrigger pager)
        {
            m_TempOnSelectProcedure = Cloner.XamlClone(pager.OnSelectCoreProcedure);

            // The handler detaches itself on first run, so its setup happens once.
            Initialized += PagerTriggerControl_Loaded;

            this.InitializeComponent();
        }

        #endregion Constructors

        #region Methods (3)

        void PagerTriggerControl_Loaded(object sender, EventArgs e)
        {
            Initialized -= PagerTriggerControl_Loaded;

            this.ProcedureOnSelectSelector.SelectProcedure(m_TempOnSelectProcedure);
            // When there is no procedure, this false assignment also runs SelectProcedure(null)
            // again and raises the flag notifications.
            IsOnSelectEnabled = m_TempOnSelectProcedure != null;

            // A null selection is ignored, so the current working procedure stays.
            this.ProcedureOnSelectSelector.NewProcedureSelected += (CoreProcedure cp) =>
            {
                if (cp != null)
                {
                    //SWITCH BETWEEN PROCEDURES
                    m_TempOnSelectProcedure = new PagerTriggerCoreProcedure(cp)
                    {
                        DisableLayoutRefresh = m_TempOnSelectProcedure != null ? m_TempOnSelectProcedure.DisableLayoutRefresh : true,
                        RefreshAlsoOnReset = m_TempOnSelectProcedure != null ? m_TempOnSelectProcedure.RefreshAlsoOnReset : true,
                    };
                    // Raised so bound check boxes show the flags carried over to the new
                    // procedure.
                    this.NotifyPropertyChanged("OnSelectExecuteBeforeLayouts");
                    this.NotifyPropertyChanged("OnSelectRefreshAlsoOnReset");
                }
            };
        }

        #endregion Methods

        #region Properties (4)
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

        public bool OnSelectRefreshAlsoOnReset
        {
            get
            {
                // Reads false whenever there is no working procedure.
                return m_TempOnSelectProcedure != null ? m_TempOnSelectProcedure.RefreshAlsoOnReset : false;
            }
            set
            {
                // With no working procedure the value is dropped, but the notification still makes
                // bindings read back false.
                if (m_TempOnSelectProcedure != null)
                {
                    m_TempOnSelectProcedure.RefreshAlsoOnReset = value;
                }
                NotifyPropertyChanged("OnSelectRefreshAlsoOnReset");
            }
        }

        public bool OnSelectExecuteBeforeLayouts
        {
            get
            {
                // Reads and writes the procedure's DisableLayoutRefresh flag.
                return m_TempOnSelectProcedure != null ? m_TempOnSelectProcedure.DisableLayoutRefresh : false;
            }
            set
            {
                if (m_TempOnSelectProcedure != null)
                {
                    m_TempOnSelectProcedure.DisableLayoutRefresh = value;
                }
                NotifyPropertyChanged("OnSelectExecuteBeforeLayouts");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is on select enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is on select enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsOnSelectEnabled
        {
            get
            {
                return m_IsOnSelectEnabled;
            }
            set
            {
                m_IsOnSelectEnabled = value;
                // Only false changes the procedure. True creates nothing; a procedure appears only
                // when the selector raises NewProcedureSelected.
                if (!value)
                {
                    m_TempOnSelectProcedure = null;
                    this.ProcedureOnSelectSelector.SelectProcedure(null);
                }
                NotifyPropertyChanged("IsOnSelectEnabled");
                // The flag properties depend on the working procedure, which may just have become
                // null.
                NotifyPropertyChanged("OnSelectExecuteBeforeLayouts");
                NotifyPropertyChanged("OnSelectRefreshAlsoOnReset");
            }
        }

        #endregion Properties
    }
}
