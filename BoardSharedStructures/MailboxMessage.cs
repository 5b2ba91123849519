using System;

namespace BoardSharedStructures
{
    /// <summary>A message the server keeps for a user, shown in the client's mailbox.</summary>
    [Serializable]
    public class MailboxMessage
    {
        public Guid Guid { get; set; }
        public string Source { get; set; }
        public string Message { get; set; }
        public bool CanBeDeleted { get; set; } = true;
    }
}
