using System;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace BoardSharedStructures
{
    /// <summary>What a block of a forecasting (or clustering) scenario stands for.</summary>
    public enum BeamBlockType
    {
        Unassigned,
        ObservedPopulation,
        FutureObservation,
        Covariate,
        Attribute
    }

    /// <summary>The results of a forecast a scenario can write to a cube.</summary>
    public enum BeamOutputType
    {
        [Description("Forecast")] Forecast,
        [Description("Lower bound")] LowerBound,
        [Description("Upper bound")] UpperBound
    }

    public static class BeamOutputTypeExtensions
    {
        public static string GetDescription(this BeamOutputType type)
        {
            return BoardUtilities.EnumUtils.GetDescription(type);
        }

        /// <summary>Whether the scenario's window offers the output (every output does).</summary>
        public static bool GetUIVisibility(this BeamOutputType type)
        {
            return Enum.IsDefined(typeof(BeamOutputType), type);
        }
    }

    public partial class Cube
    {
        /// <summary>The most detailed period entity of the cube's structure; null when it has none.</summary>
        public Entity GetLessAggregateTemporalEntity(DataDictionary dataDictionary)
        {
            return Structure.Select(dataDictionary.GetEntity).Where(e => e != null && e.IsTemporal).OrderBy(e => e.Level).FirstOrDefault();
        }
    }

    public partial class BeamBlock
    {
        public BeamBlockType BlockType { get; set; }
        /// <summary>Whether a clustering ranks its members by the block's values.</summary>
        public bool Ranking { get; set; }
    }

    [Serializable]
    public class BeamOutput
    {
        public BeamOutputType OutputType { get; set; }
        public int OutputCubeIdx { get; set; }
    }

    /// <summary>A forecasting scenario: the target cube's series by a period entity, what it learns from and where it writes.</summary>
    [Serializable]
    public class BeamScenarioModel
    {
        public static BeamScenarioModel Create()
        {
            return new BeamScenarioModel { Name = Path.GetRandomFileName().Replace(".", string.Empty), FirstLoadedPeriodIdx = -1, LastLoadedPeriodIdx = -1, Confidence = 95 };
        }

        /// <summary>The key the server keeps the scenario under.</summary>
        public string Name { get; set; }
        public string DisplayName { get; set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CoreLayout CoreLayout { get; set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ClientFilters ClientFilters { get; set; }
        public int TargetCubeIdx { get; set; }
        public int TemporalEntityIdx { get; set; }
        /// <summary>The first and last period learned from (-1: the first and last with data).</summary>
        public int FirstLoadedPeriodIdx { get; set; }
        public int LastLoadedPeriodIdx { get; set; }
        public bool IgnoreLastPeriod { get; set; }
        /// <summary>0: none, -1: top-down, -2: bottom-up.</summary>
        public short ReconciliationCubeVersion { get; set; }
        /// <summary>The confidence (in percent) of the forecast's bounds.</summary>
        public int Confidence { get; set; }
        /// <summary>Whether the forecast is also written into the target cube.</summary>
        public bool AutoComplete { get; set; }
        /// <summary>Whether clearing the cubes clears only the selection.</summary>
        public bool ClearCurrentRange { get; set; }
        public BeamBlock[] Blocks { get; set; }
        public BeamOutput[] Outputs { get; set; }
    }

    /// <summary>A clustering: the members of the source entity grouped by the attribute blocks into the members of the target entity.</summary>
    [Serializable]
    public class BeamClusteringModel
    {
        public static BeamClusteringModel Create()
        {
            return new BeamClusteringModel { Name = Path.GetRandomFileName().Replace(".", string.Empty), NumberOfClusters = 3 };
        }

        public string Name { get; set; }
        public string DisplayName { get; set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CoreLayout CoreLayout { get; set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ClientFilters ClientFilters { get; set; }
        public int TargetEntityIdx { get; set; }
        public int SourceEntityIdx { get; set; }
        public int PagingEntityIdx { get; set; }
        public bool PagingDistinctGroups { get; set; }
        public int NumberOfClusters { get; set; }
        public BeamBlock[] Blocks { get; set; }
    }

    /// <summary>A file the server gives (a forecast's chart).</summary>
    [Serializable]
    public class BLOBFileInfo
    {
        public string FileName { get; set; }
        public byte[] Content { get; set; }

        public Stream Stream
        {
            get { return new MemoryStream(Content); }
        }
    }

    /// <summary>The structure of a database changed: its new data dictionary.</summary>
    public class UpdatedDataDictionaryMessage
    {
        public UpdatedDataDictionaryMessage(DataDictionary dataDictionary)
        {
            DataDictionary = dataDictionary;
        }

        public DataDictionary DataDictionary { get; private set; }

        public string Database
        {
            get { return DataDictionary.DatabaseName; }
        }
    }

    /// <summary>A procedure the view model with that id started has ended.</summary>
    public class ProcedureStepAddressedMessage
    {
        public ProcedureStepAddressedMessage(Guid senderID)
        {
            SenderID = senderID;
        }

        public Guid SenderID { get; private set; }
    }

    public partial interface IBoardServerService
    {
        System.Collections.Generic.List<BeamScenarioModel> GetBeamScenarios(string databaseName);
        void SaveBeamScenario(BeamScenarioModel model, string databaseName, string name);
        void RemoveBeamScenario(string databaseName, string name);
        string LoadBeamScenarioResults(string databaseName, string name);
        BLOBFileInfo GetBeamImage(string databaseName, string name);
        string GetBeamXls(string databaseName, string name);
        System.Collections.Generic.List<BeamClusteringModel> GetBeamClusterings(string databaseName);
        void SaveBeamClustering(BeamClusteringModel model, string databaseName, string name);
        void RemoveBeamClustering(string databaseName, string name);
        string LoadBeamClusteringResults(string databaseName, string name);
    }

    public partial interface IDialogService
    {
        /// <summary>Shows a layout's values (a preview of its data).</summary>
        void ShowModifiableLayoutInDrill(DataViewLayout layout, LayoutResponse response);
    }

    public partial class LayoutResponse
    {
        /// <summary>The values: a row per member of the rows' entity, a column per block.</summary>
        public System.Data.DataTable Table { get; set; }
    }
}
