using System;
using System.Security.Cryptography;
using System.Text;

namespace BoardSharedStructures.Security
{
    /// <summary>The credentials sent to the server, which never receives a password in plain text.</summary>
    public static class BoardAuthenticationObject
    {
        public static string ComputePasswordHash(string password)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? string.Empty)));
        }
    }
}
