using System.IO;

namespace BoardCapsuleManager
{
    /// <summary>Where the client keeps the files of the capsules it shows.</summary>
    public static class BoardCapsuleManager
    {
        /// <summary>The images and other media of opened capsules, extracted for display; a media file is this folder followed by its Guid.</summary>
        public static readonly string TMP_MEDIA_DIRECTORY = Path.Combine(Path.GetTempPath(), "TelriVio", "Media") + Path.DirectorySeparatorChar;
    }
}
