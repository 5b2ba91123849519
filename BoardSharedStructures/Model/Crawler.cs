using System;
using System.ComponentModel;
using BoardSilverlightSharedStructures;

namespace BoardSilverlightSharedStructures
{
    /// <summary>What the crawler found: a cube, an entity, a member or a screen of a database.</summary>
    public interface ICrawlerResult
    {
        Guid ID { get; set; }

        string DBName { get; }

        /// <summary>The item to drag onto a layout; null for what cannot be dropped.</summary>
        ReportConfiguratorItem ToReportConfigurationItem();
    }
}

namespace BoardSharedStructures
{
    /// <summary>Where the crawler looks.</summary>
    public enum CrawlerSourceEnum
    {
        Cubes,
        Entities,
        Members,
        Screens
    }

    [Serializable]
    public abstract class CrawlerResult : ICrawlerResult
    {
        public Guid ID { get; set; }

        public string DBName { get; set; }

        /// <summary>What the result shows.</summary>
        public string Name { get; set; }

        public abstract ReportConfiguratorItem ToReportConfigurationItem();

        public override string ToString()
        {
            return Name;
        }
    }

    [Serializable]
    public class CrawlerCubeResult : CrawlerResult
    {
        public int CubeIdx { get; set; }

        public override ReportConfiguratorItem ToReportConfigurationItem()
        {
            return new CubeReportConfiguratorItem { DbName = DBName, Idx = CubeIdx, Name = Name };
        }
    }

    [Serializable]
    public class CrawlerEntityResult : CrawlerResult
    {
        public int EntityIdx { get; set; }

        public override ReportConfiguratorItem ToReportConfigurationItem()
        {
            return new EntityReportConfiguratorItem { DbName = DBName, Idx = EntityIdx, Name = Name };
        }
    }

    [Serializable]
    public class CrawlerMemberResult : CrawlerResult
    {
        public int EntityIdx { get; set; }

        public int MemberIdx { get; set; }

        public override ReportConfiguratorItem ToReportConfigurationItem()
        {
            return new EntityMemberReportConfiguratorItem { DbName = DBName, EntityIdx = EntityIdx, MemberIdx = MemberIdx, Name = Name };
        }
    }

    /// <summary>Why a screen was found.</summary>
    public enum ScreenInfoSourceEnum
    {
        [Description("Screen name")] ScreenName,
        [Description("Screen description")] Description
    }

    /// <summary>A screen of a capsule the server keeps.</summary>
    [Serializable]
    public class CrawlerScreenResult : CrawlerResult
    {
        public Guid ScreenID { get; set; }

        public string ScreenTitle { get; set; }

        /// <summary>The capsule's path in the server's capsule tree.</summary>
        public string CapsuleFullPath { get; set; }

        /// <summary>The capsule's name, which the results are grouped by.</summary>
        public string CpsxName { get; set; }

        public ScreenInfoSourceEnum ScreenInfoSource { get; set; }

        public bool ScreenHasAnnotation { get; set; }

        public override ReportConfiguratorItem ToReportConfigurationItem()
        {
            return null;
        }
    }
}
