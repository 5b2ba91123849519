/*
 * Opens the FastTrack Save As and Rename dialogs in a fixed-size modal window and hands the chosen
 * name back through a ref parameter.
 */
using BoardUtilities.Globalization;
using TelriVio.FastTrack.View;

namespace TelriVio
{
    public partial class DialogService
    {
        /// <summary>
        /// The ref argument changes only when the dialog's Result is true. Otherwise it keeps the
        /// caller's value, and the returned bool says which case occurred.
        /// </summary>
        public bool ShowFastTrackSaveAsDialog(string initialName, ref string chosenName)
        {
            var dialog = new SaveConfigurationControl(initialName);
            new BoardModalWindow(dialog, dialog.OkButton, dialog.CancelButton) { Title = Localize.Me("Save FastTrack") }.ShowDialog(360, 130, false);
            if (dialog.Result)
                chosenName = dialog.FileName;
            return dialog.Result;
        }

        public bool ShowFastTrackRenameDialog(string initialName, ref string newName)
        {
            var dialog = new RenameQueryControl(initialName);
            new BoardModalWindow(dialog, dialog.OkButton, dialog.CancelButton) { Title = Localize.Me("Rename FastTrack") }.ShowDialog(360, 130, false);
            if (dialog.Result)
                newName = dialog.QueryName;
            return dialog.Result;
        }
    }
}
