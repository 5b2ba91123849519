using BoardSharedStructures;

namespace EvvaRex.DB_Manager
{
    /// <summary>A database item (an entity's codes or descriptions, a cube) that a text, SAP or connector reader maps to a field of its rows.</summary>
    public interface IMDBItem
    {
        string Name { get; }
        int Idx { get; }
        DBManagerDataReaderFieldTypeEnum Type { get; }
        DBManagerReadTypeEnum Mode { get; set; }
        bool IsUsed { get; set; }
        short Start { get; set; }
        short Width { get; set; }
        double DivideBy { get; set; }
        /// <summary>The text the field reads from the row shown.</summary>
        string ParsedText { get; set; }

        void NotifyPropertyChanged(string name);
    }
}
