using System;
using System.Security.Cryptography;
using System.Text;

namespace BoardUtilities
{
    public static partial class Utils
    {
        /// <summary>Encrypts a text for the current Windows user under a password (base64).</summary>
        public static string Encrypt(string text, string password)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), Encoding.UTF8.GetBytes(password ?? ""), DataProtectionScope.CurrentUser));
        }

        /// <summary>Reverses Encrypt(text, password); another password or a plain text throws a CryptographicException.</summary>
        public static string Decrypt(string text, string password)
        {
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), Encoding.UTF8.GetBytes(password ?? ""), DataProtectionScope.CurrentUser));
            }
            catch (FormatException ex)
            {
                throw new CryptographicException(ex.Message, ex);
            }
        }
    }
}
