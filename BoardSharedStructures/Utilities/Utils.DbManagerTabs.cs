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
