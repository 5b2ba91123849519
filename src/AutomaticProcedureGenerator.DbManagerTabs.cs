using System;
using System.Windows;
using BoardSilverlightSharedStructures;
using BoardUtilities;
using EvvaRex.BoardProcedures;
using Server = BoardServerInterface.BoardServerInterface;

namespace Procedures.Action
{
    /// <summary>Runs on the server the procedures the client makes for one action (verify a database, align a cube...).</summary>
    public static partial class AutomaticProcedureGenerator
    {
        /// <summary>
        /// Runs the procedure in the background while the progress window shows its task; when it ends the
        /// window closes and the server's report (or its error) is shown.
        /// </summary>
        private static void Run(string title, Func<string> procedure, System.Action onEnd = null)
        {
            var window = new ProcedureRunningWindow(ProcedureWindowEnum.OpenWindow);
            var worker = new BoardBackgroundWorker<object, string>();
            worker.DoWork += (o, e) => e.Result = procedure();
            worker.RunWorkerCompleted += (o, e) =>
            {
                window.Close();
                if (e.Error != null)
                    BoardMessageBox.Show(e.Error.Message, title, MessageBoxButton.OK, MessageBoxImage.Error, false);
                else
                    BoardMessageBox.Show(e.Result, title, MessageBoxButton.OK, MessageBoxImage.Information, false);
                if (e.Error == null && onEnd != null)
                    onEnd();
            };
            worker.RunWorkerAsync();
            window.Show(false, true);
        }

        /// <summary>Verifies the database, or optimizes it (drops what the verification finds wrong).</summary>
        public static void ExecuteDBVerifyProcedure(string databaseName, bool optimize)
        {
            Run(optimize ? "Optimize" : "Verify", () => Server.DBVerify(databaseName, optimize));
        }

        /// <summary>Extracts the cells of a cube version to a CSV file on the server (with a header row when asked).</summary>
        public static void ExecuteCubeExtractionProcedure(BoardSharedStructures.Cube cube, short version, string databaseName, bool withHeader)
        {
            Run("Extract", () => Server.CubeExtract(databaseName, cube.Idx, version, withHeader));
        }

        /// <summary>Aligns a version of the cube (every version for 0) with its first version.</summary>
        public static void ExecuteCubeAlignmentProcedure(BoardSharedStructures.Cube cube, short version, string databaseName)
        {
            Run("Align", () => Server.CubeAlign(databaseName, cube.Idx, version));
        }

        /// <summary>Runs a forecasting scenario (learning and forecast, or the model learned before only); the view model with the id is told when it ends.</summary>
        public static void ExecuteBeamProcedure(BoardSharedStructures.BeamScenarioModel model, bool forecastOnly, string databaseName, Guid senderId)
        {
            Run("Forecast", () => Server.BeamForecast(model, forecastOnly, databaseName), () => GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new BoardSharedStructures.ProcedureStepAddressedMessage(senderId)));
        }

        /// <summary>Runs a clustering; the view model with the id is told when it ends.</summary>
        public static void ExecuteBeamClusteringProcedure(BoardSharedStructures.BeamClusteringModel model, string databaseName, Guid senderId)
        {
            Run("Clustering", () => Server.BeamCluster(model, databaseName), () => GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new BoardSharedStructures.ProcedureStepAddressedMessage(senderId)));
        }
    }
}
