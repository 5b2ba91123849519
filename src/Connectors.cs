using System;

namespace TelriVio
{
    public static class ReportConfiguratorViewModelUtils
    {
        /// <summary>Whether the text holds the value, compared as asked.</summary>
        public static bool Contains(string text, string value, StringComparison comparison)
        {
            return text != null && text.IndexOf(value, comparison) >= 0;
        }
    }
}

namespace TelriVio.FastTrack
{
    using ViewModel;

    /// <summary>The connections of a FastTrack and the SQL run on them; every outcome comes back as a message.</summary>
    public interface ISqlManager
    {
        bool IsCurrentlyUsingMDX { get; }
        void InitializeConnections(string currentDatabase);
        void Connect(string currentDatabase, string connectionName, Guid senderId);
        void CreateProtocol(string currentDatabase, Guid senderId);
        void EditProtocol(string connectionName, string currentDatabase, Guid senderId);
        void ExecuteStatement(string currentDatabase, string SqlStatement, BoardSharedStructures.ProtocolConnection connection, Guid senderId, bool resetFields);
    }
}

namespace TelriVio.FastTrack.ViewModel
{
    /// <summary>A FastTrack field's type as the user picks it: a cube field read through ROLAP is a choice of its own.</summary>
    public enum FieldTypeWrapper
    {
        Code,
        Desc,
        Cube,
        CubeROLAP,
        Ignore
    }
}
