using System.Collections.Generic;

namespace BoardSharedStructures
{
    /// <summary>The server's answer to a log-in.</summary>
    public class ConnectResponse
    {
        public string UserName { get; set; }
        public string[] AvailableDatabases { get; set; }
        /// <summary>Minutes a server operation may take.</summary>
        public double OperationTimeout { get; set; }
        public bool IsAdministrator { get; set; }
        /// <summary>Hashes of the user's last passwords, which a new password must not repeat.</summary>
        public List<string> LastPasswords { get; set; }
        /// <summary>Whether the server applies the folder profiles to the capsule folders.</summary>
        public bool IsSecurityFolderProfileEnabled { get; set; }
    }
}
