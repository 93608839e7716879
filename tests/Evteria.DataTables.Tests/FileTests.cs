using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Evteria.DataTables.Columns;
using Xceed.Compression.Formats;
using Xunit;

namespace Evteria.DataTables.Tests
{
    public class FileTests
    {
        const string XmlValues = "10 True Alpha 1.5 6150 111 1 100 -20 False Beta -2.25 0 222 2 200 300 True Gamma 0 360000 333 3 300 7 True False True 200 False True False";

        [Fact]
        public void LoadsTablesFromXml()
        {
            DataTables dataTables = TestFiles.LoadXml();

            Assert.Equal(new[] { "Recipes", "Alarms" }, dataTables.Tables.Select(t => t.Name));
            Table recipes = dataTables.Tables["Recipes"];
            Assert.Equal(new[] { FieldType.Int16, FieldType.Boolean, FieldType.String, FieldType.Float, FieldType.Timer, FieldType.Int32, FieldType.UInt16 },
                recipes.Columns.Select(c => c.Type).ToArray());
            Assert.Equal(3, recipes.Rows.Count());
            ColumnNumeric speed = (ColumnNumeric)recipes.Columns["Speed"];
            Assert.Equal(-100, speed.Min);
            Assert.Equal(1000, speed.Max);
            Assert.Equal(8, ((ColumnString)recipes.Columns["Label"]).MaxLength);
            Assert.True(recipes.Columns["Batch"].PartOfProject);
            Assert.True(recipes.Columns["Limits"].ReadOnly);
            Assert.Equal(new[] { "Low", "High" }, recipes.Cells[0, 6].Fields.Select(f => f.Description));
            Assert.Equal(XmlValues, TestFiles.Dump(dataTables));
        }

        [Theory]
        [InlineData(FileType.XML, ".xml", 0)]
        [InlineData(FileType.FDT, ".fdt", 0)]
        // a longer description of Speed ends the FDT's part-of-project values and design within 16 bytes below a 508-byte boundary
        [InlineData(FileType.FDT, ".fdt", 104)]
        public void SavedTablesLoadBack(FileType fileType, string extension, int squares)
        {
            string xml = TestFiles.Temp(".xml");
            File.WriteAllText(xml, File.ReadAllText(TestFiles.Xml).Replace("Name=\"Speed\" />", "Name=\"Speed" + string.Concat(Enumerable.Range(0, squares).Select(i => i * i)) + "\" />"));
            string path = TestFiles.Temp(extension);
            new DataTables(xml, FileType.XML).Save(path, fileType);

            DataTables loaded = new DataTables(path, fileType);

            Assert.Equal(new[] { "Recipes", "Alarms" }, loaded.Tables.Select(t => t.Name));
            Assert.Equal(XmlValues, TestFiles.Dump(loaded));
            Assert.True(loaded.Tables[0].Columns["Batch"].PartOfProject);
        }

        [Fact]
        public void UdtLoadsSavesAndLoadsAgain()
        {
            string path = TestFiles.Temp(".udt");
            File.WriteAllBytes(path, UdtGroup(2, new byte[] { 5, 0, 1, 0x2C, 0x01, 0 }));

            DataTables loaded = new DataTables(path, FileType.UDT);
            Assert.Equal("5 True 300 False", TestFiles.Dump(loaded));
            Assert.False(loaded.IsReadOnly);
            loaded.Tables["Counters"].Cells[1, 1].Fields[0].Value = true;
            string saved = TestFiles.Temp(".udt");
            loaded.SaveToUDT(saved);

            DataTables again = new DataTables(saved, FileType.UDT);
            Assert.Equal("Counters", again.Tables[0].Name);
            Assert.Equal("5 True 300 True", TestFiles.Dump(again));
        }

        [Fact]
        public void UdtOfTwoGroupsIsReadOnly()
        {
            string path = TestFiles.Temp(".udt");
            File.WriteAllBytes(path, UdtGroup(2, new byte[] { 5, 0, 1, 6, 0, 0 }).Concat(UdtGroup(1, new byte[] { 7, 0, 1 })).ToArray());

            DataTables loaded = new DataTables(path, FileType.UDT);

            Assert.True(loaded.IsReadOnly);
            Assert.Equal("5 True 6 False 7 True", TestFiles.Dump(loaded));
            DataTablesExceptions ex = Assert.Throws<DataTablesExceptions>(() => loaded.Tables[0].Cells[0, 0].Fields[0].Value = 1);
            Assert.Equal(DataTablesExceptions.DataTablesException.ValueIsReadOnly, ex.ErrorCode);
        }

        [Fact]
        public void SavesRefuseTheOtherFormats()
        {
            DataTables fromXml = TestFiles.LoadXml();
            Assert.Equal(DataTablesExceptions.DataTablesException.OperantionNotValid,
                Assert.Throws<DataTablesExceptions>(() => fromXml.Save(TestFiles.Temp(".udt"), FileType.UDT)).ErrorCode);

            string path = TestFiles.Temp(".udt");
            File.WriteAllBytes(path, UdtGroup(1, new byte[] { 5, 0, 1 }));
            DataTables fromUdt = new DataTables(path, FileType.UDT);
            foreach (FileType fileType in new[] { FileType.FDT, FileType.XML })
                Assert.Equal(DataTablesExceptions.DataTablesException.OperantionNotValid,
                    Assert.Throws<DataTablesExceptions>(() => fromUdt.Save(TestFiles.Temp(".out"), fileType)).ErrorCode);
        }

        [Fact]
        public void CorruptedFilesAreRefused()
        {
            string fdt = TestFiles.Temp(".fdt");
            TestFiles.LoadXml().Save(fdt, FileType.FDT);
            byte[] bytes = File.ReadAllBytes(fdt);
            bytes[600] ^= 0xFF;
            File.WriteAllBytes(fdt, bytes);
            string udt = TestFiles.Temp(".udt");
            File.WriteAllBytes(udt, UdtGroup(1, new byte[] { 5, 0, 1 }).Take(700).ToArray());
            string xml = TestFiles.Temp(".xml");
            File.WriteAllText(xml, File.ReadAllText(TestFiles.Xml).Replace("\"Int16\"", "\"Int17\""));

            Assert.Equal(DataTablesExceptions.DataTablesException.CorruptedFile, Assert.Throws<DataTablesExceptions>(() => new DataTables(fdt, FileType.FDT)).ErrorCode);
            Assert.Equal(DataTablesExceptions.DataTablesException.CorruptedFile, Assert.Throws<DataTablesExceptions>(() => new DataTables(udt, FileType.UDT)).ErrorCode);
            Assert.Equal(DataTablesExceptions.DataTablesException.CorruptedFile, Assert.Throws<DataTablesExceptions>(() => new DataTables(xml, FileType.XML)).ErrorCode);
            Assert.Equal(DataTablesExceptions.DataTablesException.FileIOException, Assert.Throws<DataTablesExceptions>(() => new DataTables(TestFiles.Temp(".fdt"), FileType.FDT)).ErrorCode);
        }

        // One chunk group of a UDT file: a header chunk holding the compressed design of table "Counters"
        // (an Int16 column "Count", 0..500, and a Boolean column "On") and a chunk of the rows' values.
        static byte[] UdtGroup(short rows, byte[] values)
        {
            List<byte> info = new List<byte>();
            info.AddRange(BitConverter.GetBytes((short)2));
            info.AddRange(BitConverter.GetBytes((short)9));
            info.AddRange(BitConverter.GetBytes(rows));
            info.AddRange(Column(FieldType.Int16, 2, 500));
            info.AddRange(Column(FieldType.Boolean, 1, 0));
            byte[] design = BitConverter.GetBytes((short)info.Count).Concat(info).Concat(Encoding.ASCII.GetBytes("Counters\0Count\0Count\0On\0On")).ToArray();
            byte[] compressed = XceedCompressedStreamEx.Compress(design);

            byte[] header = new byte[508];
            header[0] = 100;
            BitConverter.GetBytes((short)compressed.Length).CopyTo(header, 12);
            compressed.CopyTo(header, 14);
            BitConverter.GetBytes(rows).CopyTo(header, 14 + compressed.Length + 6);
            byte[] data = new byte[508];
            values.CopyTo(data, 0);
            return Chunk(header).Concat(Chunk(data)).ToArray();
        }

        static byte[] Column(FieldType type, short size, int max)
        {
            byte[] column = new byte[26];
            BitConverter.GetBytes((short)type).CopyTo(column, 2);
            BitConverter.GetBytes(size).CopyTo(column, 4);
            BitConverter.GetBytes((short)1).CopyTo(column, 6);
            column[14] = (byte)FormatView.Decimal;
            BitConverter.GetBytes(max).CopyTo(column, 22);
            return column;
        }

        // a 512-byte chunk: the checksum (sum of the payload's 16-bit words, 24 bits) and the 508-byte payload
        static byte[] Chunk(byte[] payload)
        {
            byte[] chunk = new byte[512];
            payload.CopyTo(chunk, 4);
            int sum = 0;
            for (int i = 4; i < 512; i += 2)
                sum += BitConverter.ToInt16(chunk, i);
            BitConverter.GetBytes(sum & 0xFFFFFF).CopyTo(chunk, 0);
            return chunk;
        }
    }
}
