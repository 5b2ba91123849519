// Stand-in for the analytics server (see BoardServerInterface.cs): the DB Manager's locks and the data
// readers: protocols kept per database, files parsed and protocols run into the database's entities and cubes.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardUtilities;

namespace BoardServerInterface
{
    public static partial class BoardServerInterface
    {
        /// <summary>Takes (or releases) the right to manage a database; refused while another user manages it.</summary>
        public static bool DbManagerLock(string databaseName, bool acquire)
        {
            var user = CurrentUser;
            Database(databaseName);
            lock (Data.DbManagerLocks)
            {
                string holder;
                if (Data.DbManagerLocks.TryGetValue(databaseName, out holder) && holder != user.Name)
                    return false;
                if (acquire)
                    Data.DbManagerLocks[databaseName] = user.Name;
                else
                    Data.DbManagerLocks.Remove(databaseName);
                return true;
            }
        }

        private static ServerDataReaders Readers(string databaseName)
        {
            Database(databaseName);
            var readers = Data.DataReaders.FirstOrDefault(r => r.Database == databaseName);
            if (readers == null)
                Data.DataReaders.Add(readers = new ServerDataReaders { Database = databaseName });
            return readers;
        }

        /// <summary>The protocols of a database by kind, with their groups; the data-mart protocols of cube versions only when asked.</summary>
        public static DataReadProtocols DataReader_GetProtocols(string databaseName, bool withDataMarts)
        {
            var readers = Readers(databaseName);
            var ascii = readers.Protocols.OfType<AsciiDataReadProtocol>().Select(Cloner.Clone).ToList();
            return new DataReadProtocols
            {
                AsciiProtocols = ascii.Where(p => !p.TheobaldConnector && !p.IsConnector).ToList(),
                SAPProtocols = ascii.Where(p => p.TheobaldConnector).ToList(),
                ConnectorProtocols = ascii.Where(p => p.IsConnector).ToList(),
                ODBCProtocols = readers.Protocols.OfType<ODBCDataReadProtocol>().Where(p => !(p is DrillThroughDataReadProtocol) && (withDataMarts || !(p is ROLAPDataReadProtocol))).Select(Cloner.Clone).ToList(),
                DrillThroughProtocols = readers.Protocols.OfType<DrillThroughDataReadProtocol>().Select(Cloner.Clone).ToList(),
                AsciiGroups = readers.AsciiGroups.Select(Cloner.Clone).ToList(),
                SAPGroups = readers.SAPGroups.Select(Cloner.Clone).ToList(),
                ConnectorGroups = readers.ConnectorGroups.Select(Cloner.Clone).ToList(),
                ODBCGroups = readers.ODBCGroups.Select(Cloner.Clone).ToList(),
                DrillThroughGroups = readers.DrillThroughGroups.Select(Cloner.Clone).ToList()
            };
        }

        private static T GetProtocol<T>(string databaseName, int idx) where T : DataReadProtocol
        {
            var protocol = Readers(databaseName).Protocols.OfType<T>().FirstOrDefault(p => p.Idx == idx);
            if (protocol == null)
                throw new BoardClientException(string.Format("The data reader {0} does not exist.", idx));
            return Cloner.Clone(protocol);
        }

        public static AsciiDataReadProtocol DataReader_GetAsciiProtocol(string databaseName, int idx)
        {
            return GetProtocol<AsciiDataReadProtocol>(databaseName, idx);
        }

        /// <summary>SAP and connector protocols are text protocols too.</summary>
        public static AsciiDataReadProtocol DataReader_GetSAPProtocol(string databaseName, int idx)
        {
            return GetProtocol<AsciiDataReadProtocol>(databaseName, idx);
        }

        /// <summary>Stores the protocol (a new one, Idx 0, gets the next free index) and returns its index.</summary>
        private static int SetProtocol(string databaseName, DataReadProtocol protocol)
        {
            var readers = Readers(databaseName);
            var stored = Cloner.Clone(protocol);
            if (stored.Idx == 0)
                stored.Idx = readers.Protocols.Select(p => p.Idx).DefaultIfEmpty(0).Max() + 1;
            readers.Protocols.RemoveAll(p => p.Idx == stored.Idx);
            readers.Protocols.Add(stored);
            return stored.Idx;
        }

        /// <summary>Stores a text (also SAP) protocol. The groups are written by the groups call that follows, once the new index has its place.</summary>
        public static int DataReader_SetTextProtocol(string databaseName, AsciiDataReadProtocol protocol, List<BoardSharedStructures.DBManagement.DB_Group> groups)
        {
            return SetProtocol(databaseName, protocol);
        }

        public static void DataReader_RemoveProtocol(string databaseName, DataReadProtocol protocol)
        {
            var readers = Readers(databaseName);
            readers.Protocols.RemoveAll(p => p.Idx == protocol.Idx);
            foreach (var group in readers.AsciiGroups.Concat(readers.SAPGroups).Concat(readers.ConnectorGroups).Concat(readers.ODBCGroups).Concat(readers.DrillThroughGroups))
                group.Items.Remove(protocol.Idx);
        }

        public static void DataReader_SetASCIIGroups(string databaseName, List<DB_Group> groups)
        {
            Readers(databaseName).AsciiGroups = groups.Select(Cloner.Clone).ToList();
        }

        public static void DataReader_SetSAPGroups(string databaseName, List<DB_Group> groups)
        {
            Readers(databaseName).SAPGroups = groups.Select(Cloner.Clone).ToList();
        }

        /// <summary>A relative path is taken from the server's folder.</summary>
        private static string ServerPath(string path)
        {
            return Path.IsPathRooted(path ?? string.Empty) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path ?? string.Empty);
        }

        /// <summary>The files of the folder that match the pattern (every file when it is empty).</summary>
        public static List<DataReaderFile> DataReader_GetFileList(string databaseName, string path, string pattern)
        {
            var user = CurrentUser;
            var folder = ServerPath(path);
            if (!Directory.Exists(folder))
                return new List<DataReaderFile>();
            return Directory.GetFiles(folder, string.IsNullOrEmpty(pattern) ? "*" : pattern).Select(f => new DataReaderFile(Path.GetFileName(f))).OrderBy(f => f.FileName).ToList();
        }

        /// <summary>The lines of a file of the folder, or of the URL when no folder is given (a SAP connector service's, or any other).</summary>
        private static string[] ReadLines(string path, string fileName, string encoding)
        {
            var enc = string.IsNullOrEmpty(encoding) ? Encoding.UTF8 : Encoding.GetEncoding(encoding);
            var served = path == null ? Data.SAPConnectors.Select(s => s.Read(fileName)).FirstOrDefault(lines => lines != null) : null;
            if (served != null)
                return served;
            if (path == null)
                using (var client = new WebClient { Encoding = enc })
                    return client.DownloadString(fileName).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Where(l => l.Length > 0).ToArray();
            return File.ReadAllLines(Path.Combine(ServerPath(path), fileName), enc).Where(l => l.Length > 0).ToArray();
        }

        /// <summary>Line number row (from 1) of a fixed-width file; null past its end.</summary>
        public static ParseFileResponse DataReader_ParseFile(string databaseName, string path, string fileName, int row)
        {
            Database(databaseName);
            var lines = ReadLines(path, fileName, null);
            return row < 1 || row > lines.Length ? null : new ParseFileResponse { RowText = lines[row - 1] };
        }

        /// <summary>The fields of a CSV line; a field in double quotes may hold the delimiter and doubled quotes.</summary>
        public static List<string> SplitCSV(string line, char delimiter)
        {
            var cells = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted && c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    cell.Append(line[++i]);
                else if (c == '"')
                    quoted = !quoted;
                else if (c == delimiter && !quoted)
                {
                    cells.Add(cell.ToString());
                    cell.Clear();
                }
                else
                    cell.Append(c);
            }
            cells.Add(cell.ToString());
            return cells;
        }

        /// <summary>
        /// Rows row..row+count-1 (from 1, after the header row when there is one) of a CSV file, as a table of its columns.
        /// A header naming an entity or a cube proposes the field that loads it. Null past the file's end.
        /// </summary>
        public static CSVParseFileResponse DataReader_ParseCSVFile(string databaseName, string path, string fileName, int row, int count, char delimiter, bool firstRowAsHeader)
        {
            var database = Database(databaseName);
            var lines = ReadLines(path, fileName, null).Select(l => SplitCSV(l, delimiter)).ToList();
            var header = firstRowAsHeader && lines.Count > 0 ? lines[0] : null;
            var rows = lines.Skip(header == null ? 0 : 1).ToList();
            if (row < 1 || row > rows.Count)
                return null;
            int columns = lines.Max(l => l.Count);
            var table = new DataTable();
            for (int i = 0; i < columns; i++)
                table.Columns.Add(header != null && i < header.Count && !table.Columns.Contains(header[i]) && header[i].Length > 0 ? header[i] : "Column" + (i + 1));
            foreach (var cells in rows.Skip(row - 1).Take(count))
                table.Rows.Add(cells.Cast<object>().Take(columns).ToArray());
            var response = new CSVParseFileResponse { DataTable = table, Delimiter = delimiter, HasHeaders = firstRowAsHeader };
            for (int i = 0; header != null && i < header.Count; i++)
            {
                var name = header[i].Trim();
                var entity = database.Entities.FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));
                var cube = database.Cubes.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
                if (entity != null)
                    response.PreconfiguredFields.Add(new PreconfiguredField { Idx = entity.Idx, FieldType = entity.Idx > 10 ? DBManagerDataReaderFieldTypeEnum.Code : DBManagerDataReaderFieldTypeEnum.Date, Start = i + 1 });
                else if (cube != null)
                    response.PreconfiguredFields.Add(new PreconfiguredField { Idx = cube.Idx, FieldType = DBManagerDataReaderFieldTypeEnum.Cube, Start = i + 1 });
            }
            return response;
        }

        /// <summary>
        /// Runs a protocol: a text protocol reads its files (every file of the folder matching the pattern unless the
        /// protocol names some) or its URL, an SQL protocol its query's rows; each row goes through the protocol's ETL
        /// and is loaded into the database.
        /// </summary>
        public static DataReaderRunResponse DataReader_RunProtocol(string databaseName, int protocolIdx)
        {
            var database = Database(databaseName);
            var protocol = GetProtocol<DataReadProtocol>(databaseName, protocolIdx);
            var fields = protocol.ReadFields.ToList();
            var ascii = protocol as AsciiDataReadProtocol;
            var across = ascii == null ? new List<int>() : ascii.AcrossElementIdx.Where(i => i > 0).ToList();
            var response = new DataReaderRunResponse();
            foreach (var row in ascii != null ? TextRows(databaseName, ascii) : SqlRows(databaseName, (ODBCDataReadProtocol)protocol).Select(values => (Func<DataReadField, int, string>)((f, i) => values[fields.IndexOf(f)])))
            {
                var values = protocol.ETLFormulas.Count > 0 ? ApplyETL(protocol.ETLFormulas, fields.Select(f => row(f, 0)).ToList()) : null;
                Func<DataReadField, int, string> read = values == null ? row : (f, i) => i == 0 ? values[fields.IndexOf(f)] : row(f, i);
                if ((protocol.ETLFormulas.Count == 0 || values != null) && database.LoadRow(fields, read, ascii == null ? 0 : ascii.AcrossEntityIdx, across))
                    response.RowsRead++;
                else
                    response.RowsRejected++;
            }
            return response;
        }

        /// <summary>The lines of a text protocol (a connector protocol: its query's rows), each as a reader of a field's text (the i-th across value for i > 0).</summary>
        private static IEnumerable<Func<DataReadField, int, string>> TextRows(string databaseName, AsciiDataReadProtocol protocol)
        {
            if (protocol.IsConnector)
            {
                foreach (DataRow connectorRow in ConnectorTable(databaseName, protocol.BoardConnectorQueryName).Rows)
                {
                    var cells = connectorRow.ItemArray.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture).Trim()).ToList();
                    yield return (field, i) => field.Start + i >= 1 && field.Start + i <= cells.Count ? cells[field.Start + i - 1] : string.Empty;
                }
                yield break;
            }
            IEnumerable<string> files = protocol.Files.Select(f => f.FileName).Where(f => f != AsciiDataReadProtocol.READALLFILES).ToList();
            if (protocol.HTTPMode)
                files = new[] { protocol.URL };
            else if (!files.Any())
                files = DataReader_GetFileList(databaseName, protocol.Path, protocol.Pattern).Select(f => f.FileName);
            char delimiter = string.IsNullOrEmpty(protocol.CSVDelimiter) ? ',' : protocol.CSVDelimiter[0];
            foreach (var file in files)
                foreach (var line in ReadLines(protocol.HTTPMode ? null : protocol.Path, file, protocol.Encoding).Skip(protocol.CSVMode && protocol.CSVFirstRowAsHeader ? 1 : 0))
                {
                    var cells = protocol.CSVMode ? SplitCSV(line, delimiter) : null;
                    yield return (field, i) =>
                    {
                        int start = cells != null ? field.Start + i : field.Start + i * field.Width;
                        return cells != null
                            ? (start >= 1 && start <= cells.Count ? cells[start - 1].Trim() : string.Empty)
                            : (start >= 1 && start <= line.Length ? line.Substring(start - 1, Math.Min(field.Width, line.Length - start + 1)).Trim() : string.Empty);
                    };
                }
        }

        /// <summary>
        /// The field texts of a row as the protocol's ETL sheet gives them: the texts go in column C from row 3 (the
        /// INPUT), and each field takes the OUTPUT (column D) of its row when a formula is there. Null when the
        /// validation condition (D1) is not 1: the row is not loaded.
        /// </summary>
        private static List<string> ApplyETL(List<ETLFormula> formulas, List<string> inputs)
        {
            var sheet = new FormulaSheet();
            sheet.Reset(inputs.Count + 2, 7);
            foreach (var formula in formulas)
                sheet.SetText("=" + formula.Formula, formula.Row - 1, formula.Col - 1);
            for (int i = 0; i < inputs.Count; i++)
                sheet.SetText(inputs[i], i + 2, 2);
            if (sheet.HasFormula(0, 3) && sheet.GetValueText(0, 3) != "1")
                return null;
            return inputs.Select((text, i) => sheet.HasFormula(i + 2, 3) ? sheet.GetValueText(i + 2, 3) : text).ToList();
        }
    }

    public partial class ServerDatabase
    {
        /// <summary>
        /// Loads a row: each code field finds its element by code (adding it when the field appends), a description
        /// field renames the element of the code before it, and each cube field writes its value (adds it, when the
        /// field appends) at the elements the row's codes give, one value per across element when the cube is stored
        /// by the across entity. False when the row names an element that is not there, or misses an entity a cube needs.
        /// </summary>
        public bool LoadRow(List<DataReadField> fields, Func<DataReadField, int, string> read, int acrossEntityIdx, List<int> across)
        {
            var codes = new Dictionary<int, int>();
            foreach (var field in fields.Where(f => f.Mode != DBManagerReadTypeEnum.None || f.Type == DBManagerDataReaderFieldTypeEnum.Code || f.Type == DBManagerDataReaderFieldTypeEnum.Date))
            {
                var text = read(field, 0);
                if (field.Type == DBManagerDataReaderFieldTypeEnum.Code || field.Type == DBManagerDataReaderFieldTypeEnum.Date)
                {
                    var element = Elements.FirstOrDefault(e => e.Entity == field.EntityIdx && e.Code == text);
                    if (element == null && (text.Length == 0 || field.Mode != DBManagerReadTypeEnum.Append))
                        return false;
                    if (element == null)
                        Elements.Add(element = new ServerElement { Entity = field.EntityIdx, Idx = Elements.Where(e => e.Entity == field.EntityIdx).Select(e => e.Idx).DefaultIfEmpty(0).Max() + 1, Code = text, Description = text });
                    codes[field.EntityIdx] = element.Idx;
                }
                else if (field.Type == DBManagerDataReaderFieldTypeEnum.Description && codes.ContainsKey(field.EntityIdx) && text.Length > 0)
                    Elements.First(e => e.Entity == field.EntityIdx && e.Idx == codes[field.EntityIdx]).Description = text;
            }
            foreach (var field in fields.Where(f => f.Type == DBManagerDataReaderFieldTypeEnum.Cube && f.Mode != DBManagerReadTypeEnum.None))
            {
                var cube = Cubes.First(c => c.Idx == field.HyperCubeIdx);
                var structure = cube.StructureList;
                bool byAcross = acrossEntityIdx != 0 && across.Count > 0 && structure.Contains(acrossEntityIdx);
                if (structure.Any(e => !codes.ContainsKey(e) && !(byAcross && e == acrossEntityIdx)))
                    return false;
                for (int i = 0; i < (byAcross ? across.Count : 1); i++)
                {
                    var text = read(field, i);
                    double value;
                    if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        return false;
                    if (field.DivideBy != 0)
                        value /= field.DivideBy;
                    var key = string.Join(" ", structure.Select(e => byAcross && e == acrossEntityIdx ? across[i] : codes[e]));
                    var cell = cube.Cells.FirstOrDefault(c => c.Key == key);
                    if (cell == null)
                        cube.Cells.Add(cell = new ServerCell { Key = key });
                    cell.Value = field.Mode == DBManagerReadTypeEnum.Append ? cell.Value + value : value;
                }
            }
            return true;
        }
    }
}
