using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace BoardSharedStructures.Security
{
    /// <summary>A user or a group that the server's security knows, with what it may see.</summary>
    [Serializable]
    public partial class BoardAuthenticationObject
    {
        public string Name { get; set; }

        /// <summary>The selection the administrator fixed for it, by database.</summary>
        public BoardUtilities.GenericSerializableHashtable<string, List<UserSelection>> UserSelections { get; set; } = new BoardUtilities.GenericSerializableHashtable<string, List<UserSelection>>();

        /// <summary>The hash the server keeps of a password, which it never receives in plain text.</summary>
        public static string ComputePasswordHash(string password)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? string.Empty)));
        }
    }
}
