using System;

namespace BoardSharedStructures.DBManagement
{
    /// <summary>The time range of a database: the years it spans and the periods it keeps besides Year and Month.</summary>
    [Serializable]
    public partial class DBManager_TimeProperties
    {
        public bool ActiveDay { get; set; }
        public bool ActiveQuarter { get; set; }
        /// <summary>The first and last year; 0 when the periods come with the data.</summary>
        public short YearFrom { get; set; }
        public short YearTo { get; set; }
    }
}
