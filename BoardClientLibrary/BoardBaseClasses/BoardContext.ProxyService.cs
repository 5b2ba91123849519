namespace BoardBaseClasses
{
    public partial class BoardContext
    {
        /// <summary>Whether the client runs as a proxy service (no user at the screen); the desktop client never does.</summary>
        public bool IsProxyService { get; set; }
    }
}
