namespace BoardBaseClasses
{
    public partial class BoardContext
    {
        /// <summary>Whether the client runs as a proxy service (no user at the screen); the desktop client never does.</summary>
        public bool IsProxyService { get; set; }

        /// <summary>Lets the dispatcher run what is queued down to background priority (layout and rendering) before going on.</summary>
        public static void DoEvents()
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() => { }));
        }
    }
}
