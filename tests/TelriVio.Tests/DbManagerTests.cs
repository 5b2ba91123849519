using System;
using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardUtilities;
using EvvaRex.DB_Manager;
using Xunit;
using Server = BoardServerInterface.BoardServerInterface;

namespace TelriVio.Tests
{
    /// <summary>The DB Manager's data readers (jobs A1 to A6) as their readers and the server run them.</summary>
    [Collection("Server")]
    public class DbManagerTests : IDisposable
    {
        public DbManagerTests()
        {
            Server.Data = null;
            var host = new HostDescription { Title = "localhost", Host = "localhost", Username = "Admin" };
            host.SetPassword("admin123");
            Server.Connect(false, host);
        }

        public void Dispose()
        {
            Server.Disconnect();
        }

        private static double Cell(string key)
        {
            var cell = Server.Data.Databases.First(d => d.Name == "Sales").Cubes.First(c => c.Name == "Revenue").Cells.FirstOrDefault(c => c.Key == key);
            return cell == null ? 0 : cell.Value;
        }

        [Fact]
        public void TextProtocolRunLoadsElementsAndCells()
        {
            var protocol = Server.DataReader_GetProtocols("Sales", false).AsciiProtocols.Single();
            var result = Server.DataReader_RunProtocol("Sales", protocol.Idx);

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
            var protocol = new AsciiDataReadProtocol();
            protocol.Fields.Add(new AsciiDataReadField { Type = DBManagerDataReaderFieldTypeEnum.Cube, HyperCubeIdx = 1, Start = 9, Mode = DBManagerReadTypeEnum.Replace });
            protocol.Fields.Add(new AsciiDataReadField { Type = DBManagerDataReaderFieldTypeEnum.Description, EntityIdx = 3, Start = 7 });
            protocol.Fields.Add(new AsciiDataReadField { Type = DBManagerDataReaderFieldTypeEnum.Date, EntityIdx = 2, Start = 1 });
            protocol.Fields.Add(new AsciiDataReadField { Type = DBManagerDataReaderFieldTypeEnum.Date, EntityIdx = 3, Start = 5 });
            protocol.Fields.Add(new AsciiDataReadField { Type = DBManagerDataReaderFieldTypeEnum.Date, EntityIdx = 5, Start = 8 });
            var items = new MDBEntitiesContainer(Server.AskDataDictionary("Sales")).List;
            var fields = new List<IMDBItem>();

            ASCIISAPUtils.ParseProtocolAndGetFields(protocol, items, fields);

            Assert.Equal(new[] { "Date 2", "Date 3", "Description 3", "Date 5", "Cube 1" }, fields.Select(f => f.Type.GetDescription() + " " + f.Idx));
            Assert.True(fields.All(f => f.IsUsed));
            Assert.Equal(DBManagerReadTypeEnum.Replace, fields.Last().Mode);
        }

        [Fact]
        public void EtlFormulasTransformAndFilterRows()
        {
            var protocol = Server.DataReader_GetAsciiProtocol("Sales", 1);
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
    }
}
