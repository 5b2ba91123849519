namespace BoardSharedStructures
{
    public partial class ClientSettings
    {
        /// <summary>The language the entities' members are described in; empty for the database's own descriptions.</summary>
        public string EntityGlobalizationLanguage { get; set; }

        /// <summary>Whether entity lists show the entities by their groups.</summary>
        public bool ShowAxesGroups { get; set; }
    }
}
