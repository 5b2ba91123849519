/*
 * A dialog body whose content comes entirely from its XAML. It exposes the OK button to the
 * hosting window, and its OnInitialized override only defers to the base class.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BoardServerInterface;
using BoardUtilities;
using BoardSharedStructures;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for ServerStatsDialog.xaml
    /// </summary>
    public partial class ServerStatsDialog : BoardBaseClasses.BoardBindableUserControl
    {
        /// <summary>
        /// Exposes the XAML button so the host can attach its own handling.
        /// </summary>
        public Button OkButton
        {
            get
            {
                return ButtonOk;
            }
        }

        public ServerStatsDialog() : base()
        {
            InitializeComponent();
        }


        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }
    }
}
