using System;

namespace BoardSharedStructures
{
    /// <summary>A mailbox message about a procedure that waits on the server in a context of its own.</summary>
    [Serializable]
    public abstract class AbstractProcedureMessage : MailboxMessage
    {
        public Guid ContextID { get; set; }
    }

    /// <summary>A procedure stopped at a checkpoint; executing the message resumes it.</summary>
    [Serializable]
    public class CheckpointedProcedureMessage : AbstractProcedureMessage
    {
    }

    /// <summary>A procedure frozen by the server; executing the message runs it again.</summary>
    [Serializable]
    public class FrozenProcedureMessage : AbstractProcedureMessage
    {
    }
}
