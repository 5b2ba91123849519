// Stand-in for the analytics server (see BoardServerInterface.cs): the forecasting (BEAM) scenarios and
// clusterings of a database, and a plain stand-in of the engine: a linear trend per series for the forecast,
// k-means for the clustering.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardServerInterface
{
    public static partial class BoardServerInterface
    {
        public static List<BeamScenarioModel> GetBeamScenarios(string databaseName)
        {
            return Database(databaseName).BeamScenarios.Select(Cloner.Clone).ToList();
        }

        public static void SaveBeamScenario(BeamScenarioModel model, string databaseName, string name)
        {
            var database = Database(databaseName);
            database.BeamScenarios.RemoveAll(s => s.Name == name);
            var stored = Cloner.Clone(model);
            stored.Name = name;
            database.BeamScenarios.Add(stored);
        }

        public static void RemoveBeamScenario(string databaseName, string name)
        {
            var database = Database(databaseName);
            database.BeamScenarios.RemoveAll(s => s.Name == name);
            database.BeamResults.Remove(name);
        }

        /// <summary>The report of the scenario's last run; empty before any.</summary>
        public static string LoadBeamScenarioResults(string databaseName, string name)
        {
            BeamResult result;
            return Database(databaseName).BeamResults.TryGetValue(name, out result) ? result.Report : string.Empty;
        }

        /// <summary>A chart (PNG) of the scenario's total series: what it learned from, and its forecast.</summary>
        public static BLOBFileInfo GetBeamImage(string databaseName, string name)
        {
            BeamResult result;
            if (!Database(databaseName).BeamResults.TryGetValue(name, out result) || result.Total.Count == 0)
                return null;
            using (var bitmap = new Bitmap(480, 240))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.White);
                double max = Math.Max(1, result.Total.Max(p => Math.Abs(p.Value)));
                float step = 460f / Math.Max(1, result.Total.Count - 1);
                var points = result.Total.Select((p, i) => new PointF(10 + i * step, (float)(230 - 220 * Math.Abs(p.Value) / max))).ToArray();
                for (int i = 1; i < points.Length; i++)
                    graphics.DrawLine(i < result.Observed ? Pens.SteelBlue : Pens.OrangeRed, points[i - 1], points[i]);
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return new BLOBFileInfo { FileName = name + ".png", Content = stream.ToArray() };
            }
        }

        /// <summary>Writes the scenario's series (period, value, forecast or not) to a CSV file of the Extractions folder; its path.</summary>
        public static string GetBeamXls(string databaseName, string name)
        {
            var database = Database(databaseName);
            BeamResult result;
            if (!database.BeamResults.TryGetValue(name, out result))
                return null;
            var lines = new List<string> { "Period,Value,Forecast" };
            lines.AddRange(result.Total.Select((p, i) => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", p.Key, p.Value, i >= result.Observed)));
            return WriteExtraction(database, "forecast_" + name, lines);
        }

        public static List<BeamClusteringModel> GetBeamClusterings(string databaseName)
        {
            return Database(databaseName).BeamClusterings.Select(Cloner.Clone).ToList();
        }

        public static void SaveBeamClustering(BeamClusteringModel model, string databaseName, string name)
        {
            var database = Database(databaseName);
            database.BeamClusterings.RemoveAll(s => s.Name == name);
            var stored = Cloner.Clone(model);
            stored.Name = name;
            database.BeamClusterings.Add(stored);
        }

        public static void RemoveBeamClustering(string databaseName, string name)
        {
            var database = Database(databaseName);
            database.BeamClusterings.RemoveAll(s => s.Name == name);
            database.BeamClusteringResults.Remove(name);
        }

        public static string LoadBeamClusteringResults(string databaseName, string name)
        {
            string result;
            return Database(databaseName).BeamClusteringResults.TryGetValue(name, out result) ? result : string.Empty;
        }

        /// <summary>
        /// Runs a scenario: each series of the target cube (its cells by the period entity, for each combination of its
        /// other members) gets a linear trend learned from the periods chosen (or the one learned before, when only
        /// applying the model); the periods after them are forecast, with the bounds of the confidence, into the
        /// output cubes (and the target cube when it completes itself).
        /// </summary>
        public static string BeamForecast(BeamScenarioModel model, bool forecastOnly, string databaseName)
        {
            return RunProcedure(databaseName, "BEAM", "Forecast " + model.DisplayName, database =>
            {
                var cube = database.Cubes.FirstOrDefault(c => c.Idx == model.TargetCubeIdx);
                if (cube == null)
                    throw new BoardClientException("The scenario has no target cube.");
                var structure = cube.StructureList;
                int t = structure.IndexOf(model.TemporalEntityIdx);
                if (t < 0)
                    throw new BoardClientException("The target cube is not stored by the scenario's period entity.");
                var periods = database.Elements.Where(e => e.Entity == model.TemporalEntityIdx).OrderBy(e => e.Code, StringComparer.Ordinal).ToList();
                var active = database.ActiveUnder(model.ClientFilters);
                var cells = cube.Cells.Where(c => ServerDatabase.IsActive(c, structure, active)).ToList();
                var withData = periods.Select((p, i) => cells.Any(c => c.KeyList[t] == p.Idx) ? i : -1).Where(i => i >= 0).ToList();
                if (withData.Count == 0)
                    throw new BoardClientException("The target cube holds no data for the selection.");
                int first = model.FirstLoadedPeriodIdx > 0 ? periods.FindIndex(p => p.Idx == model.FirstLoadedPeriodIdx) : withData.First();
                int last = model.LastLoadedPeriodIdx > 0 ? periods.FindIndex(p => p.Idx == model.LastLoadedPeriodIdx) : withData.Last() - (model.IgnoreLastPeriod ? 1 : 0);
                if (first < 0 || last < first)
                    throw new BoardClientException("The scenario learns from no period.");
                double z = model.Confidence >= 98 ? 2.33 : model.Confidence >= 95 ? 1.96 : model.Confidence >= 90 ? 1.64 : model.Confidence >= 75 ? 1.15 : 0.67;
                var learned = database.BeamResults.ContainsKey(model.Name) ? database.BeamResults[model.Name].Trends : new Dictionary<string, double[]>();
                if (forecastOnly && learned.Count == 0)
                    throw new BoardClientException("The scenario has learned nothing yet.");
                var trends = new Dictionary<string, double[]>();
                var forecasts = new Dictionary<string, double>[3] { new Dictionary<string, double>(), new Dictionary<string, double>(), new Dictionary<string, double>() };
                foreach (var series in cells.GroupBy(c => string.Join(" ", c.KeyList.Where((k, i) => i != t))))
                {
                    var values = series.GroupBy(c => periods.FindIndex(p => p.Idx == c.KeyList[t])).ToDictionary(g => g.Key, g => g.Sum(c => c.Value));
                    double[] trend;
                    if (!forecastOnly || !learned.TryGetValue(series.Key, out trend))
                        trend = Trend(Enumerable.Range(first, last - first + 1).Select(i => new KeyValuePair<int, double>(i, values.ContainsKey(i) ? values[i] : 0)).ToList());
                    trends[series.Key] = trend;
                    var other = series.First().KeyList;
                    for (int i = last + 1; i < periods.Count; i++)
                    {
                        other[t] = periods[i].Idx;
                        double value = trend[0] + trend[1] * i;
                        var key = string.Join(" ", other);
                        forecasts[0][key] = value;
                        forecasts[1][key] = value - z * trend[2];
                        forecasts[2][key] = value + z * trend[2];
                    }
                }
                var written = new List<string>();
                foreach (var output in (model.Outputs ?? new BeamOutput[0]).Concat(model.AutoComplete ? new[] { new BeamOutput { OutputType = BeamOutputType.Forecast, OutputCubeIdx = cube.Idx } } : new BeamOutput[0]))
                {
                    var target = database.Cubes.FirstOrDefault(c => c.Idx == output.OutputCubeIdx);
                    if (target == null || target.Structure != cube.Structure)
                        continue;
                    foreach (var value in forecasts[(int)output.OutputType])
                    {
                        var cell = target.Cells.FirstOrDefault(c => c.Key == value.Key);
                        if (cell == null)
                            target.Cells.Add(cell = new ServerCell { Key = value.Key });
                        cell.Value = value.Value;
                    }
                    written.Add(target.Description);
                }
                var total = periods.Select((p, i) => new KeyValuePair<string, double>(p.Code, i <= last ? cells.Where(c => c.KeyList[t] == p.Idx).Sum(c => c.Value) : forecasts[0].Where(f => f.Key.Split(' ')[t] == p.Idx.ToString(CultureInfo.InvariantCulture)).Sum(f => f.Value))).Skip(first).ToList();
                var report = new StringBuilder();
                report.AppendLine(string.Format("{0} series learned from {1} to {2} ({3} periods){4}.", trends.Count, periods[first].Code, periods[last].Code, last - first + 1, forecastOnly ? ", model applied" : ""));
                report.AppendLine(string.Format("{0} periods forecast, written to: {1}.", periods.Count - last - 1, written.Count == 0 ? "no cube" : string.Join(", ", written)));
                report.AppendLine(string.Format(CultureInfo.InvariantCulture, "Mean trend per period: {0:0.##}; mean deviation: {1:0.##}.", trends.Values.Average(v => v[1]), trends.Values.Average(v => v[2])));
                database.BeamResults[model.Name] = new BeamResult { Report = report.ToString().TrimEnd(), Trends = trends, Total = total, Observed = last - first + 1 };
                DataDictionaryChanged?.Invoke(databaseName);
                return report.ToString().TrimEnd();
            });
        }

        /// <summary>Intercept, slope and the deviation of the residuals of the least-squares line through the points.</summary>
        private static double[] Trend(List<KeyValuePair<int, double>> points)
        {
            double mx = points.Average(p => p.Key), my = points.Average(p => p.Value);
            double sxx = points.Sum(p => (p.Key - mx) * (p.Key - mx));
            double slope = sxx == 0 ? 0 : points.Sum(p => (p.Key - mx) * (p.Value - my)) / sxx;
            double intercept = my - slope * mx;
            double deviation = Math.Sqrt(points.Average(p => Math.Pow(p.Value - intercept - slope * p.Key, 2)));
            return new[] { intercept, slope, deviation };
        }

        /// <summary>
        /// Runs a clustering: each member of the source entity is described by the values of the attribute blocks' cubes
        /// (at the member); k-means groups them into the clusters, which become the members of the target entity the
        /// source members aggregate into.
        /// </summary>
        public static string BeamCluster(BeamClusteringModel model, string databaseName)
        {
            return RunProcedure(databaseName, "BEAM", "Clustering " + model.DisplayName, database =>
            {
                var relation = database.RelationOf(model.SourceEntityIdx, model.TargetEntityIdx);
                var cubes = (model.Blocks ?? new BeamBlock[0]).Where(b => b.BlockType == BeamBlockType.Attribute)
                    .Select(b => model.CoreLayout == null ? null : model.CoreLayout.GetBlockByID(b.BlockId) as InfocubeBlock).Where(b => b != null && b.Cube != null)
                    .Select(b => database.Cubes.First(c => c.Idx == b.Cube.Idx)).ToList();
                if (cubes.Count == 0)
                    throw new BoardClientException("No block of type attribute shows a cube.");
                var members = database.ElementsOf(model.SourceEntityIdx);
                var features = members.ToDictionary(m => m.Idx, m => cubes.Select(c => database.ValueAt(c, model.SourceEntityIdx, m.Idx)).ToArray());
                int k = Math.Min(model.NumberOfClusters, members.Count);
                var centres = features.Values.OrderBy(f => f.Sum()).Where((f, i) => members.Count <= k || i % (members.Count / k) == 0).Take(k).Select(f => (double[])f.Clone()).ToList();
                var assignment = new Dictionary<int, int>();
                for (int round = 0; round < 50; round++)
                {
                    var next = features.ToDictionary(f => f.Key, f => Enumerable.Range(0, centres.Count).OrderBy(c => centres[c].Select((v, i) => Math.Pow(v - f.Value[i], 2)).Sum()).First());
                    if (next.All(a => assignment.ContainsKey(a.Key) && assignment[a.Key] == a.Value))
                        break;
                    assignment = next;
                    for (int c = 0; c < centres.Count; c++)
                    {
                        var inCluster = assignment.Where(a => a.Value == c).Select(a => features[a.Key]).ToList();
                        if (inCluster.Count > 0)
                            centres[c] = Enumerable.Range(0, cubes.Count).Select(i => inCluster.Average(f => f[i])).ToArray();
                    }
                }
                database.Elements.RemoveAll(e => e.Entity == model.TargetEntityIdx);
                for (int c = 0; c < centres.Count; c++)
                    database.Elements.Add(new ServerElement { Entity = model.TargetEntityIdx, Idx = c + 1, Code = "CL" + (c + 1), Description = "Cluster " + (c + 1) });
                relation.LinkMap = assignment.ToDictionary(a => a.Key, a => a.Value + 1);
                var report = string.Join(Environment.NewLine, Enumerable.Range(0, centres.Count).Select(c => string.Format(CultureInfo.InvariantCulture, "Cluster {0}: {1} members, centre {2}.", c + 1, assignment.Count(a => a.Value == c), string.Join(" / ", centres[c].Select(v => v.ToString("0.##", CultureInfo.InvariantCulture))))));
                database.BeamClusteringResults[model.Name] = report;
                DataDictionaryChanged?.Invoke(databaseName);
                return report;
            });
        }
    }

    public partial class ServerDatabase
    {
        [XmlIgnore] public List<BeamScenarioModel> BeamScenarios { get; set; } = new List<BeamScenarioModel>();
        [XmlIgnore] public Dictionary<string, BeamResult> BeamResults { get; } = new Dictionary<string, BeamResult>();
        [XmlIgnore] public List<BeamClusteringModel> BeamClusterings { get; set; } = new List<BeamClusteringModel>();
        [XmlIgnore] public Dictionary<string, string> BeamClusteringResults { get; } = new Dictionary<string, string>();

        /// <summary>The value of a cube at a member of an entity, its cells added up through the relations.</summary>
        public double ValueAt(ServerCube cube, int entityIdx, int elementIdx)
        {
            var structure = cube.StructureList;
            return cube.Cells.Where(c => Enumerable.Range(0, structure.Count).Any(i => MapUp(structure[i], c.KeyList[i], entityIdx) == elementIdx)).Sum(c => c.Value);
        }
    }

    /// <summary>What a scenario's last run gave.</summary>
    public class BeamResult
    {
        public string Report { get; set; }
        /// <summary>The line learned for each series (by its other members): intercept, slope, deviation.</summary>
        public Dictionary<string, double[]> Trends { get; set; }
        /// <summary>The total by period: those learned from, then those forecast.</summary>
        public List<KeyValuePair<string, double>> Total { get; set; }
        public int Observed { get; set; }
    }
}

namespace BoardServerInterface
{
    public static partial class BoardServerInterface
    {
        /// <summary>The layout's values as a table (as the forecasting reads them): the row entities' members, then a column per block.</summary>
        private static DataTable TableOf(LayoutResponse response)
        {
            var table = new DataTable();
            int headings = response.Headings.Count - (response.Rows.Count > 0 ? response.Rows[0].Values.Count : 0);
            for (int i = 0; i < response.Headings.Count; i++)
                table.Columns.Add(response.Headings[i], i < headings ? typeof(string) : typeof(double));
            foreach (var row in response.Rows)
                table.Rows.Add(row.Headings.Cast<object>().Concat(row.Values.Select(v => (object)v ?? DBNull.Value)).ToArray());
            return table;
        }
    }
}
