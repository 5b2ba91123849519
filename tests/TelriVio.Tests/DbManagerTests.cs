/*
 * Exercises the DB Manager's data readers against the shared server: text protocols, ETL formulas,
 * the formula sheet, SQL and MDX query building, a connector-service extraction and a
 * drill-through reader. Each test gets or builds a protocol, saves it with one of the server's
 * DataReader_Set calls where needed, and runs it by the returned index with
 * DataReader_RunProtocol. It then checks the read and rejected row counts, cube cells through
 * Cell, or elements through GetElementByIdx. The SQL tests build the column list, the query and
 * the saved protocol fields from the same items through WarehouseColumns, Column,
 * SaveWarehouseProtocol and WarehouseJoins. All tests sit in the "Server" collection, so xUnit
 * runs them one after another against the same server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardSharedStructures.Grouping;
using BoardUtilities;
using EvvaRex.DB_Manager;
using Xunit;
using Server = BoardServerInterface.BoardServerInterface;

namespace TelriVio.Tests
{
    /// <summary>The DB Manager's data readers as their readers and the server run them.</summary>
    [Collection("Server")]
    public class DbManagerTests : AdminSession
    {
        /// <summary>
        /// Reads a Revenue cell of the Sales database by its key; a key with no stored cell reads
        /// as 0, so asserting 0 covers a cell the run never wrote.
        /// </summary>
        private static double Cell(string key)
        {
            // First throws if Sales or Revenue is absent, while the cell uses FirstOrDefault, so
            // only the cell may be missing.
            var cell = Server.Data.Databases.First(d => d.Name == "Sales").Cubes.First(c => c.Name == "Revenue").Cells.FirstOrDefault(c => c.Key == key);
            return cell == null ? 0 : cell.Value;
        }

        [Fact]
        public void TextProtocolRunLoadsElementsAndCells()
        {
            // Single requires exactly one text protocol in Sales and throws on none or several,
            // before anything runs.
            var protocol = Server.DataReader_GetProtocols("Sales", false).AsciiProtocols.Single();
            var result = Server.DataReader_RunProtocol("Sales", protocol.Idx);

            // All three source rows are read, then one element of entity 3 and three cells are
            // checked against the values the run should have loaded.
            Assert.Equal(3, result.RowsRead);
            var turin = Server.GetElementByIdx("Sales", 3, 5);
            Assert.Equal("TO", turin.Code);
            Assert.Equal(500, Cell("5 1 1"));
            Assert.Equal(250, Cell("5 5 2"));
            Assert.Equal(75, Cell("4 2 3"));
        }
    
        [Fact]
        public void TextReaderFieldsComeBackInLoadingOrder()
        {
            // Built in memory and never saved; fields are added with Start 9, 7, 1, 5, 8, and the
            // expected list reads them as 1, 5, 7, 8, 9, with entity fields first and the cube
            // last.
            var protocol = new AsciiDataReadProtocol();
            protocol.Fields.Add(new AsciiDataReadField { Type = DBManagerDataReaderFieldTypeEnum.Cube, HyperCubeIdx = 1, Start = 9, Mode = DBManagerReadTypeEnum.Replace });
            protocol.Fields.Add(new AsciiDataReadField { Type = DBManagerDataReaderFieldTypeEnum.Description, EntityIdx = 3, Start = 7 });
            protocol.Fields.Add(new AsciiDataReadField { Type = DBManagerDataReaderFieldTypeEnum.Date, EntityIdx = 2, Start = 1 });
            protocol.Fields.Add(new AsciiDataReadField { Type = DBManagerDataReaderFieldTypeEnum.Date, EntityIdx = 3, Start = 5 });
            protocol.Fields.Add(new AsciiDataReadField { Type = DBManagerDataReaderFieldTypeEnum.Date, EntityIdx = 5, Start = 8 });
            // ParseProtocolAndGetFields fills the empty fields list from the dictionary's items.
            var items = new MDBEntitiesContainer(Server.AskDataDictionary("Sales")).List;
            var fields = new List<IMDBItem>();

            ASCIISAPUtils.ParseProtocolAndGetFields(protocol, items, fields);

            // GetDescription gives the type's display text, so each field reads like "Date 2";
            // IsUsed and the last field's Replace mode show the parsed items take the protocol's
            // settings.
            Assert.Equal(new[] { "Date 2", "Date 3", "Description 3", "Date 5", "Cube 1" }, fields.Select(f => f.Type.GetDescription() + " " + f.Idx));
            Assert.True(fields.All(f => f.IsUsed));
            Assert.Equal(DBManagerReadTypeEnum.Replace, fields.Last().Mode);
        }

        [Fact]
        public void EtlFormulasTransformAndFilterRows()
        {
            // Protocol 1 is loaded, given two ETL formulas and saved back, so the run below uses
            // the saved version.
            var protocol = Server.DataReader_GetAsciiProtocol("Sales", 1);
            // The Row 1 formula C6>100 filters rows and the Row 6 formula C6*2 transforms them: 2
            // rows are read and 1 is rejected, where the plain run reads 3, and the checked cells
            // hold 1000 and 150, twice the plain run's 500 and 75.
            protocol.ETLFormulas.Add(new ETLFormula { Row = 1, Col = 4, Formula = "C6>100" });
            protocol.ETLFormulas.Add(new ETLFormula { Row = 6, Col = 4, Formula = "C6*2" });
            Server.DataReader_SetTextProtocol("Sales", protocol, null);

            var result = Server.DataReader_RunProtocol("Sales", 1);

            Assert.Equal(2, result.RowsRead);
            Assert.Equal(1, result.RowsRejected);
            Assert.Equal(1000, Cell("5 1 1"));
            Assert.Equal(150, Cell("4 2 3"));
        }

        [Fact]
        public void FormulaSheetComputesLikeASpreadsheet()
        {
            // SetText takes a zero-based row and column while formulas address cells as column
            // letter plus one-based row, so (0, 2) is C1. Traced: TRIM(" Milan ") gives "Milan",
            // LEFT 3 and UPPER give "MIL", and LEN counts all 7 characters, giving "MIL-7". The IF
            // compares C1 with " milan " and still takes MID("abcdef",2,3), "bcd". C3 and D4 refer
            // to each other, so C3 reads "#ERROR". GetFormulas reports one-based positions, so (0,
            // 3) comes back as "1,4".
            var sheet = new FormulaSheet();
            sheet.Reset(3, 4);
            sheet.SetText(" Milan ", 0, 2);
            sheet.SetText("=UPPER(LEFT(TRIM(C1),3))&\"-\"&LEN(C1)", 0, 3);
            sheet.SetText("=IF(C1=\" milan \",MID(\"abcdef\",2,3),\"no\")", 1, 3);
            sheet.SetText("=D4", 2, 2);
            sheet.SetText("=C3+1", 3, 3);

            Assert.Equal("MIL-7", sheet.GetValueText(0, 3));
            Assert.Equal("bcd", sheet.GetValueText(1, 3));
            Assert.Equal("#ERROR", sheet.GetValueText(2, 2));
            Assert.Equal(new[] { "1,4", "2,4", "3,3", "4,4" }, sheet.GetFormulas().Select(f => f.Row + "," + f.Col));
        }
    
        /// <summary>
        /// Points an item at a table column in the public schema, sets its read mode and stores in
        /// SqlExpB the PostgreSQL field expression QueryBuilder builds from the item. The lib,
        /// table and field are set before that call, which receives the item itself. It returns the
        /// same item so calls fit in a list initializer.
        /// </summary>
        private static MDBODBCAbstractItem Column(MDBODBCAbstractItem item, string table, string field, DBManagerReadTypeEnum mode, DataDictionary dd)
        {
            item.SqlLib = "public";
            item.SqlTable = table;
            item.SqlField = field;
            item.Mode = mode;
            item.SqlExpB = QueryBuilder.BuildODBCFieldString(item, item.Name, item.Width, 0, (byte)RDBMSType.POSTGRESQL, RDBMSType.POSTGRESQL, dd);
            return item;
        }

        /// <summary>
        /// Five columns in query order: month, city and product of sales feed entities 2, 3 and 5,
        /// the name of the joined cities table feeds entity 3 as a Measure field, and amount feeds
        /// cube 1.
        /// </summary>
        private static List<MDBODBCAbstractItem> WarehouseColumns(DataDictionary dd)
        {
            return new List<MDBODBCAbstractItem>
            {
                Column(new MDBODBCEntity(dd.Entities[2], DBManagerDataReaderFieldTypeEnum.xDBItem), "sales", "month", DBManagerReadTypeEnum.None, dd),
                Column(new MDBODBCEntity(dd.Entities[3], DBManagerDataReaderFieldTypeEnum.xDBItem), "sales", "city", DBManagerReadTypeEnum.to, dd),
                Column(new MDBODBCEntity(dd.Entities[3], DBManagerDataReaderFieldTypeEnum.Measure), "cities", "name", DBManagerReadTypeEnum.from, dd),
                Column(new MDBODBCEntity(dd.Entities[5], DBManagerDataReaderFieldTypeEnum.xDBItem), "sales", "product", DBManagerReadTypeEnum.None, dd),
                Column(new MDBODBCCube(dd.GetCube(1)), "sales", "amount", DBManagerReadTypeEnum.from, dd)
            };
        }

        /// <summary>Saves an SQL protocol of the columns (the way the SQL reader maps them) over the PostgreSQL server that .ci/postgres starts.</summary>
        private static int SaveWarehouseProtocol(List<MDBODBCAbstractItem> items, List<SqlJoin> joins, string sql, params ETLFormula[] etl)
        {
            // The connection is looked up by name in Sales. Each field mirrors an item: a cube
            // item puts its Idx in HyperCubeIdx and 0 in EntityIdx, and an entity item the
            // reverse.
            var protocol = new ODBCDataReadProtocol { Title = "Warehouse", ProtocolConnection = Server.DataReader_GetConnection("Sales", "Sales warehouse"), SqlSelect = sql, SqlJoin = joins };
            protocol.Fields.AddRange(items.Select(i => new ODBCDataReadField { Type = i.Type, Mode = i.Mode, EntityIdx = i is MDBODBCCube ? 0 : i.Idx, HyperCubeIdx = i is MDBODBCCube ? i.Idx : 0, SqlexpB = i.SqlExpB }));
            protocol.ETLFormulas.AddRange(etl);
            // Returns the index the server gives the saved protocol, which the callers pass
            // straight to DataReader_RunProtocol.
            return Server.DataReader_SetODBCProtocol("Sales", protocol, null);
        }

        /// <summary>
        /// One join from sales.city to cities.code, which CreateSQLQuery writes as an equality in
        /// WHERE, as the expected SQL shows.
        /// </summary>
        private static readonly List<SqlJoin> WarehouseJoins = new List<SqlJoin> { new SqlJoin { LLib = "public", LTable = "sales", LField = "city", RLib = "public", RTable = "cities", RField = "code" } };

        [Fact]
        public void SqlReaderQueryOfJoinedTablesLoadsTheDatabase()
        {
            var items = WarehouseColumns(Server.AskDataDictionary("Sales"));

            // The extra condition is added after the join condition with AND; the expected text
            // lists columns in item order and tables in order of first use.
            var sql = QueryBuilder.CreateSQLQuery(items, WarehouseJoins, 0, "\"public\".\"sales\".\"amount\" > 0", false, RDBMSType.POSTGRESQL);

            Assert.Equal("SELECT \"public\".\"sales\".\"month\", \"public\".\"sales\".\"city\", \"public\".\"cities\".\"name\", \"public\".\"sales\".\"product\", \"public\".\"sales\".\"amount\" " + Environment.NewLine
                + "FROM \"public\".\"sales\", \"public\".\"cities\" " + Environment.NewLine + "WHERE \"public\".\"sales\".\"city\" = \"public\".\"cities\".\"code\" \r\nAND \"public\".\"sales\".\"amount\" > 0 \r\n", sql);
            // Saved and run in one expression; besides the counts and cells, element 1 of entity 3
            // must get "Milano" from the joined cities.name as its Description.
            var result = Server.DataReader_RunProtocol("Sales", SaveWarehouseProtocol(items, WarehouseJoins, sql));

            Assert.Equal(3, result.RowsRead);
            Assert.Equal(40, Cell("5 1 3"));
            Assert.Equal(35.5, Cell("4 4 2"));
            Assert.Equal("Milano", Server.GetElementByIdx("Sales", 3, 1).Description);
        }

        [Fact]
        public void SqlEtlFiltersAndTransformsQueryRows()
        {
            var items = WarehouseColumns(Server.AskDataDictionary("Sales"));
            // Built with no extra condition, so every row reaches the ETL formulas: C7>50 rejects
            // 2 of the 3 rows, UPPER(C5) upper-cases the description written to element 3, and
            // cell "5 1 3" reads 0 where the unfiltered SQL run reads 40.
            var sql = QueryBuilder.CreateSQLQuery(items, WarehouseJoins, 1, string.Empty, false, RDBMSType.POSTGRESQL);

            var result = Server.DataReader_RunProtocol("Sales", SaveWarehouseProtocol(items, WarehouseJoins, sql,
                new ETLFormula { Row = 1, Col = 4, Formula = "C7>50" }, new ETLFormula { Row = 5, Col = 4, Formula = "UPPER(C5)" }));

            Assert.Equal(1, result.RowsRead);
            Assert.Equal(2, result.RowsRejected);
            Assert.Equal("NEW YORK CITY", Server.GetElementByIdx("Sales", 3, 3).Description);
            Assert.Equal(0, Cell("5 1 3"));
        }
    
        [Fact]
        public void MdxReaderQueryListsEveryCubeMeasureWhole()
        {
            var dd = Server.AskDataDictionary("Sales");
            // Both items name Sales in SqlTable and hold raw MDX in SqlExpB; in the expected text
            // the Key entity goes on axis 0 as Non Empty Members and the measure set on axis 1.
            var key = new MDBODBCEntity(dd.Entities[3], DBManagerDataReaderFieldTypeEnum.Key) { SqlTable = "Sales", SqlExpB = "[City]" };
            var cube = new MDBODBCCube(dd.GetCube(1)) { SqlTable = "Sales", SqlExpB = "[Measures].[Amount]" };

            var mdx = QueryBuilder.CreateSQLQuery(new List<MDBODBCAbstractItem> { key, cube }, new List<SqlJoin>(), 0, string.Empty, true, RDBMSType.APIConnection_MDX);

            Assert.Equal("SELECT Non Empty [City].Members On 0, \r\n{[Measures].[Amount] } On 1 FROM [Sales]", mdx);
        }

        [Fact]
        public void SapReaderLoadsAnExtractionOfTheConnectorService()
        {
            // Each Single requires exactly one connection and one query. The query's metadata
            // supplies BaseURL, and appending "&preview=true" lets DataReader_ParseCSVFile read
            // the extraction as comma-separated text.
            var connection = Server.DataReader_TheobaldGetConnections("Sales").Single();
            var query = Server.DataReader_GetSAPQueries("Sales", connection.URL).RepositoryMetadataList.Single();
            var metaData = Server.DataReader_ParseSAPQuery("Sales", connection.URL, query.Name);
            var preview = Server.DataReader_ParseCSVFile("Sales", null, metaData.BaseURL + "&preview=true", 1, 100, ',', true);

            // The preview's columns must match the metadata's column names in order, and it holds
            // 2 rows.
            Assert.Equal(metaData.ExtractionMetadataList.Select(c => c.Name), preview.DataTable.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, preview.DataTable.Rows.Count);
            // The connector flags together with HTTPMode and CSVMode make this a text protocol
            // that reads the extraction URL; although saved with DataReader_SetTextProtocol, it
            // must be listed as the one entry of SAPProtocols.
            var protocol = new AsciiDataReadProtocol { Title = "SAP sales", TheobaldConnector = true, HTTPMode = true, CSVMode = true, CSVFirstRowAsHeader = true, TheobaldConnectionName = connection.Name, TheobaldQuery = query.Name, URL = metaData.BaseURL };
            protocol.Fields.Add(new AsciiDataReadField { Type = DBManagerDataReaderFieldTypeEnum.Date, EntityIdx = 2, Start = 1 });
            protocol.Fields.Add(new AsciiDataReadField { Type = DBManagerDataReaderFieldTypeEnum.Date, EntityIdx = 3, Start = 2 });
            protocol.Fields.Add(new AsciiDataReadField { Type = DBManagerDataReaderFieldTypeEnum.Date, EntityIdx = 5, Start = 3 });
            protocol.Fields.Add(new AsciiDataReadField { Type = DBManagerDataReaderFieldTypeEnum.Cube, HyperCubeIdx = 1, Start = 4, Mode = DBManagerReadTypeEnum.Replace });
            int idx = Server.DataReader_SetTextProtocol("Sales", protocol, null);

            Assert.Equal(idx, Server.DataReader_GetProtocols("Sales", false).SAPProtocols.Single().Idx);
            Assert.Equal(2, Server.DataReader_RunProtocol("Sales", idx).RowsRead);
            Assert.Equal(820, Cell("5 4 1"));
            Assert.Equal(64, Cell("4 2 2"));
        }

        [Fact]
        public void DrillThroughReaderIsSavedReopenedAndBrowsed()
        {
            var dd = Server.AskDataDictionary("Sales");
            // A city column and an amount column marked DrillThrough through MDBODBCMoreOpt, whose
            // option the saved field keeps as a byte.
            var items = new List<MDBODBCAbstractItem>
            {
                Column(new MDBODBCEntity(dd.Entities[3], DBManagerDataReaderFieldTypeEnum.xDBItem), "sales", "city", DBManagerReadTypeEnum.None, dd),
                Column(new MDBODBCMoreOpt(DBManagerRolapMoreOpt.DrillThrough), "sales", "amount", DBManagerReadTypeEnum.None, dd)
            };
            var protocol = new DrillThroughDataReadProtocol { Title = "Sales detail", ProtocolConnection = Server.DataReader_GetConnection("Sales", "Sales warehouse"),
                SqlSelect = QueryBuilder.CreateSQLQuery(items, new List<SqlJoin>(), 0, string.Empty, false, RDBMSType.POSTGRESQL) };
            protocol.Fields.AddRange(items.Select(i => new ROLAPDataReadField { Type = i.Type, MoreOpt = (byte)i.MoreOpt, EntityIdx = i.Idx, SqlexpB = i.SqlExpB }));
            Server.DataReader_SetDTProtocol("Sales", protocol, null);

            // Re-opened as the list's Edit does (EditDT), then browsed as the reader's Browse does.
            var reopened = (DrillThroughDataReadProtocol)Server.DataReader_GetODBCProtocol("Sales", Server.DataReader_GetProtocols("Sales", false).DrillThroughProtocols.Single().Idx);
            var rows = Server.DataReader_GetSqlDataTable("Sales", reopened).Rows.Cast<System.Data.DataRow>();

            // Rows are sorted before comparing, so the query's row order doesn't matter; amounts
            // read with two decimals.
            Assert.Equal(new[] { "BO 35.50", "MI 40.00", "NY 60.00" }, rows.Select(r => r[0] + " " + r[1]).OrderBy(r => r));
        }
    }
}
