using System.Collections.Generic;
using System.Linq;

namespace BoardSharedStructures.DBManagement
{
    /// <summary>Which week is a year's first (and whether the database has weeks at all).</summary>
    public enum FirstWeekOfTheYearEnum
    {
        NoWeeks,
        FourDayContingent,
        AddToPreviousWeek,
        ContainingFirstJanuary
    }

    public partial class DBManager_TimeProperties
    {
        public const short FirstYear = 1990;
        public const short LastYear = 2050;

        public FirstWeekOfTheYearEnum FirstWeek { get; set; }

        /// <summary>The years the range can start at: any for a new database, else from its start on (a range only grows).</summary>
        public List<short> GetAvailableYearsFrom(bool isNewDb)
        {
            return Years(isNewDb || YearFrom == 0 ? FirstYear : YearFrom);
        }

        public List<short> GetAvailableYearsTo(bool isNewDb)
        {
            return Years(isNewDb || YearTo == 0 ? FirstYear : YearTo);
        }

        private static List<short> Years(short from)
        {
            return Enumerable.Range(from, LastYear - from + 1).Select(y => (short)y).ToList();
        }

        /// <summary>No years: merging this range clears the database.</summary>
        public void ClearRange()
        {
            YearFrom = 0;
            YearTo = 0;
        }

        public void RestoreRange(DBManager_TimeProperties original)
        {
            YearFrom = original.YearFrom;
            YearTo = original.YearTo;
        }

        public void UpdateRange(short from, short to)
        {
            YearFrom = from;
            YearTo = to;
        }

        public override bool Equals(object obj)
        {
            var other = obj as DBManager_TimeProperties;
            return other != null && other.ActiveDay == ActiveDay && other.ActiveQuarter == ActiveQuarter && other.YearFrom == YearFrom && other.YearTo == YearTo && other.FirstWeek == FirstWeek;
        }

        public override int GetHashCode()
        {
            return YearFrom * 31 + YearTo;
        }
    }
}
