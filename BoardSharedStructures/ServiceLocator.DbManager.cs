namespace BoardSharedStructures
{
    public static partial class ServiceLocator
    {
        public static IBoardServerService BoardServerService { get; set; }
    }

    /// <summary>The server calls that lower libraries make through the client.</summary>
    public interface IBoardServerService
    {
        /// <summary>An element of an entity by its index; null when there is none.</summary>
        Element GetElementByIdx(string databaseName, int entityIdx, int elementIdx);
    }
}
