/*
 * Dialog content that lets the user pick a subset of strings with the ListViews component. The
 * constructor passes in the full list and the preselected items. Clicking OK snapshots the
 * selection into ReturnList. The buttons are created in InitializeButtons, and the same two are
 * reported both as footer buttons and as closing buttons.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BoardBaseClasses;
using BoardSharedStructures;
using TelriVio;
using BoardUtilities.Globalization;

namespace EvvaRex.BoardProcedures
{
    /// <summary>
    /// Interaction logic for SwappableStringListviews.xaml
    /// </summary>
    public partial class SwappableStringListviews : AbstractDBManagerControl
    {
        #region Fields (2)

        /// <summary>
        /// Null until InitializeButtons runs.
        /// </summary>
        Button _okButton;
        Button _cancelButton;

        #endregion Fields

        #region Properties (3)

        /// <summary>
        /// Gets the OK button.
        /// </summary>
        /// <value>The OK button.</value>
        public Button OkButton
        {
            get { return _okButton; }
        }

        /// <summary>
        /// Gets the cancel button.
        /// </summary>
        /// <value>The cancel button.</value>
        public Button CancelButton
        {
            get { return _cancelButton; }
        }

        /// <summary>
        /// Set only by the OK handler, so it stays null when the dialog is cancelled.
        /// </summary>
        public List<string> ReturnList { get; private set; }

        #endregion Properties

        #region Constructors (1)

        public SwappableStringListviews(ICollection dimensions, ICollection selectedIncludedDimensions)
            : base()
        {
            this.InitializeComponent();

            // ArrayList(ICollection) copies the elements, so later changes to the caller's
            // collections do not reach the control; a null argument throws ArgumentNullException.
            ListViews.List = new ArrayList(dimensions);
            ListViews.SelectedItems = new ArrayList(selectedIncludedDimensions);
        }

        #endregion Constructors

        #region Methods (4)

        // Public Methods (2) 

        #region AbstractDBManagerControl Members

        public override Button[] GetFooterButtons()
        {
            // Returns a new array on each call.
            return new Button[] { _okButton, _cancelButton };
        }

        public override Button[] GetClosingButtons()
        {
            return new Button[] { _okButton, _cancelButton };
        }
        #endregion

        // Protected Methods (1) 

        protected override void InitializeButtons()
        {
            // IsCancel and IsDefault bind the Esc and Enter keys to these buttons.
            _cancelButton = new Button() { Content = Localize.Me("Cancel"), IsCancel = true, };

            _okButton = new Button() { Content = Localize.Me("OK"), IsDefault = true };
            _okButton.Click += new RoutedEventHandler(_okButton_Click);
        }

        // Private Methods (1) 

        private void _okButton_Click(object sender, RoutedEventArgs e)
        {
            // Cast<string> throws InvalidCastException if any selected item is not a string;
            // ToList fixes the selection at click time.
            var s = ListViews.SelectedItems.Cast<string>().ToList();
            ReturnList = s;
        }

        #endregion Methods
    }
}
