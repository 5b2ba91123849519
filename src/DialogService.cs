using System;
using System.Windows.Media;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight.Messaging;

namespace TelriVio
{
    /// <summary>The client's dialogs that lower libraries and view models open through the service locator; the capsules' answer with a message.</summary>
    public partial class DialogService : IDialogService
    {
        /// <summary>Configures the block at that place of the layout, or a new block at its end when there is none.</summary>
        public void ShowBlockWindow(int blockIndex, DataViewLayout layout, bool canUseMultiValueAlert, bool isOfficeAddIn, Action onOk)
        {
            var blocks = layout.CoreLayout.BlocksDisplayTable;
            var block = blockIndex >= 0 && blockIndex < blocks.Count ? blocks[blockIndex] : new PlaceholderBlock(layout.CoreLayout.DatabaseName) { Position = blocks.Count };
            BoardLayoutConfigurator.LayoutWindow.EditBlock(block, layout, canUseMultiValueAlert, isOfficeAddIn, onOk);
        }

        /// <summary>Picks an image as icon; on OK answers with a BoardIconMessage to the sender.</summary>
        public void ShowSelectBoardIconDialog(Guid senderId, ImageBrush icon)
        {
            var picker = new CustomBackgroundConfigurationWindow(icon, BackgroundTabs.Images, true);
            var window = new BoardModalWindow(picker, picker.OkButton, picker.CancelButton) { Title = Localize.Me("Icon") };
            window.WindowClosed += (s, args) =>
            {
                if (args.ClickedClosingButton == picker.OkButton)
                    Messenger.Default.Send(new BoardIconMessage(senderId, picker.TempProperties as ImageBrush));
            };
            window.ShowDialog();
        }

        /// <summary>Picks screens (or screen templates) of the current capsule; the dialog answers with a ScreensListMessage.</summary>
        public void ShowOpenScreensDialog(Guid senderId, ScreenType screenType)
        {
            var dialog = new OpenScreensDialog(screenType == ScreenType.Masks ? ScreenType.Masks : ScreenType.Screen, senderId);
            new BoardModalWindow(dialog, dialog.OkButton, dialog.CancelButton) { Title = Localize.Me("Screens") }.ShowDialog(360, 420, true);
        }

        public bool CheckCapsulePassword(Capsule capsule, string title, SECURITYTOKENACTION action)
        {
            return CapsulePasswordManager.CheckPassword(capsule, title, action);
        }
    }
}
