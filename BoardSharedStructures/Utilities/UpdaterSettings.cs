namespace BoardSharedStructures
{
    /// <summary>What the updater downloads the next time it starts: a client version from a server.</summary>
    public class UpdaterSettings : BoardSettings<UpdaterSettings>
    {
        public string RequestedVersion { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
    }
}
