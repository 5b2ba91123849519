// Stand-in for the analytics server (see BoardServerInterface.cs): the time range of a database: the years
// its periods span and which periods (days, quarters) it has.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using ValetSharedStructures;

namespace BoardServerInterface
{
    public static partial class BoardServerInterface
    {
        /// <summary>The years the database's Year entity holds, and whether it has days and quarters.</summary>
        public static DBManager_TimeProperties GetTimeRange(string databaseName)
        {
            return Database(databaseName).TimeRange();
        }

        /// <summary>Adds the periods of the range (and the days or quarters asked for); a range without years clears the database.</summary>
        public static void MergeTimeRange(DBManager_TimeProperties properties, string databaseName)
        {
            var database = Database(databaseName);
            database.MergeTimeRange(properties);
            database.WriteLog("Log", properties.YearFrom == 0 ? "Database cleared." : string.Format("Time range {0}-{1} merged.", properties.YearFrom, properties.YearTo));
            DataDictionaryChanged?.Invoke(databaseName);
        }
    }

    public partial class ServerDatabase
    {
        [XmlAttribute] public FirstWeekOfTheYearEnum FirstWeek { get; set; }
        /// <summary>The version of the database's format.</summary>
        [XmlAttribute] public int Version { get; set; } = 800;

        private ServerEntity TimeEntity(string level)
        {
            return Entities.FirstOrDefault(e => e.Temporal && string.Equals(e.Name, level, StringComparison.OrdinalIgnoreCase));
        }

        public DBManager_TimeProperties TimeRange()
        {
            var year = TimeEntity("Year");
            var years = year == null ? new List<short>() : Elements.Where(e => e.Entity == year.Idx).Select(e => { short y; return short.TryParse(e.Code, NumberStyles.None, CultureInfo.InvariantCulture, out y) ? y : (short)0; }).Where(y => y > 0).ToList();
            return new DBManager_TimeProperties
            {
                YearFrom = years.Count == 0 ? (short)0 : years.Min(),
                YearTo = years.Count == 0 ? (short)0 : years.Max(),
                ActiveDay = TimeEntity("Day") != null,
                ActiveQuarter = TimeEntity("Quarter") != null,
                FirstWeek = FirstWeek
            };
        }

        /// <summary>
        /// Adds the time entities of the levels asked for (Year and Month always) with the periods of every day of the
        /// years, and their relations. Without years: every period and every cube's data are removed.
        /// </summary>
        public void MergeTimeRange(DBManager_TimeProperties properties)
        {
            FirstWeek = properties.FirstWeek;
            if (properties.YearFrom == 0 && Entities.Count > 0)
            {
                foreach (var entity in Entities.Where(e => e.Temporal))
                    Elements.RemoveAll(e => e.Entity == entity.Idx);
                foreach (var cube in Cubes)
                    foreach (var version in cube.AllVersions)
                        version.Cells.Clear();
                foreach (var relation in Relations.Where(r => Entities.Any(e => e.Temporal && (e.Idx == r.Less || e.Idx == r.More))))
                    relation.Links = "";
                return;
            }
            var levels = TimePeriods.Levels.Where(l => (l != "Day" || properties.ActiveDay) && (l != "Quarter" || properties.ActiveQuarter)).ToList();
            var days = new List<DateTime>();
            if (properties.YearFrom > 0 && properties.YearTo >= properties.YearFrom)
                for (var day = new DateTime(properties.YearFrom, 1, 1); day.Year <= properties.YearTo; day = day.AddDays(1))
                    days.Add(day);
            var data = new ValetBlendData();
            TimePeriods.AddPeriods(data, levels, days);
            Blend(data);
        }
    }
}
