using BoardUtilities;

namespace BoardSharedStructures
{
    public partial class ClientSettings
    {
        /// <summary>The local folder the folder pickers open at.</summary>
        public string FavoriteLocalFolder { get; set; }

        /// <summary>The server folder the folder pickers open at, by host.</summary>
        public StringStringHashtable FavoriteRemoteFolders { get; set; }
    }
}
