using System.IO;
using System.Linq;

namespace BoardUtilities
{
    /// <summary>The borders of a cell a border picker sets.</summary>
    public enum CellBorderEum
    {
        NONE,
        ALL,
        TOP,
        LEFT,
        BOTTOM,
        RIGHT,
        TOPANDBOTTOM,
        LEFTANDRIGHT
    }

    public static partial class Utils
    {
        /// <summary>Whether the text has a character a file name cannot have; gives the first one.</summary>
        public static bool StringContainsInvalidChars(string text, out string invalidChar)
        {
            var found = (text ?? string.Empty).FirstOrDefault(c => Path.GetInvalidFileNameChars().Contains(c));
            invalidChar = found == default(char) ? null : found.ToString();
            return invalidChar != null;
        }
    }
}

namespace BoardUtilities
{
    public static partial class Utils
    {
        /// <summary>The hash (by the algorithm named, e.g. "SHA1") of the text followed by the salt, in base 64.</summary>
        public static string ComputeHash(string text, string algorithm, byte[] salt)
        {
            using (var hash = System.Security.Cryptography.HashAlgorithm.Create(algorithm))
                return System.Convert.ToBase64String(hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text).Concat(salt ?? new byte[0]).ToArray()));
        }
    }
}
