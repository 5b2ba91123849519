using System.Collections.Generic;

namespace BoardClientLibrary
{
    /// <summary>The locks this client holds on the server's objects (databases being managed, procedures being edited).</summary>
    public partial class LockManager
    {
        public static LockManager Current { get; } = new LockManager();

        private readonly List<string> _heldLocks = new List<string>();

        /// <summary>Forgets every held lock at once, as when the connection goes away and the server drops them.</summary>
        public void ForceStop()
        {
            lock (_heldLocks)
                _heldLocks.Clear();
        }
    }
}
