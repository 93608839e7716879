using System;

namespace Evteria.DataTables.Columns
{
    public class ColumnTimer : Column
    {
        public ColumnTimer(Table parentTable, int colIndex)
        {
            SetParentTable = parentTable;
            ColIndex = colIndex;
        }

        protected override object validate(object value)
        {
            try
            {
                uint result = Convert.ToUInt32(value);
                return result;
            }
            catch
            {
                throw new DataTablesExceptions("The given value does not match the column type",
                    DataTablesExceptions.DataTablesException.ValueTypeMisMatch);
            }
        }

        protected override object defaultValue()
        {
            uint res = 0;
            return res;
        }

        protected override object castedValue(object value)
        {
            uint result = Convert.ToUInt32(value);
            return result;
        }
    }
}
