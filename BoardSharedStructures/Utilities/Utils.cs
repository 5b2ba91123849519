using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BoardSharedStructures;
using BoardSharedStructures.Security;

namespace BoardUtilities
{
    public static partial class Utils
    {
        /// <summary>"DOMAIN\user" gives "user".</summary>
        public static string RemoveDomain(string userName)
        {
            int slash = userName.LastIndexOf('\\');
            return slash < 0 ? userName : userName.Substring(slash + 1);
        }

        /// <summary>The hash a capsule keeps of its password (SHA-256, base64).</summary>
        public static string ComputeHash(string password)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
        }

        /// <summary>The hash older clients kept of a capsule password (SHA-1, base64).</summary>
        public static string ComputeHashSHA1(string password)
        {
            using (var sha = SHA1.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
        }

        /// <summary>Checks a typed password against a capsule's hash, in the current and the older form.</summary>
        public static CheckPasswordResult isPwdOk(string password, string securityToken)
        {
            if (ComputeHash(password) == securityToken)
                return CheckPasswordResult.SameCapsuleHash;
            if (ComputeHashSHA1(password) == securityToken)
                return CheckPasswordResult.SameCapsuleHashOldProtocol;
            return CheckPasswordResult.PwdKO;
        }

        /// <summary>Encrypts a text for the current Windows user (base64).</summary>
        public static string Encrypt(string text)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>Reverses Encrypt; a text encrypted otherwise throws a CryptographicException.</summary>
        public static string Decrypt(string text)
        {
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser));
            }
            catch (FormatException ex)
            {
                throw new CryptographicException(ex.Message, ex);
            }
        }

        /// <summary>Whether every password the capsule is protected with is among the user's saved passwords.</summary>
        public static bool IsPasswordSaved(Capsule capsule)
        {
            var tokens = new[] { capsule.OpeningSecurityToken, capsule.EditingSecurityToken }.Where(t => !string.IsNullOrEmpty(t)).ToList();
            if (tokens.Count == 0)
                return true;
            var saved = ClientSettings.Default.ScreensUserData.Select(s =>
            {
                try { return Decrypt(s); }
                catch (CryptographicException) { return null; }
            }).Where(p => p != null).ToList();
            return tokens.All(token => saved.Any(p => isPwdOk(p, token) != CheckPasswordResult.PwdKO));
        }
    }
}

namespace BoardSharedStructures.Security
{
    public enum CheckPasswordResult
    {
        PwdKO,
        SameCapsuleHash,
        SameCapsuleHashOldProtocol
    }
}
