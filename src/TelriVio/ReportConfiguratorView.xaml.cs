/*
 * Expands the report configurator's Telerik outlook bar whenever a new items source is set. The
 * first ReportConfiguratorItem group is opened, and then every child of every group is expanded.
 */
namespace TelriVio
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    using BoardSilverlightSharedStructures;

    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;

    using Telerik.Windows.Controls;

    /// <summary>
    /// The report configurator view.
    /// </summary>
    public partial class ReportConfiguratorView : UserControl
    {
        public ReportConfiguratorView()
        {
            this.InitializeComponent();
        }

        #region Methods

        private void RadOutlookBar_ItemsSourceChanged(object sender, EventArgs e)
        {
            // A cleared source leaves nothing to expand, so the handler stops here.
            if (this._RadOutlookBar.ItemsSource == null)
            {
                return;
            }

            // Items that are not ReportConfiguratorItem are skipped, so the expanded group is the
            // first ReportConfiguratorItem and not necessarily the first item.
            var groupHeader = this._RadOutlookBar.ItemsSource.OfType<ReportConfiguratorItem>().FirstOrDefault();
            if (groupHeader != null)
            {
                groupHeader.IsExpanded = true;
            }

            var groupBlockHeader = this._RadOutlookBar.ItemsSource.OfType<ReportConfiguratorItem>();
            foreach (var groupHeaderBlock in groupBlockHeader)
            {
                // This expands the children of all groups, including groups that stay collapsed
                // themselves.
                foreach (var r in groupHeaderBlock.Children)
                {
                    r.IsExpanded = true;
                }
            }
        }

        #endregion
    }
}
