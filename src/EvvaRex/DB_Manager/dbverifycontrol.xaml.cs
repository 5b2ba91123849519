/*
 * Runs a verify or optimize procedure against the current database through
 * AutomaticProcedureGenerator, with one button for each mode. Both click handlers go through
 * DoVerify and differ only in the optimize flag. The enable and disable overrides extend the base
 * versions by also toggling the footer and both action buttons. UpdateWindow re-enables them and
 * clears OperationOutput before handing off to the base. The control never reports unsaved
 * changes, and Save reports success without doing any work.
 */
using System.Windows;
using System.Windows.Controls;
using BoardSharedStructures;
using Procedures.Action;
using BoardUtilities.Globalization;

namespace EvvaRex.DB_Manager
{
    public partial class DBVerifyControl
    {
        private readonly string m_DBName;
        private string m_OperationOutput = string.Empty;
        private Button _okButton;

        public override System.Windows.FrameworkElement ZoomableControl
        {
            get { return _ZoomableControl; }
        }

        public string OperationOutput
        {
            get
            {
                return m_OperationOutput;
            }
            set
            {
                m_OperationOutput = value;
                // Raising the change notification lets the view, which binds to this instance,
                // refresh the output text whenever it is replaced.
                this.NotifyPropertyChanged("OperationOutput");
            }
        }

        public DBVerifyControl(string dbName)
        {
            // The control is its own DataContext, so XAML bindings such as OperationOutput resolve
            // against this instance's properties.
            this.DataContext = this;
            m_DBName = dbName;
            InitializeComponent();
        }

        public DBVerifyControl()
        { 
            this.DataContext = this;
            InitializeComponent();
        }

        protected override void CleanUpOnError()
        {
            base.CleanUpOnError();
            this.OperationOutput = string.Empty;
        }

        private void DoVerify(bool optimize)
        {
            AutomaticProcedureGenerator.ExecuteDBVerifyProcedure(CurrentDatabase, optimize);
        }

        public override Button[] GetFooterButtons()
        {
            return new Button[] { };
        }

        public override Button[] GetClosingButtons()
        {
            return new Button[]{};

        }

        protected override void InitializeButtons()
        {
            _okButton = new Button();
            _okButton.Content = Localize.Me("OK");
        }

        private void VerifyClick(object sender, RoutedEventArgs e)
        {
            this.DoVerify(false);
        }

        private void OptimizeClick(object sender, RoutedEventArgs e)
        {
            this.DoVerify(true);
        }

        protected override void DisableGUI()
        {
            base.DisableGUI();
            this.FooterControl.IsEnabled = false;
            _Verify.IsEnabled = false;
            _Optimize.IsEnabled = false;
        }

        protected override void EnableGUI()
        {
            base.EnableGUI();
            this.FooterControl.IsEnabled = true;
            _Verify.IsEnabled = true;
            _Optimize.IsEnabled = true;
        }

        public override bool SaveIsNeeded()
        {
            return false;
        }

        public override bool Save()
        {
            return true;
        }

        protected override void UpdateWindow(OperationCallback OnAfterUpdateDelegate)
        {
            // Runs EnableGUI first so buttons left disabled by DisableGUI become usable again, and
            // clears the previous run's output before the base update runs.
            EnableGUI();
            OperationOutput = string.Empty;
            base.UpdateWindow(OnAfterUpdateDelegate);
        }
    }
}
