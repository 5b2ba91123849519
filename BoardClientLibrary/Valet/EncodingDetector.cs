using System.IO;
using System.Text;
using UtfUnknown;

namespace TalviTec_CSharp
{
    /// <summary>Tells the character set of a text file from its bytes.</summary>
    public static class EncodingDetector
    {
        public static Encoding DetectEncoding(string fileName)
        {
            var detected = CharsetDetector.DetectFromFile(fileName).Detected;
            if (detected == null || detected.Encoding == null)
                throw new InvalidDataException("The character set of the file could not be told.");
            return detected.Encoding;
        }
    }
}
