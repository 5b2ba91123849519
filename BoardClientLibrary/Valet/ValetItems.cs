using System.Collections.Generic;
using GalaSoft.MvvmLight;
using ValetSharedStructures;
using ValetSharedStructures.TYPES_VLT;

namespace BoardClientLibrary.Valet
{
    /// <summary>How an item found in the source meets the database: a new one, one merged into an item of the same name, or one only the database has (lt).</summary>
    public enum MergeTypeEnum
    {
        None,
        New,
        Merged,
        lt = None
    }

    /// <summary>What editing one column does to another: excluded with it, its code link dropped or added, its description link removed.</summary>
    public enum CollateralActionType
    {
        Exclude,
        ModCode,
        Add,
        Remove
    }

    /// <summary>A source column with what the user made of it: its name in the database, its type, whether it is loaded, and its code/description links.</summary>
    public class ValetColumn : ObservableObject
    {
        private int m_ID;
        private string m_SourceName, m_BoardName;
        private ColTypeEnum m_Type;
        private bool m_Include;
        private short m_PercentageOfMatch;
        private int m_ColIdCode, m_ColIdDesc;

        public ValetColumn(ColumnClass serverColumn)
        {
            ServerColumn = serverColumn;
            if (serverColumn == null)
                return;
            ID = serverColumn.ID;
            SourceName = BoardName = serverColumn.Name;
            Type = serverColumn.Type;
            ColIdCode = serverColumn.ColIdCode;
            ColIdDesc = serverColumn.ColIdDesc;
            Include = true;
        }

        public ColumnClass ServerColumn { get; private set; }
        public int ID { get { return m_ID; } set { Set(ref m_ID, value); } }
        public string SourceName { get { return m_SourceName; } set { Set(ref m_SourceName, value); } }
        public string BoardName { get { return m_BoardName; } set { Set(ref m_BoardName, value); } }
        public ColTypeEnum Type { get { return m_Type; } set { Set(ref m_Type, value); } }
        public bool Include { get { return m_Include; } set { Set(ref m_Include, value); } }
        public short PercentageOfMatch { get { return m_PercentageOfMatch; } set { Set(ref m_PercentageOfMatch, value); } }
        public int ColIdCode { get { return m_ColIdCode; } set { Set(ref m_ColIdCode, value); } }
        public int ColIdDesc { get { return m_ColIdDesc; } set { Set(ref m_ColIdDesc, value); } }

        public ValetColumn Copy()
        {
            return new ValetColumn(ServerColumn) { ID = ID, SourceName = SourceName, BoardName = BoardName, Type = Type, Include = Include, PercentageOfMatch = PercentageOfMatch, ColIdCode = ColIdCode, ColIdDesc = ColIdDesc };
        }

        public override string ToString()
        {
            return BoardName;
        }
    }

    /// <summary>Each code of the child column belongs to one code of the parent column.</summary>
    public class RelationshipPair
    {
        public ValetColumn Parent { get; set; }
        public ValetColumn Child { get; set; }
    }

    public interface IEntityTreeItem
    {
        string EntityName { get; }
        List<IEntityTreeItem> Children { get; }
        bool Include { get; }
    }

    /// <summary>An entity of the source or of the database, with the entities that aggregate into it.</summary>
    public class EntityTreeItem : IEntityTreeItem
    {
        public string EntityName { get; set; }
        public List<IEntityTreeItem> Children { get; set; } = new List<IEntityTreeItem>();
        public bool Include { get; set; } = true;
        public MergeTypeEnum MergeType { get; set; }
        /// <summary>The source column; null for an entity only the database has.</summary>
        public ValetColumn Column { get; set; }
    }

    /// <summary>A cube of the source or of the database.</summary>
    public class CubeClass
    {
        public string Name { get; set; }
        public bool Include { get; set; } = true;
        public MergeTypeEnum MergeType { get; set; }
        /// <summary>The source column; null for a cube only the database has.</summary>
        public ValetColumn Column { get; set; }
    }

    public class NewMergeSummary
    {
        public int NewCubesCount { get; set; }
        public int MergedCubesCount { get; set; }
        public int NewEntitiesCount { get; set; }
        public int MergedEntitiesCount { get; set; }
        public int NewRelationshipsCount { get; set; }
    }
}
