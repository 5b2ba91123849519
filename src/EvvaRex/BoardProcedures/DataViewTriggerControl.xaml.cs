/*
 * Hosts an editor for a dialog's on-open procedure and works on a XAML clone of the procedure
 * passed in, so edits stay off the original. Once initialized, it shows that copy in the selector
 * and enables on-open only if a copy exists. Picks from the selector replace the working copy, and
 * turning on-open off discards it. The caller reads the result through TempOnOpenProcedure,
 * alongside the OK and Cancel buttons.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BoardBaseClasses;
using EvvaRex.Dialogs;

namespace EvvaRex.BoardProcedures
{
    public partial class DataViewTriggerControl : BoardBindableUserControl
    {
        private bool m_IsOnOpenEnabled;
        private Procedures.OnOpenCoreProcedure m_TempOnOpenProcedure;
        public Procedures.OnOpenCoreProcedure TempOnOpenProcedure
        {
            get { return m_TempOnOpenProcedure; }
        }

        public DataViewTriggerControl(Procedures.OnOpenCoreProcedure cp)
        {
            m_TempOnOpenProcedure = BoardUtilities.Cloner.XamlClone(cp);

            // Subscribed before InitializeComponent so the handler runs when initialization
            // finishes and the selector exists.
            this.Initialized += DataViewTriggerControlLoaded;

            InitializeComponent();
        }

        private void DataViewTriggerControlLoaded(object sender, EventArgs e)
        {
            // Unsubscribes so the setup runs only once.
            this.Initialized -= DataViewTriggerControlLoaded;

            ProcedureOnOpenSelector.SelectProcedure(m_TempOnOpenProcedure);
            IsOnOpenEnabled = m_TempOnOpenProcedure != null;
            
            ProcedureOnOpenSelector.NewProcedureSelected += new ProcedureSelector.NewProcedureSelectedHandler(delegate(Procedures.CoreProcedure cp)
                {
                    // A null pick is ignored and keeps the current working copy.
                    if (cp != null)
                    {
                        // Wraps the pick in a new on-open procedure, keeping the previous
                        // ExecuteBeforeLayouts flag or defaulting to true when there was none.
                        m_TempOnOpenProcedure = new Procedures.OnOpenCoreProcedure(cp)
                        {
                            ExecuteBeforeLayouts = m_TempOnOpenProcedure != null ? m_TempOnOpenProcedure.ExecuteBeforeLayouts : true
                        };
                        NotifyPropertyChanged("OnOpenExecuteBeforeLayouts");
                    }
                });
        }

        public Button OKButton
        {
            get { return _OKButton; }
        }

        public Button CancelButton
        {
            get { return _CancelButton; }
        }

        #region execute before layout/after layout
        public bool OnOpenExecuteBeforeLayouts
        {
            // Reads false whenever no procedure exists.
            get { return m_TempOnOpenProcedure != null && m_TempOnOpenProcedure.ExecuteBeforeLayouts; }
            set
            {
                // Without a procedure, the value is dropped and only the notification fires.
                if (m_TempOnOpenProcedure != null)
                {
                    m_TempOnOpenProcedure.ExecuteBeforeLayouts = value;
                }
                NotifyPropertyChanged("OnOpenExecuteBeforeLayouts");
            }
        }
        #endregion

        #region is on open enabled

        public bool IsOnOpenEnabled
        {
            get { return m_IsOnOpenEnabled; }
            set
            {
                m_IsOnOpenEnabled = value;
                // Enabling does not create a procedure; one appears only after a selection.
                if (!value)
                {
                    m_TempOnOpenProcedure = null;
                    ProcedureOnOpenSelector.SelectProcedure(null);
                }
                NotifyPropertyChanged("IsOnOpenEnabled");
                NotifyPropertyChanged("OnOpenExecuteBeforeLayouts");
            }
        }
        #endregion
    }
}
