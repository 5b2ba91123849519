/*
 * Checks that client and add-in settings are saved and reverted, and that the image-cache purge
 * keeps to its age limit. Each test works in its own temporary settings folder. The field
 * initializer captures the real BasePath before the constructor body replaces it, and Dispose puts
 * it back.
 */
using System;
using System.IO;
using BoardSharedStructures;
using BoardUtilities;
using Xunit;

namespace TelriVio.Tests
{
    /// <summary>The client options and add-in settings: saving, discarding, clearing the image cache.</summary>
    [Collection("Server")]
    public class OptionsTests : IDisposable
    {
        private readonly string _basePath = BoardSettings.BasePath;

        public OptionsTests()
        {
            BoardSettings.BasePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        }

        public void Dispose()
        {
            BoardSettings.BasePath = _basePath;
        }

        [Fact]
        public void CancelledOptionsGoBackToTheSavedOnes()
        {
            var settings = new ClientSettings { LicenseFile = "saved.key", Language = "it-IT" };
            settings.Save(false);
            settings.LicenseFile = "changed.key";
            settings.Language = "de-DE";
            // ResetPendingChanges restores the values from the last Save, so the edits made after
            // it are discarded.
            settings.ResetPendingChanges();
            Assert.Equal("saved.key", settings.LicenseFile);
            Assert.Equal("it-IT", settings.Language);
        }

        [Fact]
        public void AddInSettingsAreKeptBetweenRuns()
        {
            // ServerSettings and ExcelSettings are each saved and then read back through their
            // static Load from the temporary folder.
            new ServerSettings { MaxRowsUpperLimit = 1000, BoardPath = "engine" }.Save(false);
            new ExcelSettings { LoggingLevel = LoggingLevelEnum.Verbose }.Save(false);
            Assert.Equal(1000, ServerSettings.Load().MaxRowsUpperLimit);
            Assert.Equal(LoggingLevelEnum.Verbose, ExcelSettings.Load().LoggingLevel);
        }

        [Fact]
        public void ImageCachePurgeDeletesOnlyOldEnoughFiles()
        {
            var folder = Path.Combine(BoardSettings.BasePath, "media");
            Directory.CreateDirectory(folder);
            var old = Path.Combine(folder, "old.png");
            var recent = Path.Combine(folder, "recent.png");
            File.WriteAllText(old, "");
            File.WriteAllText(recent, "");
            // old is dated ten days back while recent keeps a write time of now. With a five-day
            // limit only old is deleted, and a limit of 0 then removes recent as well.
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-10));
            TempDirectoryUtilites.PurgeDirectory(folder, 5);
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));
            TempDirectoryUtilites.PurgeDirectory(folder, 0);
            Assert.False(File.Exists(recent));
        }
    }
}
