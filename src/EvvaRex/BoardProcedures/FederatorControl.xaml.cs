/*
 * Loads, edits, saves and runs the federator procedure of the current database. UpdateWindow
 * fetches the stored federator text from the server, deserializes it into m_Procedure and keeps a
 * serialized snapshot, then points TempAction at an MDX action so the bound view can edit it.
 * SaveIsNeeded, Save and RunFederator each detect edits by comparing a fresh serialization of
 * m_Procedure with that snapshot, and Save refreshes the snapshot only after the server accepts
 * the write. A run with unsaved edits first needs a confirmed, successful save.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BoardSharedStructures;
using TelriVio;
using BoardSilverlightSharedStructures;
using BoardUtilities;
using BoardClientLibrary;

namespace EvvaRex.BoardProcedures
{
    public partial class FederatorControl : AbstractDBManagerControlWithDBComboBox, IActionContainer
    {
        /// <summary>
        /// Backing field of TempAction.
        /// </summary>
        private Procedures.Action.ISimpleAction m_Action;

        /// <summary>
        /// Procedure being edited; UpdateWindow replaces it on every reload.
        /// </summary>
        private Procedures.Procedure m_Procedure;

        /// <summary>
        /// Serialized state as last loaded or saved; inequality with a fresh serialization is the
        /// only dirty check. The fallback branch of UpdateWindow leaves it unchanged, so on a first
        /// load it stays null and the built default counts as unsaved.
        /// </summary>
        private string m_InitialProcedureString;

        public FederatorControl()
        {
            // Bindings in the XAML resolve against this control, for example against TempAction.
            DataContext = this;
            InitializeComponent();
        }

        #region GUI Freezes

        protected override void DisableGUI()
        {
            base.DisableGUI();
            IsEnabled = false;
        }

        protected override void EnableGUI()
        {
            base.EnableGUI();
            IsEnabled = true;
        }

        public override FrameworkElement ZoomableControl
        {
            get { return _ZoomableControl; }
        }

        protected override void UpdateWindow(OperationCallback OnAfterUpdateDelegate)
        {
            // PreviewDatabaseChanged leaves the GUI disabled when it allows a switch, and this
            // load is reached through DatabaseChanged, so it re-enables the GUI here.
            EnableGUI();

            // A server failure goes on to the caller; a missing or unreadable federator yields a
            // fresh Federator procedure with one actions group holding one MDX action for this
            // database.
            string data = BoardServerInterface.BoardServerInterface.LoadDatabaseFederator(CurrentDatabase);
            try
            {
                m_Procedure = SerializationHelper.DeserializeProcedureFromString(data);
                // The snapshot is re-serialized rather than taken from the raw server text, so an
                // unedited procedure compares equal even if the server formats its text
                // differently.
                m_InitialProcedureString = SerializationHelper.SerializeProcedureToString(m_Procedure);
            }
            catch
            {
                m_Procedure = new Procedures.Procedure();
                var ag = (Procedures.Action.ActionsGroup)Activator.CreateInstance(typeof(Procedures.Action.ActionsGroup));
                m_Procedure.AdvancedObservableDataModel.ObservableDataModel.Add(ag);
                var mdxAction = new Procedures.Action.MdxAction { DatabaseName = CurrentDatabase };
                Procedures.Action.MdxAction action = mdxAction;
                ag.AdvancedObservableDataModel.ObservableCollection.Add(action);
                m_Procedure.Name = Guid.NewGuid().ToString();
                m_Procedure.Description = BoardUtilities.Globalization.Localize.Me("Federator");
                m_Procedure.DefaultDatabase = CurrentDatabase;
                m_Procedure.ProcedureType = Procedures.ProcedureType.Federator;
            }

            // The break leaves only the inner loop, so TempAction ends as the first MDX action of
            // the last group holding one: with groups A {mdx1} and B {mdx2}, TempAction becomes
            // mdx2.
            foreach (Procedures.Action.ActionsGroup ags in m_Procedure.AdvancedObservableDataModel.ObservableDataModel)
            {
                foreach (Procedures.Action.ISimpleAction ac in ags.ObservableCollection)
                {
                    var ma = ac as Procedures.Action.MdxAction;
                    if (ma != null)
                    {
                        TempAction = ma;
                        break;
                    }
                }
            }
            // TempAction is set before the base raises WindowsUpdated and runs the callback.
            base.UpdateWindow(OnAfterUpdateDelegate);
        }

        #endregion

        /// <summary>
        /// The base constructor calls this and GetFooterButtons before this class's constructor
        /// body and InitializeComponent run, so neither may rely on XAML elements.
        /// </summary>
        protected override void InitializeButtons()
        {
        }

        public override Button[] GetClosingButtons()
        {
            return new Button[] {};
        }

        public override Button[] GetFooterButtons()
        {
            return new Button[] { };
        }

        public Procedures.Action.ISimpleAction TempAction
        {
            get { return m_Action; }

            set
            {
                m_Action = value;
                // Raises the change so the view rebinds to the new action.
                NotifyPropertyChanged("TempAction");
            }
        }

        public override bool SaveIsNeeded()
        {
            string p = SerializationHelper.SerializeProcedureToString(m_Procedure);
            return m_InitialProcedureString != p;
        }

        public override bool Save()
        {
            string p = SerializationHelper.SerializeProcedureToString(m_Procedure);
            // An unchanged procedure is not sent and counts as a successful save.
            if (m_InitialProcedureString != p)
            {
                try
                {
                    // Stored under the procedure's own DefaultDatabase, which the fallback branch
                    // sets to CurrentDatabase.
                    BoardServerInterface.BoardServerInterface.SaveDatabaseFederator(m_Procedure.DefaultDatabase, p);
                    // Refreshed only after the server write returns; on failure the old snapshot
                    // stays, so SaveIsNeeded keeps reporting true.
                    m_InitialProcedureString = SerializationHelper.SerializeProcedureToString(m_Procedure);
                }
                catch
                {
                    // Returning false lets callers such as PreviewDatabaseChanged abort the switch
                    // or close.
                    WorkspaceCommands.ShowNotification.Execute(new Notification("Cannot save federator.", BoardMessageBoxImageEnum.Error), this);
                    return false;
                }
            }
            return true;
        }

        private void RunFederator(object sender, RoutedEventArgs e)
        {
            string p = SerializationHelper.SerializeProcedureToString(m_Procedure);
            if (m_InitialProcedureString != p)
            {
                MessageBoxResult r = BoardMessageBox.Show(
                  "Are you sure you want to save the federator?",
                  "Save Federator",
                  MessageBoxButton.YesNo);

                // Short-circuit: Save is called only after a Yes; a No or a failed save cancels
                // the run.
                if (r != MessageBoxResult.Yes || !Save())
                {
                    return;
                }
            }
            try
            {
                // Runs a selection with empty filters against the procedure's database and hands
                // the resulting filters to the runner; a failure in either call shows the same
                // message.
                SelectResponse s = BoardServerInterface.BoardServerInterface.ExecuteSelection(new ClientFilters(), m_Procedure.DefaultDatabase);
                Procedures.ClientProcedureRunner.RunProcedure(m_Procedure, s.ClientFilters);
            }
            catch
            {
                BoardMessageBox.Show(
                  "Unable to run procedure.",
                  "Federator Error",
                  MessageBoxButton.OK,
                  MessageBoxImage.Exclamation);
            }
        }
    }

}
