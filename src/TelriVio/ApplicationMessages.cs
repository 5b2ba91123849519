/*
 * Data classes about folder profiles, their rules and the security enabled flag, each holding just
 * the fields one notice needs, such as a rule, a name, a profile or a collection.
 */
using BoardSharedStructures.Security;
using System.Collections.ObjectModel;

namespace TelriVio
{
    public class AddNewRuleMessage
    {
        public FolderProfileRule Rule { get; set; }
    }
    public class AddNewFolderProfileMessage
    {
        public string FolderProfileName { get; set; }
    }
    public class UpdateFolderProfile
    {
        public ObservableCollection<FolderProfileRule> Rules { get; set; }
    }
    public class UpdateFolderProfileName
    {
        public FolderProfile CurrentFolderProfile { get; set; }
        public string Name { get; set; }
    }
    /// <summary>
    /// Has no properties, so only its type carries meaning.
    /// </summary>
    public class ResetFolderProfileRulesMessage
    {
       
    }
    public class SelectFolderProfileMessage
    {
        public FolderProfile CurrentFolderProfile { get; set; }
    }
    public class UpdateSecurityFolderProfileEnabled
    {
        public bool IsEnabled { get; set; }
    }
    public class UpdateFolderProfileCollection
    {
        public ObservableCollection<FolderProfile> FolderProfiles { get; set; }
    }
}
