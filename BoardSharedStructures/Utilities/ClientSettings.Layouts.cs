namespace BoardSharedStructures
{
    public partial class ClientSettings
    {
        /// <summary>Whether the entity trees of the layout windows open expanded.</summary>
        public bool AutoExpandEntities { get; set; }
    }
}
