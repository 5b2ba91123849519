using BoardUtilities;

namespace BoardSharedStructures
{
    public partial class ClientSettings
    {
        /// <summary>The favourite folder of the server's capsule tree, by host: the folder pickers open at it.</summary>
        public StringStringHashtable FavoriteRemoteFolders { get; set; }

        /// <summary>The favourite local folder: the folder pickers open at it.</summary>
        public string FavoriteLocalFolder { get; set; }

        /// <summary>The database chosen last for a new screen, by host.</summary>
        public StringStringHashtable LastDatabases { get; set; } = new StringStringHashtable();

        /// <summary>Whether a new screen is confirmed in the new screen dialog.</summary>
        public bool AskNewScreenConfirmation { get; set; } = true;

        public string GetLastDatabase(string host)
        {
            string database;
            return LastDatabases.TryGetValue(host ?? "", out database) ? database : null;
        }

        public void SetLastDatabase(string database, string host)
        {
            LastDatabases[host ?? ""] = database;
        }
    }
}
