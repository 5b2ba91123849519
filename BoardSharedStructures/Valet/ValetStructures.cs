using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BoardSharedStructures;
using BoardUtilities;
using ValetSharedStructures.TYPES_VLT;

namespace ValetSharedStructures.TYPES_VLT
{
    /// <summary>What a source column becomes: a cube (numbers), the code of an entity (tr, also Map), a date (td) or the description of a code (desc).</summary>
    public enum ColTypeEnum
    {
        cube,
        tr,
        td,
        desc,
        Map = tr,
        Desc = desc
    }
}

namespace ValetSharedStructures
{
    /// <summary>A column of a source as the analysis found it. IDs start at 1; 0 links to no column.</summary>
    [Serializable]
    public class ColumnClass
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public bool ColIsNumeric { get; set; }
        public bool ColIsDate { get; set; }
        public ColTypeEnum Type { get; set; }
        /// <summary>The code column of a code/description pair (on both columns of the pair).</summary>
        public int ColIdCode { get; set; }
        /// <summary>The description column of a code/description pair.</summary>
        public int ColIdDesc { get; set; }
    }

    /// <summary>A source read and analysed: its columns, its rows (one value per column) and the relations found between code columns.</summary>
    [Serializable]
    public class ValetClass
    {
        public List<ColumnClass> Columns { get; set; } = new List<ColumnClass>();
        public List<string[]> Rows { get; set; } = new List<string[]>();
        /// <summary>Child column ID and parent column ID: each code of the child belongs to one code of the parent.</summary>
        public List<TypedPair<int, int>> Relations { get; set; } = new List<TypedPair<int, int>>();
    }

    /// <summary>What a load adds to a database: entities and their elements, relations, and cubes with their cells, all by name and code.</summary>
    [Serializable]
    public class ValetBlendData
    {
        public List<ValetBlendEntity> Entities { get; set; } = new List<ValetBlendEntity>();
        public List<ValetBlendRelation> Relations { get; set; } = new List<ValetBlendRelation>();
        public List<ValetBlendCube> Cubes { get; set; } = new List<ValetBlendCube>();
        /// <summary>The cells of an existing cube are replaced (else the values are added to them).</summary>
        public bool Replace { get; set; }
        /// <summary>New entities are sized for large sources.</summary>
        public bool IsBigData { get; set; }
    }

    [Serializable]
    public class ValetBlendEntity
    {
        public string Name { get; set; }
        public bool IsTemporal { get; set; }
        public List<Element> Elements { get; set; } = new List<Element>();
    }

    [Serializable]
    public class ValetBlendRelation
    {
        public string Less { get; set; }
        public string More { get; set; }
        /// <summary>The code of the More element each code of the Less entity belongs to.</summary>
        public Dictionary<string, string> Links { get; set; } = new Dictionary<string, string>();
    }

    [Serializable]
    public class ValetBlendCube
    {
        public string Name { get; set; }
        /// <summary>The entity names the cube is stored by.</summary>
        public List<string> Structure { get; set; } = new List<string>();
        public List<TypedPair<string[], double>> Cells { get; set; } = new List<TypedPair<string[], double>>();
    }

    /// <summary>The periods of the time entities (Day, Month, Quarter, Year): their codes and descriptions.</summary>
    public static class TimePeriods
    {
        /// <summary>From the most detailed to the most aggregate.</summary>
        public static readonly string[] Levels = { "Day", "Month", "Quarter", "Year" };

        public static string Code(string level, DateTime date)
        {
            switch (level)
            {
                case "Day": return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case "Month": return date.ToString("yyyy-MM", CultureInfo.InvariantCulture);
                case "Quarter": return date.Year + "-Q" + ((date.Month + 2) / 3);
                default: return date.Year.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Adds to the load the time entities of the levels (the most detailed first) with the periods of the dates, and the relation of each level to the next.</summary>
        public static void AddPeriods(ValetBlendData data, IList<string> levels, IEnumerable<DateTime> dates)
        {
            var days = dates.Select(d => d.Date).Distinct().ToList();
            for (int i = 0; i < levels.Count; i++)
            {
                var entity = data.Entities.FirstOrDefault(e => e.Name == levels[i]);
                if (entity == null)
                    data.Entities.Add(entity = new ValetBlendEntity { Name = levels[i], IsTemporal = true });
                var codes = new HashSet<string>(entity.Elements.Select(e => e.Code));
                foreach (var day in days.Where(d => codes.Add(Code(levels[i], d))))
                    entity.Elements.Add(new Element(0, Code(levels[i], day), Description(levels[i], day)));
                if (i + 1 == levels.Count)
                    continue;
                var relation = data.Relations.FirstOrDefault(r => r.Less == levels[i] && r.More == levels[i + 1]);
                if (relation == null)
                    data.Relations.Add(relation = new ValetBlendRelation { Less = levels[i], More = levels[i + 1] });
                foreach (var day in days)
                    relation.Links[Code(levels[i], day)] = Code(levels[i + 1], day);
            }
        }

        public static string Description(string level, DateTime date)
        {
            switch (level)
            {
                case "Day": return date.ToString("d MMM yyyy", CultureInfo.InvariantCulture);
                case "Month": return date.ToString("MMM yyyy", CultureInfo.InvariantCulture);
                case "Quarter": return "Q" + ((date.Month + 2) / 3) + " " + date.Year;
                default: return date.Year.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
