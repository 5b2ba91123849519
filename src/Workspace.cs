namespace TelriVio
{
    /// <summary>The workspace settings that the client options can reset.</summary>
    public interface IConfigurableWorkspace
    {
        /// <summary>Empties the quick access toolbar.</summary>
        void ResetQAT();

        /// <summary>Forgets the capsules opened last.</summary>
        void ClearRecentDocuments();
    }

    /// <summary>A page of the client options.</summary>
    public interface IBoardOptionsPanel
    {
        string Description { get; }

        string OptionImagePath { get; }
    }
}

namespace TelriVio
{
    public delegate void ElementSelectedEventHandler(BoardSharedStructures.Element element);
}
