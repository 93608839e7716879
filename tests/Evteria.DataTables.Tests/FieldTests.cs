using System.Linq;
using Evteria.DataTables.Collections;
using Xunit;

namespace Evteria.DataTables.Tests
{
    public class FieldTests
    {
        static DataTablesExceptions.DataTablesException Refusal(Field field, object value)
        {
            return Assert.Throws<DataTablesExceptions>(() => field.Value = value).ErrorCode;
        }

        [Fact]
        public void FieldValuesFollowTheColumnRules()
        {
            Table recipes = TestFiles.LoadXml().Tables["Recipes"];
            Field speed = recipes.Cells[0, 0].Fields[0];

            speed.Value = "1000";
            Assert.Equal(1000L, speed.Value);
            Assert.True(recipes.Cells[0, 0].ValueChanged);
            Assert.Equal(DataTablesExceptions.DataTablesException.NumIsOutOfMinMaxRange, Refusal(speed, 1001));
            Assert.Equal(DataTablesExceptions.DataTablesException.NumIsOutOfMinMaxRange, Refusal(speed, -101));
            Assert.Equal(DataTablesExceptions.DataTablesException.ValueTypeMisMatch, Refusal(speed, "fast"));
            Assert.Equal(DataTablesExceptions.DataTablesException.StringIsTooLong, Refusal(recipes.Cells[0, 2].Fields[0], "123456789"));
            Assert.Equal(DataTablesExceptions.DataTablesException.ValueTypeMisMatch, Refusal(recipes.Cells[0, 1].Fields[0], "maybe"));
            Assert.Equal(DataTablesExceptions.DataTablesException.ValueIsReadOnly, Refusal(recipes.Cells[0, 5].Fields[0], 1));
            Assert.Equal(DataTablesExceptions.DataTablesException.ValueIsReadOnly, Refusal(recipes.Cells[0, 6].Fields[1], 1));
            Assert.Equal(1000L, speed.Value);
            Assert.Equal(111L, recipes.Cells[0, 5].Fields[0].Value);

            string reason;
            Assert.True(speed.IsValidValue(-100, out reason));
            Assert.Equal("", reason);
            Assert.False(speed.IsValidValue(5000, out reason));
            Assert.Equal("The given value is out of the Min/Max range", reason);
            Assert.Equal(0L, speed.DefaultValue);
            Assert.Equal(0L, TestFiles.LoadXml().Tables["Alarms"].Cells[0, 0].Fields[0].DefaultValue);
            Assert.Equal("Speed", speed.Description);
        }

        [Fact]
        public void CellsAreReachedByRowColumnAndRectangle()
        {
            DataTables dataTables = TestFiles.LoadXml();
            Table recipes = dataTables.Tables[0];
            Assert.Same(recipes, dataTables.Tables["Recipes"]);

            CellsCollection<Cell> row = recipes.Rows[1].Cells;
            Assert.Equal(7, row.Count());
            Assert.Equal("Beta", row[2].Fields[0].Value);
            Cell cell = recipes.Cells[2, 3];
            Assert.Equal(2, cell.RowIndex);
            Assert.Equal(3, cell.ColumnIndex);
            CellsCollection<CellsCollection<Cell>> rectangle = recipes.Cells[1, 2, 2, 4];
            Assert.Equal(2, rectangle.Count());
            Assert.Equal(new object[] { "Gamma", 0f, 360000u }, rectangle[1].Select(c => c.Fields[0].Value).ToArray());
            Assert.Equal(new object[] { 10L, -20L, 300L }, recipes.Columns["Speed"].Cells.Select(c => c.Fields[0].Value).ToArray());
            Assert.Throws<System.ArgumentOutOfRangeException>(() => recipes.Cells[3, 0]);
            Assert.Throws<System.ArgumentOutOfRangeException>(() => recipes.Cells[0, 2, 1, 1]);
            Assert.Throws<System.ArgumentOutOfRangeException>(() => recipes.Rows[3]);

            // a row of Recipes holds 2 + 1 + 8 + 4 + 12 + 4 = 31 bytes in RAM; Batch, part of project, lies apart from 28 on
            bool partOfProject;
            Assert.Equal(31 + 2 + 1 + 8, recipes.GetCellAddress(1, 3, out partOfProject));
            Assert.False(partOfProject);
            Assert.Equal(28 + 4 * 2, recipes.GetCellAddress(2, 5, out partOfProject));
            Assert.True(partOfProject);
            Assert.Equal(new byte[] { 0x2C, 0x01, 1, 200, 2 }, recipes.GetBinaryDataFromCells(2, 0, 2, 1, false, false).Concat(dataTables.Tables["Alarms"].GetBinaryDataFromCells(1, 0, 1, 1, false, false)).ToArray());
        }

        [Fact]
        public void TimerValuesConvertToAndFromStringsAndArrays()
        {
            Assert.Equal("01:02:03.04", FormatsConverter.TimerValueToString(372304));
            Assert.Equal(372304u, FormatsConverter.TimerValueFromString(" 01:02:03.04 "));
            Assert.Equal(new uint[] { 4, 3, 2, 1 }, FormatsConverter.TimerValueToArray(372304));
            Assert.Equal(372304u, FormatsConverter.TimerValueFromArray(new uint[] { 4, 3, 2, 1 }));
            Assert.Equal("99:59:59.99", FormatsConverter.TimerValueToString(40000000));
            Assert.Equal(DataTablesExceptions.DataTablesException.WrongStringFormat,
                Assert.Throws<DataTablesExceptions>(() => FormatsConverter.TimerValueFromString("1:2")).ErrorCode);
            Assert.Equal(DataTablesExceptions.DataTablesException.WrongStringFormat,
                Assert.Throws<DataTablesExceptions>(() => FormatsConverter.TimerValueFromArray(new uint[] { 1 })).ErrorCode);
        }
    }
}
