/*
 * Hosts a security profile editor in a user control: the constructor passes the given profile to
 * the embedded ProfilePanel, and the Profile property reads and writes the panel's profile
 * directly. The OK and Cancel buttons are exposed so that a host window can attach its own click
 * handling.
 */
using System.Windows.Controls;
using System.Windows;
using BoardClientBase;
using BoardSAMLUtils;
using BoardSharedStructures;
using BoardUtilities;
using BoardBaseClasses;
using BoardSharedStructures.Security;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using Button = System.Windows.Controls.Button;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for LocalProfileDialog.xaml
    /// </summary>
    public partial class LocalProfileDialog : UserControl
    {
        #region Properties

        /// <summary>
        /// Exposes the XAML-defined button so the hosting window can react to it.
        /// </summary>
        public Button OkButton
        {
            get
            {
                return ButtonOk;
            }
        }

        public Button CancelButton
        {
            get
            {
                return ButtonCancel;
            }
        }

        /// <summary>
        /// Holds no copy of its own and delegates to ProfilePanel, so reading it returns whatever
        /// the panel holds after the user's edits.
        /// </summary>
        public BoardSecurityProfile Profile
        {
            get { return this.ProfilePanel.Profile; }
            set { this.ProfilePanel.Profile = value; }
        }

        #endregion

        #region Constructor
        public LocalProfileDialog(BoardSecurityProfile profile)
        {
            InitializeComponent();

            // Must follow InitializeComponent, because ProfilePanel is only created by it.
            Profile = profile;
        }
        #endregion
    }
}
