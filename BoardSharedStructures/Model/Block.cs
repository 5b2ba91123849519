using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace BoardSharedStructures
{
    /// <summary>
    /// A column of a layout: what it shows (a cube, an algorithm, an entity, a ranking or a rule) and how.
    /// Entities and cubes are kept by index and read from the database's data dictionary.
    /// </summary>
    [Serializable]
    public abstract partial class Block : INotifyPropertyChanged
    {
        private string _heading;
        private int _position;
        private int _detailByIdx = -1, _referAIdx = -1, _referBIdx = -1, _referCIdx = -1;
        private TotalModeEnum _totalMode;
        private bool _allowChanges;
        private AlertTypeEnum _alertType;

        protected Block(string databaseName)
        {
            DatabaseName = databaseName;
            ID = Guid.NewGuid();
        }

        /// <summary>Turns a block into another kind: every setting common to all kinds is kept.</summary>
        protected Block(Block source)
        {
            foreach (var field in typeof(Block).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Where(f => !f.IsNotSerialized))
                field.SetValue(this, field.GetValue(source));
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected DataDictionary Dictionary
        {
            get { return ServiceLocator.DataDictionaryService?.GetDataDictionary(DatabaseName); }
        }

        private Entity EntityOf(int idx)
        {
            return idx < 0 || Dictionary == null ? null : Dictionary.GetEntity(idx);
        }

        public Guid ID { get; set; }

        public string DatabaseName { get; set; }

        /// <summary>The place of the block in its layout, from 0.</summary>
        public int Position
        {
            get { return _position; }
            set { _position = value; NotifyPropertyChanged("Position"); NotifyPropertyChanged("Letter"); }
        }

        /// <summary>The name algorithms use for the block: a, b, ... z, aa, ab...</summary>
        public string Letter
        {
            get { return LetterOf(Position); }
        }

        public static string LetterOf(int position)
        {
            return (position >= 26 ? LetterOf(position / 26 - 1) : "") + (char)('a' + position % 26);
        }

        public string Heading
        {
            get { return _heading; }
            set { _heading = value; NotifyPropertyChanged("Heading"); NotifyPropertyChanged("Label"); }
        }

        /// <summary>The heading, or what the block shows when it has none.</summary>
        public virtual string Label
        {
            get { return string.IsNullOrEmpty(Heading) ? Letter : Heading; }
        }

        public virtual string Name
        {
            get { return Letter + ": " + Label; }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>Whether the block shows the total of its rows.</summary>
        public bool RowTotal { get; set; }

        public bool IsDataBlock { get { return this is InfocubeBlock; } }
        public bool IsAlgorithmBlock { get { return this is AlgorithmBlock; } }
        public bool IsRankingBlock { get { return this is RankingBlock; } }
        public bool IsEntityBlock { get { return this is EntityBlock; } }
        public bool IsRuleBlock { get { return this is RuleBlock; } }

        /// <summary>Whether users may enter data in the block.</summary>
        public bool AllowChanges
        {
            get { return _allowChanges; }
            set { _allowChanges = value; NotifyPropertyChanged("AllowChanges"); }
        }

        /// <summary>The calendar entity the time functions follow; 0 for the year.</summary>
        public int SelectedCalendar { get; set; }

        public BlockFunction Function { get; set; }

        /// <summary>The rule the block applies; 0 for none.</summary>
        public int RuleIdx { get; set; }

        /// <summary>The cube whose cells data entry starts from; -1 for none.</summary>
        public int DataEntryBasedOnCubeIdx { get; set; } = -1;

        public Guid AlertByBlockID { get; set; }
        public Guid ToolTipByBlockID { get; set; }
        public Guid LockedByBlockId { get; set; }
        public Guid TotalLockedByBlockId { get; set; }
        public Guid FormulasByBlockID { get; set; }

        public PointAndClickMode PointAndClickMode { get; set; }

        /// <summary>The entity whose members the block's rows are broken down by; null for none.</summary>
        public Entity DetailBy
        {
            get { return EntityOf(_detailByIdx); }
            set { _detailByIdx = value == null ? -1 : value.Idx; NotifyPropertyChanged("DetailBy"); }
        }

        /// <summary>The entities the block's values are totalled by.</summary>
        public List<int> TotalByIdxs { get; set; } = new List<int>();

        public IEnumerable<Entity> TotalBy
        {
            get { return TotalByIdxs.Select(EntityOf).Where(e => e != null).ToList(); }
        }

        public string TotalByListString
        {
            get { return string.Join(", ", TotalBy.Select(e => e.Description)); }
        }

        public void AddTotalBy(Entity entity)
        {
            if (!TotalByIdxs.Contains(entity.Idx))
                TotalByIdxs.Add(entity.Idx);
            NotifyPropertyChanged("TotalBy");
            NotifyPropertyChanged("TotalByListString");
        }

        // Refer to: the block reads one element of up to three entities instead of the selection on them.
        public Entity ReferA
        {
            get { return EntityOf(_referAIdx); }
            set { _referAIdx = value == null ? -1 : value.Idx; ReferElemAIdx = -1; NotifyPropertyChanged("ReferA"); NotifyPropertyChanged("ReferAIsSet"); }
        }

        public Entity ReferB
        {
            get { return EntityOf(_referBIdx); }
            set { _referBIdx = value == null ? -1 : value.Idx; ReferElemBIdx = -1; NotifyPropertyChanged("ReferB"); NotifyPropertyChanged("ReferBIsSet"); }
        }

        public Entity ReferC
        {
            get { return EntityOf(_referCIdx); }
            set { _referCIdx = value == null ? -1 : value.Idx; ReferElemCIdx = -1; NotifyPropertyChanged("ReferC"); NotifyPropertyChanged("ReferCIsSet"); }
        }

        public int ReferAIdx { get { return _referAIdx; } set { _referAIdx = value; } }
        public int ReferBIdx { get { return _referBIdx; } set { _referBIdx = value; } }
        public int ReferCIdx { get { return _referCIdx; } set { _referCIdx = value; } }

        public bool ReferAIsSet { get { return _referAIdx >= 0; } }
        public bool ReferBIsSet { get { return _referBIdx >= 0; } }
        public bool ReferCIsSet { get { return _referCIdx >= 0; } }

        /// <summary>The element the block refers to on each entity; -1 for none.</summary>
        public int ReferElemAIdx { get; set; } = -1;
        public int ReferElemBIdx { get; set; } = -1;
        public int ReferElemCIdx { get; set; } = -1;

        /// <summary>The first colour band of the block's alerts, followed by value thresholds and further bands.</summary>
        public BrushWrapper FirstAlert { get; set; } = new BrushWrapper();

        public AlertTypeEnum AlertType
        {
            get { return _alertType; }
            set { _alertType = value; NotifyPropertyChanged("AlertType"); }
        }

        public SuggestedValues SuggestedValues { get; set; } = new SuggestedValues();

        public List<DataEntryValidationRule> ValidationRules { get; set; } = new List<DataEntryValidationRule>();

        /// <summary>Whether the rules check only the values the user changed.</summary>
        public bool ValidateOnlyChangedValues { get; set; }

        /// <summary>The block's own format; null when it takes the layout's.</summary>
        public RowFormat BlockFormat { get; set; }

        public TotalModeEnum TotalMode
        {
            get { return _totalMode; }
            set { _totalMode = value; NotifyPropertyChanged("TotalMode"); }
        }
    }

    /// <summary>A block that shows a cube.</summary>
    [Serializable]
    public partial class InfocubeBlock : Block
    {
        private int _cubeIdx = -1;

        public InfocubeBlock(string databaseName, bool rowTotal) : base(databaseName)
        {
            RowTotal = rowTotal;
        }

        public InfocubeBlock(Block source) : base(source) { }

        public Cube Cube
        {
            get { return Dictionary == null ? null : Dictionary.GetCube(_cubeIdx); }
            set { _cubeIdx = value == null ? -1 : value.Idx; NotifyPropertyChanged("Cube"); NotifyPropertyChanged("Label"); }
        }

        public override string Label
        {
            get { return string.IsNullOrEmpty(Heading) && Cube != null ? Cube.Description : base.Label; }
        }

        public VarianceModeEnum VarianceMode { get; set; }

        public BlockStatisticalFunctionProperties StatisticalFunctionProperties { get; set; } = new BlockStatisticalFunctionProperties();
    }

    /// <summary>A block computed from the other blocks of its layout, e.g. "a/b".</summary>
    [Serializable]
    public partial class AlgorithmBlock : Block
    {
        public AlgorithmBlock(Block source) : base(source) { }

        public string Algorithm { get; set; }

        public override string Label
        {
            get { return string.IsNullOrEmpty(Heading) && !string.IsNullOrEmpty(Algorithm) ? Algorithm : base.Label; }
        }
    }

    [Serializable]
    public partial class RankingBlock : Block
    {
        public RankingBlock(Block source) : base(source) { }
    }

    [Serializable]
    public partial class EntityBlock : Block
    {
        public EntityBlock(Block source) : base(source) { }
    }

    [Serializable]
    public class RuleBlock : Block
    {
        public RuleBlock(Block source) : base(source) { }
    }

    /// <summary>A block not configured yet, or the "none" choice among the blocks another block may refer to.</summary>
    [Serializable]
    public class PlaceholderBlock : Block
    {
        public PlaceholderBlock(string databaseName) : base(databaseName) { }

        public override string Name
        {
            get { return Label; }
        }
    }

    /// <summary>A block that an analytics function relates to another, with the lags it may use.</summary>
    [Serializable]
    public partial class BeamBlock
    {
        public Guid BlockId { get; set; }
        public int MaxLag { get; set; }
        public bool IsForced { get; set; }
    }

    /// <summary>The settings of a data block's analytics function (forecast, cycles, related blocks).</summary>
    [Serializable]
    public class BlockStatisticalFunctionProperties
    {
        public List<BeamBlock> RelatedCoreBlockIDs { get; set; }
        /// <summary>The time entity the function runs on; 0 for the layout's.</summary>
        public int TimeEntityIdx { get; set; }
        public int Cycle { get; set; }
        public int ConfidencePct { get; set; }
        public int IdsiARXmethod { get; set; }
        public bool PositiveValues { get; set; }
        public bool IgnoreCurrentPeriod { get; set; }
        public bool IgnoreLastLoadedPeriod { get; set; }
        /// <summary>The periods the function reads; -1 for the selection's.</summary>
        public int FirstPeriodIdx { get; set; } = -1;
        public int LastPeriodIdx { get; set; } = -1;
    }

    /// <summary>Which settings an analytics function uses.</summary>
    public class BlockStatisticalFunctionsEnablingProperties
    {
        public bool Covariates { get; set; }
        public bool RelatedBlocks { get; set; }
        public bool Cycle { get; set; }
        public bool IdsiARX { get; set; }
        public bool IgnorePeriods { get; set; }
        public bool TimeRange { get; set; }
    }

    /// <summary>What a block computes from its values.</summary>
    public enum BlockFunction
    {
        [Category("General"), Description("None")] None,
        [Category("Time"), Description("Year to date")] YearToDate,
        [Category("Time"), Description("Previous year")] PreviousYear,
        [Category("Time"), Description("Previous period")] PreviousPeriod,
        [Category("Percentages"), Description("% of the row total")] RowPercent,
        [Category("Percentages"), Description("% of the column total")] ColumnPercent
    }

    /// <summary>How a block's totals are made.</summary>
    public enum TotalModeEnum
    {
        [Description("Calculated")] Calculated,
        [Description("Calculated and displayed")] CalculatedAndDisplayed,
        [Description("No total")] NoTotal,
        [Description("Recalculate")] Recalculate,
        [Description("Aggregate by rows")] AggregateByRows,
        [Description("Aggregate all")] AggregateAll
    }

    /// <summary>What a click on a block's cell does.</summary>
    public enum PointAndClickMode
    {
        Disabled,
        /// <summary>Shows the formulas of another block of the layout.</summary>
        FormulasByBlock
    }

    /// <summary>How a block's alert shows: on the text, the background, or as a status.</summary>
    public enum AlertTypeEnum
    {
        NONE,
        Text,
        Background,
        TextAndBackground,
        ACCEPTABLE,
        YIELD,
        PENDING
    }
}
