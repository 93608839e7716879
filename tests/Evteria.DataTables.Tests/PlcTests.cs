using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using Evteria.ComDriver;
using Xunit;

namespace Evteria.DataTables.Tests
{
    // The stand-in PLC of each test (a port of its own) holds an FDT saved from Data/Tables.xml.
    public class PlcTests
    {
        /// <summary>
        /// Built once, when the class is first used, and shared by every Plc call that passes no
        /// file of its own.
        /// </summary>
        internal static readonly string s_Fdt = saveFdt();

        static string saveFdt()
        {
            string path = TestFiles.Temp(".fdt");
            TestFiles.LoadXml().Save(path, FileType.FDT);
            return path;
        }

        static PLC Plc(SerialPortNames port, string fdt = null)
        {
            // The ?? replaces only null, so an empty string passes through unchanged; the last
            // check in PlcTests depends on that to get ReadTablesStructuresFailed.
            Environment.SetEnvironmentVariable("EVTERIA_PLC_FDT", fdt ?? s_Fdt);
            // The serial settings are 115200 baud, eight data bits, no parity and one stop bit;
            // the other arguments are passed as they stand.
            return PLCFactory.GetPLC(new Serial(port, BaudRate.baudRate115200, 3, 3000, DataBits.eight, Parity.None, StopBits.One), 0x0);
        }

        static DataTablesExceptions.DataTablesException Refusal(Action action)
        {
            // Assert.Throws matches the exact type, so a subclass of DataTablesExceptions would
            // fail here.
            return Assert.Throws<DataTablesExceptions>(action).ErrorCode;
        }

        [Fact]
        public void ReadsTheStructureOnly()
        {
            DataTables dataTables = new DataTables(Plc(SerialPortNames.COM1), DataTablesReadOptions.StructureOnly);

            Assert.Equal(new[] { "Recipes", "Alarms" }, dataTables.Tables.Select(t => t.Name));
            Assert.Equal(new[] { "Speed", "Enabled", "Label", "Ratio", "Delay", "Batch", "Limits" }, dataTables.Tables[0].Columns.Select(c => c.Name));
            Assert.Equal(3, dataTables.Tables[0].Rows.Count());
            // Eight values for seven columns, so one cell holds two fields; the double space is
            // the Label field's empty string.
            Assert.Equal("0 False  0 0 0 0 0", string.Join(" ", dataTables.Tables[0].Rows[0].Cells.SelectMany(c => c.Fields).Select(f => f.Value)));

            // a PLC whose topic holds no tables: a header that gives the size of the header alone
            string empty = TestFiles.Temp(".fdt");
            // Only the four bytes at offset 8 are set, to 16; every other byte stays zero.
            byte[] fdt = new byte[512];
            BitConverter.GetBytes(16).CopyTo(fdt, 8);
            File.WriteAllBytes(empty, fdt);
            Assert.Empty(new DataTables(Plc(SerialPortNames.COM6, empty), DataTablesReadOptions.StructureOnly).Tables);
        }

        [Fact]
        public void ReadsTheStructureAndValues()
        {
            DataTables dataTables = new DataTables(Plc(SerialPortNames.COM1), DataTablesReadOptions.StructureAndValues);

            // Dump compares formatted strings, so a field read as long and one loaded as int with
            // the same digits count as equal.
            Assert.Equal(TestFiles.Dump(TestFiles.LoadXml()), TestFiles.Dump(dataTables));
        }

        [Fact]
        public void WrittenValuesAreReadBack()
        {
            DataTables writer = new DataTables(Plc(SerialPortNames.COM2), DataTablesReadOptions.StructureAndValues);
            Table recipes = writer.Tables["Recipes"];
            recipes.Cells[1, 0].Fields[0].Value = 99;
            recipes.Cells[2, 2].Fields[0].Value = "Zed";
            recipes.Write();
            recipes.Cells[0, 0].Fields[0].Value = 1;
            recipes.Cells[0, 3].Fields[0].Value = 3.5f;
            // Ranges are start row, start column, end row, end column, inclusive, so this writes
            // only cell [0,3]; the 1 put in [0,0] is never sent.
            recipes.Write(0, 3, 0, 3);

            Table read = new DataTables(Plc(SerialPortNames.COM2), DataTablesReadOptions.StructureOnly).Tables["Recipes"];
            read.Read(0, 0, 1, 3);
            // Integer fields come back as long. [0,0] still holds 10 from the first Write, and
            // [2,2] stays "" because row 2 lies outside the range read.
            Assert.Equal(new object[] { 10L, 3.5f, 99L, "" }, new[] { read.Cells[0, 0], read.Cells[0, 3], read.Cells[1, 0], read.Cells[2, 2] }.Select(c => c.Fields[0].Value).ToArray());
            read.Read();
            Assert.Equal("Zed", read.Cells[2, 2].Fields[0].Value);
            Assert.Equal(222L, read.Cells[1, 5].Fields[0].Value);

            writer.Tables["Alarms"].Cells[1, 1].Fields[2].Value = true;
            writer.Write();
            DataTables all = new DataTables(Plc(SerialPortNames.COM2), DataTablesReadOptions.StructureOnly);
            all.Read();
            // Writing the whole DataTables also sends the Alarms change, so a full read must match
            // the writer field for field.
            Assert.Equal(TestFiles.Dump(writer), TestFiles.Dump(all));
        }

        [Fact]
        public void UpdateWritesOnlyTheChangedCells()
        {
            DataTables stale = new DataTables(Plc(SerialPortNames.COM3), DataTablesReadOptions.StructureAndValues);
            DataTables other = new DataTables(Plc(SerialPortNames.COM3), DataTablesReadOptions.StructureAndValues);
            other.Tables[0].Cells[0, 0].Fields[0].Value = 55;
            other.Tables[0].Write();

            stale.Tables[0].Cells[2, 0].Fields[0].Value = 66;
            stale.Tables[0].Cells[2, 1].Fields[0].Value = false;
            stale.Tables[0].Cells[0, 3].Fields[0].Value = 9.5f;
            // Rows 1 to 2 and columns 0 to 1 take in [2,0] and [2,1] but not [0,3], which keeps
            // its ValueChanged flag.
            stale.Tables[0].Update(1, 0, 2, 1);

            Assert.False(stale.Tables[0].Cells[2, 0].ValueChanged);
            Assert.True(stale.Tables[0].Cells[0, 3].ValueChanged);
            Table read = new DataTables(Plc(SerialPortNames.COM3), DataTablesReadOptions.StructureAndValues).Tables[0];
            // [0,0] keeps the 55 written through the other object because stale never changed that
            // cell, and [0,3] still holds its loaded 1.5.
            Assert.Equal(new object[] { 55L, 66L, false, 1.5f }, new[] { read.Cells[0, 0], read.Cells[2, 0], read.Cells[2, 1], read.Cells[0, 3] }.Select(c => c.Fields[0].Value).ToArray());

            // The full Update now sends [0,3] = 9.5 but still leaves [0,0] alone.
            stale.Tables[0].Update();
            read.Read();
            Assert.Equal(new object[] { 55L, 9.5f }, new[] { read.Cells[0, 0], read.Cells[0, 3] }.Select(c => c.Fields[0].Value).ToArray());
        }

        [Fact]
        public void TablesFromAFileWorkWithAPlc()
        {
            DataTables bound = new DataTables(s_Fdt, FileType.FDT, Plc(SerialPortNames.COM4));
            bound.Tables[1].Cells[0, 0].Fields[0].Value = 42;
            bound.Tables[1].Write();

            DataTables fromXml = TestFiles.LoadXml();
            // A DataTables loaded from XML has no PLC until SetPLC is called, so reading a table
            // is refused.
            Assert.Equal(DataTablesExceptions.DataTablesException.OperantionNotValid, Refusal(() => fromXml.Tables[1].Read()));
            fromXml.SetPLC(Plc(SerialPortNames.COM4));
            fromXml.Tables[1].Read();
            Assert.Equal(42L, fromXml.Tables[1].Cells[0, 0].Fields[0].Value);
        }

        [Fact]
        public void PlcActionsAreRefused()
        {
            DataTables fromFile = TestFiles.LoadXml();
            Assert.Equal(DataTablesExceptions.DataTablesException.OperantionNotValid, Refusal(() => fromFile.Read()));
            Assert.Equal(DataTablesExceptions.DataTablesException.OperantionNotValid, Refusal(() => fromFile.Write()));
            Assert.Equal(DataTablesExceptions.DataTablesException.OperantionNotValid, Refusal(() => fromFile.Tables[0].Update(0, 0, 0, 0)));
            Assert.Equal(DataTablesExceptions.DataTablesException.InvalidPlcObject, Refusal(() => new DataTables(null, DataTablesReadOptions.StructureOnly)));

            string otherXml = TestFiles.Temp(".xml");
            File.WriteAllText(otherXml, File.ReadAllText(TestFiles.Xml).Replace("MaxValue=\"1000\"", "MaxValue=\"2000\""));
            DataTables other = new DataTables(otherXml, FileType.XML);
            other.SetPLC(Plc(SerialPortNames.COM1));
            // The raised MaxValue makes the XML structure differ from the PLC's, so the write is
            // refused.
            Assert.Equal(DataTablesExceptions.DataTablesException.PcPlcTablesStructureMismatch, Refusal(() => other.Tables[0].Write()));

            Table table = new DataTables(Plc(SerialPortNames.COM1), DataTablesReadOptions.StructureOnly).Tables[0];
            // Row 3 is past the three rows, column 7 is past the seven columns, and a start row
            // above the end row is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => table.Read(0, 0, 3, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => table.Write(0, 0, 0, 7));
            Assert.Throws<ArgumentOutOfRangeException>(() => table.Update(1, 0, 0, 0));

            Assert.Equal(DataTablesExceptions.DataTablesException.ReadTablesStructuresFailed,
                Refusal(() => new DataTables(Plc(SerialPortNames.COM5, ""), DataTablesReadOptions.StructureOnly)));
        }
    }
}
