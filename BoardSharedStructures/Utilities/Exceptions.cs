using System;

namespace BoardSharedStructures
{
    /// <summary>An error the client reports to the user with its message.</summary>
    [Serializable]
    public partial class BoardClientException : Exception
    {
        public BoardClientException(string message) : base(message) { }
        public BoardClientException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>The server refuses a client of another version.</summary>
    [Serializable]
    public class ClientNotCompatibleException : BoardClientException
    {
        public ClientNotCompatibleException(string message, string serverVersion) : base(message)
        {
            ServerVersion = serverVersion;
        }

        public string ServerVersion { get; private set; }
    }
}
