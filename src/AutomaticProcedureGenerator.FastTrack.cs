using System.Windows;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardSharedStructures.FastTrack;
using BoardUtilities;
using BoardUtilities.Globalization;
using Server = BoardServerInterface.BoardServerInterface;

namespace Procedures.Action
{
    /// <summary>Procedures the client makes and runs on the server for the user.</summary>
    public static partial class AutomaticProcedureGenerator
    {
        /// <summary>Runs a FastTrack on the server (its queries load the database) and reads the database's structure again.</summary>
        public static void ExecuteFastTrackProcedure(FastTrackConfiguration configuration, string databaseName, string fastTrackName)
        {
            try
            {
                int rows = Server.ExecuteFastTrack(databaseName, fastTrackName, configuration);
                BoardContext.Current.SetDataDictionary(databaseName, Server.AskDataDictionary(databaseName));
                ServiceLocator.MessageBoxService.Show(string.Format(Localize.Me("FastTrack {0}: {1} rows read."), fastTrackName, rows), Localize.Me("Run FastTrack"), MessageBoxButton.OK, MessageBoxImage.Information, false);
            }
            catch (BoardClientException ex)
            {
                ServiceLocator.MessageBoxService.Show(ex.Message, Localize.Me("Run FastTrack"), MessageBoxButton.OK, MessageBoxImage.Error, false);
            }
        }
    }
}
