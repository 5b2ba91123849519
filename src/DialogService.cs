using System;
using BoardSharedStructures;

namespace TelriVio
{
    /// <summary>The client's dialogs that lower libraries open through the service locator.</summary>
    public partial class DialogService : IDialogService
    {
        /// <summary>Configures the block at that place of the layout, or a new block at its end when there is none.</summary>
        public void ShowBlockWindow(int blockIndex, DataViewLayout layout, bool canUseMultiValueAlert, bool isOfficeAddIn, Action onOk)
        {
            var blocks = layout.CoreLayout.BlocksDisplayTable;
            var block = blockIndex >= 0 && blockIndex < blocks.Count ? blocks[blockIndex] : new PlaceholderBlock(layout.CoreLayout.DatabaseName) { Position = blocks.Count };
            BoardLayoutConfigurator.LayoutWindow.EditBlock(block, layout, canUseMultiValueAlert, isOfficeAddIn, onOk);
        }
    }
}
