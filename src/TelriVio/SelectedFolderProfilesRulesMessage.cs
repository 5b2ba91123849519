/*
 * Carries the selected profile's rule collection from the profile list to the rules pane.
 */
using System.Collections.ObjectModel;
using BoardSharedStructures.Security;

namespace TelriVio
{
    public class SelectedFolderProfilesRulesMessage
    {
        public ObservableCollection<FolderProfileRule> Rules { get; set; }
    }
}
