using System;
using System.IO;

namespace BoardUtilities
{
    public static class TempDirectoryUtilites
    {
        /// <summary>Deletes the files under the folder that are older than the given number of days (0: all of them).</summary>
        public static void PurgeDirectory(string directory, int olderThanDays)
        {
            if (!Directory.Exists(directory))
                return;
            var limit = DateTime.Now.AddDays(-olderThanDays);
            foreach (var file in Directory.GetFiles(directory, "*", System.IO.SearchOption.AllDirectories))
                if (File.GetLastWriteTime(file) <= limit)
                    File.Delete(file);
        }
    }
}
