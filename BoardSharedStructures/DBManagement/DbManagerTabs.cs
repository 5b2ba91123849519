using System;

namespace BoardSharedStructures
{
    public partial class BoardTaskInfo
    {
        /// <summary>From 0 to 100.</summary>
        public byte PercentCompleted { get; set; }

        /// <summary>What the task does, e.g. "Verify database Sales".</summary>
        public string TaskDescription { get; set; }

        /// <summary>The step the task is at.</summary>
        public string CurrentOperationDescription { get; set; }
    }

    /// <summary>What the server answers to a DB Manager operation that changes a database.</summary>
    [Serializable]
    public class ServerResponse
    {
        /// <summary>What the operation did, for the log and the user.</summary>
        public string Message { get; set; }

        /// <summary>The database's structure after the operation.</summary>
        public DataDictionary DD { get; set; }
    }
}
