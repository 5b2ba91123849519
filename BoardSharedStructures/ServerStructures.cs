using System;

namespace BoardSharedStructures
{
    /// <summary>A task running on the server.</summary>
    [Serializable]
    public partial class BoardTaskInfo
    {
        public Guid TaskGuid { get; set; }

        /// <summary>The server method that runs the task, e.g. "DataReader.Run".</summary>
        public string FullMethodName { get; set; }

        public string UserName { get; set; }

        public DateTime Started { get; set; }
    }
}

namespace BoardSharedStructures.Security
{
    /// <summary>A user's sessions on the server.</summary>
    [Serializable]
    public class UserStat
    {
        public string Username { get; set; }
        public bool IsLoggedIn { get; set; }
        public DateTime? LastLoginTime { get; set; }
        public DateTime? LastLogoutTime { get; set; }
        public DateTime? LastOperationTime { get; set; }
        public string SessionId { get; set; }
    }
}
