using System;

namespace ValetUI
{
    public partial class Load
    {
        /// <summary>Below the options: what Discover will make screens of, and the progress while the load runs.</summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            DiscoveryPlaceHolder.Child = new DataDiscovery(ViewModel.Model);
            ProgressPlaceHolder.Child = new ValetProgress(ViewModel.Model);
        }
    }
}
